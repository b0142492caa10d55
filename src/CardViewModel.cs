/*
 * Plain display texts for one parking card, all strings ready for binding; only ButtonClassId is
 * computed.
 */
namespace DorneNor.Shared
{
    public class CardViewModel
    {
        public string ZoneNumberAndType { get; set; }
        public string ParkingType { get; set; }
        public string RegistrationNumber { get; set; }
        public string PreliminaryPrice { get; set; }
        public string StopTime { get; set; }
        public string StartTime { get; set; }
        public string CardId { get; set; }
        public string TicketCode { get; set; }
        public string CompanyDivisionCode { get; set; }

        /// <summary>
        /// A null part becomes empty: registration ABC123 with no ticket or division code gives
        /// "ABC123,,".
        /// </summary>
        public string ButtonClassId { get { return RegistrationNumber + "," + TicketCode + "," + CompanyDivisionCode; } }
    }
}
