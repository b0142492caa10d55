/*
 * Adds charger identifiers and a nested charger-details object, created empty for each instance,
 * to the ticket request that GetChargeSession sends.
 */
using Newtonsoft.Json;

namespace DorneNor.Shared
{
    public class AppChargeSessionRequest : AppTicketRequest
    {
        public string type { get; set; }
        public string chargerNumber { get; set; }
        public string stationName { get; set; }
        public string chargerId { get; set; }
        public AppChargerDetails appChargerDetails = new AppChargerDetails();
    }
}
