/*
 * Code-behind for the long-term parking list page: the constructor binds the page to a
 * LongTimeMainViewModel and builds the slide-out left menu, and OnAppearing loads the ticket list
 * only while the model's OnAppearingCalled flag is false. Row buttons dispatch on each ticket's
 * Status to popups, confirmation alerts, payment or cancellation calls on the model, or pushes of
 * the add-new and car screens. OnButtonClick, OnExtendButtonClick and showAddNewTicketView clear
 * OnAppearingCalled so the list is fetched again the next time the page appears. Two flags,
 * lockButtons for list actions and lockMenuButtons for menu items, make further taps no-ops while
 * async work runs, and the spinner helpers toggle the activity indicator and the empty-state
 * button together.
 */
using System;
using System.Threading.Tasks;
using DorneNor.Shared.Helpers;
using DorneNor.Shared.Standard;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace DorneNor.Shared
{
	/// <summary>
	/// Manage Long Time Parking main screen view.
	/// </summary>
	public partial class LongTimeParkingMainScreen : SideBarPage
	{

        /// <summary>
        /// Set while a list action or the add-new push is being awaited; the menu toggle, info,
        /// extend, status and add-new handlers all return at once while it is true.
        /// </summary>
        public bool lockButtons = false;
        /// <summary>
        /// Separate guard used only by the FAQ, settings, payment and history menu items, so a menu
        /// navigation in progress does not block list actions and a list action does not block the
        /// menu.
        /// </summary>
        public bool lockMenuButtons = false;
		/// <summary>
		/// Holds the FAQ, customer service and terms rows shown beneath the support row; it is
		/// created hidden in SetupLeftPanel and stays null until that method has run.
		/// </summary>
		private StackLayout supportItemsSL;
		/// <summary>
		/// Supplies the FAQ, settings, payment and history screens for the menu and is passed on to
		/// every LongTermParkingAddNewScreen; it is null when the parameterless constructor is used
		/// or no app is given.
		/// </summary>
		public App app;

		/// <summary>
		/// Give access to main view model for long time parking feature.
		/// </summary>
		public LongTimeMainViewModel Model = new LongTimeMainViewModel();
		/// <summary>
		/// Replaced with a new instance each time a CHANGE_REGISTRATION ticket opens CarViewScreen,
		/// so that screen starts from a fresh model rather than one left by an earlier visit.
		/// </summary>
		public CarViewViewModel carviewModel = new CarViewViewModel(false);
		/// <summary>
		/// Initialize view
		/// </summary>
		public LongTimeParkingMainScreen()
		{
			// Only loads the XAML: BindingContext is not set and SetupLeftPanel is not called on
			// this path, so the bound list and the left menu are not wired here.
			InitializeComponent();
		}
			
		/// <summary>
		/// Constructor that is called from code behind
		/// </summary>
		/// <param name="vm">main view model</param>
		public LongTimeParkingMainScreen(LongTimeMainViewModel vm=null,App app = null)
        {
			this.app = app; 
			// A supplied model replaces the default created by the field initializer; the same
			// instance is then passed to the add-new, car and popup screens, so they all work on
			// one list.
			Model = vm ?? Model;
			InitializeComponent();
			// Binding is set after the model is chosen so the XAML bindings resolve against the
			// supplied model, not the discarded default.
			BindingContext = Model;
			NavigationPage.SetHasNavigationBar(this, false);
			// Must run after InitializeComponent, because it looks up baseContainer and MenuStack
			// by name in the loaded Content and casts them.
			SetupLeftPanel();
        }

		/// <summary>
		/// Manages show left menu.
		/// </summary>
		void OnMenuButtonClick(object sender, EventArgs e)
		{
            // The menu toggle is also ignored while a list action holds lockButtons, so the panel
            // cannot open over a running purchase or reload.
            if (!lockButtons)
            {
                IsShowLeftPanel = !IsShowLeftPanel;
            }
		}


		/// <summary>
		/// Manage info popup for new long time parking
		/// </summary>
		/// <param name="sender">Ticket view model</param>
		async void OnInfoClicked(object sender, EventArgs e)
		{
            if (!lockButtons)
            {
                lockButtons = true;
                // Each row's Button carries that row's LongTimeTicketsViewModel in
                // CommandParameter; the info popup receives only its PaidPark.
                var ticket = (sender as Button).CommandParameter as LongTimeTicketsViewModel;
                await Navigation.PushPopupAsync(new InfoTicketPopup(ticket.PaidPark));
                lockButtons = false;
            }
		}

		/// <summary>
		/// Called every screen navigation.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// OnAppearingCalled gates the reload: it is set here and cleared only by handlers that
			// start another ticket flow, so returning from a menu modal or an info popup does not
			// fetch again.
			if (!Model.OnAppearingCalled)
			{
				// The list is emptied before fetching so rows from a previous load are not shown
				// while Init runs, and it stays empty when no user id is stored.
				Model.LongTermParkingList.Clear();
				Model.OnAppearingCalled = true;
				// Without a stored user id nothing is fetched, yet the flag is still set, so the
				// page will not try again until a handler clears it.
				if (!string.IsNullOrEmpty(Settings.UserId))
				{
					FetchData();
				}
			}
		}

		/// <summary>
		/// Called without awaiting from OnAppearing; it runs the spinner around Model.Init and
		/// reports any failure in an alert instead of throwing.
		/// </summary>
		async void FetchData()
		{
			startActivityIndicator();
			try
			{
				await Model.Init();
				// When the loaded list is empty, the add-new screen is pushed at once without
				// animation, so a user with no tickets lands directly in the create flow.
				if(Model.LongTermParkingList.Count == 0)
				{
					showAddNewTicketView(false);
				}
			}
			catch (Exception e)
			{
				await DisplayAlert(Localization.errorTitle, e.Message, "OK");
			}
			// Reached on both the success and the error path, so the spinner is always stopped and
			// the empty-state button shown again after the load attempt.
			stopActivityIndicator();
			// Constructed after loading when the app flag is set; the instance is not kept, so any
			// effect comes from its constructor acting on longTimeParkingMainStack.
			if (App.shouldImplementAndroidWhiteScreenWorkaround)
				new AndroidWhiteScreenWorkaround(longTimeParkingMainStack);
		}


		/// <summary>
		/// Delegate that handle potential extend of long time parking
		/// </summary>
		/// <param name="sender">Ticket view model</param>
		async void OnExtendButtonClick(object sender, EventArgs e)
		{
            if (!lockButtons)
            {
                lockButtons = true;
                var ticket = (sender as Button).CommandParameter as LongTimeTicketsViewModel;
                // Cleared before the push so that when the extend screen is popped, OnAppearing
                // reloads the list and shows the extended ticket.
                Model.OnAppearingCalled = false;
                await Navigation.PushAsync(new LongTermParkingAddNewScreen(Model, ticket.PaidPark,app: app));
                lockButtons = false;
            }
		}

		/// <summary>
		/// Manage btn action (confirmation purchase, payment, approval, etc)
		/// </summary>
		async void OnButtonClick(object sender, EventArgs e)
		{
            if (!lockButtons)
            {
                lockButtons = true;
                var vm = (sender as Button).CommandParameter as LongTimeTicketsViewModel;
                // Cleared for every status, including branches that only show an alert, so any
                // tapped row makes the next appearance refetch the list.
                Model.OnAppearingCalled = false;
                // AUTO_DENIED tickets open the manual permit popup, which receives both the row
                // and the shared model.
                if (vm.Status == STATUS.AUTO_DENIED)
                {
                    var popup = new ManualPermitPopup(vm, Model);
                    await Navigation.PushPopupAsync(popup);
                }
                else if (vm.Status == STATUS.ACTIVE_SUBSCRIPTION)
                {
                    // The confirmation message has the vehicle's registration number appended;
                    // only a yes answer cancels.
                    bool answer = await DisplayAlert(Localization.cancelSubscriptionButton, Localization.cancelSubMessage + vm.RegistrationNumber, Localization.yes, Localization.no);
                    if (answer)
                    {
                        try
                        {
                            startActivityIndicator();
                            // The subscription is cancelled by the permit's uuid, then Init
                            // reloads the list so the row shows its new status.
                            await Model.CancelSubscription(vm.permitInfo.PermitId.uuid);
                            // The list is disabled while Init rebuilds it so rows cannot be tapped
                            // mid-reload; it is re-enabled on success and in the catch.
                            longTermParkingListView.IsEnabled = false;
                            await Model.Init();
                            stopActivityIndicator();
                            longTermParkingListView.IsEnabled = true;
                        }
                        catch (Exception ex)
                        {
                            // If CancelSubscription throws, Init is skipped, so the list keeps its
                            // old rows until the next reload.
                            await DisplayAlert(Localization.errorTitle, ex.Message, "OK");
                            stopActivityIndicator();
                            longTermParkingListView.IsEnabled = true;
                        }

                    }
                }
                else if (vm.Status == STATUS.VALID_PARKING)
                {
                    // VALID_PARKING and ACTIVE_PARKING both open the same PurchasePopup with the
                    // row and the shared model.
                    var popup = new PurchasePopup(vm, Model);
                    await Navigation.PushPopupAsync(popup);
                }
                else if (vm.Status == STATUS.ACTIVE_PARKING)
                {
                    var popup = new PurchasePopup(vm, Model);
                    await Navigation.PushPopupAsync(popup);
                }
                else if (vm.Status == STATUS.CAN_EXTEND)
                {

                }
                else if (vm.Status == STATUS.PERMIT_EXPIRED)
                {
                    // An expired permit's button text decides the path: when it equals the
                    // localized pay label the permit is paid here, otherwise the user is offered
                    // an extension.
                    if (vm.BtnText == Localization.payPermitButton)
                    {
                        bool answer = await DisplayAlert(Localization.payPermitButton, Localization.payPermitButtonMessage + vm.RegistrationNumber + Localization.price1, Localization.yes, Localization.no);
                        if (answer)
                        {
                            lockButtons = true;
                            try
                            {
                                // The ticket data is built inside the try, so a failure while
                                // building it is also reported in the alert.
                                TicketData ticketData = Model.CreateTicketData(vm);
                                startActivityIndicator();
                                longTermParkingListView.IsEnabled = false;
                                // The payment request is sent first and the list is reloaded only
                                // if it succeeds; on failure the old rows stay and the list is
                                // re-enabled.
                                await Model.SendTicketRequest(ticketData, false);
                                await Model.Init();
                                longTermParkingListView.IsEnabled = true;
                                stopActivityIndicator();
                            }
                            catch (Exception ex)
                            {
                                await DisplayAlert(Localization.errorTitle, ex.Message, "OK");
                                longTermParkingListView.IsEnabled = true;
                                stopActivityIndicator();
                            }

                        }
                    }
                    else
                    {
                        bool answer = await DisplayAlert(Localization.ExtendPermitPopupTitle + vm.RegistrationNumber , Localization.ExtendPermitPopupMessage, Localization.yes, Localization.no);
                        if (answer)
                        {
                            lockButtons = true;
                            // The extension target (registration number, zone code and status) is
                            // handed to the add-new screen through fields on the shared model
                            // rather than through constructor arguments.
                            Model.registrationNumberForPermitExtending = vm.RegistrationNumber;
                            Model.selectedZoneForPermitExtending = vm.CompanyDivisionCode;
                            Model.statusForPermitExtending = vm.Status;
                            await Navigation.PushAsync(new LongTermParkingAddNewScreen(Model,app:app));
                            Model.OnAppearingCalled = false;
                        }
                    }
                    // Released for both expired-permit paths, including when the user answers no.
                    lockButtons = false;

                }
                else if (vm.Status == STATUS.APPROVED)
                {
                    // APPROVED tickets follow the same confirm, pay and reload sequence as the pay
                    // path for expired permits.
                    bool answer = await DisplayAlert(Localization.payPermitButton, Localization.payPermitButtonMessage + vm.RegistrationNumber + Localization.price1, Localization.yes, Localization.no);
                    if (answer)
                    {
                        try
                        {
                            TicketData ticketData = Model.CreateTicketData(vm);
                            startActivityIndicator();
                            longTermParkingListView.IsEnabled = false;
                            await Model.SendTicketRequest(ticketData, false);
                            await Model.Init();
                            stopActivityIndicator();
                            longTermParkingListView.IsEnabled = true;
                        }
                        catch (Exception ex)
                        {
                            await DisplayAlert(Localization.errorTitle, ex.Message, "OK");
                            longTermParkingListView.IsEnabled = true;
                            stopActivityIndicator();
                        }
                    }
                }
                else if (vm.Status == STATUS.CHANGE_REGISTRATION)
                {
                    carviewModel = new CarViewViewModel(false);
                    // The car screen gets the new car model, the ticket's PaidPark, the shared
                    // list model and the row's status.
                    await Navigation.PushAsync(new CarViewScreen(carviewModel, vm.PaidPark, Model,vm.Status)); 
                }
                // Released after every branch, including statuses that take no action, so the
                // buttons never stay locked after a tap.
                lockButtons = false;
            }

		}

		void OnAddNewTicket(object sender, EventArgs e)
		{
			// A tap on the add button always uses the animated push; only FetchData's automatic
			// push skips the animation.
			showAddNewTicketView();
		}

		async void showAddNewTicketView(bool shouldAnimateTransition = true)
		{
            if (!lockButtons)
            {
                lockButtons = true;
                // The nulls fill the optional arguments before app, so the screen opens for a new
                // ticket with no PaidPark to extend.
                LongTermParkingAddNewScreen createNewParkingController = new LongTermParkingAddNewScreen(Model,null,null,null,app);
                await Navigation.PushAsync(createNewParkingController, shouldAnimateTransition);
				
				// Only on the unanimated path is the new screen's left panel set up again here,
				// after the push has completed.
				if (!shouldAnimateTransition) 
				{
					createNewParkingController.SetupLeftPanel ();
				}
                // Cleared after the push returns so the list reloads when the add-new screen is
                // popped.
                Model.OnAppearingCalled = false;
                lockButtons = false;
            }
		}

        void startActivityIndicator()
        {
            activityIndicator.IsVisible = true;
            activityIndicator.IsRunning = true;
            // The empty-state button is hidden while the spinner runs so the two are never shown
            // together.
            emptyButton.IsVisible = false;
        }

        void stopActivityIndicator()
        {
            activityIndicator.IsRunning = false;
            activityIndicator.IsVisible = false;
            // The empty-state button is shown again whatever the list now holds; its visibility is
            // not tied to the ticket count here.
            emptyButton.IsVisible = true;
        }

		void SetupLeftPanel()
		{
			// Both names must exist in the loaded XAML; a missing or differently typed element
			// makes these casts throw.
			PanelContainer = (RelativeLayout)Content.FindByName("baseContainer");
			var menuStack = (StackLayout)Content.FindByName("MenuStack");
			// The panel's transparent area is inset 50 on the left and right and by the menu
			// stack's requested height at the top, so the header stays uncovered.
			TransparentSize = new Thickness(50, menuStack.HeightRequest, 50, 0);
			Init(PanelSetEnum.psLeft);

            // Each call returns a row view; every row gets a tap recognizer below that forwards to
            // the matching handler.
            var settingsSL = MenuDrawer.GetSettingsSL();
            var paymentCardSL = MenuDrawer.GetPaymentCardSL();
            var historySL = MenuDrawer.GetHistorySL();
            var supportSL = MenuDrawer.GetSupportSL();
            var customerServiceSL = MenuDrawer.GetCustomerServiceSL();
            var faqSL = MenuDrawer.GetFaqSL();
            var termsSL = MenuDrawer.GetTermsSL();

			TapGestureRecognizer historyGestureRecognizer = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Handlers are invoked with null sender and arguments, which is fine because
                    // none of the menu handlers read them.
                    OnHistoryClicked(null, null);
                })
            };
			historySL.GestureRecognizers.Add(historyGestureRecognizer);

			TapGestureRecognizer paymentGestureRecognizer = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
					OnPaymentClicked(null, null);
                })
            };

			paymentCardSL.GestureRecognizers.Add(paymentGestureRecognizer);

			TapGestureRecognizer settingsGestureRecognizer = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    OnSettingsClicked(null, null);
                })
            };
            settingsSL.GestureRecognizers.Add(settingsGestureRecognizer);

			TapGestureRecognizer supportGestureRecognizer = new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					OnSupportClicked(null, null);
				})
			};
			supportSL.GestureRecognizers.Add(supportGestureRecognizer);

			TapGestureRecognizer customerServiceGestureRecognizer = new TapGestureRecognizer
			{
                Command = new Command(() =>
				{
                    OnCustomerServiceClicked(null, null);
				})
			};
            customerServiceSL.GestureRecognizers.Add(customerServiceGestureRecognizer);


			TapGestureRecognizer faqGestureRecognizer = new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					OnFaqClicked(null, null);
				})
			};
			faqSL.GestureRecognizers.Add(faqGestureRecognizer);

			TapGestureRecognizer termsGestureRecognizer = new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					OnTermsClicked(null, null);
				})
			};
			termsSL.GestureRecognizers.Add(termsGestureRecognizer);


			// The FAQ, customer service and terms rows are grouped in one tinted block so the
			// support row can show or hide them together; the negative top margin pulls it up
			// against the separator above.
			supportItemsSL = new StackLayout
			{
				BackgroundColor = Color.FromHex("#254DAFAA"),
				Margin = new Thickness(0, -6,0, 0),
				Padding = new Thickness(0, 5,0,0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children =
				{
					faqSL,
					MenuDrawer.GetItemSeparator(),
                	customerServiceSL,
                	MenuDrawer.GetItemSeparator(),
					termsSL,
					MenuDrawer.GetItemSeparator(),
				}
			};
			// Starts hidden; only a tap on the support row reveals it.
			supportItemsSL.IsVisible = false;
            // Menu order: history, payment card, settings, support, then the collapsible support
            // items, each followed by a separator.
            LeftPanel.Content = new StackLayout
            {
                BackgroundColor = Color.White.ToFormsColor(),
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 5),
                Children =
                {
                    historySL,
                    MenuDrawer.GetItemSeparator(),
                    paymentCardSL,
                    MenuDrawer.GetItemSeparator(),
                    settingsSL,
                    MenuDrawer.GetItemSeparator(),
                    supportSL,
                    MenuDrawer.GetItemSeparator(),
					supportItemsSL
                }
            };
		}

		void OnSupportClicked(object sender, EventArgs e)
		{
			// Toggles the sub-items with no lock check, so repeated taps simply show and hide
			// them.
			supportItemsSL.IsVisible = !supportItemsSL.IsVisible;
		}

		async void OnCustomerServiceClicked(object sender, EventArgs e)
		{
			// Any exception from opening the external page is caught and ignored, leaving the page
			// unchanged.
			try
			{
				await Launcher.OpenAsync(new Uri("https://parking.example/support"));
			}
			catch (Exception)
			{
			}
		}

        async void OnFaqClicked(object sender, EventArgs e)
        {
            if (!lockMenuButtons)
            {
                lockMenuButtons = true;
                try
                {
                    // Sequence: show the spinner, build the view, close the panel, hide the
                    // spinner, then push the modal; the lock is released only after the push or in
                    // the catch.
                    startActivityIndicator();
                    var faqView = app.getFaqWebView();
                    await CloseLeftPanel();
                    stopActivityIndicator();
                    await Navigation.PushModalAsync(faqView);
                    lockMenuButtons = false;
                }
                catch (Exception ex)
                {
                    await DisplayAlert(Localization.errorTitle, ex.Message, "OK");
                    stopActivityIndicator();
                    lockMenuButtons = false;
                }
            }
        }

        void OnTermsClicked(object sender, EventArgs e)
        {
            // Opened directly, with no lock, spinner or error handling.
            Device.OpenUri(new Uri("https://parking-assets.example/pdf/Villkor.pdf") );
        }

        async void OnSettingsClicked(object sender, EventArgs e)
        {
            if (!lockMenuButtons)
            {
                lockMenuButtons = true;
                try
                {
                    startActivityIndicator();
                    // The stored user name is refreshed from the profile before the settings
                    // screen is built; a failure here skips the screen and is reported by the
                    // outer catch.
                    await CheckUserName();
                    try
                    {
                        // The inner try reports failures while building or showing the settings
                        // screen; both catches release the menu lock.
                        var settingsView = app.getSettingsScreen();
                        await CloseLeftPanel();
                        stopActivityIndicator();
                        await Navigation.PushModalAsync(settingsView);
                        lockMenuButtons = false;
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert(Localization.errorTitle, ex.Message, "OK");
                        stopActivityIndicator();
                        lockMenuButtons = false;
                    }

                }
                catch (Exception ex)
                {
                    await DisplayAlert(Localization.errorTitle, ex.Message, "OK");
                    stopActivityIndicator();
                    lockMenuButtons = false;
                }
            }
        }

        async void OnPaymentClicked(object sender, EventArgs e)
        {
            if (!lockMenuButtons)
            {
                lockMenuButtons = true;
                try
                {
                    startActivityIndicator();
                    await CheckUserName();
                    try
                    {
                        // Unlike the settings screen, the payment screen is obtained
                        // asynchronously and must be awaited before the panel closes.
                        var paymentView = await app.getPaymentScreen();
                        await CloseLeftPanel();
                        stopActivityIndicator();
                        await Navigation.PushModalAsync(paymentView);
                        lockMenuButtons = false;
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert(Localization.errorTitle, ex.Message, "OK");
                        stopActivityIndicator();
                        lockMenuButtons = false;
                    }

                }
                catch (Exception ex)
                {
                    await DisplayAlert(Localization.errorTitle, ex.Message, "OK");
                    stopActivityIndicator();
                    lockMenuButtons = false;
                }
            }
        }

        async void OnHistoryClicked(object sender, EventArgs e)
        {
            if (!lockMenuButtons)
            {
                lockMenuButtons = true;
                try
                {
                    startActivityIndicator();
                    // The history screen is also awaited before the panel is closed and the modal
                    // is pushed.
                    var historyView = await app.getHistoryScreen();
                    await CloseLeftPanel();
                    stopActivityIndicator();
                    await Navigation.PushModalAsync(historyView);
                    lockMenuButtons = false;
                }
                catch (Exception ex)
                {
                    await DisplayAlert(Localization.errorTitle, ex.Message, "OK");
                    stopActivityIndicator();
                    lockMenuButtons = false;
                }
            }
        }

        private async Task CheckUserName()
        {
            // Does nothing without a stored user id; otherwise it fetches the full profile and
            // copies its user name into Settings.
            if (!string.IsNullOrEmpty(Settings.UserId))
            {
                startActivityIndicator();
                var fullProfile = await new RestServiceBase().GetFullProfile();
                // A null profile or user leaves the stored name unchanged; an exception from the
                // fetch passes to the caller's catch.
                if (fullProfile != null && fullProfile.User != null)
                {
                    Settings.UserName = fullProfile.User.UserName;
                }
                stopActivityIndicator();
            }
        }
	}
}
