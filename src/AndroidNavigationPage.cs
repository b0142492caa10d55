/*
 * Builds a navigation page that sets the Android AppCompat bar height to 1 and pushes the given
 * page as its first page.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific.AppCompat;

namespace DorneNor.Shared
{
    public class AndroidNavigationPage : Xamarin.Forms.NavigationPage
    {
        public AndroidNavigationPage(Page page)
        {
            this.On<Xamarin.Forms.PlatformConfiguration.Android>().SetBarHeight(1);
            PushAsync(page);

        }
    }
}
