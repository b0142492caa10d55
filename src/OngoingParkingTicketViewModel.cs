/*
 * Holds the display strings for one ongoing parking ticket. Every property wraps a private field
 * that starts as an empty string and raises OnPropertyChanged with the property's own name when
 * set, so bound views can refresh. Values are stored exactly as given, with no formatting or
 * checks, and null is accepted.
 */
namespace DorneNor.Shared
{
    public class OngoingParkingTicketViewModel : BaseViewModel
    {
        /// <summary>
        /// The empty-string defaults mean an unset property reads as "" rather than null. Display
        /// code can therefore tell "never set" apart from an explicit null.
        /// </summary>
        private string startTime = "";
        private string stopTime = "";
        private string duration = "";
        private string zoneNumber = "";
        private string price = "";
        private string serviceFee = "";
        private string vat = "";
        private string merchantName = "";
        private string ticketID = "";
        private string company = "";
        private string regNumber = "";
        private string companyDescription = "";

        public string ticketStartTime
        {
            get { return startTime; }
            set
            {
                startTime = value;
                // The name raised must match the property name exactly, or bindings listening for
                // this property won't update.
                OnPropertyChanged("ticketStartTime");
            }
        }

        public string ticketStopTime
        {
            get { return stopTime; }
            set
            {
                stopTime = value;
                OnPropertyChanged("ticketStopTime");
            }
        }

        public string parkingTicketDuration
        {
            get { return duration; }
            set
            {
                duration = value;
                OnPropertyChanged("parkingTicketDuration");
            }
        }

        public string ticketZoneNumber
        {
            get { return zoneNumber; }
            set
            {
                zoneNumber = value;
                OnPropertyChanged("ticketZoneNumber");
            }
        }

        public string parkingPrice
        {
            get { return price; }
            set
            {
                price = value;
                OnPropertyChanged("parkingPrice");
            }
        }

        /// <summary>
        /// A null here is what leaves the service fee pair out of OngoingParkingTicketPopup; an
        /// empty string still shows the row with a blank value.
        /// </summary>
        public string parkingPriceServiceFee
        {
            get { return serviceFee; }
            set
            {
                serviceFee = value;
                // Raised on every assignment, even when the same value is set again.
                OnPropertyChanged("parkingPriceServiceFee");
            }
        }

        public string parkingPriceVat
        {
            get { return vat; }
            set
            {
                vat = value;
                OnPropertyChanged("parkingPriceVat");
            }
        }

        public string parkingMerchantName
        {
            get { return merchantName; }
            set
            {
                merchantName = value;
                OnPropertyChanged("parkingMerchantName");
            }
        }

        public string parkingTicketId
        {
            get { return ticketID; }
            set
            {
                ticketID = value;
                OnPropertyChanged("parkingTicketId");
            }
        }

        public string parkingTicketCompany
        {
            get { return company; }
            set
            {
                company = value;
                OnPropertyChanged("parkingTicketCompany");
            }
        }

        public string registrationNumber
        {
            get { return regNumber; }
            set
            {
                regNumber = value;
                OnPropertyChanged("registrationNumber");
            }
        }

        public string zoneCompanyDescription
        {
            get { return companyDescription; }
            set
            {
                companyDescription = value;
                OnPropertyChanged("zoneCompanyDescription");
            }
        }

        /// <summary>
        /// Takes no arguments; all values are meant to be filled in through the properties after
        /// creation.
        /// </summary>
        public OngoingParkingTicketViewModel()
        {
        }
    }
}
