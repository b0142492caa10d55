/*
 * Builds a page for creating a long-time parking item: the user picks a registration number and a
 * zone, picks a duration, and then buys a ticket or applies for a residential permit. Which of the
 * two happens depends on the create button's text. The car and zone choices are made on sub pages
 * that receive this page, and the chosen offering comes back through SetSelectedAppOffering.
 * Requests go through RequestSender. On success the parent LongTimeParkingView reloads its tickets
 * and navigation pops to root. Other results lead to alerts, the registration flow, a payment
 * popup or a company account popup that calls sendTicketRequest again.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using DorneNor.Shared.Standard;

namespace DorneNor.Shared
{
    /// <summary>
    /// Holds the selection state that the create button reads: selectedRegNr, selectedAppOffering
    /// and totalAddedMinutes. It also keeps the parent view so that finished requests can refresh
    /// that view's ticket list.
    /// </summary>
    public class LongTimeCreateParkingView : ContentPage
    {
        /// <summary>
        /// Static, so one flag is shared by every instance of this page. While it is set, the car,
        /// zone and payment handlers ignore taps. Each handler clears it after its own await
        /// completes, and the reserve-failed branch clears it before it may open the payment
        /// screen.
        /// </summary>
        public static bool lockButtons;
        ButtonAppCompat backButton;
        ButtonAppCompat emptyButton;
        Image zalreroLogo;

        StackLayout menuStack, stack;
        AbsoluteLayout absoluteLayout;
        SearchBar searchbar;
		public ButtonAppCompat selectRegistrationNumberButton;
		public ButtonAppCompat selectZoneButton;
		public ButtonAppCompat createParkingButton;
        /// <summary>
        /// Stays null until SetSelectedAppOffering is called. The create handler refuses to
        /// continue while it is null, because both request kinds read ticketCode or
        /// companyDivisionCode from it.
        /// </summary>
        private AppOffering selectedAppOffering { get; set; }
		RequestSender requestSender;
        Picker companyPicker;
		public List<Car> carList;
		/// <summary>
		/// Static guard for the back button. In this class it is cleared only in the constructor,
		/// so each constructed page accepts one back press.
		/// </summary>
		public static bool lockedClick;
		public static bool zonesLoaded;
		public static bool purchasedTicketsLoaded;
		/// <summary>
		/// The registration number as chosen. It is compared verbatim with permit entries and shown
		/// verbatim in the confirmation; only the price query uses an uppercased, stripped copy.
		/// </summary>
		public string selectedRegNr;
		/// <summary>
		/// Starts hidden and sits between the zone button and the create button in the scrolled
		/// form.
		/// </summary>
		public StackLayout timerSelectorStack;
		/// <summary>
		/// Chosen duration in minutes. Zero blocks ticket creation, the request sends it as
		/// "&lt;n&gt;m", and GetSelectedTime turns it into days for the confirmation text.
		/// </summary>
		public long totalAddedMinutes;
        LongTimeParkingView longTimeParkingView;
        ActivityIndicator activityIndicator;

        /// <summary>
        /// Keeps the parent view so that permit and ticket results can call its
        /// getLongTimePurchasedTickets and reach its app for registration. It resets the static
        /// back guard so that a new page can go back again.
        /// </summary>
        public LongTimeCreateParkingView(LongTimeParkingView longTimeParkingView)
        {
            this.longTimeParkingView = longTimeParkingView;
            lockedClick = false;
            
			// Shown in the top bar in place of emptyButton while a request runs;
			// activateActivityIndicator and stopActivityIndicator swap the two.
			activityIndicator = new ActivityIndicator
			{
                HorizontalOptions = LayoutOptions.End,
				Color = Color.StartParkingButton.ToFormsColor(),
                HeightRequest = 50,
				WidthRequest = 50,
				IsVisible = false,
			};

            NavigationPage.SetHasNavigationBar(this, false);

			menuStack = new StackLayout
			{
				VerticalOptions = LayoutOptions.Start,
				Orientation = StackOrientation.Horizontal,
				BackgroundColor = Color.White.ToFormsColor(),
				HeightRequest = 50,
				Spacing = 0,
			};

            backButton = new ButtonAppCompat(18)
            {
                Image = new FileImageSource() { File = "ic_arrow_back_black_24dp.png" },
                HeightRequest = 50,
                WidthRequest = 50,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
            };
            backButton.Clicked += OnBackButtonClicked;

            zalreroLogo = new Image
            {
                Source = new FileImageSource { File = "zalrero_logo.png" },
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };

            // Blank button with the same size as the back button, so the logo between them stays
            // centred. It is hidden while the activity indicator is showing.
            emptyButton = new ButtonAppCompat(18)
            {
                HeightRequest = 50,
                WidthRequest = 50,
                BackgroundColor = Xamarin.Forms.Color.Transparent
            };


            menuStack.Children.Add(backButton);
            menuStack.Children.Add(zalreroLogo);
            menuStack.Children.Add(emptyButton);
            menuStack.Children.Add(activityIndicator);

            searchbar = new FixedSizeSearchBar(18)
			{
				Placeholder = Localization.search,
                WidthRequest = 400,
                HeightRequest = 50,
				BackgroundColor = Color.White.ToFormsColor(),
			};

            companyPicker = new Picker()
            {
                WidthRequest = 400,
                Title = Localization.selectItemZonePageLabel,
                BackgroundColor = Color.White.ToFormsColor(),
            };

            stack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
            };

			stack.Children.Add(menuStack);

            Label selectRegistrationNumberLabel = new Label()
            {
                TextColor = Color.Black.ToFormsColor(),
                FontSize = 18,
                Margin = new Thickness(0, 0, 0, 0),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Localization.selectRegistrationNumberLabel
            };

			selectRegistrationNumberButton = new ButtonAppCompat(18)
			{
				Text = "...",
				Font = Font.SystemFontOfSize(18),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 50,
                TextColor = Color.White.ToFormsColor(),
				BackgroundColor = Color.DarkGrayButton.ToFormsColor(),
				VerticalOptions = LayoutOptions.End,
				Margin = new Thickness(0, 0, 0, 0),
                CornerRadius = 20,
			};

			selectRegistrationNumberButton.Clicked += selectRegistrationNumberButtonClicked;

			Label selectZoneLabel= new Label()
			{
				TextColor = Color.Black.ToFormsColor(),
                FontSize = 18,
				Margin = new Thickness(0, 20, 0, 0),
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				Text = Localization.selectZoneLabel
			};

            // A HeightRequest of -1 leaves the height to the platform's own measurement, so this
            // button can grow with a longer zone text.
            selectZoneButton = new ButtonAppCompat(18)
			{
				Text = "...",
				Font = Font.SystemFontOfSize(18),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = -1,
                TextColor = Color.White.ToFormsColor(),
                BackgroundColor = Color.DarkGrayButton.ToFormsColor(),
				VerticalOptions = LayoutOptions.End,
				Margin = new Thickness(0, 0, 0, 0),
				CornerRadius = 20,
			};

            selectZoneButton.Clicked += selectZoneButtonClicked;

            // The text of this button also acts as the mode switch: createParkingButtonClicked
            // compares it with two localized strings to decide between buying a ticket and
            // applying for a permit.
            createParkingButton = new ButtonAppCompat(24)
            {
                Text = Localization.createParkingButton,
                Font = Font.SystemFontOfSize(24),
                WidthRequest = 300,
                HeightRequest = 60,
                TextColor = Color.White.ToFormsColor(),
                BackgroundColor = Color.StartParkingButton.ToFormsColor(),
                VerticalOptions = LayoutOptions.EndAndExpand,
                CornerRadius = 20,
            };

            createParkingButton.Clicked += createParkingButtonClicked;

			//scroll
			StackLayout stackLayout = new StackLayout()
			{
				Padding = new Thickness(20, 20),
				Margin = new Thickness(10, 10),
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White.ToFormsColor(),
			};

			timerSelectorStack = new StackLayout()
			{
				BackgroundColor = Color.White.ToFormsColor(),
				IsVisible = false,
			};

			stackLayout.Children.Add(selectRegistrationNumberLabel);
			stackLayout.Children.Add(selectRegistrationNumberButton);
            stackLayout.Children.Add(selectZoneLabel);
			stackLayout.Children.Add(selectZoneButton);
			stackLayout.Children.Add(timerSelectorStack);
            stackLayout.Children.Add(createParkingButton);

			ScrollView scrollView = new ScrollView
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Content = stackLayout,
			};

			stack.Children.Add(scrollView);

            absoluteLayout = new AbsoluteLayout()
            {
                VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Background.ToFormsColor(),
            };

			// With All flags, the bounds (0,0,1,1) are proportional, so the stack fills the whole
			// absolute layout.
			AbsoluteLayout.SetLayoutFlags(stack, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(stack, new Xamarin.Forms.Rectangle(0, 0, 1, 1)); //Take entire size

            absoluteLayout.Children.Add(stack);

			// Filled once at construction from the stored Settings.Cars string; see SetupCarList.
			carList = SetupCarList();

            GoogleAnalyticsServiceConnect.TrackAppPage("Zone View");
            requestSender = new RequestSender();
            Content = absoluteLayout;
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        async void goBack()
		{
			await Navigation.PopToRootAsync();
        }

        /// <summary>
        /// Sends a register request in which the personal number takes the orderCode field and no
        /// company account is attached. Results are handled by sendTicketRequest.
        /// </summary>
        public void registerUser(string personalNumber)
        {
            sendTicketRequest(true, personalNumber, null);
        }

        /// <summary>
        /// Does nothing except show an error until both a registration number and an offering are
        /// selected. After that, the button text picks the ticket path or the permit path. Any
        /// other text falls through with no action.
        /// </summary>
        private async void createParkingButtonClicked(object sender, EventArgs e)
        {
            if (selectedRegNr == null || selectedAppOffering == null)
            {
                showRegNrZoneNotSelectedError();
            }
            else if (createParkingButton.Text.Equals(Localization.createParkingButton))
            {
                // A zero duration stops here after the alert, so no price query or ticket request
                // is sent.
                if (totalAddedMinutes == 0)
                {
                    showTimeSelectedError();
                    return;
                }

                string selectedTime = GetSelectedTime();

                string regNr = null;
                if (selectedRegNr != null)
                {
                    // Uppercases the number and then drops every run of characters other than
                    // letters (including Å, Ä, Ö) and digits. For example, "abc 12-3" becomes
                    // "ABC123".
                    regNr = Regex.Replace(selectedRegNr.ToUpper(), "[^A-ZÅÄÖa-zåäö0-9]+", "");
                }

                AppPriceInfoResponse appPriceInfoResponse = await requestSender.GetAppPriceInfo(null, null, 0, true, regNr, true);
                string estimatedPriceString = Localization.EstimatedPrice + " " + string.Format("{0} SEK", appPriceInfoResponse.price);

                // Blocks until the user answers. The dialog shows the raw registration number, the
                // zone code and description, and the day count from GetSelectedTime; only "yes"
                // sends the request.
                bool createTicketAnswer = await DisplayAlert(Localization.createTicketTitle, Localization.createTicketMessage + "\n\n" + Localization.createTicketMessageRegister + " " + selectedRegNr + 
                "\n" + Localization.zoneDescriptionLabel + selectedAppOffering.ticketCode + ", " + selectedAppOffering.description + "\n" + 
                Localization.time + selectedTime, Localization.yes, Localization.no);
                    if (createTicketAnswer)
                    {
                        // In the purchase path the zone's ticketCode travels as orderCode, and
                        // there is no company account yet. A COMPANY_ACCOUNTS_RESPONSE result
                        // resends it with one.
                        sendTicketRequest(false, selectedAppOffering.ticketCode, null);
                    }
            }
            else if (createParkingButton.Text.Equals(Localization.regPermitMessageLongTime))
            {
                // The permit path first checks the parent's permit list, so that a number that
                // already has a permit gets an alert and no application is sent.
                if (DoesRegistrationNumberAlreadyHavePermit(longTimeParkingView.registrationNumberPermitInformations))
                {
                    await DisplayAlert(Localization.errorTitle, Localization.regPermitMessage, "OK");
                }
                else
                {
                    sendPermitApplicationRequest();
                }
            }
        }

        /// <summary>
        /// Returns true on the first entry whose registrationNumber exactly equals selectedRegNr,
        /// case and spacing included. An empty list gives false.
        /// </summary>
        private bool DoesRegistrationNumberAlreadyHavePermit(List<RegistrationNumberPermitInformation> registrationNumberPermitInformations)
        {
            foreach (RegistrationNumberPermitInformation registrationNumberPermitInformation in registrationNumberPermitInformations)
            {
                if (registrationNumberPermitInformation.registrationNumber.Equals(selectedRegNr))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// totalAddedMinutes is a long, so dividing by 60 is integer division before the result
        /// becomes a double, while dividing by 24 is floating. For example, 2880 minutes gives 48
        /// hours and 2 days, so the text is "2" plus the plural word. 1440 gives 1 day and the
        /// singular word, and 2000 gives 33 hours and 1.375 days.
        /// </summary>
        private string GetSelectedTime()
        {
            double hours = (totalAddedMinutes / 60);

            double days = (hours / 24);

            if (days == 1)
            {
                return days.ToString() + Localization.day;
            }
            else
            {
                return days.ToString() + Localization.days;
            }
        }

		/// <summary>
		/// Sends the registration number and the zone's division code while the indicator runs. Any
		/// successful result refreshes the parent and returns to root. Unsuccessful results show
		/// the server's infoText, and a null response shows regPermitMessage.
		/// </summary>
		private async void sendPermitApplicationRequest()
		{   
            activateActivityIndicator();
            AppResidentialParkingApplicationResponse residentialParkingApplicationResponse = await requestSender.sendPermitApplicationRequest(selectedRegNr, selectedAppOffering.companyDivisionCode);
            stopActivityIndicator();

			if (residentialParkingApplicationResponse != null)
			{
				// All four status branches below do the same thing: reload the parent's tickets
				// and pop to root, whatever the approval status is.
				if (residentialParkingApplicationResponse.internalResultCode.resultCode.Equals(InternalResultCode.SUCCESS))
				{
					if (residentialParkingApplicationResponse.status.Equals("APPROVED"))
					{
                        longTimeParkingView.getLongTimePurchasedTickets();
                        await Navigation.PopToRootAsync();
					}
					else if (residentialParkingApplicationResponse.status.Equals("AUTO_DENIED"))
					{
                        longTimeParkingView.getLongTimePurchasedTickets();
                        await Navigation.PopToRootAsync();
					}
					else if (residentialParkingApplicationResponse.status.Equals("BLOCKED"))
					{
                        longTimeParkingView.getLongTimePurchasedTickets();
                        await Navigation.PopToRootAsync();
					}
					else
					{
                        longTimeParkingView.getLongTimePurchasedTickets();
                        await Navigation.PopToRootAsync();
					}
				}
				else
				{
                    // Each failure code, whether named or not, shows the server's infoText.
                    if (residentialParkingApplicationResponse.internalResultCode.resultCode.Equals(InternalResultCode.PERMIT_AGE_LIMIT_ERROR))
                    {
                        await DisplayAlert(Localization.errorTitle, residentialParkingApplicationResponse.internalResultCode.infoText, "OK");
                    }
                    else if (residentialParkingApplicationResponse.internalResultCode.resultCode.Equals(InternalResultCode.VALID_PERMIT_ALREADY_EXIST))
                    {
                        await DisplayAlert(Localization.errorTitle, residentialParkingApplicationResponse.internalResultCode.infoText, "OK");
                    }
                    else
                    {
					    await DisplayAlert(Localization.errorTitle, residentialParkingApplicationResponse.internalResultCode.infoText, "OK");
					}
				}
			}
			else
			{
				// A null response gets the generic permit message, because there is no server text
				// to show.
				await DisplayAlert(Localization.errorTitle, Localization.regPermitMessage, "OK");
			}
        }

		async Task GoBack()
		{
			await Navigation.PopToRootAsync();
		}

        /// <summary>
        /// Shared by purchases, registration and company account retries. It builds a TicketData,
        /// sends it with the indicator running, and then dispatches on the result code.
        /// </summary>
        private async void sendTicketRequest(bool isRegisterRequest, string orderCode, CompanyAccount companyAccount)
        {
            TicketData ticketData = new TicketData();

            // A register request carries the personal number and the fixed COMPANY_CODE. A
            // purchase carries the registration number, the zone's division code and the minutes;
            // for example, 1440 minutes becomes "1440m".
            if (isRegisterRequest)
            {
                ticketData.orderCode = orderCode;
                ticketData.companyCode = RequestSender.COMPANY_CODE;
            }
            else
            {
                ticketData.registrationNumber = selectedRegNr;
                ticketData.companyCode = selectedAppOffering.companyDivisionCode;
                
                string parkingTime = totalAddedMinutes.ToString() + "m";
                
                ticketData.parkingTime = parkingTime;
            }

            // These are set for both kinds. orderCode is assigned again here, so a purchase also
            // carries the ticket code in it.
            ticketData.session = AppTicketRequest.Session.NO;
            ticketData.orderCode = orderCode;
            ticketData.companyAccount = companyAccount;

            activateActivityIndicator();
            PurchaseTicketResult ticketResult = await requestSender.sendTicketRequest(ticketData, isRegisterRequest, true, 15);
            stopActivityIndicator();

			if (ticketResult != null)
			{
				// Success marks the user as having paid only when the ticket had a price above
				// zero. The parent then reloads its ticket list before the page returns to root.
				if (ticketResult.resultCode.resultCode == InternalResultCode.SUCCESS)
				{
					if (ticketResult.ticket.priceInCents > 0)
					{
						Settings.HaveEverMadePayment = true;
					}
                    longTimeParkingView.getLongTimePurchasedTickets();
                    await Navigation.PopToRootAsync();
				}
                else if (ticketResult.resultCode.resultCode == InternalResultCode.REGISTRATION_REQUIRED)
                {
                    // Clears the stored registration flag and tells the user, then hands control
                    // to the app's registration flow through the parent view.
                    Settings.RegisterStatus = false;
                    await DisplayAlert(Localization.madePaymentTitle, Localization.madePaymentMessage, "OK");
                    longTimeParkingView.app.GoToRegister();
                }
                else if (ticketResult.resultCode.resultCode == InternalResultCode.INVALID_REGISTRATION_BAD_SSN_CHECKSUM)
                {
                    await DisplayAlert(Localization.errorTitle, ticketResult.resultCode.infoText, "OK");
                }
                else if (ticketResult.resultCode.resultCode == InternalResultCode.REGISTRATION_COMPLETE_UNKNOWN_USER)
                {
                    // Removes the top popup first, then opens the payment popup with the password
                    // returned by the server.
                    await PopupNavigation.Instance.PopAsync(true);
                    ShowSelectPaymentPopup(ticketResult.password);
                }
                else if (ticketResult.resultCode.resultCode == InternalResultCode.COMPANY_ACCOUNTS_RESPONSE)
                {
                    // The popup lists the accounts. Each account button calls this method again
                    // with the same orderCode and that account.
                    ShowSelectCompanyAccountPopup(ticketResult.companyAccounts, orderCode);
                }
                else if (ticketResult.resultCode.resultCode == InternalResultCode.RESERVE_FAILED_PERSONAL_IDENTITY_NUMBER_REQUIRED ||
                        ticketResult.resultCode.resultCode == InternalResultCode.RESERVE_FAILED_CARD_DENIED)
                {
                    // Unlocks the buttons first, so that OnPaymentClicked, which checks
                    // lockButtons, can run.
                    lockButtons = false;
                    if (!Settings.customerHasValidPaymentMethod)
                    {
                        // "Select later" is the accept button and "select now" is the cancel
                        // button, so a false answer means the user wants to choose a payment
                        // method now.
                        bool okPressed = await DisplayAlert(Localization.selectPaymentMethodTitle, Localization.selectPaymentMethodText, Localization.selectLater, Localization.selectNow);
                        if (!okPressed)
                        {
                            OnPaymentClicked(null, null);
                        }
                    }
                    else
                    {
                        await DisplayAlert(Localization.errorTitle, ticketResult.resultCode.infoText, "OK");
                    }
                }
                else
                {
                    await DisplayAlert(Localization.errorTitle, ticketResult.resultCode.infoText, "OK");
                }
            }
            else
            {
                await DisplayAlert(Localization.errorTitle, Localization.errorTitle, "OK");
			}
        }

        /// <summary>
        /// Guarded by lockButtons against repeated taps. It loads the payment model before it
        /// pushes the screen. Any exception during loading or pushing shows the message, hides the
        /// indicator and unlocks.
        /// </summary>
        private async void OnPaymentClicked(object sender, EventArgs e)
        {
            if (!lockButtons)
            {
                lockButtons = true;
                try
                {
                    activateActivityIndicator();
                    PaymentInfoViewModel model = new PaymentInfoViewModel();
                    await model.Init();
                    stopActivityIndicator();
                    await Navigation.PushAsync(new PaymentInfoScreen(model));
                    lockButtons = false;
                }
                catch (Exception exception)
                {
                    await DisplayAlert(Localization.errorTitle, exception.Message, "OK");
                    stopActivityIndicator();
                    lockButtons = false;
                }
            }
        }

        /// <summary>
        /// Awaitable register call for popups. It returns null on success and also on a null
        /// response, after showing an alert. Any other result is returned for the caller to
        /// inspect.
        /// </summary>
        public async Task<PurchaseTicketResult> registerUserFromPopUp(string personalNumber)
        {
            activateActivityIndicator();
            TicketData ticketData = new TicketData();
            ticketData.session = AppTicketRequest.Session.NO;
            ticketData.orderCode = personalNumber;
            ticketData.companyCode = RequestSender.COMPANY_CODE;

            PurchaseTicketResult ticketResult = await requestSender.sendTicketRequest(ticketData, true, true, 15);
            stopActivityIndicator();

            if (ticketResult != null)
            {

                if (ticketResult.resultCode.resultCode == InternalResultCode.SUCCESS)
                {
                    return null;
                }
                else
                {
                    return ticketResult;
                }
            }
            else
            {
                await DisplayAlert(Localization.errorTitle, Localization.errorTitle, "OK");
                return null;
            }
        }

        /// <summary>
        /// Starts closing every open popup with animation, without waiting for it to finish.
        /// </summary>
        public void closePopUp()
        {
            if (base.Navigation.NavigationStack.Count > 0)
            {
                base.Navigation.PopAllPopupAsync(true);
            }
        }

		/// <summary>
		/// Stores the offering whose ticketCode and companyDivisionCode the ticket and permit
		/// requests use.
		/// </summary>
		public void SetSelectedAppOffering(AppOffering appOffering)
        {
            selectedAppOffering = appOffering;
        }

		/// <summary>
		/// Pushes the car chooser with this page so that it can report back. The lock is released
		/// once the push completes, not when the sub page closes.
		/// </summary>
		private async void selectRegistrationNumberButtonClicked(object sender, EventArgs e)
		{
			if (!lockButtons)
			{
				lockButtons = true;

				var subPage = new LongTimeCarView(this);
				await Navigation.PushAsync(subPage);

				lockButtons = false;
			}
		}

		/// <summary>
		/// Same pattern as the car chooser, but for the zone sub page.
		/// </summary>
		private async void selectZoneButtonClicked(object sender, EventArgs e)
		{
			if (!lockButtons)
			{
				lockButtons = true;

				var subPage = new LongTimeZoneView(this);
				await Navigation.PushAsync(subPage);

				lockButtons = false;
			}
        }

		/// <summary>
		/// Opens the payment popup, passing the server password and this page so that the popup can
		/// call back; for example, registerUserFromPopUp or closePopUp.
		/// </summary>
		private async void ShowSelectPaymentPopup(string password)
        {
            var popup = new SelectPaymentPopup(password, this);

            await Navigation.PushPopupAsync(popup, true);
        }

		/// <summary>
		/// Expects Settings.Cars to be comma-separated with one trailing character, which is cut
		/// before splitting. For example, "ABC123,DEF456," gives two cars, each with an empty
		/// second field. An empty string gives an empty list.
		/// </summary>
		public List<Car> SetupCarList()
		{
			List<Car> list = new List<Car>();
			string regNrString;
			if (Settings.Cars.Length > 0)
			{
				regNrString = Settings.Cars.Remove(Settings.Cars.Length - 1);
				string[] regNrList = regNrString.Split(',');

				foreach (string s in regNrList)
				{
					list.Add(new Car(s, ""));
				}
			}
			else
			{
				regNrString = "";
			}
			return list;
		}

        /// <summary>
        /// The first press sets the static guard and pops to root. Later presses on the same page
        /// are ignored, so a double tap does not start a second navigation.
        /// </summary>
        private async void OnBackButtonClicked(object sender, EventArgs e)
        {
            if (!lockedClick)
            {
                lockedClick = true;
                await Navigation.PopToRootAsync();
            }
        }
        private async void showTooShortError()
        {
            await DisplayAlert(Localization.tooShortErrorTitle, Localization.longParkingShortErrorMessage, "OK");
        }

        private async void showRegNrZoneNotSelectedError()
        {
            await DisplayAlert(Localization.regNrZoneNotSelectedErrorTitle, Localization.regNrZoneNotSelectedErrorMessage, "OK");
        }

        private async void showTimeSelectedError()
        {
            await DisplayAlert(Localization.timeSelectedErrorTitle, Localization.timeSelectedErrorMessage, "OK");
        }

        private async void showTooLongError()
        {
            await DisplayAlert(Localization.tooLongErrorTitle, Localization.longParkingTooLongErrorMessage, "OK");
        }

        /// <summary>
        /// Puts the spinner in the top bar and hides the placeholder so that the bar keeps its
        /// layout.
        /// </summary>
        private void activateActivityIndicator()
        {
            activityIndicator.IsRunning = true;
            activityIndicator.IsVisible = true;
            emptyButton.IsVisible = false;
        }

        /// <summary>
        /// Undoes activateActivityIndicator; it is called after every awaited request, whatever the
        /// result.
        /// </summary>
        private void stopActivityIndicator()
        {
            activityIndicator.IsRunning = false;
            activityIndicator.IsVisible = false;
            emptyButton.IsVisible = true;
        }

        /// <summary>
        /// The ticket code passed here is resent by whichever account button is tapped.
        /// </summary>
        private async void ShowSelectCompanyAccountPopup(List<CompanyAccount> companyAccounts, string ticketCode)
        {
            var popup = new SelectCompanyAccountPopupPage(companyAccounts, this, ticketCode);

            await Navigation.PushPopupAsync(popup, true);
        }

        /// <summary>
        /// Popup listing the company accounts plus a personal choice. Picking one closes the popups
        /// and resends the ticket request through the owning page.
        /// </summary>
        public class SelectCompanyAccountPopupPage : PopupPage
        {
            LongTimeCreateParkingView longTimeCreateParkingView;
            string ticketCode;

            public SelectCompanyAccountPopupPage(List<CompanyAccount> companyAccounts, LongTimeCreateParkingView longTimeCreateParkingView, string ticketCode)
            {
                this.longTimeCreateParkingView = longTimeCreateParkingView;
                this.ticketCode = ticketCode;

                StackLayout popupLayout = new StackLayout()
                {
                    Margin = 20,
                    Padding = 10,

                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.White.ToFormsColor()
                };
                FixedSizeLabel selectPaymentLabel = new FixedSizeLabel(18)
                {
                    TextColor = Color.Black.ToFormsColor(),
                    Text = Localization.selectPaymentLabel,
                };

                // Adds a "PERSONAL" entry to the list passed in, so the caller's list is changed
                // too. The list is then sorted by CompanyAccount's own comparison, so the personal
                // entry takes whatever place that ordering gives it.
                companyAccounts.Add(new CompanyAccount(new EntityId("PERSONAL"), Localization.Privat, "NO_NOTE"));
                companyAccounts.Sort();

                ButtonAppCompat closeButton = new ButtonAppCompat(16)
                {
                    TextColor = Color.White.ToFormsColor(),
                    BackgroundColor = Color.DarkGrayButton.ToFormsColor(),
                    Text = Localization.close,
                    HeightRequest = 40,
                    WidthRequest = 240,
                    CornerRadius = 20,
                };
                // Closes all popups through the owning page without sending any request.
                closeButton.Clicked += (s, e) =>
                {
                    longTimeCreateParkingView.closePopUp();
                };

                ScrollView scrollView = new ScrollView()
                {
                    HorizontalOptions = LayoutOptions.Center,
                };

                StackLayout stackLayout = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = new Thickness(10, 0, 10, 0),
                };

                stackLayout.Children.Add(selectPaymentLabel);

                int numberOfAccounts = 0;
                foreach (CompanyAccount companyAccount in companyAccounts)
                {
                    ButtonAppCompat accountButton = new ButtonAppCompat(16)
                    {
                        TextColor = Color.White.ToFormsColor(),
                        BackgroundColor = Color.DarkGrayButton.ToFormsColor(),
                        Text = companyAccount.name,
                        HeightRequest = 40,
                        WidthRequest = 240,
                        CornerRadius = 20,
                    };
                    // Each iteration captures its own companyAccount, so every button resends with
                    // the account shown on it.
                    accountButton.Clicked += (s, e) =>
                    {
                        longTimeCreateParkingView.closePopUp();
                        longTimeCreateParkingView.sendTicketRequest(false, ticketCode, companyAccount);
                    };
                    stackLayout.Children.Add(accountButton);
                    numberOfAccounts++;
                }

                stackLayout.Children.Add(closeButton);

                scrollView.Content = stackLayout;

                // With fewer than four accounts the popup height is tied to the inner stack.
                // Otherwise it is left unset and the ScrollView carries the overflow.
                if (numberOfAccounts < 4)
                {
                    popupLayout.HeightRequest = stackLayout.Height;
                }

                popupLayout.Children.Add(scrollView);

                Content = popupLayout;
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
            /// Returning true consumes the hardware back press, so this popup closes only through
            /// its own buttons or a background tap.
            /// </summary>
            protected override bool OnBackButtonPressed()
            {
                return true;
            }

            /// <summary>
            /// Background taps are left to the popup library's default handling.
            /// </summary>
            protected override bool OnBackgroundClicked()
            {
                return base.OnBackgroundClicked();
            }
        }
    }
}
