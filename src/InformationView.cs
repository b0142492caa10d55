/*
 * Shows a fixed web site in a WebView and adds a toolbar Back item that steps the WebView back
 * through its own browsing history rather than closing the page.
 */
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public class InformationView : ContentPage
    {
        private WebView webView;

        public InformationView()
        {
            webView = new WebView
            {
                Source = new UrlWebViewSource { Url = "http://www.carpark-app.example/" },
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var backButton = new ToolbarItem
            {
                Command = GoBackInBrowser,
                Icon = "ic_arrow_left_white_48dp.png",
                Text = "Back",
                Priority = 0

            };

            this.ToolbarItems.Add(backButton);

            this.Content = new StackLayout
            {

                Children = {
                    webView
                }
            };
        }

        Command goBackInBrowser;
        /// <summary>
        /// The command is created on first read and cached in goBackInBrowser, so every later read
        /// returns the same instance.
        /// </summary>
        Command GoBackInBrowser =>
            goBackInBrowser ?? (goBackInBrowser = new Command(ExecuteGoBackInBrowserCommand));


        private void ExecuteGoBackInBrowserCommand()
        {
            // Moves the embedded browser back one page in its own history.
            webView.GoBack();
        }
    }
}
