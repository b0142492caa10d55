/*
 * Holds the data returned for an offerings query: a result code plus a list of offerings, each
 * with price, validity, zone, tariff, occupancy and distance fields. Offerings sort through
 * CompareTo. Those with a distance come first, nearest first, going by the number before the first
 * space in the distance text. Those without a distance follow, ordered by division description and
 * then by description. The occupancy text, occupancy visibility and arrow icon are not stored;
 * they are computed from other fields on each read.
 */
using System;
using System.Collections.Generic;

namespace DorneNor.Shared
{
    public class AppOfferingsResponse : AppResponse
    {
        public InternalResultCode resultCode { get; set; }
        public List<AppOffering> ticketOfferings { get; set; }
        public AppOfferingsResponse(InternalResultCode resultCode, List<AppOffering> ticketOfferings)
        {
            this.resultCode = resultCode;
            this.ticketOfferings = ticketOfferings;
        }
        /// <summary>
        /// Leaves ticketOfferings unset (null), so callers using this constructor get a result code
        /// with no offering list.
        /// </summary>
        public AppOfferingsResponse(InternalResultCode resultCode)
        {
            this.resultCode = resultCode;
        }
    }

    public class OrderableOptions
    {
        public LongTermDurationOptions longTermDurationOption;

        public long minutes;
    }
    public class AppOffering : IComparable<AppOffering>
    {
        public long validityTimeInMinutes { get; set; }
        public bool prepaidTicket { get; set; }
        public bool thirdPartyTicket { get; set; }
        public long startDate { get; set; }
        public long endDate { get; set; }
        public int priceInCents { get; set; }
        public string priceDescription
        {
            get { return _priceDescription; }
            // A null value is stored as an empty string, and every two-character backslash-n
            // sequence in the incoming text becomes a real line break, so a price text written as
            // A\nB shows on two lines.
            set { _priceDescription = (value ?? "").Replace("\\n", Environment.NewLine); }
        }
        public List<AppZone> zones;
        public long maxReserveMinutes { get; set; }
        public long maxSessionMinutes { get; set; }
        public double distanceInM { get; set; }
        public String ArrowCode
        {
            get
            {
                return FontAwesomeIcon.Icon.ChevronRight;
            }
        }
        public long maxFutureSessionMinutes { get; set; }
        public string externalSiteId { get; set; }
        public AppTariff tariff;
        public List<LongTermDurationOptions> longTermDurationOptions;

        public List<OrderableOptions> orderableOptions;

        public long occupancy { get; set; }
        public long maxOccupancy { get; set; }

        public string occupancyString
        {
            get
            {
                // Fills the localized template with the current occupancy and maxOccupancy, in
                // that order.
                return string.Format(Standard.Localization.AvailableParkings,occupancy,maxOccupancy);
            }
        }

        public bool occupancyVisible
        {
            // A maxOccupancy of zero or less hides the occupancy line, so offerings without
            // capacity figures show nothing.
            get { return maxOccupancy > 0; }
        }

        public string specificationDescription { get; set; } = "";

        public string ticketCode { get; set; } = "";
        public string description { get; set; } = "";
        public string distance { get; set; } = "";
        public string distancePrinted { get; set; } = "";
        public string companyDivisionCode { get; set; } = "";
        public string companyDivisionDescription { get; set; } = "";
        private string _priceDescription = "";
        public string productType { get; set; } = "";
        public string restriction { get; set; } = "";
        /// <summary>
        /// Defaults to 360 minutes (six hours) unless the data sets it.
        /// </summary>
        public long autoStopSliderMinutes { get; set; } = 360;

        
            

        public AppOffering()
        {
        }


        public AppOffering(string ticketCode, string description, int priceInCents)
        {
            this.ticketCode = ticketCode;
            this.description = description;
            this.priceInCents = priceInCents;
        }
        /// <summary>
        /// Negative puts this offering before the other one. Offerings with a distance always come
        /// before those without one.
        /// </summary>
        public int CompareTo(AppOffering that)
        {
            if ((this.distance == null || this.distance == "") &&
                  (that.distance == null || that.distance == ""))  // If there is no distance, sort by description instead
            {
                // Ties on division description fall through to the plain description.
                int compare = this.companyDivisionDescription.CompareTo(that.companyDivisionDescription);
                if (compare == 0)
                {
                    return this.description.CompareTo(that.description);
                }
                else
                {
                    return compare;
                }
            }
            else if (this.distance == null || this.distance == "")
            {
                // Only this one lacks a distance, so it sorts after the other one.
                return 1;
            }
            else if (that.distance == null || that.distance == "")
            {
                return -1;
            }
            else
            {
                // Only the text before the first space is parsed, using the current culture, so
                // "120 m" gives 120. With this = "120 m" and that = "300 m", d2 = 120 and d1 =
                // 300, and 120.CompareTo(300) is negative, so the nearer offering sorts first.
                double d1 = Convert.ToDouble(that.distance.Split(' ')[0]);
                double d2 = Convert.ToDouble(this.distance.Split(' ')[0]);
                return d2.CompareTo(d1);
            }
        }
    }
}
