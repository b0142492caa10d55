/*
 * Purchased-ticket lookup. The request filters by division codes, ticket code, registration number
 * and, optionally, valid tickets only; the response returns the list with a result code.
 */
using System.Collections.Generic;

namespace DorneNor.Shared
{
    public class GetPurchasedTicketsResponse : AppResponse
    {
        public List<PurchasedTicket> purchasedTickets { get; set; }

        public InternalResultCode resultCode { get; set; }

        /// <summary>
        /// No parameterless constructor exists, so a result code is always supplied.
        /// </summary>
        public GetPurchasedTicketsResponse(InternalResultCode resultCode)
        {
            this.resultCode = resultCode;
        }
    }

    public class GetPurchasedTicketsRequest : AppRequest
    {
        public string companyDivisionCode { get; set; }
        public string companyDivisionGroupCode { get; set; }
        public bool validParkingTicketsOnly { get; set; }
        public string ticketCode { get; set; }
        public string registrationNumber { get; set; }
    }
}
