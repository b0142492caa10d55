/*
 * Lists the user's saved cars and lets them add, delete or pick one. When the page is opened with
 * an ongoing paid parking, picking a car changes that session's registration number after the user
 * confirms. The Model setter also sets the binding context, so the XAML bindings and the
 * OnCarSelected handler both work against the view model passed to the constructor. Taps go to
 * ChangeRegistrationNumber or to Model.SelectCar, depending on whether paidParking was supplied.
 * The car-selected event then closes the page or, in CHANGE_REGISTRATION mode, applies a newly
 * added car to the session.
 */
using System;
using Android.App;
using DorneNor.Shared.Standard;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorneNor.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CarViewScreen : ContentPage
    {
        //View object
        private CarViewViewModel model;
        /// <summary>
        /// Setting Model also sets BindingContext, so replacing the view model rebinds the whole
        /// page in one step.
        /// </summary>
        public CarViewViewModel Model
        {
            get { return model; }
            set
            {
                model = value;
                BindingContext = model;
            }
        }

        /// <summary>
        /// Null when the page only manages cars; when set, a tapped car changes this session's
        /// registration and ltModel makes the server call.
        /// </summary>
        private PaidParking paidParking;
        private LongTimeMainViewModel ltModel;

        /// <summary>
        /// Name reported to the analytics page tracker when the page is constructed.
        /// </summary>
        private const string PAGE_ID = "Car View Screen";

        /// <summary>
        /// Keeps ShowPopup from starting a second popup while a push is still being awaited.
        /// </summary>
        public bool lockButtons = false;

        public bool shouldPopToRootAsync = false;

        /// <summary>
        /// Mode the page was opened in; only STATUS.CHANGE_REGISTRATION lets the car-selected event
        /// change the session's registration.
        /// </summary>
        public STATUS modelStatus;

        private Entry extraInfoEntry;
        private StackLayout parent;

        public static Timer keyboardTimer;

        /// <summary>
        /// Constructor
        /// </summary>
        public CarViewScreen(CarViewViewModel model, PaidParking paidParking = null, LongTimeMainViewModel ltModel = null, STATUS status = STATUS.DEFAULT)
        {
            // Assigned before InitializeComponent so the BindingContext is already in place when
            // the XAML-built controls are created.
            this.Model = model;
            
            InitializeComponent();
            
            GoogleAnalyticsServiceConnect.TrackAppPage(PAGE_ID);

            this.paidParking = paidParking;
            this.ltModel = ltModel;
            this.modelStatus = status;

            Initialize();
        }

        private void Initialize()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            // Raised by the view model when a car is chosen. Without a paid parking the page just
            // closes. In change-registration mode, a car that came from the new-car flow is
            // applied to the session, and the flag is cleared so a later selection isn't treated
            // as new.
            Model.OnCarSelected += (s, c) =>
            {
                // didnt call this screen from long time parking update screen
                if (paidParking == null)
                {
                    Navigation.PopAsync();
                    return;
                }

                if (modelStatus == STATUS.CHANGE_REGISTRATION && paidParking != null && Model.comesFromNewCar == true)
                {
                    ChangeRegistrationNumber(Model.SelectedCar.regNbr);
                    Model.comesFromNewCar = false;
                }
            };
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // With no saved cars the add-car popup opens at once and shares this page's view
            // model, so the new car lands in the same list.
            if (Model.CarList.Count == 0)
            {
                var popup = new NewCarPopupPage
                {
                    Model = Model
                };

                await Navigation.PushPopupAsync(popup);
            }
            else
            {
                // Reached only when the list already has cars; the workaround receives
                // initialStack from the XAML.
                if (App.shouldImplementAndroidWhiteScreenWorkaround)
                {
                    new AndroidWhiteScreenWorkaround(initialStack);
                }
            }
        }

        private void BackButtonClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void DeleteConfirmation(object sender, EventArgs e)
        {
            // The delete button carries the registration number as its CommandParameter; for
            // "AB12345" the prompt reads areYouSureToDelete followed by "AB12345".
            string lpNumber = (sender as Button).CommandParameter as string;

            var answer = await DisplayAlert(Localization.DeleteRegistrationNumber, Localization.areYouSureToDelete + lpNumber, Localization.yes, Localization.no);
            if (answer)
            {
                // Runs only on "yes"; answering "no" leaves the list untouched.
                Model.RemoveCar(lpNumber);
            }
        }

        private void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            //select the car when you tap it
            
            if(paidParking != null)
            {
                // With a paid parking the tap becomes a registration change for that session
                // instead of a plain selection.
                var regNumber = (e.Item as Car).regNbr;

                ChangeRegistrationNumber(regNumber);
            } else
            {
                // Without a paid parking the tap is handed to the view model, with an empty string
                // as the second argument.
                Model.SelectCar((e.Item as Car).regNbr, "");
            }

            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Allow the user to change the registration number of 
        /// the currently ongoing parking session        
        /// </summary>
        /// <param name="regNumber"></param>
        public async void ChangeRegistrationNumber(string regNumber)
        {
            // if selected car registration number is same as current registration number
            if (paidParking.RegNumber.Equals(regNumber))
            {
                // Picking the car already on the ticket only shows an info alert, and no request
                // is sent.
                await DisplayAlert(Localization.sameRegistrationTitle, Localization.sameRegistrationMessage, "OK");
                return;
            }

            // For a ticket on "AB12345" and a chosen "CD67890" this gives changeString + "AB12345
            // " + till + " CD67890".
            string message = Localization.changeString + paidParking.RegNumber
                             + " " + Localization.till + " " + regNumber;

            var answer = await DisplayAlert(Localization.ChangeRegistrationNumber, message, Localization.yes, Localization.no);
            if (answer)
            {
                //change registration number
                try
                {
                    // Needs both paidParking and ltModel; the server call is made only after the
                    // user answers yes.
                    var resp = await ltModel.ChangeTicketRegistration(paidParking, regNumber);
                    // An APP_INFO_RESPONSE counts as a refusal: its infoText is shown and the page
                    // stays open. Any other reply closes the page.
                    if (resp.messageType == MessageType.APP_INFO_RESPONSE)
                    {
                        await DisplayAlert(Localization.errorTitle, resp.message.infoText, "OK");
                    }
                    else
                    {
                        await Navigation.PopAsync();
                    }

                }
                catch (Exception ex)
                {
                    // Any exception from the request is shown to the user by its message instead
                    // of leaving this async void method.
                    await DisplayAlert(Localization.errorTitle, ex.Message, "OK");
                }
            }
        }

        //BUTTON PLUS
        private async void ShowPopup(object sender, EventArgs e)
        {

            if (lockButtons == false)
            {
                // Set before the await and cleared after it, so further taps are ignored until the
                // push returns.
                lockButtons = true;

                var popup = new NewCarPopupPage
                {
                   Model = Model
                };

                await Navigation.PushPopupAsync(popup);

                lockButtons = false;
            }
        }
    }
}
