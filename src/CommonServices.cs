/*
 * Looks up the platform's IListenToSmsRetriever through DependencyService and starts it, doing
 * nothing when none is registered.
 */
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public static class CommonServices
    {
        public static void ListenToSmsRetriever()
        {
            DependencyService.Get<IListenToSmsRetriever>()?.ListenToSmsRetriever();
        }
    }
}
