/*
 * Holds the state behind the purchase popup. SetComponents picks the ticket code and button text
 * from a list of offerings. CreateTicketData combines that ticket code with the registration,
 * company and permit details of a ticket view model. SendPurchaseParking hands the result to the
 * long-term service resolved at construction. SetComponents must run before CreateTicketData, or
 * the order code is null.
 */
using DorneNor.Shared;
using DorneNor.Shared.Standard;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public class PurchaseViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved from the Xamarin.Forms DependencyService when the view model is created;
        /// purchase requests go through it.
        /// </summary>
        private ILongTermService svc;
        string btnText;
        string ticketCode;
        string registerCompleteDescription;

        public List<AppOffering> appOfferings { get; set; } = new List<AppOffering>();

        #region Properties
        public string BtnText
        {
            get { return btnText; }
            set
            {
                btnText = value;
                OnPropertyChanged("BtnText");
            }
        }
        public string TicketCode
        {
            get { return ticketCode; }
            set
            {
                ticketCode = value;
                OnPropertyChanged("TicketCode");
            }
        }
        public string RegisterCompleteDescription
        {
            get { return registerCompleteDescription; }
            set
            {
                registerCompleteDescription = value;
                OnPropertyChanged("RegisterCompleteDescription");
            }
        }


        #endregion

        public PurchaseViewModel()
        {
            this.svc = DependencyService.Get<ILongTermService>();
        }
        public void SetComponents(List<AppOffering> listOfferings)
        {
            if (listOfferings == null)
                return;
            // Every offering without the IS_PERMIT restriction overwrites the button text and
            // ticket code, so the last such offering in the list wins; if none qualifies, both
            // stay unset.
            foreach (var offer in listOfferings)
            {
                if (listOfferings != null && !offer.restriction.Equals(Restriction.IS_PERMIT))
                {
                    string price = "";
                    // A price description takes precedence; otherwise cents are converted to whole
                    // units and truncated, e.g. 12950 cents gives 129.5 and then "129". Zero cents
                    // with no description leaves the price empty.
                    if (!string.IsNullOrEmpty(offer.priceDescription))
                    {
                        price = offer.priceDescription;
                    }
                    else if (offer.priceInCents != 0)
                    {
                        double p = offer.priceInCents / 100d;
                        price = ((int)p).ToString();
                    }
                    BtnText = "30d " + offer.description + Localization.price2 + price + ":-";
                    TicketCode = offer.ticketCode;
                }
            }
        }
        public TicketData CreateTicketData(LongTimeTicketsViewModel vm, bool startPaymentSubscription)
        {
            TicketData ticketData = new TicketData();
            ticketData.registrationNumber = vm.RegistrationNumber;
            ticketData.orderCode = TicketCode;
            ticketData.companyCode = vm.CompanyDivisionCode;
            ticketData.session = AppTicketRequest.Session.NO;
            // The parking time is fixed at 30 days, matching the "30d" prefix on the button text.
            ticketData.parkingTime = "30d";
            ticketData.companyAccount = null;
            ticketData.startPaymentSubscription = startPaymentSubscription;
            // Reads the permit id through permitInfo and PermitId, so both must be set on the
            // passed view model.
            ticketData.residentialParkingPermitId = vm.permitInfo.PermitId.uuid;
            return ticketData;
        }
        /// <summary>
        /// The register flag defaults to false and is passed unchanged to the service.
        /// </summary>
        public async Task<AppTicketResponse> SendPurchaseParking(TicketData ticket, bool isRegisterRequest = false)
        {
            return await svc.SendTicketRequest(ticket, isRegisterRequest);
        }
    }

}
