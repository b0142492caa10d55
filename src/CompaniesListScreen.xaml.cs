/*
 * Shows the list of companies and opens the zone list for the one the user taps. The companies
 * come from CompaniesViewModel.Init, which runs each time the page appears, with a spinner shown
 * while it loads. Tapping a row pushes ZonesListScreen and passes along this page's view model,
 * the tapped Company and the LongTimeAddNewViewModel given by the caller. The lockButtons flag
 * ignores further taps until that push finishes.
 */
using System;
using DorneNor.Shared.Standard;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public partial class CompaniesListScreen : ContentPage
    {
        /// <summary>
        /// Bound as BindingContext and handed to ZonesListScreen, which reads the offerings that
        /// Init loaded into it.
        /// </summary>
        CompaniesViewModel Model = new CompaniesViewModel();

        /// <summary>
        /// Only stored here so it can be forwarded to ZonesListScreen, which writes the user's
        /// choice into it.
        /// </summary>
        LongTimeAddNewViewModel ltViewModel;
        public bool lockButtons = false;

        public CompaniesListScreen(LongTimeAddNewViewModel ltViewModel)
        {
            InitializeComponent();
            this.ltViewModel = ltViewModel;
            BindingContext = Model;
            NavigationPage.SetHasNavigationBar(this, false);
        }

        private void OnBackButtonClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        protected override async void OnAppearing()
		{
			base.OnAppearing();

			try
			{
				startActivityIndicator();
				await Model.Init();
				stopActivityIndicator();
			}
			catch (Exception e)
			{
				// The spinner is stopped on failure as well, so the back button comes back before
				// the alert is shown.
				stopActivityIndicator();
				await DisplayAlert(Localization.errorTitle, e.Message, "OK");
			}

            //Android with white screen
            if (App.shouldImplementAndroidWhiteScreenWorkaround)
            {
                new AndroidWhiteScreenWorkaround(companiesListMainStack);
            }
        }

        private async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // While the push is awaited, a second tap only finds lockButtons set and does nothing,
            // so the zone page cannot be pushed twice.
            if (!lockButtons)
            {
                lockButtons = true;

                Company item = e.Item as Company;

                await Navigation.PushAsync(new ZonesListScreen(Model, item, ltViewModel));

                ((ListView)sender).SelectedItem = null;
                lockButtons = false;
            }
        }
        private void startActivityIndicator()
        {
            activityIndicator.IsVisible = true;
            activityIndicator.IsRunning = true;
            // The back button is hidden during loading so the user cannot leave while Init is
            // still running.
            backButton.IsVisible = false;
        }

        private void stopActivityIndicator()
        {
            activityIndicator.IsRunning = false;
            activityIndicator.IsVisible = false;
            backButton.IsVisible = true;
        }
    }
}
