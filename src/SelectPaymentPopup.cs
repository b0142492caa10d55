/*
 * Shows a modal popup that asks the user to pick a payment method: invoice, or adding a card on
 * the external account page. The constructor nests a vertical stack in a scroll view inside a
 * white, centered frame. It receives the view that created the popup so that both buttons can
 * close it through that view's closePopUp method. The account label shows the stored Msisdn and
 * the password passed in, so the caller supplies the password at construction. The device back
 * button is consumed, so the popup closes only through its buttons or the base class's
 * background-tap behavior.
 */
using System;
using DorneNor.Shared.Standard;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public class SelectPaymentPopup : PopupPage
    {
        /// <summary>
        /// Holds the view that opened this popup; the button handlers call closePopUp on the same
        /// instance through the constructor parameter.
        /// </summary>
        private LongTimeCreateParkingView longTimeCreateParkingView;
        
        public SelectPaymentPopup(string password, LongTimeCreateParkingView longTimeCreateParkingView)
        {
            this.longTimeCreateParkingView = longTimeCreateParkingView;
            StackLayout stackMain = new StackLayout()
            {
                Margin = 20,
                Padding = 10,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor()
            };

            FixedSizeLabel selectPaymentInfoLabel = new FixedSizeLabel(18)
            {
                TextColor = Color.Black.ToFormsColor(),
                Text = Localization.selectPaymentInfoLabel + "\n" + Localization.selectPaymentInfoLabelExtend
            };

            FontAwesomeIcon creditCardIcon = new FontAwesomeIcon(FontAwesomeIcon.Icon.CreditCard)
            {
                FontSize = 50,
                TextColor = Color.Black.ToFormsColor(),
                HorizontalOptions = LayoutOptions.Center
            };
            
            FixedSizeLabel myZalreroInfoLabel = new FixedSizeLabel(18)
            {
                TextColor = Color.Black.ToFormsColor(),
                Text = Localization.myZalreroLabel + Settings.Msisdn + Localization.andPassword + password
            };

            ButtonAppCompat creditCardButton = new ButtonAppCompat(14)
            {
                TextColor = Color.White.ToFormsColor(), BackgroundColor = Color.DarkGrayButton.ToFormsColor(),
                Text = Localization.addCard,
                HeightRequest = 40,
                WidthRequest = 240,
                CornerRadius = 20
            };
            creditCardButton.Clicked += (s, e) =>
            {
                GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.RegisterPopUpAction,
                    "Register popup my zalrero button pressed");
                // The popup is closed through the creating view before the browser is opened.
                longTimeCreateParkingView.closePopUp();
                Device.OpenUri(new Uri("https://account.parking.example/"));
            };

            ButtonAppCompat invoiceButton = new ButtonAppCompat(14)
            {
                TextColor = Color.White.ToFormsColor(), BackgroundColor = Color.DarkGrayButton.ToFormsColor(),
                Text = Localization.selectInvoice,
                HeightRequest = 40,
                WidthRequest = 240,
                CornerRadius = 20
            };
            invoiceButton.Clicked += (s, e) =>
            {
                GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.RegisterPopUpAction,
                    "Register popup invoice button pressed");
                // Choosing invoice only logs the press and closes the popup; no payment choice is
                // stored in this code.
                longTimeCreateParkingView.closePopUp();
            };

            var scrollView = new ScrollView { HorizontalOptions = LayoutOptions.Center };

            StackLayout stackInner = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(10,0,10,0),
            };
            
            // Items are added in display order: the invoice choice comes directly under the info
            // text, then the card icon, account label and card button are grouped below it.
            stackInner.Children.Add(selectPaymentInfoLabel);
            stackInner.Children.Add(invoiceButton);
            stackInner.Children.Add(creditCardIcon);
            stackInner.Children.Add(myZalreroInfoLabel);
            stackInner.Children.Add(creditCardButton);
            scrollView.Content = stackInner;
            stackMain.Children.Add(scrollView);

            Content = stackMain;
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
        /// Returning true marks the back press as handled, so the device back button does not close
        /// the popup.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// Leaves taps outside the frame to the base popup's own handling.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }

    }
}
