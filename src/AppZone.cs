/*
 * Zone with a code, a description, coordinates kept as strings and an external site id.
 */
namespace DorneNor.Shared
{
    public class AppZone
    {
        public string code { get; set; }
        public string description { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
        public string externalSiteId { get; set; }
    }
}
