/*
 * Carries the outcome of a start or stop charge call: a resultCode plus whichever of the ticket,
 * charger details, registration credentials or company accounts that reply supplied.
 */
using System.Collections.Generic;

namespace DorneNor.Shared
{
    public class PurchaseAppChargeSessionResponse
    {
        public InternalResultCode resultCode { get; set; }
        public AppTicketResponse appTicketResponse { get; set; }
        public AppChargerDetails appChargerDetails { get; set; }
        public string password { get; set; }
        public string userName { get; set; }
        public List<CompanyAccount> companyAccounts { get; set; }

        /// <summary>
        /// Leaves resultCode null. ChargingService assigns one on every path that uses this
        /// constructor before returning.
        /// </summary>
        public PurchaseAppChargeSessionResponse()
        {
            this.resultCode = null;
        }

        public PurchaseAppChargeSessionResponse(InternalResultCode resultCode)
        {
            this.resultCode = resultCode;
        }

        public PurchaseAppChargeSessionResponse(InternalResultCode resultCode, AppTicketResponse ticket)
        {
            this.resultCode = resultCode;
            this.appTicketResponse = ticket;
        }

        public PurchaseAppChargeSessionResponse(InternalResultCode resultCode, List<CompanyAccount> companyAccounts)
        {
            this.resultCode = resultCode;
            this.companyAccounts = companyAccounts;
        }
    }
}
