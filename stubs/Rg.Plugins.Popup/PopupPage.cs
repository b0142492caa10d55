// Working replacement for Rg.Plugins.Popup's PopupPage: a ContentPage shown above the current page
// while it is on PopupNavigation.Instance.PopupStack.
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        // Returning true closes the popup when the area around it is tapped.
        protected virtual bool OnBackgroundClicked()
        {
            return true;
        }

        // Not handled: the back button closes the popup (Page's own answer would pop a modal page).
        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        // The phone calls this when the area around the popup is tapped.
        public void SendBackgroundClick()
        {
            if (OnBackgroundClicked())
            {
                PopupNavigation.Instance.Remove(this);
            }
        }
    }
}
