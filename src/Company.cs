using System;
using System.Globalization;

namespace DorneNor.Shared
{
    /// <summary>
    /// An entry of the zone lists' company filter: a city that several company divisions are
    /// folded into ("Malmö"), a division description, or the catch-all "Alla". The code is the
    /// division code when the entry stands for one division, else null.
    /// </summary>
    public class Company : IComparable<Company>
    {
        public string name { get; set; }
        public string code { get; set; }

        public Company(string name, string code = null)
        {
            this.name = name;
            this.code = code;
        }

        /// <summary>By name in Swedish order, ignoring case, like CompanyAccount.</summary>
        public int CompareTo(Company that)
        {
            CultureInfo cultureInfo = new CultureInfo("sv-SE");

            return cultureInfo.CompareInfo.Compare(name, that?.name, CompareOptions.IgnoreCase);
        }
    }
}
