using System.Collections.Generic;

namespace DorneNor.Shared
{
    /// <summary>
    /// The ongoing parking session of one registration number: whether there is one (status), its
    /// zone and times, and when it has just ended, the receipt values of the last one. With
    /// includeChargingSessions the charging sessions come in ongoingSessionInfo.
    /// </summary>
    public class AppOngoingSessionInfoResponse : AppResponse
    {
        public ResultCode status { get; set; }
        public AppOffering appOffering { get; set; }
        public string registrationNumber { get; set; }
        public long startDate { get; set; }
        public long validFrom { get; set; }
        public long validUntil { get; set; }
        public string mCodeNumber { get; set; }
        public long priceInCents { get; set; }
        public long taxInCents { get; set; }
        public string ticketCode { get; set; }
        public string ticketDescription { get; set; }
        public List<OngoingSessionInfo> ongoingSessionInfo { get; set; } = new List<OngoingSessionInfo>();

        public AppOngoingSessionInfoResponse()
        {
        }

        public AppOngoingSessionInfoResponse(ResultCode status)
        {
            this.status = status;
        }
    }
}
