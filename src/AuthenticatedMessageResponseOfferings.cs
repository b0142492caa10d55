/*
 * Pairs a request id with a list of offerings; requestId is private, so only the list is reachable
 * from outside.
 */
using Newtonsoft.Json;
using Android.Runtime;
using System.Collections.Generic;

namespace DorneNor.Shared
{
    public class AuthenticatedMessageResponseOfferings
    {

        private string requestId { get; set; }
        public List<AppOffering> appOfferings { get; set; }

    }
}
