/*
 * Result of a ticket purchase: prices, validity times, the ticket's codes, messages, and an
 * optional offering and company accounts.
 */
using System;
using System.Collections.Generic;

namespace DorneNor.Shared
{
    public class AppTicketResponse
    {
        /// <summary>
        /// Nothing in the class assigns this after its initializer, and success has no setter, so
        /// success reports true for each instance.
        /// </summary>
        private Boolean _success = true;

        public Boolean success
        {
            get { return _success; }
        }
        public string deliveryReportId { get; set; }
        /// <summary>
        /// Price and tax are whole cents held as long, while the two service-fee amounts are
        /// double.
        /// </summary>
        public long priceInCents { get; set; }
        public long taxInCents { get; set; }
        public Boolean showServiceFee { get; set; }
        public double serviceFeeAmount { get; set; }
        public double serviceFeeVatAmount { get; set; }
        public long validFrom { get; set; }
        public long validUntil { get; set; }
        public string ticketCode { get; set; }
        public string ticketDescription { get; set; }
        public string mCodeMatrix { get; set; }
        public string mCodeNumber { get; set; }
        public long ticketDelayInSeconds {get;set;}
        public long paymentId { get; set; }
        public string messageType { get; set; }
        public string message { get; set; }
        /// <summary>
        /// Sits beside the string messageType; nothing here keeps the two in step.
        /// </summary>
        public MessageType MsgType { get; set; }
        public string status { get; set; }
        public string infoText { get; set; }

        public string chargeSessionId { get; set; }
        public Boolean allowUpdateStopTime { get; set; }

        public AppOffering appOffering { get; set; }
        public List<CompanyAccount> companyAccounts { get; set; }
    }

}
