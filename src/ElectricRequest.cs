/*
 * Request payloads for the charging service, each carrying only the identifiers one call needs.
 * These are a site id and merchant code for an offering's charger details, an outlet id and
 * provider code for one outlet's status, and an outlet id for a number search. Values are set
 * through the constructors, though the properties stay writable.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;

namespace DorneNor.Shared
{
    public class AppGetChargerDetailsRequest : AppRequest
    {
        public AppGetChargerDetailsRequest(string siteId, string merchantCode)
        {
            this.siteId = siteId;
            this.merchantCode = merchantCode;
        }

        public string siteId { set; get; }
        public string merchantCode { set; get; }
    }

    public class AppGetOutletStatusRequest : AppRequest
    {
        public AppGetOutletStatusRequest(string outletId, string providerCode)
        {
            this.outletId = outletId;
            this.providerCode = providerCode;
        }

        public string outletId { set; get; }
        public string providerCode { set; get; }
    }

    public class AppSearchForOutletNumberRequest : AppRequest
    {
        public AppSearchForOutletNumberRequest(string outletId)
        {
            this.outletId = outletId;
        }

        public string outletId { set; get; }
    }
}
