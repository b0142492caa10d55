/*
 * Request payload for confirming a device, adding a registration code and a company code to
 * AppRequest.
 */
using DorneNor.Shared;
using DorneNor.Shared.Standard;
using Newtonsoft.Json;

namespace DorneNor.Shared {
    public class ConfirmDeviceRequest : AppRequest {

        public string registrationCode { get; set; }
        public string companyCode { get; set; }
        public ConfirmDeviceRequest() {

        }
    }
}
