/*
 * Base payload for app requests to the server, carrying request id, device identity, user,
 * platform and app version fields. AppTicketRequest extends it, and checkForUserId sends one with
 * every field unset.
 */
using System;
namespace DorneNor.Shared
{
    public class AppRequest
    {
        public String requestId { get; set; }
        public String deviceId { get; set; }
        public String deviceKey { get; set; }
        //Optional
        public String msisdn { get; set; }

        public string userId { get; set; }
        public String platform { get; set; }

        public string osVersion { get; set; }
        public String appVersionNumber { get; set; }
        public String appBuildNumber { get; set; }

        public AppRequest() { }

    }
}
