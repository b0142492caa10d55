/*
 * Builds a modal popup that takes a 12-digit personal identity number, checks it locally and then
 * through the view model, and on success asks the model to save the payment method. The
 * constructor creates every control and wires its handlers, so the entry, error label and buttons
 * live as captured locals rather than fields. On the create-account button, input passes a length
 * check, a digits-only check and then the model's asynchronous validatePersonnummer; only a true
 * result leads to SavePaymentMethod followed by ConfirmClick. The shared activity indicator is
 * shown while that work runs. The close and question buttons only forward to the model's
 * CloseClick and PaymentOptionsClick.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.XamJam.Screen;
using DorneNor.Shared.Standard;
using System.Text.RegularExpressions;

namespace DorneNor.Shared
{
    public class PaymentPopUpView : PopupPage
    {
        public PaymentInfoViewModel PaymentInfoModel { get; set; }
        PaymentPopUpViewModel Model;
        /// <summary>
        /// Kept as a field so the click handler and both indicator helpers act on one control; it
        /// stays hidden until a check gets past the length test.
        /// </summary>
        ActivityIndicator activityIndicator = new ActivityIndicator
        {
            Color = Color.StartParkingButton.ToFormsColor(),
            HeightRequest = 50,
            WidthRequest = 50,
            IsVisible = false
        };

        public PaymentPopUpView(PaymentPopUpViewModel model)
        {
            Model = model;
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
                TextColor = Color.Black.ToFormsColor(),
                Text = Localization.CreateAccountTitle,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };

            var descriptionLabel = new FixedSizeLabel(18)
            {
                TextColor = Color.Black.ToFormsColor(),
                Text = Localization.CreateAccountDescription,
                FontSize = 16,
            };

            // The telephone keyboard eases digit entry but does not restrict what is typed, so the
            // handler still checks for digits. The width is half the reported screen width less
            // 20; for example, 400 gives 180.
            var personNbrEntry = new Entry
            {
                Placeholder = "YYYYMMDDXXXX",
                FontSize = 18,
                BackgroundColor = Color.White.ToFormsColor(),
                TextColor = Color.Black.ToFormsColor(),
                Keyboard = Keyboard.Telephone,
                WidthRequest = CrossScreen.Current.Size.Width / 2 - 20
            };


            var personControlButton = new ButtonAppCompat(16)
            {
                TextColor = Color.White.ToFormsColor(),
                BackgroundColor = Color.DarkGrayButton.ToFormsColor(),
                Text = Localization.CreateAccountButtonTitle,
                HeightRequest = 40,
                WidthRequest = 240,
                CornerRadius = 20
            };

            // Starts empty; the handler writes the combined invalid-number message here and clears
            // it once a new entry passes the length test.
            var errorMessageLabel = new FixedSizeLabel(16)
            {
                TextColor = Color.Red.ToFormsColor(),
                FontSize = 12,
                Text = "",
                FontAttributes = FontAttributes.Italic,
                Margin = new Thickness(0, 5, 0, 5)
            };


            personControlButton.Clicked += async (s, e) =>
            {
                // This check rejects null, empty or any length other than 12 before the indicator
                // starts, so there is nothing to stop on this path. A 10-character entry such as
                // 8501011234 stops here.
                if (string.IsNullOrEmpty(personNbrEntry.Text)
                    || personNbrEntry.Text.Length != 12)
                {
                    errorMessageLabel.Text = Localization.invalidPersonnummerTitle + ". " + Localization.invalidPersonnummerText;
                    return;
                }

                activateActivityIndicator();
                string numbersOnly = "";
                errorMessageLabel.Text = "";
                //Filtera bort allt från personnumret förutom siffror
                numbersOnly = Regex.Replace(personNbrEntry.Text, "[^0-9]+", String.Empty);
                // Stripping every non-digit and comparing lengths catches any other character
                // among the 12. For example, 19850101-123 leaves 11 digits, and 11 differs from
                // 12, so the handler hides the indicator and returns. Only exactly 12 digits reach
                // the model.
                if (personNbrEntry.Text.Length != numbersOnly.Length)
                {
                    // Non-numeric
                    errorMessageLabel.Text = Localization.invalidPersonnummerTitle + ". " + Localization.invalidPersonnummerText;
                    stopActivityIndicator();
                    return;
                }

                // Here numbersOnly equals the entry text, because the previous check ensures no
                // character was removed.
                var checkPersonnummerValidation = await Model.validatePersonnummer(numbersOnly);

                if (checkPersonnummerValidation)
                {
                    // ConfirmClick is skipped if SavePaymentMethod throws. The exception message
                    // is shown in an alert instead of leaving the async void handler.
                    try
                    {
                        await Model.SavePaymentMethod();
                        Model.ConfirmClick();
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert(Localization.errorTitle, ex.Message, "OK");
                    }
                }
                else
                {
                    errorMessageLabel.Text = Localization.invalidPersonnummerTitle + ". " + Localization.invalidPersonnummerText;
                }

                // Reached after a saved method, a caught save failure or a rejected number, so the
                // indicator is hidden in each of those outcomes.
                stopActivityIndicator();
            };

            var closeButton = new ButtonAppCompat(12)
            {
                TextColor = Color.Black.ToFormsColor(),
                BackgroundColor = Color.Transparent.ToFormsColor(),
                Text = Localization.CreateAccounCloseButtonTitle,
                HeightRequest = 40,
                WidthRequest = 120,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold
            };

            closeButton.Clicked += (s, e) =>
            {
                Model.CloseClick();
            };
            var questionLabel = new FixedSizeLabel(16)
            {
                TextColor = Color.LightGray.ToFormsColor(),
                Text = Localization.CreateAccountQuestionText,
                FontSize = 12,
                FontAttributes = FontAttributes.Italic,
                HeightRequest = 40,
                VerticalTextAlignment = TextAlignment.Center
            };

            var questionButton = new ButtonAppCompat(14)
            {
                TextColor = Color.Black.ToFormsColor(),
                BackgroundColor = Color.Transparent.ToFormsColor(),
                Text = Localization.CreateAccountQuestionButtonTitle,
                HeightRequest = 40,
                FontSize = 12,
                CornerRadius = 20
            };

            questionButton.Clicked += (s, e) =>
            {
                Model.PaymentOptionsClick();
            };



            // Two equal star columns put the question text in the left half and its button in the
            // right half.
            var questionStackLayout = new Grid
            {
                HeightRequest = 40,
                Padding = 0.0,
                RowSpacing = 0,
                ColumnSpacing = 1,
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            questionStackLayout.Children.Add(questionLabel, 0, 1);
            questionStackLayout.Children.Add(questionButton, 1, 1);

            var contentScroll = new ScrollView { HorizontalOptions = LayoutOptions.Center };

            var content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(10, 10, 10, 10)
            };
            contentScroll.Content = content;

            // The order of adding sets the top-to-bottom order: indicator, texts, input, action
            // button, error line, question row and close button.
            content.Children.Add(activityIndicator);
            content.Children.Add(titleLabel);
            content.Children.Add(descriptionLabel);
            content.Children.Add(personNbrEntry);
            content.Children.Add(personControlButton);
            content.Children.Add(errorMessageLabel);
            content.Children.Add(questionStackLayout);
            content.Children.Add(closeButton);

            mainContent.Children.Add(contentScroll);

            this.Content = mainContent;
        }

        private void activateActivityIndicator()
        {
            activityIndicator.IsRunning = true;
            activityIndicator.IsVisible = true;
        }

        private void stopActivityIndicator()
        {
            activityIndicator.IsRunning = false;
            activityIndicator.IsVisible = false;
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
        /// Returning true marks the hardware back press as handled, so it does not dismiss the
        /// popup.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// Returning false means a tap outside the popup does not close it.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }
    }
}
