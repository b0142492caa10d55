/*
 * Issued ticket data: price and tax in cents, validity bounds as long values, and the ticket's
 * code, description and code fields.
 */
using System;
using Newtonsoft.Json;

namespace DorneNor.Shared
{
    public class Ticket
    {
        /// <summary>
        /// Read-only and backed by _success, which starts true and is never written again, so
        /// success is always true.
        /// </summary>
        public bool success { get { return this._success; } }

        public String deliveryReportId { get; set; }

        public long priceInCents { get; set; }

        public long taxInCents { get; set; }

        public long validFrom { get; set; }

        public long validUntil { get; set; }

        public String ticketCode { get; set; }

        public String ticketDescription { get; set; }

        public String mCodeMatrix { get; set; }

        public String mCodeNumber { get; set; }

        public long ticketDelayInSeconds { get; set; }

        private bool _success = true;

        public Ticket() { }
    }
}
