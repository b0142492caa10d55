/*
 * Page code for choosing and managing a payment method: a bank card, or invoice with a delivery
 * type, an email and a personal identity number. It rebuilds which stacks are visible from the
 * view model's Info and values cached in Settings, and it routes saves and card changes through
 * the view model. Customer details are sent to RestServiceBase, and the reply updates Settings.
 * The public lockButtons flag is shared by the handlers, so a tap is ignored while another action
 * is still running.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DorneNor.Shared.Standard;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorneNor.Shared
{
	public partial class PaymentInfoScreen : ContentPage
	{

		public PaymentInfoViewModel Model { get; set; }

		public bool lockButtons;
		public bool allowInvoicePickerChange;
		/// <summary>
		/// Starts true so a customer with no valid method first sees the empty picker.
		/// OnEmptyPickerChanged clears it, and later refreshes then skip the empty state.
		/// </summary>
		public Boolean shouldShowEmptyPickerField = true;

        /// <summary>
        /// Last method the view was built for, used so that repeated Method notifications with the
        /// same value do not rebuild the view.
        /// </summary>
        private PaymentMethod oldMethod = PaymentMethod.NONE;
        /// <summary>
        /// Set when the page leaves the screen, so that OnAppearing rebuilds the view only when the
        /// user comes back, for example after a pushed modal closes.
        /// </summary>
        public bool hasDisappeared;
		public PaymentInfoScreen(PaymentInfoViewModel model)
		{

            Model = model;
            BindingContext = Model;
            SetupUsernameView();
            // Info can be replaced as a whole, so a listener is attached to each new Info object
            // as it arrives. That listener rebuilds the view when Method changes and enables
            // Remove only while a card number is shown.
            Model.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "Info") 
                {
                    Model.Info.PropertyChanged += (s, ev) => {
                        if (ev.PropertyName == "Method") 
                        {
                            if (oldMethod != Model.Info.Method) 
                            {
                                UpdatePaymentTypeView();
                                oldMethod = Model.Info.Method;
                            }
                        
                        } 
                        else if (ev.PropertyName == "MaskedCardNumber") 
                        {
                            RemoveButton.IsEnabled = Model.Info.MaskedCardNumber != Localization.NoCardAdded;
                        }
                    };
                }
            };
			
            try{
                InitializeComponent();
		    }
            catch(Exception e)
		    {
                throw e;
		    }      
            // First build of the visible stacks. It must come after InitializeComponent, because
            // it touches the named XAML elements.
            UpdatePaymentTypeView();
            NavigationPage.SetHasNavigationBar(this, false);
            allowInvoicePickerChange = true;

		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (hasDisappeared)
            {
                UpdatePaymentTypeView();
                hasDisappeared = false;
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            hasDisappeared = true;
        }

        private void OnBackClicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
           

        }

        /// <summary>
        /// async void, so callers cannot await it and its errors are shown here as alerts. Removal
        /// is hidden while a session is running.
        /// </summary>
        protected async void UpdatePaymentTypeView()
        {

            //Check if customer have added method, if not show the picker field
            RemoveButton.IsVisible = !Settings.SessionStarted;
            // No valid method and the empty state not yet dismissed: only the empty picker stack
            // is shown. Otherwise the main picker is shown and setViews decides between the card
            // and invoice stacks.
            if (!Settings.customerHasValidPaymentMethod && shouldShowEmptyPickerField)
            {
                cardInvoice.IsVisible = false;
                cardStack.IsVisible = false;
                emailInvoiceStack.IsVisible = false;
                personNumberStack.IsVisible = false;
                registerButtonStack.IsVisible = false;
                pickerStack.IsVisible = false;
                emptyPickingStack.IsVisible = true;
            } else {
                emptyPickingStack.IsVisible = false;
                pickerStack.IsVisible = true;
                cardInvoice.IsVisible = false;
                cardStack.IsVisible = false;
                try
                {
                    await setViews();
                } 
                catch(Exception e) 
                {
                    await DisplayAlert(Localization.errorTitle, e.Message, "OK");
                };
            }

        }
        private async void AddNewPaymentCard(object sender, EventArgs e)
        {
            // The lock stops a second tap from starting a parallel save while the first one is
            // still awaited.
            if (!lockButtons) {
                lockButtons = true;
                try
                {
                    StartIndicator();
                    await Model.SaveCard();
                    StopIndicator();
                    // Lock is released once the web view is pushed. The success and failure events
                    // raised later rebuild the page or show the bank card popup.
                    await Navigation.PushModalAsync(new PaymentWebView(Model));
                    lockButtons = false;
                    Model.OnAddCardSucceeded += (s, ev) =>
                    {
                        UpdatePaymentTypeView();
                    };

                    Model.OnAddCardFailed += (s, ev) =>
                    {
                        ShowFailedBankCardPopup();
                    };


                }
                catch (Exception ex)
                {
                    StopIndicator();
                    await DisplayAlert(Localization.errorTitle, ex.Message, "OK");
                    lockButtons = false;
                }
            }
        }

        private async void ShowFailedBankCardPopup()
        {
            // Skips the popup while another action holds the lock.
            if (!lockButtons) {
                lockButtons = true;
                await DisplayAlert(Localization.errorTitle, Localization.BankCardPopupDetail, "OK");
                lockButtons = false;
            }
        }
        private async void RemoveCard(object sender, EventArgs e)
        {
            if (!lockButtons) {
                lockButtons = true;
                Boolean result = await DisplayAlert(Localization.RemoveCardHeader, Localization.RemoveCardMessage, Localization.yes, Localization.no);
                if (result){
                    try
                    {
                        StartIndicator();
                        await Model.RemovePaymentCard();
                        StopIndicator();
                        lockButtons = false;
                    }
                    catch (Exception x)
                    {
                        StopIndicator();
                        await DisplayAlert(Localization.errorTitle, x.Message, "OK");
                    }
                }
                lockButtons = false;
            }
        }

		private async void OpenUrlCmd(object sender, EventArgs e)
		{
			if (emailInvoiceStack != null)
			{
                // The email input appears only for ELECTRONIC delivery and is filled in from the
                // stored address when one exists.
                emailInvoiceStack.IsVisible = Model.Info.InvoiceCardType == InvoiceDeliveryType.ELECTRONIC;
				//set current email if not null or empty
				if (!string.IsNullOrEmpty(Settings.userEmail) && emailInvoiceStack.IsVisible)
				{
					Model.EmailText = Settings.userEmail;
				}
			}
			//Set payment method
			try
			{
				await Model.SavePaymentMethod(Model.Info.Method);

			}
			catch (Exception x)
			{
				await DisplayAlert(Localization.errorTitle, x.Message, "OK");
			}
		}

		private void SetupUsernameView()
        {
            // An empty or missing user name hides the logged-in label.
            if (!string.IsNullOrEmpty(Settings.UserName))
            {
                Model.IsUsernameVisible = true;
                Model.UsernameText = Localization.LoggedInText + Settings.UserName;
            } else {
                Model.IsUsernameVisible = false;
            }
        }

        public void OnRegisterClicked(object sender, EventArgs e)
        {
            // Validation stops at the first failed field with an alert and sends nothing. Fields
            // left empty are passed on as empty strings, which updateCustomerDetails leaves off
            // the request.
            if (!lockButtons) {
				GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.RegisterPopUpAction, "Register popup register button pressed");

				//Person number
				var personalNumb = "";
				if (!string.IsNullOrEmpty(personNumber.Text))
                {
                    //Remove all non numbers from input
					personalNumb = Regex.Replace(personNumber.Text, "[^0-9]+", "");
                    if (personalNumb.Length == 10)
                    {
                        personalNumb = Utils.PersonalNumberWithCentury(personalNumb);
                    }
                    if (personalNumb.Length == 12)
                    {
                        // Twelve digits are split after the eighth with a hyphen, so
                        // "199001011234" becomes "19900101-1234". Any other length is sent as the
                        // bare digits.
                        personalNumb = personalNumb.Substring(0, 8) + "-" + personalNumb.Substring(8, 4);
                    }
                } else 
                {
                    // An empty personal number is an error only while its input is visible.
                    if (personNumberStack.IsVisible)
                    {
                        showPersonalNumberError();
                        return;
                    }
                }

                //Email
                var emailAddress = "";
                if (!string.IsNullOrEmpty(email.Text))
                {
                    //Validate email feild
                    Regex mailPattern = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$");
                    if (mailPattern.IsMatch(email.Text))
                    {
                        emailAddress = email.Text;
                    } else 
                    {
                        showEmailError();
                        return;
                    }
                }
                else 
                {
                    // An empty email is rejected only for the electronic-and-printed delivery
                    // type; for other types it is simply omitted.
                    if (Model.Info.InvoiceCardType == InvoiceDeliveryType.ELECTRONIC_AND_PRINTED)
                    {
                        showEmailError();
                        return;
                    }
                }


                //Call update user server method, update labels on success
                updateCustomerDetails(emailAddress, personalNumb);

            }
        }

        /// <summary>
        /// An empty string means leave the field off the request. Null is not equal to "", so the
        /// null email that updatePersonalNumber passes is assigned as null.
        /// </summary>
        private async void updateCustomerDetails(string emailAddress = null, string personalNumber = null)
        {
            var appUpdateCustomerDetailRequest = new AppUpdateCustomerDetailRequest();

            if (emailAddress != "")
            {
                appUpdateCustomerDetailRequest.emailAddress = emailAddress;
            }
            if (personalNumber != "")
            {
                appUpdateCustomerDetailRequest.personalIdentityNumber = personalNumber;
            }
            appUpdateCustomerDetailRequest.userId = Settings.UserId;

            try
            {
                StartIndicator();
                lockButtons = true;
                // The buttons stay locked while the request is awaited. The catch branch releases
                // them if the call throws.
                var response = await new RestServiceBase().UpdateCustomerDetails(appUpdateCustomerDetailRequest);
                lockButtons = false;
                StopIndicator();
                //On success update labes
                if (response.internalResultCode.resultCode.Equals(InternalResultCode.SUCCESS))
                {
                    Settings.UserId = response.userId;
                    Settings.UserName = response.userName;
                    Settings.hasPersonnummer = !string.IsNullOrEmpty(response.personalIdentityNumber);
                    Settings.userEmail = response.emailAddress;
                    if (Settings.hasPersonnummer)
                    {
                        personNumberStack.IsVisible = false;
                    }
                    Model.EmailText = Settings.userEmail;
                    if (Model.Info.InvoiceCardType == InvoiceDeliveryType.ELECTRONIC_AND_PRINTED) 
                    {
                        await DisplayAlert(Localization.Update, Localization.UpdateSuccess, "OK");
                    }
                }
                //On error show alert label
                else 
                {
                    // A rejected personal number gets its own alert, and every other failure shows
                    // the server's info text.
                    if (response.internalResultCode.resultCode.Equals(InternalResultCode.INCORRECT_PERSONAL_IDENTITY_NUMBER))
                    {
                        showPersonalNumberError();
                    } 
                    else 
                    {
                        await DisplayAlert("Fel", response.internalResultCode.infoText, "OK");
                    }
                }
            }
            catch (Exception e)
            {
                StopIndicator();
                await DisplayAlert("Fel", e.Message, "OK");
                lockButtons = false;
            }
        }

        public void updatePersonalNumber(String personalNumber)
        {
            updateCustomerDetails(null, personalNumber);
        }

        private async void OnInvoiceTypePickerChanged(object sender, EventArgs e)
        {
            // allowInvoicePickerChange is set only at the end of the constructor, so selection
            // changes raised while the page is still being built are ignored.
            if (allowInvoicePickerChange) {
                try{
                    var picker = sender as Picker;
                    int index = picker.SelectedIndex;
                    await setViews(index);
                }
                catch(Exception err)
                {
                    await DisplayAlert(Localization.errorTitle, err.Message, "OK");
                }
            }
        }

        private async void OnEmptyPickerChanged(object sender, EventArgs e)
        {
			var picker = sender as Picker;
			int index = picker.SelectedIndex;
            // Index 0 of the empty picker is a placeholder, so a real choice is shifted down by
            // one. For example, index 2 selects payment type 1 and sets the main picker to index
            // 1.
            if (index > 0)
            {
                Model.SelectedPaymentType = index - 1;
                emptyPickingStack.IsVisible = false;
                shouldShowEmptyPickerField = false;
                pickerStack.IsVisible = true;
                this.picker.SelectedIndex = index - 1;
                await setViews(index - 1);
            }
        }

        /// <summary>
        /// Saves the current method first and shows an alert if that fails, then shows the invoice
        /// stack for PREFER_INVOICE and the card stack otherwise. The card button reads add or
        /// change depending on whether a card number is shown.
        /// </summary>
        private async Task setViews(int index = 0)
        {
            StartIndicator();
            RemoveButton.IsEnabled = Model.Info.MaskedCardNumber != Localization.NoCardAdded;
            Model.AddCardButton = Model.Info.MaskedCardNumber == Localization.NoCardAdded ? Localization.AddPaymentCard : Localization.ChangePaymentCard;
            try {
                await Model.SavePaymentMethod(Model.Info.Method);
            }
            catch(Exception e)
            {
				await DisplayAlert(Localization.errorTitle, e.Message, "OK");
			}

            
            cardInvoice.IsVisible = Model.Info.Method == PaymentMethod.PREFER_INVOICE;
            cardStack.IsVisible = !cardInvoice.IsVisible;

            //Set views as visible depends on Picker index
            if (cardInvoice.IsVisible)
            {
                emailInvoiceStack.IsVisible = Model.Info.InvoiceCardType == InvoiceDeliveryType.ELECTRONIC;
                //set current email if not null or empty
                if (!string.IsNullOrEmpty(Settings.userEmail) && emailInvoiceStack.IsVisible)
                {
                    Model.EmailText = Settings.userEmail;
                }
                // The register button is hidden only when a personal number is already on file and
                // the email input is hidden, because then there is nothing left to submit.
                registerButtonStack.IsVisible = true;
                //Check if has personal number, if no update view to show personnumber input
                if (!Settings.hasPersonnummer)
                {
                    personNumberStack.IsVisible = true;
                }
                else 
                {
                    if (! emailInvoiceStack.IsVisible)
                    {
                        registerButtonStack.IsVisible = false;
                    }
                }
            }

            StopIndicator();    
        }
        private void StartIndicator()
        {
            // The spinner and emptyButton swap visibility, so emptyButton is hidden for as long as
            // a request runs.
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

        private async void showPersonalNumberError()
        {
            await DisplayAlert(Localization.invalidPersonnummerTitle, Localization.invalidPersonnummerText, "OK");
        }

        private async void showEmailError()
        {
            await DisplayAlert(Localization.invalidEmailTitle, Localization.invalidEmailText, "OK");
        }

        private async void showCheckBoxError()
        {
            await DisplayAlert(Localization.CheckBoxErrorTitle, Localization.CheckBoxErrorMessage, "OK");
        }

		public void OnTermsAndConditionsClick(object sender, EventArgs e)
		{
			if (!lockButtons) {
                lockButtons = true;
                // The lock is held only while the browser is asked to open the terms page.
                Device.OpenUri(new Uri("https://assets.parking-app.example/pdf/Villkor.pdf"));
                lockButtons = false;
            }
        }

        private void OnSCALinkClicked (object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("https://www.fi.se/sv/bank/andra-betaltjanstdirektivet-psd-2/"));
        }

        private void OnReadMoreLinkClicked (object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("https://www.parking-app.example"));
        }
    }
}
