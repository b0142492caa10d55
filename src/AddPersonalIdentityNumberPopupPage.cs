/*
 * Builds a popup that asks for a personal identity number, checks it when Save is tapped, and
 * passes a normalised form to a payment info screen. The constructor puts a label, an entry and
 * two buttons into nested stack layouts inside a scroll view, and all validation runs in the Save
 * handler. Input is reduced to digits. Ten-digit values go through
 * Utils.PersonalNumberWithCentury, twelve-digit values get a dash after the eighth digit, and the
 * result goes to updatePersonalNumber before the popup closes itself. Invalid input shows an alert
 * and leaves the popup open.
 */
using DorneNor.Shared.Standard;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using System.Text.RegularExpressions;

namespace DorneNor.Shared
{
    public class AddPersonalIdentityNumberPopupPage : PopupPage
    {
        LongTermParkingAddNewScreen longTermParkingAddNewScreenView;

        public AddPersonalIdentityNumberPopupPage(LongTermParkingAddNewScreen view)
        {
            // Save sends the number to this screen, which is built here with a new view model.
            PaymentInfoViewModel paymentInfoViewModel = new PaymentInfoViewModel();
            PaymentInfoScreen paymentInfoScreen = new PaymentInfoScreen(paymentInfoViewModel);
            longTermParkingAddNewScreenView = view;
            GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.AddPersonalIdentityNumberPopup, "Add personal identity number popup");

            var statusLabel = new FixedSizeLabel(20)
            {
                FontSize = 18,
                TextColor = Color.Black.ToFormsColor(),
                Text = Localization.personalIdentityNumberNotEntered
            };

            // The placeholder shows the twelve-digit form, but Save also accepts ten digits and
            // drops any non-digit characters, such as a dash.
            var persNbrEntry = new FixedSizeEntry(24)
            {
                Placeholder = "YYYYMMDDNNNN",
                FontSize = 18,
                TextColor = Color.Black.ToFormsColor(),
                BackgroundColor = Color.White.ToFormsColor()
            };

            var stackLayout = new StackLayout
            {
                Margin = new Thickness(20),
                Padding = new Thickness(10),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor()
            };

            var btnSave = new ButtonAppCompat(16)
            {
                TextColor = Color.White.ToFormsColor(),
                BackgroundColor = Color.DarkGrayButton.ToFormsColor(),
                Text = Localization.Save,
                HeightRequest = 40,
                WidthRequest = 115,
                CornerRadius = 20
            };

            var btnClose = new ButtonAppCompat(16)
            {
                TextColor = Color.White.ToFormsColor(),
                BackgroundColor = Color.DarkGrayButton.ToFormsColor(),
                Text = Localization.close,
                HeightRequest = 40,
                WidthRequest = 115,
                CornerRadius = 20
            };

            btnSave.Clicked += (s, e) =>
            {
                // Null text means nothing has been typed, and with the entry visible that case
                // also ends in the error alert.
                string persNbrInput = "";
                if (persNbrEntry.Text != null)
                {
                    // Remove all characters except numbers.
                    persNbrInput = Regex.Replace(persNbrEntry.Text, "[^0-9]+", "");
                    // Only 10 or 12 digits pass. An empty entry (length 0), 11 digits, or 13 or
                    // more digits shows the alert and keeps the popup open.
                    if (persNbrInput.Length < 10 || persNbrInput.Length == 11 || persNbrInput.Length > 12)
                    {
                        showPersonalNumberError();
                        return;
                    }
                    if (persNbrInput.Length == 10)
                    {
                        // The ten-digit value is replaced by the result of
                        // Utils.PersonalNumberWithCentury, and the dash step below runs only if
                        // that result has 12 characters.
                        persNbrInput = Utils.PersonalNumberWithCentury(persNbrInput);
                    }
                    if (persNbrInput.Length == 12)
                    {
                        // Example: typing "20000101 1234" strips to "200001011234", which becomes
                        // "20000101-1234", with eight digits, a dash and four digits.
                        persNbrInput = persNbrInput.Substring(0, 8) + "-" + persNbrInput.Substring(8, 4);
                    }
                    paymentInfoScreen.updatePersonalNumber(persNbrInput);
                    // PopAsync is not awaited, so the handler returns while the popup animates
                    // closed.
                    PopupNavigation.Instance.PopAsync(true);
                }
                else if (persNbrEntry.IsVisible)
                {
                    showPersonalNumberError();
                }
            };

            btnClose.Clicked += (s, e) =>
            {
                PopupNavigation.Instance.PopAsync(true);
            };

            var stackButtonLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    btnClose,
                    btnSave
                }
            };

            var stackPopupLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Padding = 10,
                Children =
                {
                   statusLabel,
                   persNbrEntry,
                   stackButtonLayout
                }

            };

            var scrollPopup = new ScrollView
            {
                HorizontalOptions = LayoutOptions.Center,
                Content = stackPopupLayout
            };

            stackLayout.Children.Add(scrollPopup);

            Content = stackLayout;
        }

        /// <summary>
        /// This is async void so click handlers can call it without awaiting, and the caller has
        /// already returned before the user dismisses the alert.
        /// </summary>
        async void showPersonalNumberError()
        {
            await DisplayAlert(Localization.invalidPersonnummerTitle, Localization.invalidPersonnummerText, "OK");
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
        /// Together with OnBackgroundClicked returning false, the user can only leave the popup
        /// through Close or a valid Save.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Return true if you don't want to close this popup page when a back button is pressed
            return true;
        }

        protected override bool OnBackgroundClicked()
        {
            // Return false if you don't want to close this popup page when the background is clicked
            return false;
        }
    }
}
