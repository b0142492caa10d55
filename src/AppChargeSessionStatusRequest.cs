/*
 * Names the charge session whose status GetChargeSessionStatus asks for.
 */
namespace DorneNor.Shared
{
    public class AppChargeSessionStatusRequest : AppRequest
    {
        public string chargeSessionId { get; set; }
        
    }
}
