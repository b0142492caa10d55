/*
 * Holds the zone list that ZonesListScreen shows and builds it from a company's ticket offerings.
 * filterCompany keeps offerings whose restriction is NONE, REQUIRES_UTILITY_PERMIT or WARN. It
 * adds one "Tillstånd" entry for each division description that has an IS_PERMIT offering, narrows
 * the result to the company and sorts it by ticketCode. FilterZones then narrows that stored list
 * by search text and the same division-code groups. Both end in PopulateZoneList, which refills
 * ZonesList in place so bound views update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using DorneNor.Shared.Standard;

namespace DorneNor.Shared
{
	public class ZonesViewModel : BaseViewModel
	{
		/// <summary>
		/// Holds the last result of FilterZones as a deferred LINQ query, which is evaluated when
		/// PopulateZoneList enumerates it.
		/// </summary>
		public IEnumerable<AppOffering> AppZoneOfferings { get; set; }

		/// <summary>
		/// The same collection instance is cleared and refilled rather than replaced, so a binding
		/// to it keeps receiving changes.
		/// </summary>
		public ObservableCollection<AppOffering> ZonesList { get; set; } = new ObservableCollection<AppOffering>();

        /// <summary>
        /// Built by filterCompany. ZonesListScreen passes it back into FilterZones as the source
        /// for text searches.
        /// </summary>
        public List<AppOffering> longTermTicketOfferings = new List<AppOffering>();
		/// <summary>
		/// Keyed by companyDivisionDescription, holding the first IS_PERMIT offering seen for each
		/// key. It is never cleared, so keys from earlier filterCompany calls on this instance stay
		/// and still produce permit entries.
		/// </summary>
		private Dictionary<string, AppOffering> uniqueCompanyCodesForPermits = new Dictionary<string, AppOffering>();

        public ZonesViewModel()
        {
        }

		/// <summary>
		/// The chevron glyph taken from FontAwesomeIcon, exposed for the list rows to bind to.
		/// </summary>
		public string ArrowCode
		{
			get { return FontAwesomeIcon.Icon.ChevronRight; }
		}

        /// <summary>
        /// The text match is a case-insensitive substring test on ticketCode or description, for
        /// example filter "ab" matches ticketCode "XAB1". The five named companies are also limited
        /// to the same division-code groups that filterCompany uses.
        /// </summary>
        public void FilterZones(List<AppOffering> appOfferings, string filter, string companyName)
        {
            if (companyName == "Malmö")
            {
                if (string.IsNullOrWhiteSpace(filter))
                    AppZoneOfferings = appOfferings.Where(x => x.companyDivisionCode.Equals("MMO") || x.companyDivisionCode.Equals("PM") || x.companyDivisionCode.Equals("MKB") || x.companyDivisionCode.Equals("MKBK") || x.companyDivisionCode.Equals("MKBS"));
                else
                    AppZoneOfferings = appOfferings.Where(x => x.ticketCode.ToLower().Contains(filter.ToLower()) || x.description.ToLower().Contains(filter.ToLower())).Where(y => y.companyDivisionCode.Equals("MMO") || y.companyDivisionCode.Equals("PM") || y.companyDivisionCode.Equals("MKB") || y.companyDivisionCode.Equals("MKBK") || y.companyDivisionCode.Equals("MKBS"));
            }
            else if(companyName == "Linköping") {
                if (string.IsNullOrWhiteSpace(filter))
                    AppZoneOfferings = appOfferings.Where(x => x.companyDivisionCode.Equals("DUK") || x.companyDivisionCode.Equals("LIN") || x.companyDivisionCode.Equals("LINSTA"));
                else
                    AppZoneOfferings = appOfferings.Where(x => x.ticketCode.ToLower().Contains(filter.ToLower()) || x.description.ToLower().Contains(filter.ToLower())).Where(y => y.companyDivisionCode.Equals("DUK") || y.companyDivisionCode.Equals("LIN") || y.companyDivisionCode.Equals("LINSTA"));
            }
            else if (companyName == "Kalmar")
            {
                if (string.IsNullOrWhiteSpace(filter))
                    AppZoneOfferings = appOfferings.Where(x=> x.companyDivisionCode.Equals("KAL") || x.companyDivisionCode.Equals("KALBO"));
                else
                    AppZoneOfferings = appOfferings.Where(x => x.ticketCode.ToLower().Contains(filter.ToLower()) || x.description.ToLower().Contains(filter.ToLower())).Where(y => y.companyDivisionCode.Equals("KAL") || y.companyDivisionCode.Equals("KALBO"));
            }
            else if (companyName == "Huddinge")
            {
                if (string.IsNullOrWhiteSpace(filter))
                    AppZoneOfferings = appOfferings.Where(x => x.companyDivisionCode.Equals("HUG") || x.companyDivisionCode.Equals("HUK") || x.companyDivisionCode.Equals("HUS"));
                else
                    AppZoneOfferings = appOfferings.Where(x => x.ticketCode.ToLower().Contains(filter.ToLower()) || x.description.ToLower().Contains(filter.ToLower())).Where(y => y.companyDivisionCode.Equals("HUG") || y.companyDivisionCode.Equals("HUK") || y.companyDivisionCode.Equals("HUS"));
            }
            else if (companyName == "Lund")
            {
                if (string.IsNullOrWhiteSpace(filter))
                    AppZoneOfferings = appOfferings.Where(x => x.companyDivisionCode.Equals("LKP"));
                else
                    AppZoneOfferings = appOfferings.Where(x => x.ticketCode.ToLower().Contains(filter.ToLower()) || x.description.ToLower().Contains(filter.ToLower())).Where(y => y.companyDivisionCode.Equals("LKP"));
            }
            else if (string.IsNullOrWhiteSpace(filter) && (string.IsNullOrWhiteSpace(companyName) || companyName.Equals("Alla")))
            {
                    AppZoneOfferings = appOfferings;
            }
            else if (!string.IsNullOrWhiteSpace(filter) && (string.IsNullOrWhiteSpace(companyName) || companyName.Equals("Alla")))
            {
                    AppZoneOfferings = appOfferings.Where(x => x.ticketCode.ToLower().Contains(filter.ToLower()) || x.description.ToLower().Contains(filter.ToLower()));
            }
            else if (string.IsNullOrWhiteSpace(filter) && !string.IsNullOrWhiteSpace(companyName) && !companyName.Equals("Alla"))
            {
                AppZoneOfferings= appOfferings;
            }
            else
            {
			// This is only reached when filter is not blank, so filter.ToLower is never called on
			// null here or in the other text branches.
			AppZoneOfferings= appOfferings.Where(x => x.ticketCode.ToLower().Contains(filter.ToLower()) || x.description.ToLower().Contains(filter.ToLower()));
            }
            PopulateZoneList(AppZoneOfferings);
        }

        private void PopulateZoneList(IEnumerable<AppOffering> offerings)
        {
            // Clear raises one reset notification, followed by one add notification per offering.
            ZonesList.Clear();
            foreach (AppOffering p in offerings)
                ZonesList.Add(p);
        }

        
        public void filterCompany(List<AppOffering> ticketOfferings, string companyName)
        {
            // ToList makes a new list, so the permit entries added below do not change the
            // caller's ticketOfferings.
            longTermTicketOfferings = ticketOfferings.Where(t => t.restriction.Equals(Restriction.NONE) || t.restriction.Equals(Restriction.REQUIRES_UTILITY_PERMIT) || t.restriction.Equals(Restriction.WARN)).ToList();

            // Find all unique permits and add to all tickets 
            foreach(AppOffering ticket in ticketOfferings)
            {
                // The ContainsKey check keeps Dictionary.Add from throwing on a repeated
                // description, so each division gets at most one permit entry.
                if (ticket.restriction.Equals(Restriction.IS_PERMIT) && !uniqueCompanyCodesForPermits.ContainsKey(ticket.companyDivisionDescription))
                {
                    uniqueCompanyCodesForPermits.Add(ticket.companyDivisionDescription, ticket);
                }
            }

            foreach (AppOffering t in uniqueCompanyCodesForPermits.Values)
            {
                AppOffering newOffering;
                // Enköpings kommun gets a localized description, while every other division gets
                // the fixed text. The price is copied from the stored permit offering in both
                // cases.
                if(t.companyDivisionDescription.Equals("Enköpings kommun")){
                    newOffering = new AppOffering("Tillstånd", Localization.parkingPermitENK, t.priceInCents);
                }
                else {
                    newOffering = new AppOffering("Tillstånd", "Boendeparkeringstillstånd", t.priceInCents);
                }
                // The division fields are copied so the code-based cases and the description match
                // in the switch below also pick up this entry.
                newOffering.companyDivisionDescription = t.companyDivisionDescription;
                newOffering.companyDivisionCode = t.companyDivisionCode;
                longTermTicketOfferings.Add(newOffering);
            }


            // Each named case joins its division-code groups in a fixed order. Offerings whose
            // code is in no group are dropped.
            switch(companyName)
            {
                case "Malmö":
                    // For Malmö the result is the MMO offerings, then PM, MKB, MKBK and MKBS in
                    // that order.
                    List<AppOffering> MMO = longTermTicketOfferings.Where(y => y.companyDivisionCode.Equals("MMO")).ToList();
                    List<AppOffering> PM = longTermTicketOfferings.Where(y => y.companyDivisionCode.Equals("PM")).ToList();
                    List<AppOffering> MKB = longTermTicketOfferings.Where(y => y.companyDivisionCode.Equals("MKB")).ToList();
                    List<AppOffering> MKBK = longTermTicketOfferings.Where(y => y.companyDivisionCode.Equals("MKBK")).ToList();
                    List<AppOffering> MKBS = longTermTicketOfferings.Where(y => y.companyDivisionCode.Equals("MKBS")).ToList();

                    MMO.AddRange(PM);
                    MMO.AddRange(MKB);
                    MMO.AddRange(MKBK);
                    MMO.AddRange(MKBS);

                    longTermTicketOfferings = MMO;
                    break;

                case "Kalmar":
                    List<AppOffering> KAL = longTermTicketOfferings.Where(y => y.companyDivisionCode.Equals("KAL")).ToList();
                    List<AppOffering> KALBO = longTermTicketOfferings.Where(y => y.companyDivisionCode.Equals("KALBO")).ToList();

                    KAL.AddRange(KALBO);

                    longTermTicketOfferings = KAL;
                    break;

                case "Linköping":
                    List<AppOffering> LID = longTermTicketOfferings.Where(y => y.companyDivisionCode.Equals("DUK")).ToList();
                    List<AppOffering> LIN = longTermTicketOfferings.Where(y => y.companyDivisionCode.Equals("LIN")).ToList();
                    List<AppOffering> LINSTA = longTermTicketOfferings.Where(y => y.companyDivisionCode.Equals("LINSTA")).ToList();

                    LID.AddRange(LIN);
                    LID.AddRange(LINSTA);

                    longTermTicketOfferings = LID;
                    break;

                case "Huddinge":
                    List<AppOffering> HUG = longTermTicketOfferings.Where(y => y.companyDivisionCode.Equals("HUG")).ToList();
                    List<AppOffering> HUK = longTermTicketOfferings.Where(y => y.companyDivisionCode.Equals("HUK")).ToList();
                    List<AppOffering> HUS = longTermTicketOfferings.Where(y => y.companyDivisionCode.Equals("HUS")).ToList();

                    HUG.AddRange(HUK);
                    HUG.AddRange(HUS);

                    longTermTicketOfferings = HUG;
                    break;

                case "Lund":
                    List<AppOffering> LKP = longTermTicketOfferings.Where(y => y.companyDivisionCode.Equals("LKP")).ToList();

                    longTermTicketOfferings = LKP;
                    break;

                default:
                    // Localization.All or an empty name keeps every offering. Any other name keeps
                    // only offerings whose companyDivisionDescription equals it exactly.
                    if (!companyName.Equals(Localization.All) && !companyName.Equals(string.Empty))
                    {
                        List<AppOffering> selectedCompany =
                               longTermTicketOfferings.Where(y => y.companyDivisionDescription.Equals(companyName)).ToList();

                        longTermTicketOfferings = selectedCompany;
                    }
                    break;
            }
            // OrderBy is a stable sort, so offerings with the same ticketCode keep the group order
            // built above, for example an MMO entry stays before a PM entry with the same code.
            longTermTicketOfferings = longTermTicketOfferings.OrderBy(x => x.ticketCode).ToList();
            PopulateZoneList(longTermTicketOfferings);
        }
    }
}
