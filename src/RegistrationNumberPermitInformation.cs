/*
 * Permits and tickets grouped under one registration number, ordered the same way as
 * PurchasedTicket.
 */
using System;
using System.Collections.Generic;

namespace DorneNor.Shared
{
    public class RegistrationNumberPermitInformation : IComparable<RegistrationNumberPermitInformation>
    {
        public string registrationNumber { get; set; }
        public List<PermitInformation> permitInformations { get; set; }
        public string zoneCode { get; set; }
        public List<TicketInformation> ticketInformations { get; set; }

        /// <summary>
        /// A null or empty number on either side sorts before a filled one, and two empty numbers
        /// compare equal. Two filled numbers use current-culture string order.
        /// </summary>
        public int CompareTo(RegistrationNumberPermitInformation that)
        {
            if (String.IsNullOrEmpty(this.registrationNumber) || String.IsNullOrEmpty(that?.registrationNumber))
            {
                return String.IsNullOrEmpty(that?.registrationNumber).CompareTo(String.IsNullOrEmpty(this.registrationNumber));
            }
            return this.registrationNumber.CompareTo(that.registrationNumber);
        }

    }
}
