/*
 * Two requests that each name a permit by its id: update and cancel.
 */
namespace DorneNor.Shared
{
    public class AppSubscriptionUpdateRequest : AppRequest
    {
        public string permitId { get; set; }
    }
    public class AppSubscriptionCancelRequest : AppRequest
    {
        public string permitId { get; set; }
    }
}
