/*
 * Purchased ticket as received by the app, ordered by registration number, with missing numbers
 * placed first.
 */
using DorneNor.Shared;
using System;

namespace DorneNor.Shared
{
    public class PurchasedTicket : IComparable<PurchasedTicket>
    {
        public string ticketCode { get; set; }
        public string mCodeNumber { get; set; }
        public string mCodeMatrix { get; set; }
        public long validFrom { get; set; }
        public long validUntil { get; set; }
        public long purchasedDate { get; set; }
        public string ticketDescription { get; set; }
        public string ticketSpecificationDescription { get; set; }
        public decimal price { get; set; }
        public decimal tax { get; set; }
        public string zones { get; set; }
        public bool valid { get; set; }

        public string registrationNumber { get; set; }
        public string zoneDescription { get; set; }
        public string productType { get; set; }
        public string restriction { get; set; }
        public string paidByCustomer { get; set; }
        public string purchasedBy { get; set; }
        public RegistrationNumberPermitInformation registrationNumberPermitInformation { get; set; }
        public string companyDivisionCode { get; set; }


        /// <summary>
        /// If either number is null or empty, the result comes from comparing emptiness, where
        /// false sorts before true. An empty this against a filled that gives -1, the reverse gives
        /// 1, and two empty numbers give 0. A null that counts as empty.
        /// </summary>
        public int CompareTo(PurchasedTicket that)
        {
            if (String.IsNullOrEmpty(this.registrationNumber) || String.IsNullOrEmpty(that?.registrationNumber))
            {
                return String.IsNullOrEmpty(that?.registrationNumber).CompareTo(String.IsNullOrEmpty(this.registrationNumber));
            }
            // When both numbers are filled, they compare as strings in the current culture.
            return this.registrationNumber.CompareTo(that.registrationNumber);
        }

    }
}
