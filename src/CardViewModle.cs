namespace DorneNor.Shared
{
    public class CardViewModle
    {
        public string ZoneNumberAndType { get; set; }
        public string ParkingType { get; set; }
        public string RegistrationNumebr { get; set; }
        public string PreliminaryPrice { get; set; }
        public string StopTime { get; set; }
        public string StartTime { get; set; }
        public string CardId { get; set; }
        public string TicketCode { get; set; }
        public string CompanyDivisionCode { get; set; }

        public string ButtonClassId { get { return RegistrationNumebr + "," + TicketCode + "," + CompanyDivisionCode; } }
    }
}
