/*
 * Builds a settings page with its own header row and a centered notice, and connects its buttons
 * to navigation and an external account page. The constructor assembles the whole view tree once:
 * a white header row sits above a scrollable white content card, all inside a page stack with the
 * background color. The back handler pops to the navigation root and blocks repeated taps through
 * a static flag shared with LongTimeParkingView. RemoveSavedCars asks for confirmation, then
 * clears the stored car data and resets the registration label on StartParkingView, logging the
 * choice either way.
 */
using System;
using DorneNor.Shared.Standard;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public class LongTimeSettingsView : BaseView
    {
        private ButtonAppCompat backButton;
        private ButtonAppCompat emptyButton;
        private Image zalreroLogo;
        private StackLayout menuStack;
        private ButtonAppCompat myZalreroButton;

        public LongTimeSettingsView()
        {
            // The page draws its own header row in place of the navigation bar, so the system bar
            // is hidden.
            NavigationPage.SetHasNavigationBar(this, false);

            menuStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White.ToFormsColor(),
                HeightRequest = 50,
                Spacing = 0
            };

            backButton = new ButtonAppCompat(18)
            {
                Image = new FileImageSource
                {
                    File = "ic_arrow_back_black_24dp.png"
                },
                HeightRequest = 50,
                WidthRequest = 50,
                BackgroundColor = Xamarin.Forms.Color.Transparent
            };
            backButton.Clicked += OnBackButtonClicked;

            zalreroLogo = new Image
            {
                Source = new FileImageSource {File = "zalrero_logo.png"},
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            // This button has no image or handler; it takes 50 units on the right so that the
            // logo, which expands in the middle, stays centered between it and the 50-unit back
            // button.
            emptyButton = new ButtonAppCompat(18)
            {
                HeightRequest = 50,
                WidthRequest = 50,
                BackgroundColor = Xamarin.Forms.Color.Transparent
            };

            FontAwesomeIcon gear = new FontAwesomeIcon(FontAwesomeIcon.Icon.Gear)
            {
                FontSize = 50,
                TextColor = Color.Black.ToFormsColor(),
                HorizontalOptions = LayoutOptions.Center
            };

            FixedSizeLabel visaNotification = new FixedSizeLabel(18)
            {
                Text = Localization.VisaNotificationLabel,
                TextColor = Color.Black.ToFormsColor(),
                HorizontalOptions = LayoutOptions.Center
            };            
            
            myZalreroButton = new ButtonAppCompat(14)
            {
                Text = Localization.myZalreroButton,
                TextColor = Color.White.ToFormsColor(),
                HeightRequest = 40,
                BackgroundColor = Color.StartParkingButton.ToFormsColor(),
                CornerRadius = 20
            };
            myZalreroButton.Clicked += myZalreroButtonClicked;

            menuStack.Children.Add(backButton);
            menuStack.Children.Add(zalreroLogo);
            menuStack.Children.Add(emptyButton);
			
			// CenterAndExpand keeps the icon, notice and button vertically centered in the card
			// when the content is shorter than the screen.
			StackLayout centerStack = new StackLayout(){VerticalOptions=LayoutOptions.CenterAndExpand };
			centerStack.Children.Add(gear);
			centerStack.Children.Add(visaNotification);
			centerStack.Children.Add(myZalreroButton);

			var coreStack = new StackLayout(){Orientation=StackOrientation.Vertical, VerticalOptions=LayoutOptions.FillAndExpand, HorizontalOptions=LayoutOptions.FillAndExpand, BackgroundColor=Color.White.ToFormsColor()
                , Spacing=10, Padding=10, Margin=10};
			coreStack.Children.Add(centerStack);
			
			StackLayout pageStack = new StackLayout {BackgroundColor = Color.Background.ToFormsColor(), Spacing=0};
			pageStack.Children.Add(menuStack);
			// Only the card is wrapped in a ScrollView, so the content can scroll on small screens
			// while the header row stays fixed above it.
			pageStack.Children.Add(new ScrollView(){VerticalOptions=LayoutOptions.FillAndExpand, Content=coreStack});
			
			// The page view is logged once each time the page is constructed, not each time it
			// appears.
			GoogleAnalyticsServiceConnect.TrackAppPage("Long Time Settings View");
            Content = pageStack;
        }

        /// <summary>
        /// Opens the external account page in the system browser, the same address the card button
        /// in SelectPaymentPopup opens.
        /// </summary>
        private void myZalreroButtonClicked(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("https://account.parking.example/"));
        }

        private async void RemoveSavedCars(object sender, EventArgs e)
        {
            GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.RemoveCarsButtonPress,
                "Remove cars button pressed");
            // DisplayAlert returns true for the yes button and false for the no button.
            var result = await DisplayAlert(Localization.removeCarTitle, Localization.removeCarMessage,
                Localization.yes, Localization.no);
            if (result)
            {
                // Both stored values are emptied, so the saved cars and the long-term registration
                // are forgotten. The label on StartParkingView is reached through a static field,
                // so it is set directly to the placeholder text.
                Settings.Cars = String.Empty;
                Settings.RegistrationNbrLong = String.Empty;
                StartParkingView.registrationNbrLabel.Text = @"...";
                GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.RemoveCarsButtonAction,
                    "Remove cars button yes pressed");
            }
            else
            {
                GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.RemoveCarsButtonAction,
                    "Remove cars button no pressed");
            }
        }

        private async void OnBackButtonClicked(object sender, EventArgs e)
        {
            // lockedClick is static and shared with LongTimeParkingView. While one pop is in
            // progress, further back taps are ignored instead of starting a second PopToRootAsync.
            if (!LongTimeParkingView.lockedClick)
            {
                LongTimeParkingView.lockedClick = true;
                // Popping to the root, rather than one page back, also removes any other pages
                // stacked above the root.
                await Navigation.PopToRootAsync();
                LongTimeParkingView.lockedClick = false;
            }
        }
    }
}
