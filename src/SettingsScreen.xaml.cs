/*
 * Settings page that loads three stored notification flags into its view model each time it
 * appears, writes each flag back when its switch is toggled, and shows whether a user is signed
 * in. The constructor binds the view model and points its action command at closing this modal
 * page. Logging out asks for confirmation, clears the app's cache and replaces the main page with
 * the registration view.
 */
using System;

using Xamarin.Forms;
using Plugin.Settings;
using DorneNor.Shared.Standard;

namespace DorneNor.Shared
{
    public partial class SettingsScreen : ContentPage
    {
        SettingsViewModel Model = new SettingsViewModel();
        public App app;

        private const string PAGE_ID = "Settings Screen";

        public bool hasDisappeared;

        public SettingsScreen(App app = null)
        {
            this.app = app;
            InitializeComponent();
            // Passes nulls because BackButtonClicked ignores its sender and arguments.
            Model.ActionButtonSelectedCommand = new Command(() => BackButtonClicked(null, null));

            this.BindingContext = Model;

            NavigationPage.SetHasNavigationBar(this, false);

            // This runs in the constructor, so the page view is tracked once per page instance,
            // not on every appearance.
            GoogleAnalyticsServiceConnect.TrackAppPage(PAGE_ID);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloaded on every appearance so the switches show the stored values whenever the
            // page is shown again.
            Model.IsToggled = Settings.OngoingNotificationEnabled;
            Model.IsReminderToggled = Settings.ReminderNotificationEnabled;
            Model.IsRegistrationToggled = Settings.StartParkingConfirmation;
            CheckIfUserIsLoggedIn();
            if (hasDisappeared)
            {
                hasDisappeared = false;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this.hasDisappeared = true;
        }

        private void BackButtonClicked(object sender, EventArgs e)
        {
            this.Navigation.PopModalAsync();
        }

        private void OnSwitchToggle(object sender, ToggledEventArgs e)
        {
            Settings.OngoingNotificationEnabled = Model.IsToggled;
        }

        private void OnSwitchReminderToggle(object sender, ToggledEventArgs e)
        {
            Settings.ReminderNotificationEnabled = Model.IsReminderToggled;
        }

        private void OnSwitchShowRegistrationToggle(object sender, ToggledEventArgs e)
        {
            Settings.StartParkingConfirmation = Model.IsRegistrationToggled;
        }

        private void myZalreroButtonClicked(object sender, EventArgs e)
        {
            Device.OpenUri(new System.Uri("https://account.parkingportal.example/"));
        }

        private async void OnLogOutClicked(object sender, EventArgs e)
        {
            bool answer = await this.DisplayAlert(Localization.LogOut,Localization.AreYouSureToLogOut , Localization.yes, Localization.no);

            if (answer)
            {
                app.removeAllCache();
                Application.Current.MainPage = new RegisterView(app);
                // Refreshes this page's label and button from the stored user id after the cache
                // has been cleared.
                CheckIfUserIsLoggedIn();
            }
        }

        private void CheckIfUserIsLoggedIn()
        {
            // A null or empty user id counts as logged out; otherwise the user name is appended
            // directly after the localized prefix.
            if (string.IsNullOrEmpty(Settings.UserId))
            {
                
                Model.IsLogOutBtnVisible = false;
                Model.LoggingText = Localization.LoggedOutText;
            } else
            {
                Model.IsLogOutBtnVisible = true;
                Model.LoggingText = Localization.LoggedInText + Settings.UserName;
            }
        }
    }
}
