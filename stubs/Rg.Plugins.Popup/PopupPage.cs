// Working replacement for Rg.Plugins.Popup's PopupPage: a ContentPage shown above the current page
// while it is on PopupNavigation.Instance.PopupStack.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        // The library asks this on a tap around the popup (true closes it); the phone has no such tap.
        protected virtual bool OnBackgroundClicked()
        {
            return true;
        }

        // Not handled: the back button closes the popup (Page's own answer would pop a modal page).
        protected override bool OnBackButtonPressed()
        {
            return false;
        }
    }
}
