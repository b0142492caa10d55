/*
 * Outcome of a ticket purchase: a result code plus, depending on the constructor used, the issued
 * ticket or a list of company accounts. Fields that the chosen constructor does not set stay null.
 */
using System;
using System.Collections.Generic;

namespace DorneNor.Shared
{
    public class PurchaseTicketResult
    {
        public InternalResultCode resultCode { get; set; }

        public AppTicketResponse ticket { get; set; }

        public String password { get; set; }


        public String userName { get; set; }


        public List<CompanyAccount> companyAccounts { get; set; }

        /// <summary>
        /// Leaves resultCode null, so readers of a result built this way must allow for a missing
        /// code.
        /// </summary>
        public PurchaseTicketResult()
        {
            this.resultCode = null;
        }

        public PurchaseTicketResult(InternalResultCode resultCode)
        {
            this.resultCode = resultCode;
        }

        public PurchaseTicketResult(InternalResultCode resultCode, AppTicketResponse ticket)
        {
            this.resultCode = resultCode;
            this.ticket = ticket;
        }

        public PurchaseTicketResult(InternalResultCode resultCode, List<CompanyAccount> companyAccounts)
        {
            this.resultCode = resultCode;
            this.companyAccounts = companyAccounts;
        }
    }
}
