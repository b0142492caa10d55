/*
 * Lets the user buy a long-term parking ticket or, when opened to extend a permit, send a
 * residential permit application. The constructor builds the bound view model from the main
 * long-term view model, takes over any pending permit-extension registration and zone, and can
 * pre-fill registration and zone from an existing PaidParking. The zone and registration pickers
 * push other screens that write their choice back into Model, and the plus and minus buttons
 * change the time units. OnCreateClicked reads the button caption to pick either the priced ticket
 * purchase or the permit application. The lockButtons flag guards the main actions,
 * lockMenuButtons guards the side-menu items built in SetupLeftPanel, and two helpers show and
 * hide the activity indicator together with emptyButton.
 */
using System;
using System.Text.RegularExpressions;
using DorneNor.Shared.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Rg.Plugins.Popup.Extensions;

namespace DorneNor.Shared
{
	public partial class LongTermParkingAddNewScreen : SideBarPage
    {
        /// <summary>
        /// Bound as BindingContext and passed to CompaniesListScreen, so the zone chosen there
        /// lands in the same selected labels and offering that OnCreateClicked reads.
        /// </summary>
        public LongTimeAddNewViewModel Model;
        /// <summary>
        /// Supplies the offering list that GetPredefinedZone searches by ticket code.
        /// </summary>
        CompaniesViewModel cModel = new CompaniesViewModel();
        /// <summary>
        /// Provides the pending permit-extension values, the long-term parking list checked in
        /// OnAppearing, and the permit list used for the duplicate check.
        /// </summary>
        LongTimeMainViewModel ltMainModel;
        /// <summary>
        /// Set only by GetPredefinedZone; stays null when no offering has the parking's ticket
        /// code.
        /// </summary>
        AppOffering appOffering;
        /// <summary>
        /// True while a main action runs, so extra taps are ignored; every path that sets it must
        /// reset it to false, or the back, zone, registration, time and create buttons stop
        /// responding.
        /// </summary>
        public bool lockButtons = false;
        RequestSender requestSender;
        /// <summary>
        /// Set only from a passed-in parking; while it is non-null, OnAppearing does not replace
        /// the registration with the single saved car.
        /// </summary>
        public string regNbr;
        /// <summary>
        /// Separate guard for side-menu items, so a menu action and a main action do not block each
        /// other.
        /// </summary>
        public bool lockMenuButtons = false;

        /// <summary>
        /// Collapsible group holding the FAQ, customer service and terms items; null until
        /// SetupLeftPanel builds it, and toggled by OnSupportClicked.
        /// </summary>
        StackLayout supportItemsSL;

        /// <summary>
        /// Used by the FAQ, settings, payment and history handlers to get their screens; if it is
        /// left at the constructor's null default, those calls throw inside their try blocks and
        /// the message is shown as an error alert.
        /// </summary>
        public App app;

        public LongTermParkingAddNewScreen(LongTimeMainViewModel ltMainModel, PaidParking parking = null, string regNbr = null, string zone = null, App app = null)
        {
            this.app = app;
            InitializeComponent();
            this.ltMainModel = ltMainModel;
            Model = new LongTimeAddNewViewModel(ltMainModel);

            // Both values must be set for extension mode; the permit caption then makes
            // OnCreateClicked take the permit branch instead of the ticket purchase.
            if (ltMainModel.registrationNumberForPermitExtending != null && ltMainModel.selectedZoneForPermitExtending != null)
            {
                Model.SelectedRegistrationLabel = ltMainModel.registrationNumberForPermitExtending;
                Model.SelectedZoneLabel = ltMainModel.selectedZoneForPermitExtending;
                Model.CreateParkingButton = Standard.Localization.regPermitMessageLongTime;
                Model.statusForPermitExtending = ltMainModel.statusForPermitExtending;
                // The pending values are cleared after copying, so the next screen made from the
                // same main model opens in normal create mode.
                ltMainModel.registrationNumberForPermitExtending = null;
                ltMainModel.selectedZoneForPermitExtending = null;

            }

            // Bound after the extension values are copied, so the first binding pass already sees
            // them.
            BindingContext = Model;

            NavigationPage.SetHasNavigationBar(this, false);

            // A passed-in parking overrides the registration set above; its zone is filled only
            // when it has a ticket code.
            if (parking != null)
            {
                if(parking.RegNumber != null)
                {
                    this.regNbr = parking.RegNumber;
                    Model.SelectedRegistrationLabel = this.regNbr;
                }
                if(parking.TicketCode != null)
                {
                    // GetPredefinedZone is async void, so the constructor returns before the
                    // offering lookup finishes and the zone label shows the raw text until then.
                    GetPredefinedZone(parking);
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Applied on every appearance, including when coming back from a pushed screen.
            if (App.shouldImplementAndroidWhiteScreenWorkaround)
            {
                new AndroidWhiteScreenWorkaround(longTimeParkingAddNewMainStack);
            }

            CarViewViewModel carModel = new CarViewViewModel(false);
            // Example: exactly one saved car and no registration from a parking, so that car's
            // registration is chosen without asking; with two cars the label is left as it is.
            if (carModel.CarList.Count == 1 && regNbr == null)
            {
                Model.SelectedRegistrationLabel = carModel.CarList[0].regNbr;
            }
            // With no existing long-term parkings the page shows the menu button in place of the
            // back button.
            if (ltMainModel.LongTermParkingList.Count == 0)
            {
                menuButton.IsVisible = true;
                backButton.IsVisible = false;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            shouldAnim = false;
        }

        /// <summary>
        /// Holds lockButtons only while the pop runs; a second tap during that time is ignored.
        /// </summary>
        async void OnBackButtonClicked(object sender, EventArgs e)
        {
            
            if (!lockButtons)
            {
                lockButtons = true;
                await Navigation.PopAsync();
                lockButtons = false;
            }
        }

        void OnMenuButtonClick(object sender, EventArgs e)
        {
            if (!lockButtons)
            {
                // The side panel cannot be toggled while a main action holds lockButtons.
                IsShowLeftPanel = !IsShowLeftPanel;
            }
        }

        /// <summary>
        /// Shows "ticketCode, zone" right away, then loads the offerings and keeps the first one
        /// whose ticket code matches. Example: ticket code A1 and zone North show "A1, North"; on a
        /// match AppOffer is set and the time selector is built for that offering, otherwise the
        /// zone label is cleared.
        /// </summary>
        async void GetPredefinedZone(PaidParking parking)
        {
            startActivityIndicator();
            Model.SelectedZoneLabel = parking.TicketCode + ", " + parking.Zone;
            await cModel.Init();
            // Linear scan; the break keeps the first match when several offerings share a ticket
            // code.
            for(int i = 0; i < cModel.offerings.Count; i++)
            {
                if(cModel.offerings[i].ticketCode == parking.TicketCode)
                {
                    appOffering = cModel.offerings[i];
                    break;
                }
            }
            if(appOffering != null)
            {
                Model.AppOffer = appOffering;
                Model.SetupTimeSelector(appOffering);
            }
            else
            {
                Model.SelectedZoneLabel = null;
            }
            stopActivityIndicator();
        }


        /// <summary>
        /// The lock is released once the push completes, not when the companies screen closes; the
        /// choice comes back through the shared Model.
        /// </summary>
        async void OnZoneSelect(object sender, EventArgs e)
        {
            if (!lockButtons)
            {
                lockButtons = true;
                await Navigation.PushAsync(new CompaniesListScreen(Model));
                lockButtons = false;
            }
        }

        async void OnRegisterNumberSelect(object sender, EventArgs e)
        {
            if (!lockButtons)
            {
                lockButtons = true;
                CarViewViewModel carviewModel = new CarViewViewModel(false);
                await Navigation.PushAsync(new CarViewScreen(carviewModel));
                // The handler is attached after the push completes; a null car resets the label to
                // the prompt text, which OnCreateClicked treats as not selected.
                carviewModel.OnCarSelected += (s, c) => {
                    if (c != null)
                    {
                        Model.SelectedRegistrationLabel = c.regNbr;
                    }
                    else
                    {
                        Model.SelectedRegistrationLabel = Standard.Localization.SelectRegistrationNumber;
                    }

                };


                lockButtons = false;
            }
        }

        private void OnPlusClick(object sender, EventArgs e)
        {
            if (!lockButtons)
            {
                lockButtons = true;
                // The tapped button's CommandParameter carries the TimerModel of its row, so one
                // handler serves every time unit.
                Model.IncreaseUnit((sender as Button).CommandParameter as TimerModel);
                lockButtons = false;

                // The workaround is applied again after the time rows change.
                if (App.shouldImplementAndroidWhiteScreenWorkaround)
                {
                    new AndroidWhiteScreenWorkaround(longTimeParkingAddNewMainStack);
                }
            }
        }

        private void OnMinusClick(object sender, EventArgs e)
        {
            if (!lockButtons)
            {
                lockButtons = true;
                // Same pattern as OnPlusClick, lowering the unit of the tapped row.
                Model.DecreaseUnit((sender as Button).CommandParameter as TimerModel);
                lockButtons = false;

                if (App.shouldImplementAndroidWhiteScreenWorkaround)
                {
                    new AndroidWhiteScreenWorkaround(longTimeParkingAddNewMainStack);
                }
            }
        }

        /// <summary>
        /// Checks first that a registration and a zone are chosen and that a user id exists, then
        /// takes one of two branches picked by the button caption: the priced ticket purchase or
        /// the permit application.
        /// </summary>
        async void OnCreateClicked(object sender, EventArgs e)
        {
            if (!lockButtons)
            {
                lockButtons = true;
                // Labels still equal to their prompt strings mean nothing was chosen; the error
                // helper releases the lock only after its alert is closed.
                if (Model.SelectedRegistrationLabel == Standard.Localization.SelectRegistrationNumber || Model.SelectedZoneLabel ==  Standard.Localization.selectZoneLabel)
                {
                    showNotSelectedError();
                }
                else if (string.IsNullOrEmpty(Settings.UserId))
                {
                    await DisplayAlert(Standard.Localization.errorTitle, "Something went wrong. Please log out and log back in", "OK");
                    lockButtons = false;
                }
                else
                {
                    if (Model.CreateParkingButton.Equals(Standard.Localization.createParkingButton))
                    {
                        // Zero added minutes means no time was picked, so nothing is priced or
                        // sent.
                        if (Model.TotalAddedMinutes == 0)
                        {
                            showTimeSelectedError();
                        }
                        else
                        {
                            string ticketCode = Model.AppOffer.ticketCode;
                            string divisionCode = Model.AppOffer.companyDivisionCode;
                            // Minutes to milliseconds for the price request; example: 90 minutes
                            // gives 5,400,000.
                            long updatedTime = Model.TotalAddedMinutes * 60000;
                            bool isUpdatedTime = false;
                            string regNbr = null;
                            if (Model.SelectedRegistrationLabel != null)
                            {
                                // Uppercases the label, then removes every run of characters other
                                // than letters (including Å, Ä, Ö) and digits; example: "abc 123"
                                // becomes "ABC123".
                                regNbr = Regex.Replace(Model.SelectedRegistrationLabel.ToUpper(), "[^A-ZÅÄÖa-zåäö0-9]+", "");
                            }

                            string selectedTime = Model.GetSelectedTime();

                            requestSender = new RequestSender();
                            var priceResponse = await requestSender.GetAppPriceInfo(divisionCode, ticketCode, updatedTime, isUpdatedTime, regNbr, true);
                            // A non-success result shows the server's info text and stops before
                            // the confirmation dialog.
                            if (priceResponse.internalResultCode.resultCode != InternalResultCode.SUCCESS)
                            {
                                await DisplayAlert(Standard.Localization.errorTitle, priceResponse.internalResultCode.infoText, "OK");
                                lockButtons = false;
                                return;
                            }

                            string priceText = Standard.Localization.EstimatedPrice + string.Format(" {0} SEK", priceResponse.price);

                            // The confirmation dialog repeats registration, zone, estimated price
                            // and time; true means the user pressed yes.
                            bool answer = await DisplayAlert(Standard.Localization.createTicketTitle, Standard.Localization.createTicketMessage + "\n\n" + Standard.Localization.createTicketMessageRegister + " " + Model.SelectedRegistrationLabel + "\n" +
                            Standard.Localization.zoneDescriptionLabel + Model.AppOffer.ticketCode + ", " + Model.AppOffer.description + "\n" + priceText + "\n" + Standard.Localization.time + selectedTime, Standard.Localization.yes, Standard.Localization.no);
                            if (answer)
                            {
                                TicketData ticketData = Model.CreateTicketData(false, Model.AppOffer.ticketCode, null);
                                try
                                {
                                    startActivityIndicator();
                                    await Model.SendTicketRequest(ticketData, false);
                                    stopActivityIndicator();
                                    lockButtons = false;
                                    // After sending there are three outcomes: payment needed opens
                                    // the payment prompt, a company-account response opens the
                                    // account popup, and otherwise the screen pops back.
                                    if (Model.IsPaymentRequired)
                                    {
                                        OnPaymentClickedInSide(null, null);
                                    }
                                    else if (Model.IsAccountResponse)
                                    {
                                        await Navigation.PushPopupAsync(
                                            new CompanyAccountPopup(Model.companyAccountsList, Model),
                                            true);

                                        // These handlers are attached after the popup is pushed;
                                        // when the spinner ends they open the payment prompt or,
                                        // once a ticket is bought, reset IsTicketBought and pop
                                        // back.
                                        Model.OnSpinnerStart += (s, ev) =>
                                        {
                                            startActivityIndicator();
                                        };
                                        Model.OnSpinnerEnd += async (s, ev) =>
                                        {
                                            if (Model.IsPaymentRequired)
                                            {
                                                OnPaymentClickedInSide(null, null);
                                            }
                                            else if (Model.IsTicketBought)
                                            {
                                                Model.IsTicketBought = false;
                                                await Navigation.PopAsync();
                                            }
                                            stopActivityIndicator();
                                        };
                                    }
                                    else
                                    {
                                        await Navigation.PopAsync();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    await DisplayAlert(Standard.Localization.errorTitle, ex.Message, "OK");
                                    lockButtons = false;
                                    stopActivityIndicator();
                                }
                            }
                            // Runs for both answers, so declining the confirmation also hides the
                            // spinner and releases the lock.
                            stopActivityIndicator();
                            lockButtons = false;
                        }

                    }
                    else if (Model.CreateParkingButton.Equals(Standard.Localization.regPermitMessageLongTime))
                    {
                        // An existing permit for the selection blocks a new application unless the
                        // extension status is PERMIT_EXPIRED.
                        if (Model.CheckIfPermitExists(ltMainModel.ListRegistrationPermits) && !(Model.statusForPermitExtending == STATUS.PERMIT_EXPIRED))
                        {
                            await DisplayAlert(Standard.Localization.errorTitle, Standard.Localization.regPermitMessage, "OK");
                            lockButtons = false;
                        }
                        else
                        {
                            try
                            {
                                startActivityIndicator();
                                // A non-expired status sends a normal application, and a missing
                                // personal identity number keeps the user here with a popup to add
                                // it; an expired status reapplies using the selected registration
                                // and zone labels.
                                if (!(Model.statusForPermitExtending == STATUS.PERMIT_EXPIRED))
                                {
                                    AppResidentialParkingApplicationResponse status = await Model.SendPermitApplicationRequest();

                                    if (status.status.Equals(Convert.ToString(MessageType.PERSONAL_IDENTITY_NUMBER_MISSING)))
                                    {
                                        showAddPersonalIdentityNumberPopup();
                                        stopActivityIndicator();
                                        lockButtons = false;
                                        return;
                                    }
                                }
                                else
                                {
                                    await Model.SendPermitApplicationRequestWithDivCode(Model.SelectedRegistrationLabel, Model.SelectedZoneLabel);
                                }
                                stopActivityIndicator();
                                await Navigation.PopAsync();
                                lockButtons = false;
                            }
                            catch (Exception ex)
                            {
                                stopActivityIndicator();
                                // This exception message is handled as a finished application and
                                // navigates back instead of showing an error.
                                if (ex.Message.Equals("APP_RESIDENTIAL_PARKING_APPLICATION_RESPONSE"))
                                {
                                    await Navigation.PopAsync();
                                }
                                else
                                {
                                    await DisplayAlert(Standard.Localization.errorTitle, ex.Message, "OK");
                                }
                                lockButtons = false;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// IsPaymentRequired is cleared first so the spinner-end handler does not prompt again. The
        /// accept button is "select later", so a false answer means "select now": payment info is
        /// loaded and its screen is pushed modally.
        /// </summary>
        private async void OnPaymentClickedInSide(object sender, EventArgs e)
        {
            Model.IsPaymentRequired = false;
            bool answer = await DisplayAlert(Standard.Localization.selectPaymentMethodTitle, Standard.Localization.selectPaymentMethodText,
               Standard.Localization.selectLater, Standard.Localization.selectNow);
            if (!answer)
            {
                try
                {
                    startActivityIndicator();
                    PaymentInfoViewModel paymentInfoViewModel = new PaymentInfoViewModel();
                    await paymentInfoViewModel.Init();
                    stopActivityIndicator();
                    await Navigation.PushModalAsync(new PaymentInfoScreen(paymentInfoViewModel));
                }
                catch (Exception e1)
                {
                    await DisplayAlert(Standard.Localization.errorTitle, e1.Message, "OK");
                    stopActivityIndicator();
                }
            }
        }

        /// <summary>
        /// Async void, so the caller carries on at once; lockButtons is released only after the
        /// alert is dismissed.
        /// </summary>
        private async void showNotSelectedError()
        {
            await DisplayAlert(Standard.Localization.regNrZoneNotSelectedErrorTitle, Standard.Localization.regNrZoneNotSelectedErrorMessage, "OK");
            lockButtons = false;
        }

        private async void showTimeSelectedError()
        {
            await DisplayAlert(Standard.Localization.timeSelectedErrorTitle, Standard.Localization.timeSelectedErrorMessage, "OK");
            lockButtons = false;
        }

        private async void showAddPersonalIdentityNumberPopup()
        {
            // The popup receives this page so it can work with it after the user adds the number.
            AddPersonalIdentityNumberPopupPage personalIdentityNumberPopupPage = new AddPersonalIdentityNumberPopupPage(this);
            await Navigation.PushPopupAsync(personalIdentityNumberPopupPage, true);
        }

        #region Helpers

        /// <summary>
        /// emptyButton is hidden while the indicator spins and shown again by
        /// stopActivityIndicator, so the two helpers must be called in pairs.
        /// </summary>
        private void startActivityIndicator()
        {
            activityIndicator.IsVisible = true;
            activityIndicator.IsRunning = true;
            emptyButton.IsVisible = false;
        }

        private void stopActivityIndicator()
        {
            activityIndicator.IsRunning = false;
            activityIndicator.IsVisible = false;
            emptyButton.IsVisible = true;
        }
        #endregion

        #region Side menu

        /// <summary>
        /// Must run before any menu tap, since it creates supportItemsSL. Finds the panel
        /// container, sets the transparent margin from MenuStack's height, initialises a left
        /// panel, takes each item from MenuDrawer and gives it a tap command that calls its handler
        /// with null arguments.
        /// </summary>
        public void SetupLeftPanel()
        {


            PanelContainer = (RelativeLayout)Content.FindByName("baseContainer");

            // Left and right margins are 50, and the top equals MenuStack's requested height.
            TransparentSize = new Thickness(50, ((StackLayout)Content.FindByName("MenuStack")).HeightRequest, 50, 0);

            Init(Helpers.PanelSetEnum.psLeft);

            StackLayout settingsPanel = MenuDrawer.GetSettingsSL();

            StackLayout paymentPanel = MenuDrawer.GetPaymentCardSL();

            StackLayout historyPanel = MenuDrawer.GetHistorySL();

            StackLayout supportPanel = MenuDrawer.GetSupportSL();

            StackLayout customerServicePanel = MenuDrawer.GetCustomerServiceSL();

            StackLayout faqPanel = MenuDrawer.GetFaqSL();

            StackLayout termsPanel = MenuDrawer.GetTermsSL();

            var gestureRecognizerhistorySL = new TapGestureRecognizer
            {
                Command = new Command(() => OnHistoryClicked(null, null))
            };
            historyPanel.GestureRecognizers.Add(gestureRecognizerhistorySL);

            var gestureRecognizerpaymentSL = new TapGestureRecognizer
            {
                Command = new Command(() => OnPaymentClicked(null, null))
            };
            paymentPanel.GestureRecognizers.Add(gestureRecognizerpaymentSL);

            var gestureRecognizerSettingsPanelSL = new TapGestureRecognizer
            {
                Command = new Command(() => OnSettingsClicked(null, null))
            };
            settingsPanel.GestureRecognizers.Add(gestureRecognizerSettingsPanelSL);

            var gestureRecognizerSupportPanelSL = new TapGestureRecognizer
            {
                Command = new Command(() => OnSupportClicked(null, null))
            };
            supportPanel.GestureRecognizers.Add(gestureRecognizerSupportPanelSL);

            var gestureRecognizerCustomerServicePanelSL = new TapGestureRecognizer
            {
                Command = new Command(() => OnCustomerServiceClicked(null, null))
            };
            customerServicePanel.GestureRecognizers.Add(gestureRecognizerCustomerServicePanelSL);

            var gestureRecognizerFaqPanelSL = new TapGestureRecognizer
            {
                Command = new Command(() => OnFaqClicked(null, null))
            };
            faqPanel.GestureRecognizers.Add(gestureRecognizerFaqPanelSL);

            var gestureRecognizerTermsPanelSL = new TapGestureRecognizer
            {
                Command = new Command(() => OnTermsClicked(null, null))
            };
            termsPanel.GestureRecognizers.Add(gestureRecognizerTermsPanelSL);

            // The FAQ, customer service and terms items share one layout, so a single tap on
            // support shows or hides all three.
            supportItemsSL = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor =  Color.FromHex("#254DAFAA").MultiplyAlpha(1.0),
                Margin = new Thickness(0, -6, 0, 0), //offset for border
                Padding = new Thickness(0, 5, 0, 0),
                Children =
            {faqPanel,MenuDrawer.GetItemSeparator() , customerServicePanel , MenuDrawer.GetItemSeparator(),termsPanel , MenuDrawer.GetItemSeparator() }
            };

            // The support group starts collapsed.
            supportItemsSL.IsVisible = false;

            LeftPanel.Content = new StackLayout
            {
                BackgroundColor = Color.White.ToFormsColor(),
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 5),
                Children =
                {
                    historyPanel, MenuDrawer.GetItemSeparator(), paymentPanel, MenuDrawer.GetItemSeparator(), settingsPanel, MenuDrawer.GetItemSeparator(),
                    supportPanel, MenuDrawer.GetItemSeparator(), supportItemsSL
                }
            };

        }



        private void OnSupportClicked(object sender, EventArgs e)
        {
            supportItemsSL.IsVisible = !supportItemsSL.IsVisible;
        }

        private async void OnCustomerServiceClicked(object sender, EventArgs e)
        {
            // Any failure to open the link is ignored with no message.
            try
            {
                await Launcher.OpenAsync(new Uri("https://parking-support.example/support"));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the spinner, gets the FAQ page from app, closes the panel, stops the spinner and
        /// pushes the page modally; any failure shows an alert and releases the menu lock.
        /// </summary>
        private async void OnFaqClicked(object sender, EventArgs e)
        {
            if (!lockMenuButtons)
            {
                lockMenuButtons = true;
                try
                {
                    startActivityIndicator();
                    FaqWebView faqWebView = app.getFaqWebView();
                    await CloseLeftPanel();
                    stopActivityIndicator();
                    await Navigation.PushModalAsync(faqWebView);
                    lockMenuButtons = false;
                }
                catch (Exception ex)
                {
                    await DisplayAlert(Standard.Localization.errorTitle, ex.Message, "OK");
                    stopActivityIndicator();
                    lockMenuButtons = false;
                }
            }
        }

        private void OnTermsClicked(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("https://parking-assets.example/pdf/Villkor.pdf"));
        }

        /// <summary>
        /// Refreshes the stored user name before opening settings; the inner and outer catch blocks
        /// both show the error, stop the spinner and release the menu lock.
        /// </summary>
        private async void OnSettingsClicked(object sender, EventArgs e)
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
                        SettingsScreen settingsView = app.getSettingsScreen();
                        await CloseLeftPanel();
                        stopActivityIndicator();
                        await Navigation.PushModalAsync(settingsView);
                        lockMenuButtons = false;
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert(Standard.Localization.errorTitle, ex.Message, "OK");
                        stopActivityIndicator();
                        lockMenuButtons = false;
                    }
                    
                }
                catch (Exception ex)
                {
                    await DisplayAlert(Standard.Localization.errorTitle, ex.Message, "OK");
                    stopActivityIndicator();
                    lockMenuButtons = false;
                }
            }
        }

        private async void OnPaymentClicked(object sender, EventArgs e)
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
                        // Unlike the settings screen, the payment screen is awaited from app, so
                        // its loading time falls inside the spinner.
                        PaymentInfoScreen paymentView = await app.getPaymentScreen();
                        await CloseLeftPanel();
                        stopActivityIndicator();
                        await Navigation.PushModalAsync(paymentView);
                        lockMenuButtons = false;
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert(Standard.Localization.errorTitle, ex.Message, "OK");
                        stopActivityIndicator();
                        lockMenuButtons = false;
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert(Standard.Localization.errorTitle, ex.Message, "OK");
                    stopActivityIndicator();
                    lockMenuButtons = false;
                }
            }

        }

        /// <summary>
        /// Same order as the other menu items: spinner, build the history screen, close the panel,
        /// stop the spinner, push modally.
        /// </summary>
        private async void OnHistoryClicked(object sender, EventArgs e)
        {
            if (!lockMenuButtons)
            {
                lockMenuButtons = true;
                try
                {
                    startActivityIndicator();
                    HistoryScreen historyView = await app.getHistoryScreen();
                    await CloseLeftPanel();
                    stopActivityIndicator();
                    await Navigation.PushModalAsync(historyView);
                    lockMenuButtons = false;
                }
                catch (Exception ex)
                {
                    await DisplayAlert(Standard.Localization.errorTitle, ex.Message, "OK");
                    stopActivityIndicator();
                    lockMenuButtons = false;
                }
            }

        }

        /// <summary>
        /// Does nothing when no user id is stored; otherwise loads the full profile and updates
        /// Settings.UserName only when the profile and its user are present. Its own spinner calls
        /// overlap the caller's, so the indicator is hidden here before the caller goes on.
        /// </summary>
        private async System.Threading.Tasks.Task CheckUserName()
        {
            if (!string.IsNullOrEmpty(Settings.UserId))
            {
                startActivityIndicator();
                RestServiceBase rsb = new RestServiceBase();
                FullProfile fullProfileResponse = await rsb.GetFullProfile();
                if (fullProfileResponse != null && fullProfileResponse.User != null)
                {
                    Settings.UserName = fullProfileResponse.User.UserName;
                }
                stopActivityIndicator();
            }
        }

        #endregion

    }
}
