/*
 * Holds an account's id, name and purchase note, and orders accounts by name alone.
 */
using System;
using System.Globalization;

namespace DorneNor.Shared
{
    public class CompanyAccount: IComparable<CompanyAccount>
    {
        public EntityId id { get; set; }
        public string name { get; set; }
        public string noteOnPurchase { get; set; }

        public CompanyAccount(EntityId id, string name, string noteOnPurchase)
        {
            this.id = id;
            this.name = name;
            this.noteOnPurchase = noteOnPurchase;
        }

        public int CompareTo(CompanyAccount that)
        {
            CultureInfo cultureInfo = new CultureInfo("sv-SE");

            // Compares under Swedish culture rules, ignoring case, so sorted accounts follow
            // Swedish alphabetical order.
            return cultureInfo.CompareInfo.Compare(name, that.name, CompareOptions.IgnoreCase);
        }
    }
}
