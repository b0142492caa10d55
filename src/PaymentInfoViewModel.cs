/*
 * Backs the payment settings screen by holding a PaymentInfo, exposing picker lists and indexes
 * bound to it, and calling an IPaymentCardService obtained from DependencyService to read, save
 * and remove payment data. Service calls replace or patch Info and then raise PropertyChanged so
 * bound views refresh. Failures in save and remove surface as an Exception with the localized
 * retry text, while GetCurrent keeps the old Info. The web view calls Init and then AddCard or
 * CouldntAddCard, which raise the two events for any subscribed page.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using DorneNor.Shared.Standard;

namespace DorneNor.Shared
{
    public class PaymentInfoViewModel : BaseViewModel
    {
        public delegate void AddCardSucceeded(object sender, EventArgs e);
        public event AddCardSucceeded OnAddCardSucceeded;

        public delegate void AddCardFailed(object sender, EventArgs e);
        public event AddCardSucceeded OnAddCardFailed;

        /// <summary>
        /// Built once, when the type is first used, so the paper fee shown comes from Settings at
        /// that time; a fee of 29 gives the localized paper text followed by (29:-).
        /// </summary>
        private static string[] DELIVERY_TYPES = { Localization.Electronic + " (*)", Localization.Paper + " (" + Settings.invoiceFeePaper + ":-)" };
        private static string[] PAYMENT_TYPE = { Localization.Card, Localization.Invoice };
        /// <summary>
        /// Same choices with a leading "--" entry, which shifts every index by one, so Card is at
        /// index 1 here and at index 0 in PAYMENT_TYPE.
        /// </summary>
        private static string[] PAYMENT_TYPE_EMPTY = { "--", Localization.Card, Localization.Invoice };

        public bool IsToggled { get; set; }
        
        private PaymentCardViewModel cardVm;
        /// <summary>
        /// Created lazily from Info.Card on first read; replacing Info afterwards does not rebuild
        /// it.
        /// </summary>
        public PaymentCardViewModel CardVM
        {
            get
            {
                return cardVm ?? (cardVm = new PaymentCardViewModel(Info.Card));
            }
        }
        
        private PaymentInfo info = new PaymentInfo();
        IPaymentCardService svc;

        public PaymentInfoViewModel()
        {
            svc = DependencyService.Get<IPaymentCardService>();
        }

        public PaymentInfo Info
        {
            get { return info; }
            set
            {
                info = value;
                OnPropertyChanged("Info");
            }
        }

        /// <summary>
        /// The picker index is cast straight to and from the PaymentMethod enum, so the list order
        /// must match the enum's numeric values.
        /// </summary>
        public int SelectedPaymentType
        {
            get { return (int)Info.Method; }
            set
            {
                Info.Method = (PaymentMethod)value;
                OnPropertyChanged("Info");
                OnPropertyChanged("Method");
            }
        }
        public int SelectedInvoiceType
        {
            get { return (int)Info.InvoiceCardType; }
            set
            {
                Info.InvoiceCardType = (InvoiceDeliveryType)value;
                OnPropertyChanged("Info");
                OnPropertyChanged("InvoiceCardType");
            }
        }
        /// <summary>
        /// Falls back to the localized no-card text when the masked number is null or empty.
        /// </summary>
        public string MaskedCardNumberFormatted
        {
            get
            {
                if (!String.IsNullOrEmpty(Info.MaskedCardNumber))
                {
                    return Info.MaskedCardNumber;
                }
                return Localization.NoCardAdded;

            }
            set
            {
                Info.MaskedCardNumber = value;
                OnPropertyChanged("MaskedCardNumberFormatted");
            }
        }

        private string addCardButtonText;
        public string AddCardButton
        {
            get { return addCardButtonText; }
            set
            {
                addCardButtonText = value;
                OnPropertyChanged("AddCardButton");
            }
        }

        public string[] InvoiceDeliveryTypes
        {
            get
            {
                return DELIVERY_TYPES;
            }
        }

        public string[] PaymentType
        {
            get
            {
                return PAYMENT_TYPE;
            }
        }

        public string[] PaymentTypeEmpty
        {
            get
            {
                return PAYMENT_TYPE_EMPTY;
            }
        }


        /// <summary>
        /// Any service failure is replaced by an Exception that carries only the localized retry
        /// text; the original exception is discarded.
        /// </summary>
        public async Task SavePaymentMethod(PaymentMethod method)
        {
            try
            {
                Info = await svc.AddPaymentMethod(method, Info.InvoiceCardType);
            }
            catch
            {
                throw new Exception(Localization.errorTryAgain);
            }
        }

        public async Task Init()
        {
            await GetCurrent();
        }

        /// <summary>
        /// Only the Url of the added card is copied into Info, and no PropertyChanged is raised for
        /// it.
        /// </summary>
        public async Task SaveCard()
        {
            try
            {
                var addedCard = await svc.Add();
                Info.Url = addedCard.Url;
            }
            catch
            {
                throw new Exception(Localization.errorTryAgain);
            }
        }

        /// <summary>
        /// Because every failure is caught here, Init does not throw on service failures.
        /// </summary>
        public async Task GetCurrent()
        {
            try
            {
                Info = await svc.GetCurrent();
            }
            catch
            {
                // Swallowing exception, the current info is kept
            }
        }

        /// <summary>
        /// The local info hides the field, and only CardRemoved is taken from the service reply.
        /// MaskedCardNumber is set on Info directly, bypassing the formatted setter, so
        /// PropertyChanged for MaskedCardNumberFormatted is raised by hand.
        /// </summary>
        public async Task RemovePaymentCard()
        {
            try
            {
                var info = await svc.Remove();
                Info.CardRemoved = info.CardRemoved;
                Info.MaskedCardNumber = Info.CardRemoved ? Localization.NoCardAdded : Info.MaskedCardNumber;
                OnPropertyChanged("MaskedCardNumberFormatted");
                AddCardButton = Info.CardRemoved ? Localization.AddPaymentCard : Localization.ChangePaymentCard;
            }
            catch
            {
                throw new Exception(Localization.errorTryAgain);
            }
        }

        /// <summary>
        /// Raises the success event with null EventArgs; the null check skips the call when nothing
        /// is subscribed.
        /// </summary>
        public void AddCard()
        {
            if (OnAddCardSucceeded != null)
            {
                OnAddCardSucceeded(this, null);
            }
        }

        public void CouldntAddCard()
        {
            if (OnAddCardFailed != null)
            {
                OnAddCardFailed(this, null);
            }
        }

        private string usernameText = "";
        public string UsernameText
        {
            get { return usernameText; }
            set
            {
                usernameText = value;
                OnPropertyChanged("UsernameText");
            }
        }

        private string emailText = "";
        public string EmailText
        {
            get { return emailText; }
            set
            {
                emailText = value;
                OnPropertyChanged("EmailText");
            }
        }


        private bool isUsernameVisible;
        public bool IsUsernameVisible
        {
            get { return isUsernameVisible; }
            set
            {
                isUsernameVisible = value;
                OnPropertyChanged("IsUsernameVisible");
            }
        }


        /// <summary>
        /// Formatted on every read, so unlike DELIVERY_TYPES it shows the current electronic fee.
        /// </summary>
        public string ElInvoiceInfo
        {
            get
            {
                return string.Format(Localization.ElInvoiceInfo, Settings.invoiceFeeElectronic);
            }
        }
    }
}
