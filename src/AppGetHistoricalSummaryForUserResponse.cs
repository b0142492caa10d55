/*
 * Request and response for a user's history, filtered by company division group code. The response
 * returns purchased tickets and permit information grouped per registration number.
 */
using System.Collections.Generic;

namespace DorneNor.Shared
{
    public class AppGetHistoricalSummaryForUserResponse : AppResponse
    {
        public string companyDivisionGroupCode { get; set; }
        public List<PurchasedTicket> purchasedTickets { get; set; }
        public List<RegistrationNumberPermitInformation> registrationNumberPermitInformations { get; set; }
        public string infoMessage { get; set; }
        public InternalResultCode resultCode { get; set; }
        public string userId { get; set; }
        /// <summary>
        /// This is the only constructor, so every instance starts with a result code. Every other
        /// field stays null until it is set.
        /// </summary>
        public AppGetHistoricalSummaryForUserResponse(InternalResultCode resultCode)
        {
            this.resultCode = resultCode;
        }
    }
    public class AppGetHistoricalSummaryForUserRequest : AppRequest
    {
        public string companyDivisionGroupCode { get; set; }
    }
}
