/*
 * Request and response for a residential parking application. The response can carry an order
 * code, a status and offerings to choose from.
 */
using System.Collections.Generic;

namespace DorneNor.Shared
{
    public class AppResidentialParkingApplicationResponse : AppRequest
    {
        public string status { get; set; }
        public string orderCode { get; set; }
        public List<AppOffering> appOfferings { get; set; }
        public InternalResultCode internalResultCode { get; set; }

        /// <summary>
        /// With no parameterless constructor, a result code must be given when building a response.
        /// The status, the order code and the offerings start out null.
        /// </summary>
        public AppResidentialParkingApplicationResponse(InternalResultCode internalResultCode)
        {
            this.internalResultCode = internalResultCode;
        }
    }

    public class AppResidentialParkingApplicationRequest : AppRequest
    {
        public string username { get; set; }
        public string registrationNumber { get; set; }
        public string companyDivisionCode { get; set; }
        public string customerNumber { get; set; }
        public string motivationForApproval { get; set; }
        public string orderCode { get; set; }
    }
}
