/*
 * Page that shows one address in a WebView under the given title, using the site string as the URL
 * without changes.
 */
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public class WebsiteView : BaseView
    {
        public WebsiteView(string site, string title)
        {
            Title = title;
            var webView = new WebView();
            webView.Source = new UrlWebViewSource()
            {
                Url = site
            };

            Content = webView;
        }
    }
}
