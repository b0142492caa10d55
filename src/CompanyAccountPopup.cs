/*
 * Lets the user pick who pays for a long-term ticket. The constructor lays out a title and one
 * button per account, the private entry included and all sorted together, then a close button, all
 * inside a scroll view. Each account button runs OnAccountClicked, and every account button shares
 * the lockButtons flag. OnAccountClicked closes the popup, buys the ticket between the model's
 * spinner calls and then shows any error.
 */
using System;
using System.Collections.Generic;
using DorneNor.Shared.Standard;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    /// <summary>
    /// The long-term counterpart of SelectCompanyAccountPopupPage: one button per company account
    /// and one for paying privately. A tap closes the popup and buys the ticket with the chosen
    /// account through the view model, whose spinner events tell the page what happened.
    /// </summary>
    public class CompanyAccountPopup : PopupPage
    {
        LongTimeAddNewViewModel model;

        /// <summary>
        /// Set by the first account tap and cleared only after that purchase and its alert finish,
        /// so taps in between return at once.
        /// </summary>
        bool lockButtons = false;

        public CompanyAccountPopup(List<CompanyAccount> companyAccounts, LongTimeAddNewViewModel model)
        {
            this.model = model;

            var mainStack = new StackLayout
            {
                Margin = 20,
                Padding = 10,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor()
            };

            var centeredStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(10, 0, 10, 0)
            };
            centeredStack.Children.Add(new FixedSizeLabel(18)
            {
                TextColor = Color.Black.ToFormsColor(),
                Text = Localization.selectPaymentLabel
            });

            // A copy, so the view model's list does not gain a private entry each time.
            var accounts = new List<CompanyAccount>(companyAccounts ?? new List<CompanyAccount>());
            // The private choice is an account like the others, with id PERSONAL and note NO_NOTE,
            // so the same purchase path handles it.
            accounts.Add(new CompanyAccount(new EntityId("PERSONAL"), Localization.Privat, "NO_NOTE"));
            // The list is sorted after the private entry is added, so that entry takes its place
            // by the accounts' own ordering rather than a fixed position.
            accounts.Sort();

            foreach (CompanyAccount companyAccount in accounts)
            {
                ButtonAppCompat companyButton = createButton(companyAccount.name);
                // The foreach variable is fresh on each pass, so each button hands on its own
                // account.
                companyButton.Clicked += (s, e) => OnAccountClicked(companyAccount);
                centeredStack.Children.Add(companyButton);
            }

            ButtonAppCompat closeButton = createButton(Localization.close);
            // Closing neither checks nor sets the lock and starts no purchase.
            closeButton.Clicked += (s, e) => PopupNavigation.Instance.PopAsync(true);
            centeredStack.Children.Add(closeButton);

            mainStack.Children.Add(new ScrollView { HorizontalOptions = LayoutOptions.Center, Content = centeredStack });
            Content = mainStack;
        }

        private ButtonAppCompat createButton(string text)
        {
            return new ButtonAppCompat(16)
            {
                TextColor = Color.White.ToFormsColor(),
                BackgroundColor = Color.DarkGrayButton.ToFormsColor(),
                Text = text,
                HeightRequest = 40,
                WidthRequest = 240,
                CornerRadius = 20
            };
        }

        private async void OnAccountClicked(CompanyAccount companyAccount)
        {
            if (lockButtons)
            {
                return;
            }
            lockButtons = true;

            // Awaited so the popup is gone before the spinner appears.
            await PopupNavigation.Instance.PopAsync(true);

            // The message is kept and shown only after StopSpinner, so the spinner is stopped
            // whether the purchase failed or not.
            string errorMessage = null;
            model.StartSpinner();
            try
            {
                // The ticket code comes from the offering the model holds, and the payer comes
                // from the tapped account.
                TicketData ticketData = model.CreateTicketData(false, model.AppOffer.ticketCode, companyAccount);
                await model.SendTicketRequest(ticketData, false);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
            model.StopSpinner();

            if (errorMessage != null)
            {
                await Application.Current.MainPage.DisplayAlert(Localization.errorTitle, errorMessage, "OK");
            }
            lockButtons = false;
        }
    }
}
