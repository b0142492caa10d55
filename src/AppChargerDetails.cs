/*
 * Models a charging outlet as received from the server, with nested provider and parking-zone
 * data, and derives display values from it. The bindable getters read only the raw status,
 * plugged, type and provider fields, so they can be read in any order. Status text is compared
 * case-sensitively, while the connector type is lower-cased first. The provider getters put a
 * default logo or empty text in place of a missing provider or missing provider fields.
 * ChargingService sends instances inside start requests and also parses them out of stop replies.
 */
using Xamarin.Forms;

namespace DorneNor.Shared
{
    /// <summary>
    /// Parking zone linked to a charger and reached through AppChargerDetails.relatedParkingZone.
    /// It only carries data.
    /// </summary>
    public class RelatedParkingZone
    {
        public int autoStopSliderMinutes { get; set; }
        public string ticketCode { get; set; }
        public string description { get; set; }
        public string merchantCode { get; set; }
        public string merchantDescription { get; set; }
    }

    /// <summary>
    /// Provider contact data. The provider getters on AppChargerDetails read these fields and
    /// replace any that are missing.
    /// </summary>
    public class AppChargerProvider
    {
        public string name { get; set; }
        public string description { get; set; }
        public string logoUrl { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
    }

    public class AppChargerDetails
    {
        public string zone { get; set; }
        public string siteId { get; set; }
        public string type { get; set; }
        public string chargerNumber { get; set; }
        public string chargerId { get; set; }
        public string chargeSessionId { get; set; }
        public bool plugged { get; set; }
        public string status { get; set; }
        public string stationName { get; set; }
        public string kWhConsumed { get; set; }
        public string publicOutletId { get; set; }
        public string priceDescription { get; set; }
        public string shortPriceDescription { get; set; }
        public AppChargerProvider provider { get; set; }
        public AppOffering appOffering { get; set; }
        public RelatedParkingZone relatedParkingZone { get; set; }
        /// <summary>
        /// This is a public field, so Json.NET both serializes it and can overwrite it from
        /// incoming JSON. providerLogoUrl falls back to it.
        /// </summary>
        public string defaultLogoZalrero = "https://assets.example/img/chargingproviderlogos/default-logo.png";

        /// <summary>
        /// Picks the colour from status and plugged together. Free and unplugged gives the
        /// start-button colour, plugged while PREPARING gives blue, UNAVAILABLE gives red whatever
        /// plugged says, and everything else gives black. For example, plugged=true with status
        /// AVAILABLE matches no branch and shows black, and a null status is also black.
        /// </summary>
        public Xamarin.Forms.Color Color
        {
            get
            {
                if (!plugged && status!=null && status.Equals("AVAILABLE"))
                {
                    return DorneNor.Shared.Color.StartParkingButton.ToFormsColor();
                }
                else if (plugged && status!=null && status.Equals("PREPARING"))
                {
                    return DorneNor.Shared.Color.Blue.ToFormsColor();
                }
                else if (status!=null && status.Equals("UNAVAILABLE"))
                {
                    return DorneNor.Shared.Color.Red.ToFormsColor();
                }

                return DorneNor.Shared.Color.Black.ToFormsColor();
            }
        }

        /// <summary>
        /// Shows the ban icon for UNAVAILABLE and the chevron otherwise. It uses the same test as
        /// IsAvailable, so the icon and the availability agree.
        /// </summary>
        public string ArrowCode
        {
            get
            {
                if (status!=null && status.Equals("UNAVAILABLE"))
                {
                    return FontAwesomeIcon.Icon.BanIcon;
                }

                return FontAwesomeIcon.Icon.ChevronRight;
            }
        }

        /// <summary>
        /// Only the exact string UNAVAILABLE counts as unavailable. A null, unknown or lower-case
        /// status is treated as available.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                if (status!=null && status.Equals("UNAVAILABLE"))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Returns the zone text as it is. Nothing is looked up or translated.
        /// </summary>
        public string LocalizedName
        {
            get
            {
                return zone;
            }
        }

        /// <summary>
        /// A null provider and a null or empty logoUrl both yield defaultLogoZalrero, so a binding
        /// still gets a URL when the provider sent none.
        /// </summary>
        public string providerLogoUrl
        {
            get
            {
                if (this.provider == null)
                {
                    return this.defaultLogoZalrero; 
                }
                else if (string.IsNullOrEmpty(this.provider.logoUrl))
                {
                    return this.defaultLogoZalrero;
                }
                else
                {
                    return this.provider.logoUrl;
                }
            }
        }

        /// <summary>
        /// A missing provider gives an empty string, but a provider without a name gives a single
        /// space.
        /// </summary>
        public string providerName
        {
            get
            {
                if (this.provider == null)
                {
                    return "";
                }
                else if (string.IsNullOrEmpty(this.provider.name))
                {
                    return " ";
                }
                else
                {
                    return this.provider.name; 
                }
            }
        }

        /// <summary>
        /// Never returns null: a missing provider or an empty phone both give an empty string.
        /// </summary>
        public string providerPhoneNumber
        {
            get
            {
                if (this.provider == null)
                {
                    return "";
                }
                else if (string.IsNullOrEmpty(this.provider.phone))
                {
                    return "";
                }
                else
                {
                    return this.provider.phone; 
                }
            }
        }

        /// <summary>
        /// Follows the same rule as providerPhoneNumber: a missing provider or email gives an empty
        /// string, never null.
        /// </summary>
        public string providerEmail
        {
            get
            {
                if (this.provider == null)
                {
                    return "";
                }
                else if (string.IsNullOrEmpty(this.provider.email))
                {
                    return "";
                }
                else
                {
                    return this.provider.email; 
                }
            }
        }

        /// <summary>
        /// Lower-cases type before comparing, so CCS, ccs and Ccs all give ccs.png. type_2 shares
        /// the mennekes image. A null type or any other value gives an empty string.
        /// </summary>
        public string outletIcon
        {
            get
            {
                if (this.type == null)
                {
                    return "";
                }
                else if (this.type.ToLower() == "ccs")
                {
                    return "ccs.png";
                }
                else if (this.type.ToLower() == "chademo")
                {
                    return "chademo.png";
                }
                else if (this.type.ToLower() == "mennekes" || this.type.ToLower() == "type_2")
                {
                    return "mennekes.png";
                }
                return "";
            }
        }
    }
}
