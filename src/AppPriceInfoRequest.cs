namespace DorneNor.Shared
{
    /// <summary>
    /// Asks the backend what a parking in a zone costs between startDate and endDate (Unix ms).
    /// </summary>
    public class AppPriceInfoRequest : AppRequest
    {
        public string merchantCode { get; set; }
        public string zoneCode { get; set; }
        public string registrationNumber { get; set; }
        public bool paidByCompany { get; set; }
        public long startDate { get; set; }
        public long endDate { get; set; }
        public bool session { get; set; }
    }
}
