/*
 * Request payload for device registration: msisdn, device id and company code.
 */
namespace DorneNor.Shared
{
    public class RegisterDeviceRequest : AppRequest
    {
        public string msisdn { get; set; }
        public string deviceId { get; set; }
        public string companyCode { get; set; }
    }
}
