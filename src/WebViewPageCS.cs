/*
 * Shows a full-screen page with a header row of back button, logo and share button above a
 * CustomWebView pointed at the given path. The same fullPath feeds both the web view's Uri and the
 * share sheet, which offers it as a file. The back button pops a modal, so the page is meant to be
 * pushed with PushModalAsync.
 */
using System;
using System.Net.Http;
using DorneNor.Shared.Standard;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using WebView = Xamarin.Forms.WebView;

namespace DorneNor.Shared
{
    public class WebViewPageCS : ContentPage
    {
        StackLayout tabBarStack;
        ButtonAppCompat backButton;
        ButtonAppCompat shareButton;
        Image zalreroLogo;

        public WebViewPageCS(string fullPath)
        {
            //iOS safeArea instead of hacks
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            // The built-in navigation bar is hidden so that only the custom header row shows at
            // the top.
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

            tabBarStack = new StackLayout {  VerticalOptions = LayoutOptions.Start, Orientation = StackOrientation.Horizontal };
            tabBarStack.BackgroundColor = Color.White.ToFormsColor();
            tabBarStack.HeightRequest = 50;
            tabBarStack.Spacing = 0;

            // Single.Parse("18") yields the float 18 that the ButtonAppCompat constructor takes.
            backButton = new ButtonAppCompat(System.Single.Parse("18"))
            {
                ImageSource = new FileImageSource { File = "ic_arrow_back_black_24dp.png" },
                HeightRequest = 50,
                WidthRequest = 50,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
            };

            backButton.Clicked += OnBackButtonClicked;

            // CenterAndExpand lets the logo take the leftover width between the two 50-wide
            // buttons, which centres it in the header.
            zalreroLogo = new Image
            {
                Source = new FileImageSource { File = "zalrero_logo.png" },
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            shareButton = new ButtonAppCompat(System.Single.Parse("18"))
            {
                ImageSource = new FileImageSource { File = "shareIcon.png" },
                HeightRequest = 50,
                WidthRequest = 50,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
            };

            shareButton.Clicked += async (s, e) =>
            {
                // Shares the path as a local file, so fullPath has to name a file on the device
                // rather than a web address.
                await Xamarin.Essentials.Share.RequestAsync(new ShareFileRequest
                {
                    Title = "Title",
                    File = new ShareFile(fullPath)
                });
            };

            tabBarStack.Children.Add(backButton);
            tabBarStack.Children.Add(zalreroLogo);
            tabBarStack.Children.Add(shareButton);

            this.Padding = new Thickness(0, 0, 0, 0);
            var mainStack = new StackLayout();
            mainStack.Children.Add(tabBarStack);
            // Only the custom Uri property is set here; the base WebView's Source stays unset.
            mainStack.Children.Add(new CustomWebView { Uri= fullPath, HorizontalOptions= LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand});

            Content = mainStack;
        }

        async void OnBackButtonClicked(object sender, EventArgs e)
        {   
            await Navigation.PopModalAsync();
        }
    }

    public class CustomWebView : WebView
    {
        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        /// <summary>
        /// Backing store for Uri, defaulting to null; going through a bindable property means
        /// changes raise property-changed notifications.
        /// </summary>
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(propertyName: "Uri",
                returnType: typeof(string),
                declaringType: typeof(CustomWebView),
                defaultValue: default(string));

        internal void Cleanup()
        {
        }
    }
}
