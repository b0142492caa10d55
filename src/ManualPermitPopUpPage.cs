/*
 * Builds a popup in which the user sends a free-text manual application for a registration number,
 * and can pick one of the first permit entry's offerings with radio buttons. The constructor
 * builds the whole layout and wires the handlers. The radio handler maps the checked description
 * back to a ticket code in selectedRadioButtonOrderCode, and the send handler reads that code.
 * Sending, refreshing purchased tickets and closing are all delegated to the supplied
 * LongTimeParkingView. lockedClick stops a second send from starting while one is still awaiting
 * its request or alerts.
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
    public class ManualPermitPopUpPage : PopupPage
    {
        private LongTimeParkingView longTimeParkingView;
        private RegistrationNumberPermitInformation registrationNumberPermitInformation;
        /// <summary>
        /// Ticket code of the checked offering. It stays null until a description match is found,
        /// and sending is refused while it is empty and the radio group exists.
        /// </summary>
        private String selectedRadioButtonOrderCode;
        /// <summary>
        /// Created only when the first permit entry has offerings. While it is null, no selection
        /// is required and none is sent.
        /// </summary>
        private BindableRadioGroup radioButtonGroup;
        /// <summary>
        /// True only while a send click is being handled, so taps during the awaits are ignored.
        /// </summary>
        private Boolean lockedClick;

        public ManualPermitPopUpPage(RegistrationNumberPermitInformation registrationNumberPermitInformation, LongTimeParkingView longTimeParkingView)
        {
            this.registrationNumberPermitInformation = registrationNumberPermitInformation;
            this.longTimeParkingView = longTimeParkingView;
            lockedClick = false;
            StackLayout popUpStack = new StackLayout()
            {
                Margin = 20,
                Padding = 10,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor()
            };

            Entry extraInfoEntry = new FixedSizeEntry(24)
            {
                Placeholder = Localization.manualApplication,
                TextColor = Color.Black.ToFormsColor(),
                BackgroundColor = Color.White.ToFormsColor(),
                Keyboard = Keyboard.Text,
            };

            ButtonAppCompat sendApplicationButton = new ButtonAppCompat(14)
            {
                TextColor = Color.White.ToFormsColor(),
                BackgroundColor = Color.DarkGrayButton.ToFormsColor(),
                Text = Localization.sendApplication,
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

            Label label = new FixedSizeLabel(18)
            {
                TextColor = Color.Black.ToFormsColor(),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Text = Localization.manualApplicationButton
            };

            Label descriptionLabel = new FixedSizeLabel(18)
            {
                TextColor = Color.Black.ToFormsColor(),
                Text = Localization.notProcessApplicationAutomatically + "\n" + Localization.notProcessApplicationAutomaticallyExtend
            };

            // Requires permitInformations to hold at least one entry. Only index 0 is used here,
            // in the send handler and in the selection handler.
            List<AppOffering> orderCodes = registrationNumberPermitInformation.permitInformations[0].appOfferings;

            if (orderCodes != null && orderCodes.Count > 0)
            {
                List<String> orderCodeDescriptions = new List<string>();
                foreach (AppOffering appOffering in orderCodes)
                {
                    orderCodeDescriptions.Add(appOffering.description);
                }

                radioButtonGroup = new BindableRadioGroup();
                // The items are descriptions, so a selection is later resolved by matching text,
                // not by index. For example, offerings {A,"Zone 1"} and {B,"Zone 2"} show "Zone 1"
                // and "Zone 2", and checking "Zone 2" stores B.
                radioButtonGroup.ItemsSource = orderCodeDescriptions.ToArray();
                radioButtonGroup.CheckedChanged += new EventHandler<int>(radioButtonGroupCheckedChanged);
            }

            // Closing goes through the parent view, not through a pop done by this page itself.
            closeButton.Clicked += (s, e) => { longTimeParkingView.closePopUp(); };

            sendApplicationButton.Clicked += async (object s, EventArgs e) =>
            {
                if (!lockedClick) { 
                lockedClick = true;
                // Validation runs in order: the text must be present first, and then, only if a
                // radio group exists, a selection must be made.
                if (string.IsNullOrEmpty(extraInfoEntry.Text))
                {
                    showNoExtraInfoError();
                }
                else if (radioButtonGroup != null && string.IsNullOrEmpty(selectedRadioButtonOrderCode))
                {
                    showRadioButtonError();
                }
                else
                {
                    // Passes the typed text, the selected ticket code (null when there are no
                    // offerings) and the first permit entry's division code.
                    AppResidentialParkingApplicationResponse applicationResponse = await longTimeParkingView.sendManualApplicationRequest(registrationNumberPermitInformation.registrationNumber, extraInfoEntry.Text, selectedRadioButtonOrderCode, registrationNumberPermitInformation.permitInformations[0].companyDivisionCode);

                    if (applicationResponse != null)
                    {
                        // Only a status of "PENDING" counts as accepted. The ticket list is
                        // refreshed, the alert is awaited, and then the popup closes. Any other
                        // non-null status leaves the popup open with no message.
                        if (applicationResponse.status != null && applicationResponse.status.Equals("PENDING"))
                        {
                            longTimeParkingView.getLongTimePurchasedTickets();
                            await DisplayAlert(Localization.sent, Localization.manualApplicationSent, "OK");
                            longTimeParkingView.closePopUp();
                        }
                    }
                    else
                    {
                        // A null response from the parent view is the only case reported as a
                        // failure here.
                        await DisplayAlert("Fel", "Manual application failed", "Ok");
                    }

                }
                    // Released after every path, including validation errors. The error helpers
                    // are async void and are not awaited, so the lock clears as soon as their
                    // alert is shown.
                    lockedClick = false;
                }
            };

            ScrollView contentView = new ScrollView() { HorizontalOptions = LayoutOptions.Center };

            StackLayout popupStackButtons = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(10, 0, 10, 0)
            };

            popupStackButtons.Children.Add(label);
            popupStackButtons.Children.Add(descriptionLabel);
            popupStackButtons.Children.Add(extraInfoEntry);
            // The group is added only when the constructor created it, which keeps the layout and
            // the send check consistent.
            if (radioButtonGroup != null)
            {
                popupStackButtons.Children.Add(radioButtonGroup);
            }
            popupStackButtons.Children.Add(sendApplicationButton);
            popupStackButtons.Children.Add(closeButton);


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
        /// Returning true marks the hardware back press as handled, so this popup closes only
        /// through its buttons.
        /// </summary>
        protected override bool OnBackButtonPressed() { return true; }

        protected override bool OnBackgroundClicked() { return base.OnBackgroundClicked(); }


        private async void showPersonalNumberError()
        {
            await DisplayAlert(Localization.personNumberTitle, Localization.swedishSocialSecurityNumber, "OK");
        }

        /// <summary>
        /// Async void helper: the caller continues without waiting for the alert to be dismissed.
        /// </summary>
        private async void showNoExtraInfoError()
        {
            await DisplayAlert(Localization.insufficientText, Localization.enterMoreInformation, "OK");
        }

        private async void showRadioButtonError()
        {
            await DisplayAlert(Localization.noZoneSelected, Localization.pleaseSelectZone, "OK");
        }

        private async void showCheckBoxError()
        {
            await DisplayAlert(Localization.CheckBoxErrorTitle, Localization.CheckBoxErrorMessage, "OK");
        }

        /// <summary>
        /// Runs on every change of checked item. Senders that are not a CustomRadioButton, or whose
        /// Id is -1, are ignored.
        /// </summary>
        void radioButtonGroupCheckedChanged(object sender, int e)
        {
            CustomRadioButton radioButton = sender as CustomRadioButton;
            if (radioButton == null || radioButton.Id == -1) return;

            List<AppOffering> orderCodes = registrationNumberPermitInformation.permitInformations[0].appOfferings;

            if (orderCodes != null && orderCodes.Count > 0)
            {
                foreach (AppOffering appOffering in orderCodes)
                {
                    // If several offerings share a description, the last match in list order wins.
                    if (appOffering.description.Equals(radioButton.Text))
                    {
                        selectedRadioButtonOrderCode = appOffering.ticketCode;
                    }
                }
            }
            // The field is not cleared before matching, so a text that matches nothing keeps any
            // earlier code. The alert appears only when nothing has ever been matched.
            if (selectedRadioButtonOrderCode == null)
            {
                DisplayAlert(Localization.errorTitle, Localization.errorSelectionZone, "OK");
            }


        }

    }

}
