/*
 * Shows the long-term offerings for the permit's zone as purchase buttons and runs the purchase
 * flow, including a nested popup for choosing a company account. The constructor builds the frame
 * and starts getTicketOfferingsForZone, which fetches offerings asynchronously and later appends
 * one button per non-permit offering, plus the close button, into the stack already shown. A
 * purchase button asks about recurring payment and confirmation, then calls sendPurchaseParking.
 * Its result either finishes the purchase, asks for an account through
 * SelectCompanyAccountPopupPage, or reports an error. The nested page calls back into the outer
 * page's sendPurchaseParking with the chosen account, so a retry goes through the same result
 * handling.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using DorneNor.Shared.Standard;
using XLabs.Forms.Controls;


namespace DorneNor.Shared
{
    
    public class PurchaseParkingForPermitPopUpPage : PopupPage
    {
        private LongTimeParkingView longTimeParkingView;
        private RegistrationNumberPermitInformation registrationNumberPermitInformation;

        public PurchaseParkingForPermitPopUpPage(RegistrationNumberPermitInformation registrationNumberPermitInformation, LongTimeParkingView longTimeParkingView, bool extendParking)
        {
            this.registrationNumberPermitInformation = registrationNumberPermitInformation;
            this.longTimeParkingView = longTimeParkingView;

            StackLayout popUpStack = new StackLayout()
            {
                Margin = 20,
                Padding = 10,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor()
            };

            ButtonAppCompat purchaseButton = new ButtonAppCompat(14)
            {
                TextColor = Color.White.ToFormsColor(),
                BackgroundColor = Color.DarkGrayButton.ToFormsColor(),
                Text = Localization.createParkingButton,
                HeightRequest = 40,
                CornerRadius = 20
            };

            ButtonAppCompat closeButton = new ButtonAppCompat(14)
            {
                TextColor = Color.White.ToFormsColor(),
                BackgroundColor = Color.DarkGrayButton.ToFormsColor(),
                Text = Localization.close,
                HeightRequest = 40,
                CornerRadius = 20
            };

            FixedSizeLabel label = new FixedSizeLabel(18)
            {
                TextColor = Color.Black.ToFormsColor(),
                Text = Localization.createParkingButton
            };

            closeButton.Clicked += (s, e) => { longTimeParkingView.closePopUp(); };

            ScrollView contentView = new ScrollView() { HorizontalOptions = LayoutOptions.Center };

            StackLayout popupStackButtons = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(10, 0, 10, 0)
            };

            // Only the title is present when the constructor returns. The offering buttons and the
            // close button are appended later by the asynchronous fetch.
            popupStackButtons.Children.Add(label);

            // Not awaited, since it is async void. The close button is added only on the path
            // where offerings arrive.
            getTicketOfferingsForZone(registrationNumberPermitInformation.zoneCode, popupStackButtons, closeButton);


            contentView.Content = popupStackButtons;
            popUpStack.Children.Add(contentView);
            Content = popUpStack;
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
        /// Consumes the hardware back press, so this popup closes only through its buttons.
        /// </summary>
        protected override bool OnBackButtonPressed() { return true; }

        protected override bool OnBackgroundClicked() { return base.OnBackgroundClicked(); }

        private async void showNoExtraInfoError()
        {
            await DisplayAlert(Localization.insufficientText, Localization.enterMoreInformation, "OK");
        }

        private async void showCheckBoxError()
        {
            await DisplayAlert(Localization.CheckBoxErrorTitle, Localization.CheckBoxErrorMessage, "OK");
        }

        private async void getTicketOfferingsForZone(string zoneCode, StackLayout popupStackButtons, ButtonAppCompat closeButton)
        {
            // Requests offerings of type LONG_TERM for the permit's zone code.
            AppOfferingsResponse appOfferingsResponse = await longTimeParkingView.sendOfferingsRequest(ProductType.LONG_TERM, zoneCode);

            // When ticketOfferings is null, the response's result code and info text are shown as
            // the alert title and message instead of buttons.
            if (appOfferingsResponse.ticketOfferings != null)
            {
                foreach (AppOffering appOffering in appOfferingsResponse.ticketOfferings)
                {
                    //dont show buttons for permits
                    if (!appOffering.restriction.Equals(Restriction.IS_PERMIT))
                    {
                        

                        // The price label prefers the server's priceDescription. Otherwise it
                        // converts cents to whole units: 12550 becomes 125, and a fractional part
                        // is dropped by the int cast. A zero price with no description leaves the
                        // label empty.
                        string priceDescription = "";
                        if (!String.IsNullOrEmpty(appOffering.priceDescription))
                        {
                            priceDescription = appOffering.priceDescription;
                        }
                        else if (appOffering.priceInCents != 0)
                        {
                            double doublePrice = appOffering.priceInCents / 100;
                            int price = (int)doublePrice;
                            priceDescription = price.ToString();
                        }

                        // The label reads "30d ", then the description, then the localized price
                        // prefix, then the price, then ":-". This matches the fixed duration sent
                        // on purchase.
                        ButtonAppCompat purchaseButton = new ButtonAppCompat(14)
                        {
                            TextColor = Color.White.ToFormsColor(),
                            BackgroundColor = Color.DarkGrayButton.ToFormsColor(),
                            Text = "30d " + appOffering.description + Localization.price2 + priceDescription + ":-",
                            HeightRequest = 40,
                            CornerRadius = 20
                        };

                        // Each handler captures its own loop's appOffering, so every button buys
                        // its own ticket code.
                        purchaseButton.Clicked += async (object sender, EventArgs e) =>
                        {
                            // Disabled on the first tap and never re-enabled in this handler, so
                            // each offering can be started once per popup instance.
                            purchaseButton.IsEnabled = false;
                            string parkingTime = "30d";

                            bool startPaymentSubscription = false;
                            // This is a two-step dialog. Answering yes to recurring uses the
                            // subscription confirm text and sets the subscription flag. Answering
                            // no uses the one-off residential parking text.
                            bool recurringAnswer = await DisplayAlert(Localization.recurringPaymentTitle, Localization.recurringPaymentMessage + "\n" + Localization.recurringPaymentMessageExtend + "\n\n" + Localization.recurringPaymentMessageExtendNewLine, Localization.yes, Localization.no);
                            bool confirmOrderAnswer = false;

                            if (recurringAnswer)
                            {
                                confirmOrderAnswer = await DisplayAlert(Localization.confirmPurchaseTitle, Localization.confirmPurchaseMessage, Localization.yes, Localization.no);
                                startPaymentSubscription = true;
                            }
                            else
                            {
                                confirmOrderAnswer = await DisplayAlert(Localization.confirmPurchaseTitle, Localization.purchaseResidentialParking, Localization.yes, Localization.no);
                            }

                            // Declining the confirmation closes the whole popup, not just the
                            // dialog.
                            if (confirmOrderAnswer)
                            {
                                // The first attempt sends no company account. The server may
                                // answer with a list of accounts, which leads to the chooser
                                // below.
                                sendPurchaseParking(registrationNumberPermitInformation, appOffering.ticketCode, parkingTime, startPaymentSubscription, null);
                            }
                            else
                            {
                                longTimeParkingView.closePopUp();
                            }
                        };

                        popupStackButtons.Children.Add(purchaseButton);
                    }
                }

                // The close button goes last, after all offering buttons.
                popupStackButtons.Children.Add(closeButton);
            }
            else
            {
                await DisplayAlert(appOfferingsResponse.resultCode.resultCode, appOfferingsResponse.resultCode.infoText, "OK");
            }
        }

        /// <summary>
        /// Sends the ticket request through the parent view and branches on the internal result
        /// code. Both this page and the account chooser use it.
        /// </summary>
        private async void sendPurchaseParking(RegistrationNumberPermitInformation registrationNumberPermitInformation, string ticketCode, string parkingTime, bool startPaymentSubscription, CompanyAccount companyAccount)
        {
            PurchaseTicketResult purchaseTicketResult = await longTimeParkingView.sendTicketRequest(registrationNumberPermitInformation, ticketCode, parkingTime, startPaymentSubscription, companyAccount);
            if (purchaseTicketResult != null)
            {
                // On success, the alert is awaited before the ticket list is refreshed and the
                // popup is closed.
                if (purchaseTicketResult.resultCode.resultCode.Equals(InternalResultCode.SUCCESS))
                {
                    await DisplayAlert(Localization.PaidTitle, Localization.parkingPaidFor, "OK");
                    longTimeParkingView.getLongTimePurchasedTickets();
                    longTimeParkingView.closePopUp();
                }
                else if (purchaseTicketResult.resultCode.resultCode == InternalResultCode.COMPANY_ACCOUNTS_RESPONSE)
                {
                    // The server wants an account choice, so this popup stays open and the chooser
                    // is pushed over it with the same ticket parameters.
                    ShowSelectCompanyAccountPopup(purchaseTicketResult.companyAccounts, ticketCode, parkingTime, startPaymentSubscription);
                }
                else if (purchaseTicketResult.resultCode.resultCode == InternalResultCode.SUBSCRIPTION_CREATE_RESPONSE)
                {
                    await DisplayAlert("Ok", "Automatisk betalning startad.", "OK");
                    longTimeParkingView.getLongTimePurchasedTickets();
                    longTimeParkingView.closePopUp();
                }
                else
                {
                    // Any other code shows the server's info text and then closes.
                    await DisplayAlert(Localization.errorTitle, purchaseTicketResult.resultCode.infoText, "OK");
                    longTimeParkingView.closePopUp();
                }
            }
            else
            {
                // A null result closes the popup without a message.
                longTimeParkingView.closePopUp();
            }
        }
        private void ShowSelectCompanyAccountPopup(List<CompanyAccount> companyAccounts, string ticketCode, string parkingTime, bool startPaymentSubscription)
        {
            // Passes this page so the chooser can call its private sendPurchaseParking.
            SelectCompanyAccountPopupPage selectCompanyAccountPopupPage = new SelectCompanyAccountPopupPage(companyAccounts, longTimeParkingView, this, registrationNumberPermitInformation, ticketCode, parkingTime, startPaymentSubscription);
            longTimeParkingView.pushPopupAsync(selectCompanyAccountPopupPage);
        }

        /// <summary>
        /// Lists the returned company accounts plus a personal option. Choosing one resends the
        /// same purchase with that account.
        /// </summary>
        public class SelectCompanyAccountPopupPage : PopupPage
        {
            private LongTimeParkingView longTimeParkingView;
            private string ticketCode;
            private string parkingTime;
            private bool startPaymentSubscription;

            public SelectCompanyAccountPopupPage(List<CompanyAccount> companyAccounts, LongTimeParkingView longTimeParkingView, PurchaseParkingForPermitPopUpPage purchaseParkingForPermitPopUpPage, RegistrationNumberPermitInformation registrationNumberPermitInformation, string ticketCode, string parkingTime, bool startPaymentSubscription)
            {
                this.longTimeParkingView = longTimeParkingView;
                this.ticketCode = ticketCode;
                this.parkingTime = parkingTime;
                this.startPaymentSubscription = startPaymentSubscription;

                StackLayout popUpStack = new StackLayout()
                {
                    Margin = 20,
                    Padding = 10,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.White.ToFormsColor()
                };

                FixedSizeLabel label = new FixedSizeLabel(18)
                {
                    TextColor = Color.Black.ToFormsColor(),
                    Text = Localization.selectPaymentLabel
                };

                // Adds a "PERSONAL" entry to the list passed in, which changes the caller's list,
                // and then sorts it. Where the entry lands depends on CompanyAccount's default
                // comparison.
                companyAccounts.Add(new CompanyAccount(new EntityId("PERSONAL"), Localization.Privat, "NO_NOTE"));
                companyAccounts.Sort();

                ButtonAppCompat closeButton = new ButtonAppCompat(16)
                {
                    TextColor = Color.White.ToFormsColor(),
                    BackgroundColor = Color.DarkGrayButton.ToFormsColor(),
                    Text = Localization.close,
                    HeightRequest = 40,
                    WidthRequest = 240,
                    CornerRadius = 20
                };

                closeButton.Clicked += (s, e) => { longTimeParkingView.closePopUp();  };

                ScrollView contentView = new ScrollView() { HorizontalOptions = LayoutOptions.Center };

                StackLayout popupStackButtons = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = new Thickness(10, 0, 10, 0)
                };

                popupStackButtons.Children.Add(label);
                int companyAccountsLength = 0;
                foreach (CompanyAccount companyAccount in companyAccounts)
                {
                    ButtonAppCompat button = new ButtonAppCompat(16)
                    {
                        TextColor = Color.White.ToFormsColor(),
                        BackgroundColor = Color.DarkGrayButton.ToFormsColor(),
                        Text = companyAccount.name,
                        HeightRequest = 40,
                        WidthRequest = 240,
                        CornerRadius = 20
                    };

                    // Asks the parent view to close a popup first, then retries the purchase
                    // through the outer page with the chosen account, and with the ticket code,
                    // duration and subscription flag from the constructor.
                    button.Clicked += (s, e) => { longTimeParkingView.closePopUp(); purchaseParkingForPermitPopUpPage.sendPurchaseParking(registrationNumberPermitInformation, ticketCode, parkingTime, startPaymentSubscription, companyAccount); };

                    popupStackButtons.Children.Add(button);
                    companyAccountsLength++;
                }

                popupStackButtons.Children.Add(closeButton);

                contentView.Content = popupStackButtons;

                // The count includes the added personal entry. Below four buttons, the frame's
                // requested height follows the button stack's current Height. Otherwise it is left
                // to the scroll view.
                if (companyAccountsLength < 4)
                {
                    popUpStack.HeightRequest = popupStackButtons.Height;
                }

                popUpStack.Children.Add(contentView);
                Content = popUpStack;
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
            /// Unlike the outer pages, this returns false, so the back press is not marked as
            /// handled.
            /// </summary>
            protected override bool OnBackButtonPressed() { return false; }

            protected override bool OnBackgroundClicked() { return base.OnBackgroundClicked(); }

        }


    }

}
