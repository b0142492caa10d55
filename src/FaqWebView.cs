/*
 * Shows a full-height web view of a fixed FAQ address under a custom header row that holds a back
 * button, a logo, a transparent placeholder button and an activity indicator. The constructor
 * builds everything synchronously, resets the shared static lock flags and sets
 * Settings.shouldStartTimer to true. The back button pops the modal stack, so the page is meant to
 * be shown modally.
 */
using System;
using DorneNor.Shared.Standard;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace DorneNor.Shared
{
    public class FaqWebView : ContentPage
    {
        App app;

        /// <summary>
        /// Static, so all instances share them; each constructor resets both to false.
        /// </summary>
        public static bool lockButtons;
        public static bool lockMenuButtons;

        StackLayout menuStack;
        ButtonAppCompat backButton;
        Image zalreroLogo;
        /// <summary>
        /// Static, so every instance's show and hide helpers act on the button created most
        /// recently; the constructor must assign it before either helper is called.
        /// </summary>
        static ButtonAppCompat emptyButton;
        private ActivityIndicator activityIndicator = new ActivityIndicator
        {
            Color = Color.StartParkingButton.ToFormsColor(),
            HeightRequest = 50,
            WidthRequest = 50,
            IsVisible = false
        };

        /// <summary>
        /// The indicator and the placeholder button swap visibility in the last slot of the header.
        /// </summary>
        private void activateActivityIndicator()
        {
            activityIndicator.IsRunning = true;
            activityIndicator.IsVisible = true;
            emptyButton.IsVisible = false;
        }

        private void stopActivityIndicator()
        {
            activityIndicator.IsRunning = false;
            activityIndicator.IsVisible = false;
            emptyButton.IsVisible = true;
        }

        public FaqWebView(App app = null)
        {
            this.app = app;

            // Hides the system navigation bar because the page draws its own header row.
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            lockButtons = false;
            lockMenuButtons = false;
            Settings.shouldStartTimer = true;
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                On<iOS>().SetUseSafeArea(true);
            }

            menuStack = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White.ToFormsColor(),
                HeightRequest = 50,
                Spacing = 0
            };
            backButton = new ButtonAppCompat(18)
            {
                Image = new FileImageSource()
                {
                    File = "ic_arrow_back_black_24dp.png"
                },
                HeightRequest = 50,
                WidthRequest = 50,
                BackgroundColor = Xamarin.Forms.Color.Transparent
            };
            backButton.Clicked += BackButtonClicked;
            zalreroLogo = new Image()
            {
                Source = new FileImageSource()
                {
                    File = "zalrero_logo.png",
                },
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            // Transparent, with no image and the same 50 width as the back button, so the
            // CenterAndExpand logo stays centred between the two.
            emptyButton = new ButtonAppCompat(18)
            {
                HeightRequest = 50,
                WidthRequest = 50,
                BackgroundColor = Xamarin.Forms.Color.Transparent
            };

            menuStack.Children.Add(backButton);
            menuStack.Children.Add(zalreroLogo);
            menuStack.Children.Add(emptyButton);
            menuStack.Children.Add(activityIndicator);
            // Shown while the page is built, but the web view load is not awaited, so the
            // stopActivityIndicator call at the end hides it again before the constructor returns.
            activateActivityIndicator();

            WebView lastItemWebView = new WebView
            {
                Source = new UrlWebViewSource
                {
                    Url = "https://parking-app.example/app/faq",
                },
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Device.OnPlatform gives a top padding of 20 on iOS and 0 on Android and Windows
            // Phone; the sides get 10 and the bottom gets 5.
            Padding = new Thickness(10, Device.OnPlatform(20, 0, 0), 10, 5);
            Content = new StackLayout
            {
                Children =
                {
                    menuStack,
                    lastItemWebView
                }
            };
            stopActivityIndicator();
        }

        void BackButtonClicked(object sender, EventArgs e)
        {
            this.Navigation.PopModalAsync();
        }
    }
}
