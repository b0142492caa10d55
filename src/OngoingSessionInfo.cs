/*
 * Describes one ongoing session, parking or charging, as a data record. It holds validity times,
 * price and tax, ticket, charge-session and energy fields, plus nested enums for the session's
 * state and kind.
 */
namespace DorneNor.Shared
{
    public class OngoingSessionInfo
    {
        /// <summary>
        /// Member order fixes the numeric values: ONGOING is 0 and PENDING_STOP is 3. Reordering
        /// the members changes how numeric JSON values are read.
        /// </summary>
        public enum SessionStatus { ONGOING, FINISHED, PENDING_START, PENDING_STOP };
        public enum SessionType { SHORT_TERM_SESSION, CHARGING_SESSION };

        public long startDate { get; set; }
        public AppOffering appOffering { get; set; }
        public string mCodeNumber { get; set; }
        public int priceInCents { get; set; }
        public int taxInCents { get; set; }
        public long validFrom { get; set; }
        public long validUntil { get; set; }
        public string ticketCode { get; set; }
        public string ticketDescription { get; set; }
        public string chargeSessionId { get; set; }
        public string kWhConsumed { get; set; }
        public string registrationNumber { get; set; }
        public SessionStatus sessionStatus { get; set; }
        public SessionType sessionType { get; set; }
    }
}
