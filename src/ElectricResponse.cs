/*
 * Response shapes for charger lookups: one pairs an error code with a list of charger details, the
 * other with a single outlet's details. Both constructors store their arguments as given, so the
 * details can be null alongside an error code.
 */
using System.Collections.Generic;

namespace DorneNor.Shared
{
    public class AppGetChargerDetailsResponse
    {
        public enum ChargerDetailsError
        {
            NO_CHARGER_DETAILS_FOUND,
            NO_OFFERING_FOR_SITE_ID_FOUND
        }

        public ChargerDetailsError chargerDetailsError { get; set; }

        public List<AppChargerDetails> chargerDetails { get; set; }

        public AppGetChargerDetailsResponse(ChargerDetailsError chargerDetailsError,
                                            List<AppChargerDetails> chargerDetails)
        {
            this.chargerDetailsError = chargerDetailsError;
            this.chargerDetails = chargerDetails;
        }
    }

    public class AppGetOutletDetailsResponse
    {
        /// <summary>
        /// Declared apart from the enum above with the same members, so the two are distinct types.
        /// Their values do not convert into each other without a cast.
        /// </summary>
        public enum ChargerDetailsError
        {
            NO_CHARGER_DETAILS_FOUND,
            NO_OFFERING_FOR_SITE_ID_FOUND
        }

        public ChargerDetailsError chargerDetailsError { get; set; }

        public AppChargerDetails chargerDetails { get; set; }

        public AppGetOutletDetailsResponse(ChargerDetailsError chargerDetailsError,
                                            AppChargerDetails chargerDetails)
        {
            this.chargerDetailsError = chargerDetailsError;
            this.chargerDetails = chargerDetails;
        }
    }
}
