/*
 * Declares the long-term calls the view models use: current tickets, permit applications,
 * cancelling a subscription, buying a ticket and changing a ticket's registration number.
 */
using System.Threading.Tasks;

namespace DorneNor.Shared
{
    /// <summary>
    /// The long-term parking calls of the backend (LongTermService).
    /// </summary>
    public interface ILongTermService
    {
        Task<TicketsHistory> GetCurrent();

        Task<AppResidentialParkingApplicationResponse> SendManualPermit(AppResidentialParkingApplicationRequest appRequest);

        Task<InternalResultCode> SendCancelSubscriptionRequest(string permitId);

        /// <summary>
        /// LongTimeAddNewViewModel passes its isRegisterRequest flag as isExpanded.
        /// </summary>
        Task<AppTicketResponse> SendTicketRequest(TicketData ticket, bool isExpanded);

        Task<AuthenticatedMessageInfoResponse> ChangeTicketRegistrationNumber(PaidParking parking, string regNumber);

        Task<AppResidentialParkingApplicationResponse> SendPermitApplicationRequest(string registrationNumber, string companyDivisionCode);
    }
}
