/*
 * Shows a popup that lists payment choices as buttons: the given company accounts plus an added
 * personal entry. Each button hands the chosen account back to the screen that opened the popup.
 * The parent is held as dynamic, so its methods are resolved at runtime, and only StartParkingView
 * and LongTimeCreateParkingView parents are recognised. The lockButtons flag lets only the first
 * tap act, and it is cleared whenever the popup appears or disappears. The hardware back button is
 * swallowed.
 */
using System;
using System.Collections.Generic;
using DorneNor.Shared.Standard;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using XLabs;

namespace DorneNor.Shared
{
    public class SelectCompanyAccountPopupPage : PopupPage
    {
        StartParkingView startParkingView;
        LongTimeCreateParkingView longTimeCreateParkingView;
        ElectricView electricView;
        /// <summary>
        /// Set only when parentScreen is one of the two recognised view types; otherwise it stays
        /// null and every is-check below fails.
        /// </summary>
        dynamic theParentView;

        /// <summary>
        /// Guards against double taps: the first accepted company tap sets it, and OnAppearing and
        /// OnDisappearing clear it.
        /// </summary>
        bool lockButtons = false;

        public SelectCompanyAccountPopupPage(List<CompanyAccount> companyAccounts, Object parentScreen, string ticketCode = null)
        {
            if (parentScreen is StartParkingView)
            {
                theParentView = (parentScreen as StartParkingView);
            }
            if (parentScreen is LongTimeCreateParkingView)
            {
                theParentView = (parentScreen as LongTimeCreateParkingView);
            }

            var mainStack = new StackLayout();
            mainStack.Margin = 20;
            mainStack.Padding = 10;
            mainStack.HorizontalOptions = LayoutOptions.Center;
            mainStack.VerticalOptions = LayoutOptions.Center;
            mainStack.BackgroundColor = Color.White.ToFormsColor();

            var titleLabel = new FixedSizeLabel(18)
            {
                TextColor = Color.Black.ToFormsColor(),
                Text = Localization.selectPaymentLabel

            };

            // A null list is replaced so the personal entry can still be added; a non-null list
            // belongs to the caller and gains the entry too.
            if (companyAccounts == null)
            {
                companyAccounts = new List<CompanyAccount>();
            }
            companyAccounts.Add(new CompanyAccount(new EntityId("PERSONAL"), Localization.Privat, "NO_NOTE"));
            // Sorting uses CompanyAccount's own comparison, so the personal entry's position
            // depends on that ordering, not on when it was added.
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
            // A StartParkingView parent lets the popup close itself through PopupNavigation; a
            // LongTimeCreateParkingView parent closes it through its own closePopUp.
            closeButton.Clicked += (s, e) =>
            {
                if(theParentView is StartParkingView)
                {
                    PopupNavigation.Instance.PopAsync(true);
                    return;
                }

                if (theParentView is LongTimeCreateParkingView)
                {
                    theParentView.closePopUp();
                }
            };

            ScrollView scrollView = new ScrollView()
            {
                HorizontalOptions = LayoutOptions.Center
            };
            StackLayout centeredStack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Center
            };
            centeredStack.Padding = new Thickness(10, 0, 10, 0);

            centeredStack.Children.Add(titleLabel);

            int counter = 0;
            foreach (CompanyAccount companyAccount in companyAccounts)
            {
                ButtonAppCompat companyButton = new ButtonAppCompat(16)
                {
                    TextColor = Color.White.ToFormsColor(),
                    BackgroundColor = Color.DarkGrayButton.ToFormsColor(),
                    Text = companyAccount.name,
                    HeightRequest = 40,
                    WidthRequest = 240,
                    CornerRadius = 20
                };
                // Each handler captures its own companyAccount, since a foreach variable is fresh
                // per iteration in C# 5 and later.
                companyButton.Clicked += (s, e) =>
                {
                    if (!lockButtons)
                    {
                        lockButtons = true;
                        if (theParentView is StartParkingView)
                        {
                            // StartParkingView gets the choice only through ticketData, because
                            // sendStartParking below is called without the account.
                            theParentView.ticketData.companyAccount = companyAccount;
                        }

                        // The pop is not awaited, so the calls that follow run without waiting for
                        // the popup to finish closing.
                        PopupNavigation.Instance.PopAsync(true);
                        // Accounts whose noteOnPurchase is the NO_NOTE marker go straight to
                        // sending; any other value goes to the parent's note popup first.
                        if (companyAccount.noteOnPurchase == "NO_NOTE")
                        {
                            if (theParentView is StartParkingView)
                            {
                                try
                                {
                                    theParentView.sendStartParking(false);
                                }
                                catch (Exception ex)
                                {
                                    // A failed start is reported to analytics, and then the parent
                                    // checks whether a session began anyway.
                                    var logError = "sendStartParking exception: " + ex.Message;
                                    GoogleAnalyticsServiceConnect.TrackAppException(logError, false);

                                    theParentView.checkIfSessionIsStarted();
                                }
                            }
                            else if (theParentView is LongTimeCreateParkingView)
                            {
                                theParentView.closePopUp();

                                // Unlike on the StartParkingView path, the account and ticketCode
                                // are passed as arguments; ticketCode is null unless the
                                // constructor received one.
                                theParentView.sendTicketRequest(false, ticketCode, companyAccount);
                                return;
                            }
                        }
                        else
                        {
                            theParentView.ShowNoteOnPurchasePopup(companyAccount);
                        }
                    }
                };
                centeredStack.Children.Add(companyButton);
                counter++;
            }
            centeredStack.Children.Add(closeButton);

            scrollView.Content = centeredStack;
            // The counter includes the personal entry, so two company accounts give a counter of
            // 3, and the outer stack's height is then set from the inner stack's Height.
            if (counter < 4)
            {
                mainStack.HeightRequest = centeredStack.Height;
            }
            mainStack.Children.Add(scrollView);
            Content = mainStack;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Re-enables the buttons on reopening after a previous tap locked them.
            lockButtons = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            lockButtons = false;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the hardware back button leaves
            // the popup open.
            return true;
        }

        protected override bool OnBackgroundClicked()
        {
            // Background taps keep the popup library's default handling.
            return base.OnBackgroundClicked();
        }
    }
}
