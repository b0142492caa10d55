/*
 * Declares the charging calls: looking up chargers and outlets, polling outlet, charger and
 * session status, and starting or stopping a charge session.
 */
using System.Threading.Tasks;

namespace DorneNor.Shared
{
    /// <summary>
    /// The charging calls of the backend (ChargingService).
    /// </summary>
    public interface IChargingService
    {
        Task<AppGetChargerDetailsResponse> SearchForOutletNumbers(string outletId);

        Task<AppGetOutletDetailsResponse> GetOutletStatus(string outletId, string providerCode);

        Task<AppGetChargerDetailsResponse> GetChargerStatus(string siteId, string merchantCode);

        Task<PurchaseAppChargeSessionResponse> StopChargeSession(string chargeSessionId);

        Task<AppOngoingSessionStatusResponse> GetChargeSessionStatus(string chargeSessionId);

        /// <summary>
        /// Starts a session from the ticket data and the chosen charger's details.
        /// </summary>
        Task<PurchaseAppChargeSessionResponse> GetChargeSession(TicketData ticketData, AppChargerDetails appChargerDetails);
    }
}
