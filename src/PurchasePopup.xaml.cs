/*
 * Shows a popup that sells a 30-day ticket. The two-argument constructor copies the ticket view
 * model's offerings into a PurchaseViewModel, which is the binding context. The buy handler asks a
 * recurring-payment question and then a confirmation before sending the purchase through that view
 * model. After a send attempt it reloads the main model, reports a reserve failure and closes the
 * popup. A shared lockButtons flag makes the close and buy handlers ignore taps while either one
 * is still awaiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorneNor.Shared.Standard;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public partial class PurchasePopup : PopupPage
    {
        public LongTimeTicketsViewModel Model;
        public LongTimeMainViewModel MainModel;
        /// <summary>
        /// Set while a handler is awaiting, so taps on either button during that time are ignored;
        /// each handler clears it when it finishes.
        /// </summary>
        public bool lockButtons = false;

        PurchaseViewModel purchaseModel = new PurchaseViewModel();
        List<AppOffering> listOfferings { get; set; } = new List<AppOffering>();

        /// <summary>
        /// Binds an empty PurchaseViewModel; Model, MainModel and the offerings are not set by this
        /// constructor.
        /// </summary>
        public PurchasePopup()
        {
            InitializeComponent();
            BindingContext = purchaseModel;
        }
        public PurchasePopup(LongTimeTicketsViewModel vm, LongTimeMainViewModel mainModel)
        {
            InitializeComponent();
            Model = vm;
            MainModel = mainModel;
            SetupOfferings();
            BindingContext = purchaseModel;
        }
        private void SetupOfferings()
        {
            // A null AppOfferings yields a null list, which SetComponents ignores, leaving the
            // button text and ticket code unset.
            listOfferings = Model.AppOfferings?.Select(off => off)?.ToList();
            purchaseModel.SetComponents(listOfferings);
        }
        async void OnCloseClick(object sender, EventArgs e)
        {
            if (!lockButtons)
            {
                lockButtons = true;
                await PopupNavigation.Instance.PopAsync();
                lockButtons = false;
            }
        }
        async void OnBuyButtonClick(object sender, EventArgs e)
        {
            if (!lockButtons)
            {
                lockButtons = true;
                // Answering yes marks the purchase as a recurring subscription; either answer
                // leads to a second confirmation whose message depends on that answer.
                bool answer = await DisplayAlert(Localization.recurringPaymentTitle, Localization.recurringPaymentMessage + "\n" + Localization.recurringPaymentMessageExtend + "\n\n" + Localization.recurringPaymentMessageExtendNewLine, Localization.yes, Localization.no);

                var startPaymentSubscription = false;
                var confirmTicket = false;

                AppTicketResponse response = null;

                if(answer)
                {
                    confirmTicket = await DisplayAlert(Localization.confirmPurchaseTitle, Localization.confirmPurchaseMessage, Localization.yes, Localization.no);
                    startPaymentSubscription = true;
                }
                else
                {
                    confirmTicket = await DisplayAlert(Localization.confirmPurchaseTitle, Localization.purchaseResidentialParking, Localization.yes, Localization.no);
                }
                if (confirmTicket)
                {
                    // Built before the request so it carries the ticket code picked in
                    // SetComponents and the subscription choice made above.
                    TicketData tData = purchaseModel.CreateTicketData(Model, startPaymentSubscription);
                    bool isRegisterRequest = false;

                    startActivityIndicator();
                    buyBtn.IsEnabled = false;
                    closeBtn.IsEnabled = false;
                    try
                    {
                        // A thrown exception is shown as an alert and leaves response null, so the
                        // reserve-failed check below is skipped.
                        response = await purchaseModel.SendPurchaseParking(tData, isRegisterRequest);
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert(Localization.errorTitle, ex.Message, "OK");
                    }
                    // Runs whether the send succeeded or failed, refreshing the main view's data
                    // before the popup closes.
                    await MainModel.Init();
                    stopActivityIndicator();      

                    if (response != null && response.messageType != null && response.messageType.Equals(InternalResultCode.RESERVE_FAILED))
                    {
                        await DisplayAlert(Localization.errorTitle, Localization.errorTryAgain, "OK");
                    }
                    // The popup closes after every confirmed attempt, successful or not; the
                    // buttons are re-enabled only after the pop completes.
                    await PopupNavigation.Instance.PopAsync();

                    buyBtn.IsEnabled = true;
                    closeBtn.IsEnabled = true;
                }
                else
                {
                    await PopupNavigation.Instance.PopAsync();
                }
                lockButtons = false;
            }
        }

        private void startActivityIndicator()
        {
            activityIndicator.IsVisible = true;
            activityIndicator.IsRunning = true;
        }

        private void stopActivityIndicator()
        {
            activityIndicator.IsRunning = false;
            activityIndicator.IsVisible = false;
        }
    }
}
