/*
 * Holds a charge session's status, its id and any server error text.
 */
namespace DorneNor.Shared
{
    public class AppOngoingSessionStatusResponse
    {
        public SessionStatus status { get; set; }
        public string chargeSessionId;
        public string errorMessage;
    }
}
