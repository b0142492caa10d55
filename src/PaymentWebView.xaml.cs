/*
 * Hosts the card registration web page over a PaymentInfoViewModel. It shows a spinner during each
 * page load. Once the page reaches a Success.html or Failure.html address, it refreshes the model,
 * raises the matching model event and closes the modal page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorneNor.Shared.Standard;

namespace DorneNor.Shared
{
    public partial class PaymentWebView : ContentPage
    {
        public PaymentInfoViewModel Model;

        public PaymentWebView(PaymentInfoViewModel model)
        {
            Model = model;
            // BindingContext is set before InitializeComponent so that XAML bindings resolve
            // against the model.
            BindingContext = Model;
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Runs at the start of each navigation. Any other URL is left to load, and
        /// webOnEndNavigating hides the spinner again.
        /// </summary>
        private async void webOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            StartIndicator();
            var url = e.Url;

            var hasSuccessResponseCode = url.IndexOf("Success.html") >= 0;
            var hasFailedResponseCode = url.IndexOf("Failure.html") >= 0;
            if (hasSuccessResponseCode || hasFailedResponseCode)
            {
                // Refreshing first means subscribers see the updated Info when the event fires.
                await Model.Init();
                if (hasSuccessResponseCode)
                {
                    Model.AddCard();
                }

                if (hasFailedResponseCode)
                {
                    Model.CouldntAddCard();
                }
                await Navigation.PopModalAsync();
            }
        }

        private void webOnEndNavigating(object sender, WebNavigatedEventArgs e)
        {
            StopIndicator();
        }

        void StartIndicator()
        {
            activityIndicator.IsVisible = true;
            activityIndicator.IsRunning = true;
            emptyButton.IsVisible = false;
        }


        void StopIndicator()
        {
            activityIndicator.IsVisible = false;
            activityIndicator.IsRunning = false;
            emptyButton.IsVisible = true;
        }

        void OnBackClicked(object sender, System.EventArgs e)
        {
            Navigation.PopModalAsync();
        }
    }
}
