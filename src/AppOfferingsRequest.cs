/*
 * Request payload for fetching offerings, narrowed by company division, division group, product
 * type and zone, and carrying the fcmToken.
 */
using Newtonsoft.Json;
using System;

namespace DorneNor.Shared
{
    public class AppOfferingsRequest : AppRequest
    {
        public String companyDivisionCode { get; set; }
        public String companyDivisionGroupCode { get; set; }
        public String productType { get; set; }
        public String zoneCode { get; set; }
        public String fcmToken { get; set; }

        public AppOfferingsRequest()
        {

        }
    }
}
