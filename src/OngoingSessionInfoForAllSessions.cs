namespace DorneNor.Shared
{
    public class OngoingSessionInfoForAllSessions
    {
        /// <summary>
        /// The registration number
        /// </summary>
        public string registrationNumber { get; set; }
        /// <summary>
        /// Unix timestamp in miliseconds of the session start date
        /// </summary>
        public long startDate { get; set; }
        /// <summary>
        /// Unix timestamp in miliseconds of the session stop date
        /// </summary>
        public long endDate { get; set; }
        /// <summary>
        /// The session price
        /// </summary>
        public decimal price { get; set; }
        public bool allowMultipleSessions { get; set; }
        /// <summary>
        /// The zone code where the session was started
        /// </summary>
        public string zoneCode { get; set; }
        /// <summary>
        /// The zone name where the session was started
        /// </summary>
        public string zoneName { get; set; }
        public string zoneInfo { get; set; }
        /// <summary>
        /// The merchant code of the provider
        /// </summary>
        public string merchantCode { get; set; }
    }
}
