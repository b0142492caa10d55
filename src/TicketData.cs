/*
 * Holds the inputs for one ticket order, much of it matching AppTicketRequest fields, including
 * its Session enum. Price here is a decimal, while Ticket stores its amounts as whole cents in
 * long values.
 */
using System;

namespace DorneNor.Shared
{
    public class TicketData
    {
        public string msisdn { get; set; }
        public String companyCode { get; set; }
        public String registrationNumber { get; set; }
        public AppTicketRequest.Session session { get; set; }
        public String orderCode { get; set; }
        public long reserveMinutes { get; set; }
        public CompanyAccount companyAccount { get; set; }
        public String valueForNoteOnPurchase { get; set; }
        public bool startPaymentSubscription { get; set; }
        public String residentialParkingPermitId { get; set; }
        public String parkingTime { get; set; }
        public long startDate { get; set; }
        public long endDate { get; set; }

        public decimal price { get; set; }

        public TicketData() { }

    }
}
