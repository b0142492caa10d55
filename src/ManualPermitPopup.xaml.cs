/*
 * Collects a manual residential parking application: the driver's motivation text and, when zones
 * are offered, a zone picked by radio button, whose ticket code is stored for the request. The
 * send handler checks the text first and then the zone. It builds the request from the tickets
 * view model plus these inputs and sends it through the main view model. It then shows a
 * confirmation and closes the popup. A shared flag makes the send and close handlers ignore taps
 * while one of them is running.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using DorneNor.Shared.Standard;
using Xamarin.Forms;

using XLabs.Forms.Controls;

namespace DorneNor.Shared
{
    public partial class ManualPermitPopup : PopupPage
    {
        public LongTimeTicketsViewModel Model;
        public LongTimeMainViewModel ltModel;
        /// <summary>
        /// Ticket code of the zone picked by radio button. It stays null until a radio is checked
        /// and is sent as the request's order code.
        /// </summary>
        public string selectedRadioButtonCode;
        /// <summary>
        /// Set while send or close runs, so repeated taps during awaited work are ignored.
        /// </summary>
        public bool lockButtons = false;
        public ManualPermitPopup()
        {
            InitializeComponent();
        }

        public ManualPermitPopup(LongTimeTicketsViewModel vm, LongTimeMainViewModel ltVm)
        {
            InitializeComponent();
            Model = vm;
            ltModel = ltVm; 

            BindingContext = Model;


        }
     
        void OnCheckedRadioButton(object sender, int e)
        {
            
            var radio = sender as CustomRadioButton;

            // Matches the radio's label against the zone names. The next line finds the app zone
            // whose description equals it ignoring case, to get its ticket code. For example, the
            // label "North" matches the description "NORTH".
            var zone = Model.Zones?.FirstOrDefault(z => z == radio.Text);
            var zoneObj = Model.ZonesApp?.FirstOrDefault(x => x.description.ToLower() == zone.ToLower());
            selectedRadioButtonCode = zoneObj.ticketCode;

        }

        async void OnSendClick(object sender, EventArgs e)
        {
            if (lockButtons == false)
            {
                lockButtons = true;
                if (string.IsNullOrEmpty(entryManualText.Text))
                {
                    // The text check comes first, so an empty motivation is reported even when no
                    // zone is picked either.
                    showNoExtraInfoError();

                }
                else if (string.IsNullOrEmpty(selectedRadioButtonCode) && Model.ZonesArray.Count() > 0)
                {
                    // A missing zone is only an error when ZonesArray has entries. With no zones,
                    // the request goes out with a null order code.
                    showRadioButtonError();
                }
                else
                {
                    AppResidentialParkingApplicationRequest req = new AppResidentialParkingApplicationRequest();
                    req.companyDivisionCode = Model.CompanyDivisionCode;
                    req.registrationNumber = Model.RegistrationNumber;
                    req.motivationForApproval = entryManualText.Text;
                    req.orderCode = selectedRadioButtonCode;
                    try
                    {
                        // The confirmation and closing happen only after the send completes
                        // without throwing.
                        await ltModel.SendManualApply(req);
                        await DisplayAlert(Localization.sent, Localization.manualApplicationSent, "OK");
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert(Localization.errorTitle, ex.Message, "OK");
                    }
                }
                lockButtons = false;
            }
            

        }

        async void OnClosePopupClick(object sender, EventArgs e)
        {
            if (lockButtons == false)
            {
                lockButtons = true;
                await PopupNavigation.Instance.PopAsync(true);
                lockButtons = false;
            }
            
        }
        async void showNoExtraInfoError()
        {
            await DisplayAlert(Localization.insufficientText, Localization.enterMoreInformation, "OK");
        }

        async void showRadioButtonError()
        {
            await DisplayAlert(Localization.noZoneSelected, Localization.pleaseSelectZone, "OK");
        }

        
    }
}
