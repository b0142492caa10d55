/*
 * Builds a popup, shown while a vehicle charges, that offers to start parking in the zone held by
 * the view model's relatedParkingInfo. The constructor logs an analytics event, puts the zone
 * code, zone name and provider into labels, and lays out a reject button and a continue button.
 * Reject only closes the popup. Continue stores the zone in Settings, switches the app to page 0,
 * waits one second, passes the zone code to the start view and then closes the popup.
 * relatedParkingInfo must be set before construction, because the labels read it.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.XamJam.Screen;
using DorneNor.Shared.Standard;

namespace DorneNor.Shared
{
    public class ElectricViewRelatedParking : PopupPage
    {
        /// <summary>
        /// The screen size is read once, when the popup is created, and every width below is
        /// derived from that value.
        /// </summary>
        double screenWidth = CrossScreen.Current.Size.Width;
        double screenHeight = CrossScreen.Current.Size.Height;
        ElectricViewRelatedParkingModel ViewModel;
        Grid contentGrid;
        TapGestureRecognizer tap;
        public static bool lockButtons;

        public ElectricViewRelatedParking(ElectricViewRelatedParkingModel viewModel, App app)
        {
            ViewModel = viewModel;
            lockButtons = false;

            // Sent each time a popup is constructed, before any layout is built, whether or not
            // the user then acts on it.
            GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.StartRelatedParkingForElectricChargingPopup, "Start Related Parking For Electric Charging Popup");

            var mainContent = new StackLayout
            {
                Padding = 10,
                Margin = 20,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor()
            };

            var titleLabel = new FixedSizeLabel(18)
            {
                FontSize = 18,
                TextColor = Color.Black.ToFormsColor(),
                Text = Localization.StartParkingQuestion,
                HorizontalTextAlignment = TextAlignment.Center
            };

            var descriptionLabel = new FixedSizeLabel(14)
            {
                FontSize = 14,
                TextColor = Color.Black.ToFormsColor(),
                Text = Localization.RelatedParkingDescription
            };

            // Each zone label joins a localized caption, one space and a field of
            // relatedParkingInfo. A null info object throws here, inside the constructor.
            var zoneCodeLabel = new FixedSizeLabel(12)
            {
                FontSize = 12,
                TextColor = Color.Black.ToFormsColor(),
                Text = Localization.ZoneCode + " " + ViewModel.relatedParkingInfo.ticketCode
            };

            var zoneNameLabel = new FixedSizeLabel(12)
            {
                FontSize = 12,
                TextColor = Color.Black.ToFormsColor(),
                Text = Localization.ZoneName + " " + ViewModel.relatedParkingInfo.description
            };

            var providerNameLabel = new FixedSizeLabel(12)
            {
                FontSize = 12,
                TextColor = Color.Black.ToFormsColor(),
                Text = Localization.parkingProvider + " " + ViewModel.relatedParkingInfo.merchantDescription,
            };

            contentGrid = new Grid
            {
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Star }
                },
                Margin = new Thickness(10, 10, 10, 10),
                RowSpacing = 10,
                BackgroundColor = Xamarin.Forms.Color.Transparent
            };

            // 100 is taken off the screen width, and each button below gets half of the result.
            // For example, a width of 400 gives a 300-wide grid and two 150-wide buttons.
            contentGrid.WidthRequest = screenWidth - 100;

            var cancelBtn = new ButtonAppCompat(16)
            {
                TextColor = Color.White.ToFormsColor(),
                BackgroundColor = Color.DarkGrayButton.ToFormsColor(),
                Text = Localization.Reject,
                HeightRequest = 40,
                WidthRequest = (screenWidth - 100) / 2,
                CornerRadius = 20
            };

            cancelBtn.Clicked += (s, e) => 
            {
                if (lockButtons)
                {
                    return;
                }
                // The animated close is started but not awaited. Settings are left unchanged, so
                // they keep whatever zone they held before.
                PopupNavigation.Instance.PopAsync(true);
            };

            var startBtn = new ButtonAppCompat(16)
            {
                TextColor = Color.White.ToFormsColor(),
                BackgroundColor = Color.StartParkingButton.ToFormsColor(),
                Text = Localization.Continue,
                HeightRequest = 40,
                WidthRequest = (screenWidth - 100) / 2,
                CornerRadius = 20
            };

            startBtn.Clicked += async (s, e) =>
            {
                if (lockButtons)
                {
                    return;
                }
                lockButtons = true;
                // Zone and company code are written to Settings before the page change and before
                // the linking call below.
                Settings.Zone = ViewModel.relatedParkingInfo.ticketCode;
                Settings.ZoneCompanyCode = ViewModel.relatedParkingInfo.merchantCode;

                // The app first switches to page 0 and then fetches its start view. The linking
                // call on that view runs only after a one-second delay, with an empty first
                // argument and the zone's ticket code.
                app.ChangePage(0);
                var startPage = app.getStartView();
                await Task.Delay(1000);
                startPage.LinkingWithCache("", ViewModel.relatedParkingInfo.ticketCode);
                // The popup closes last, after linking. The pop is not awaited.
                PopupNavigation.Instance.PopAsync(true);
            };

            var btnLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };

            btnLayout.Children.Add(cancelBtn);
            btnLayout.Children.Add(startBtn);

            var disclaimerLabel = new FixedSizeLabel(8)
            {
                FontSize = 8,
                TextColor = Color.Black.ToFormsColor(),
                Text = Localization.RelatedParkingDisclaimer
            };

            var msgStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical
            };

            msgStackLayout.Children.Add(btnLayout);
            msgStackLayout.Children.Add(disclaimerLabel);

            var content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(10, 10, 10, 10)
            };

            var contentScroll = new ScrollView { HorizontalOptions = LayoutOptions.Center, HeightRequest = 150 };
            contentScroll.Content = contentGrid;

            // The content stacks the title, the description and the three zone lines, then the
            // button row with the disclaimer under it.
            content.Children.Add(titleLabel);
            content.Children.Add(descriptionLabel);
            content.Children.Add(zoneCodeLabel);
            content.Children.Add(zoneNameLabel);
            content.Children.Add(providerNameLabel);
            content.Children.Add(msgStackLayout);

            mainContent.Children.Add(content);

            this.Content = mainContent;

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

        }

        /// <summary>
        /// Returning true consumes the hardware back press, so the popup stays open.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// Returning false means a tap on the surrounding area does not close the popup.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }
    }
}
