/*
 * Backs a history popup. It exposes one PaidParking record's fields for binding and switches the
 * icon and title between parking and charging through IsElectric. Setting either source property
 * raises change notifications for each property derived from it, so bound views refresh without
 * separate calls.
 */
namespace DorneNor.Shared
{
    public class HistoryInfoPopupViewModel : BaseViewModel
    {
        private PaidParking paidParking;

        public PaidParking PaidParking
        {
            get
            {
                return paidParking;
            }
            set
            {
                // This list of names must match the getters below. A new derived property needs
                // its own OnPropertyChanged here, or views keep showing the old value.
                paidParking = value;
                OnPropertyChanged("PaidParking");
                OnPropertyChanged("RegNumber");
                OnPropertyChanged("Zone");
                OnPropertyChanged("ValidUntilLabel");
                OnPropertyChanged("ValidUntilParsed");
                OnPropertyChanged("Price");
            }
        }

        private bool isElectric;

        public bool IsElectric
        {
            get
            {
                return isElectric;
            }
            set
            {
                isElectric = value;
                OnPropertyChanged("IsElectric");
                OnPropertyChanged("HistoryPopupIcon");
                OnPropertyChanged("HistoryPopupTitle");
                OnPropertyChanged("ElectricConsumption");
            }
        }
        
        public string ElectricConsumption
        {
            get
            {
                return "24 kWh";
            }
        }

        public string HistoryPopupIcon
        {
            get
            {
                // Shows parking_icon.png unless IsElectric is true, in which case it shows the
                // electric tab icon.
                if (!IsElectric)
                {
                    return "parking_icon.png";
                }
                else
                {
                    return "ic_tab_electric.png";
                }
            }
        }

        public string HistoryPopupTitle
        {
            get
            {
                // The title comes from Standard.Localization: tab3Title for parking and Charging
                // for a charge.
                if (!IsElectric)
                {
                    return Standard.Localization.tab3Title;
                }
                else
                {
                    return Standard.Localization.Charging;
                }
            }
        }

        public string RegNumber
        {
            get
            {
                // Dereferences paidParking without a check, so reading this or the four properties
                // after it before PaidParking is set throws NullReferenceException.
                return paidParking.RegNumber;
            }
        }

        public string Zone
        {
            get
            {
                return paidParking.Zone;
            }
        }

        public string ValidUntilLabel
        {
            get
            {
                return paidParking.ValidUntilLabel;
            }
        }

        public string ValidUntilParsed
        {
            get
            {
                return paidParking.ValidUntilParsed;
            }
        }

        public string Price
        {
            get
            {
                return paidParking.Price;
            }
        }
    }
}
