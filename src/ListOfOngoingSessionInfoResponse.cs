/*
 * Carries the ongoing sessions plus an optional result code; the second constructor builds a
 * response that holds only a code, leaving the session list empty.
 */
using System.Collections.Generic;

namespace DorneNor.Shared
{
    /// <summary>
    /// Every ongoing session of the user, one per registration number.
    /// </summary>
    public class ListOfOngoingSessionInfoResponse : AppResponse
    {
        /// <summary>
        /// Starts as an empty list, so a response built by either constructor can be iterated.
        /// </summary>
        public List<OngoingSessionInfoForAllSessions> ongoingSessions { get; set; } = new List<OngoingSessionInfoForAllSessions>();
        public InternalResultCode internalResultCode { get; set; }

        public ListOfOngoingSessionInfoResponse()
        {
        }

        public ListOfOngoingSessionInfoResponse(InternalResultCode internalResultCode)
        {
            this.internalResultCode = internalResultCode;
        }
    }
}
