/*
 * Shows a full-height web page with a toolbar Back button that steps the embedded browser back
 * through its history. The constructor builds the web view and the button, whose command calls
 * GoBack on that same web view.
 */
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public class MyZalreroView : ContentPage
    {
        WebView webView;

        public MyZalreroView()
        {


            webView = new WebView
            {
                Source = new UrlWebViewSource { Url = "https://my.parkingservice.example/" },
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var toolbarItem2 = new ToolbarItem
            {
                Command = GoBackInBrowser,
                Icon = "ic_arrow_left_white_48dp.png",
                Text = "Back",
                Priority = 0
            };
            ToolbarItems.Add(toolbarItem2);
            Content = new StackLayout
            {
                Children = { webView }
            };
        }

        Command goBackInBrowser;

        /// <summary>
        /// Builds the command on first read and returns the same instance on later reads.
        /// </summary>
        Command GoBackInBrowser
        {
            get { return goBackInBrowser ?? (goBackInBrowser  = new Command(ExecuteGoBackInBrowserCommand)); }
        }

        void ExecuteGoBackInBrowserCommand()
        {
            webView.GoBack();
        }

    }
}
