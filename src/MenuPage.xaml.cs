/*
 * Code-behind for a menu page that opens the settings, payment and history screens and offers
 * log-out. A shared lockButtons flag makes each handler ignore taps while another is running;
 * every path resets it, and OnAppearing clears it on return. Settings and payment first refresh
 * the stored user name from the profile service when a user id exists. They then ask app for the
 * screen and show it modally, and any error appears in an alert. The log-out button is shown only
 * while Settings.UserId is non-empty.
 */
using DorneNor.Shared.Standard;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorneNor.Shared
{
    public partial class MenuPage : ContentPage
    {
        public bool lockButtons = false;
        public App app;

        public MenuPage(App app = null)
        {
            this.app = app;
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // Sets log-out visibility at construction; OnAppearing repeats it so the button
            // follows login changes made on other pages.
            CheckIfUserIsLoggedIn();
        }
        private void BackButtonClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clears the lock when the page reappears, for instance after a modal pushed by a
            // handler is closed.
            lockButtons = false;
            CheckIfUserIsLoggedIn();
        }

        private void CheckIfUserIsLoggedIn()
        {
            if (String.IsNullOrEmpty(Settings.UserId))
            {
                btnLogOut.IsVisible = false;
            } else
            {
                btnLogOut.IsVisible = true;
            }
        }

        async void OnLogOut(object sender, EventArgs e)
        {
            if(!lockButtons)
            {
                lockButtons = true;
                // The lock stays set while the confirmation is open, so a second tap cannot open
                // another alert.
                var res = await DisplayAlert(Localization.LogOut, Localization.AreYouSureToLogOut, Localization.yes, Localization.no);
                if (res)
                {
                    // After cached data is cleared, the app's main page is replaced by the
                    // registration view, which leaves this page.
                    app.removeAllCache();
                    Application.Current.MainPage = new RegisterView(app);
                    CheckIfUserIsLoggedIn();
                }
                lockButtons = false;
            }

        }

        async void OnSettingsClicked(object sender, EventArgs e)
        {
            if (!lockButtons)
            {
                lockButtons = true;
                // The outer catch covers failures of CheckUserName; the inner one covers building
                // or pushing the settings screen. Both show the message, hide the indicator and
                // release the lock.
                try
                {
                    StartIndicator();
                    await CheckUserName();
                    try
                    {
                        SettingsScreen settingsScreen = app.getSettingsScreen();
                        StopIndicator();
                        await Navigation.PushModalAsync(settingsScreen);
                        lockButtons = false;
                    }
                    catch (Exception exc)
                    {
                        await DisplayAlert(Localization.errorTitle, exc.Message, "OK");
                        StopIndicator();
                        lockButtons = false;
                    }
                }
                catch (Exception exc)
                {
                    await DisplayAlert(Localization.errorTitle, exc.Message, "OK");
                    StopIndicator();
                    lockButtons = false;
                }
            }
        }

        async void OnPaymentClicked(object sender, EventArgs e)
        {
            if (!lockButtons)
            {
                lockButtons = true;
                try
                {
                    StartIndicator();
                    await CheckUserName();
                    try
                    {
                        // Unlike the settings screen, the payment screen is built asynchronously.
                        var paymentInfoScreen = await app.getPaymentScreen();
                        StopIndicator();
                        await Navigation.PushModalAsync(paymentInfoScreen);
                        lockButtons = false;
                    }
                    catch (Exception exc)
                    {
                        await DisplayAlert(Localization.errorTitle, exc.Message, "OK");
                        StopIndicator();
                        lockButtons = false;
                    }
                }
                catch (Exception exc)
                {
                    await DisplayAlert(Localization.errorTitle, exc.Message, "OK");
                    StopIndicator();
                    lockButtons = false;
                }
            }
        }

        async void OnHistoryClicked(object sender, EventArgs e)
        {
            if (!lockButtons)
            {
                lockButtons = true;
                try
                {
                    StartIndicator();
                    // History skips the user-name refresh and goes straight to building the
                    // screen.
                    HistoryScreen historyScreen = await app.getHistoryScreen();
                    StopIndicator();
                    await Navigation.PushModalAsync(historyScreen);
                    lockButtons = false;
                }
                catch (Exception exc)
                {
                    await DisplayAlert(Localization.errorTitle, exc.Message, "OK");
                    StopIndicator();
                    lockButtons = false;
                }
            }
        }

        /// <summary>
        /// The indicator and emptyButton swap visibility, so the button is hidden while loading.
        /// </summary>
        private void StartIndicator()
        {
            activityIndicator.IsVisible = true;
            activityIndicator.IsRunning = true;
            emptyButton.IsVisible = false;
        }

        private void StopIndicator()
        {
            activityIndicator.IsVisible = false;
            activityIndicator.IsRunning = false;
            emptyButton.IsVisible = true;
        }

        /// <summary>
        /// Does nothing without a user id; a null profile or missing User leaves the stored name
        /// unchanged.
        /// </summary>
        async Task CheckUserName()
        {
            if (!String.IsNullOrEmpty(Settings.UserId))
            {
                StartIndicator();
                var user = await new RestServiceBase().GetFullProfile();
                if (user != null && user.User != null)
                {
                    Settings.UserName = user.User.UserName;
                }
                StopIndicator();
            }
        }
    }
}
