/*
 * Permit details for a registration number and zone. Dates are strings, except the end of the
 * connected ticket, and the permit id is an EntityId.
 */
using System;
using System.Collections.Generic;

namespace DorneNor.Shared
{
    public class PermitInformation
    {
        public string status { get; set; }
        public string validUntil { get; set; }
        public string registrationNumber { get; set; }
        public string orderCode { get; set; }
        public string subscriptionId { get; set; }
        public string nextCharge { get; set; }
        public string companyDivisionCode { get; set; }
        public string companyDescription { get; set; }

        public string zoneDescription { get; set; }

        public EntityId permitId { get; set; }

        public DateTime connectedTicketValidUntil { get; set; }
        /// <summary>
        /// Offerings linked to the permit; this stays null unless it is assigned.
        /// </summary>
        public List<AppOffering> appOfferings { get; set; }
        

    }
}
