/*
 * Turns one PaidParking ticket or permit into the text and visibility flags a long-term ticket
 * card binds to. The PaidParking constructor finds the latest ValidUntil among the ticket's
 * connected informations, stores it on ticket.permitInfo, then calls generateItem. generateItem
 * fills common fields, takes the first matching branch of a chain of permit flags to set texts,
 * Status and border colour, and ends with merchant, extendable and open-end checks that override
 * button and secondary-line visibility. Setters raise OnPropertyChanged so bound views refresh;
 * some raise only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorneNor.Shared.Standard;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public class LongTimeTicketsViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved from DependencyService in the PaidParking constructor; it stays null when the
        /// parameterless constructor is used.
        /// </summary>
        private ILongTermService svc;

        private STATUS status;

		private IEnumerable<String>  zones;

		private IEnumerable<AppOffering> zonesApp;
		

		private IEnumerable<AppOffering> appOfferings;

		private String registrationNumber;

		private String parkingProvider;

		private String cityDescription;

		private String zoneCode;

		private String zoneDescription;

		private String infoStatus;

        private String infoStatusSec;

        private String infoStatusExtra;

        private String btnText;

        private String extendBtnText;
        private String companyDivisionCode;
        private string permitDescription;
        /// <summary>
        /// Rebuilt by generateItem as a set of offering descriptions, so equal descriptions
        /// collapse into one entry; it becomes null when the permit has no AppOfferings, because
        /// the whole ?. chain yields null.
        /// </summary>
        private HashSet<string> zonesDescription = new HashSet<string>();

		/// <summary>
		/// Initial border colour; generateItem replaces it with "Yellow" for permits waiting for
		/// manual handling and with "Red" for denied or blocked permits.
		/// </summary>
		private string statusBorderColor = "#4DAFAA";

        Xamarin.Forms.LineBreakMode lineBreak = Xamarin.Forms.LineBreakMode.TailTruncation;

		private bool isInfoBtnVisible;

		private bool isParkingProviderVisible;

		private bool isCityDescriptionVisible;

        private DateTime validFromDateTime;

		private bool isZoneCodeVisible;

		private bool isZoneDescriptionVisible;

		private bool isInfoStatusVisible;

        private bool isInfoStatusSecVisible;

        private bool isInfoStatusExtraVisible;

        private String  servicePinCode;

        private bool isServicePinCodeVisible;
        /// <summary>
        /// Both buttons start visible; generateItem hides them only in some branches and in its
        /// final checks, so a fresh instance shows them unless a rule says otherwise.
        /// </summary>
        private bool isBtnVisible = true;
        private bool isExtendBtnVisible = true;

        /// <summary>
        /// Initial state for the expandable text: three lines, show-more offered, show-less not,
        /// button labelled ShowMore; generateItem does not change any of these.
        /// </summary>
        private int labelLines = 3;
        private bool btnShowMore = true;

        private bool btnShowLess;
        private string buttonText = Localization.ShowMore;

        private ButtonState buttonType;

        /// <summary>
        /// Leaves svc null and skips generateItem, so every property keeps its field default.
        /// </summary>
        public LongTimeTicketsViewModel()
        {            
        }

        public STATUS Status
        {
            get => status;
            
            set
            {
                // Notifies only on a real change; unlike the plain setters further down, assigning
                // the same Status twice raises no event.
                if (status != value)
                {
                    status = value;
                    OnPropertyChanged(nameof(Status));
                }
            }
        }

        public IEnumerable<String> Zones
        {
            get => zones;

            set
            {
                // Compares references, so a new sequence with the same contents still notifies;
                // ZonesArray is derived from Zones, so its change is announced too.
                if (zones != value)
                {
                    zones = value;
                    OnPropertyChanged(nameof(Zones));
                    OnPropertyChanged(nameof(ZonesArray));
                }
            }
        }

		public IEnumerable<AppOffering> ZonesApp
		{
			get => zonesApp;

			set
			{
				if (zonesApp != value)
				{
					zonesApp = value;
					OnPropertyChanged(nameof(ZonesApp));
				}
			}
		}


		public IEnumerable<AppOffering> AppOfferings
        {
            get => appOfferings;

            set
            {
                if (appOfferings != value)
                {
                    appOfferings = value;
                    OnPropertyChanged(nameof(AppOfferings));
                }
            }
        }

        public String[] ZonesArray
        {
            // Each read enumerates Zones again and allocates a new array; it yields null when
            // Zones is null.
            get => Zones?.ToArray();
        }

        /// <summary>
        /// Starts as an empty PermitInfo, so bindings to permitInfo see an object even when the
        /// ticket has no permit; generateItem replaces it only when ticket.permitInfo is non-null.
        /// </summary>
        private PermitInfo permit = new PermitInfo();
		

		public String RegistrationNumber
		{
			get => registrationNumber;
           
			set
			{
				if (registrationNumber != value)
				{
					registrationNumber = value;
					OnPropertyChanged(nameof(RegistrationNumber));
				}
			}
		}
        

		public string ParkingProvider
		{
			get => parkingProvider;

			set
			{
				if (parkingProvider != value)
				{
					parkingProvider = value;
					OnPropertyChanged(nameof(ParkingProvider));
				}
			}
		}

		public string CityDescription
		{
			get => cityDescription;

			set
			{
				if (cityDescription != value)
				{
					cityDescription = value;
					OnPropertyChanged(nameof(CityDescription));
				}
			}
		}

		public string ZoneCode
		{
			get => zoneCode;

			set
			{
				if (zoneCode != value)
				{
					zoneCode = value;
					OnPropertyChanged(nameof(ZoneCode));

				}
			}
		}

		public string ZoneDescription
		{
			get => zoneDescription;

			set
			{
				if (zoneDescription != value)
				{
					zoneDescription = value;
					OnPropertyChanged(nameof(ZoneDescription));
				}
			}
		}

		public String InfoStatus
        {
            get => infoStatus;
			
            set
            {
                if (infoStatus != value)
                {
                    infoStatus = value;
                    OnPropertyChanged(nameof(InfoStatus));
                }
            }
        }

        public String InfoStatusSec
        {
            get => infoStatusSec;

            set
            {
                if (infoStatusSec != value)
                {
                    infoStatusSec = value;
                    OnPropertyChanged(nameof(InfoStatusSec));
                }
            }
        }

        public String InfoStatusExtra
        {
            get => infoStatusExtra;

            set
            {
                if (infoStatusExtra != value)
                {
                    infoStatusExtra = value;
                    OnPropertyChanged(nameof(InfoStatusExtra));
                }
            }
        }

		/// <summary>
		/// From here on, setters notify on every assignment, even when the value is unchanged;
		/// generateItem writes the btnText field directly in most branches instead of using this
		/// setter.
		/// </summary>
		public String BtnText
        { 
        	get => btnText;
            set {
                btnText = value;
                OnPropertyChanged(nameof(BtnText));
            }
        }

        public String ExtendBtnText
        {
            get => extendBtnText;
            set
            {
                extendBtnText = value;
                OnPropertyChanged(nameof(ExtendBtnText));
            }
        }

        public String StatusBorderColor
        {
            get => statusBorderColor;
            set
            {
                statusBorderColor = value;
                OnPropertyChanged(nameof(StatusBorderColor));
            }
        }

        public String CompanyDivisionCode
        {
            get => companyDivisionCode;
            set
            {
                companyDivisionCode = value;
                // The name is passed as a literal, so renaming the property requires changing this
                // string too, or bindings will not refresh.
                OnPropertyChanged("CompanyDivisionCode");
            }
        }

        public string PermitDescription
        {
            get => permitDescription;
            set
            {
                permitDescription = value;
                OnPropertyChanged("PermitDescription");
            }
        }

        public LineBreakMode LineBreak
        {
            get => lineBreak;
            set
            {
                lineBreak = value;
                OnPropertyChanged(nameof(LineBreak));
            }
        }

		public bool IsBtnVisible
        {
            get => isBtnVisible;
            set
            {
                isBtnVisible = value;
                OnPropertyChanged(nameof(IsBtnVisible));
            }
        }

        public bool IsExtendBtnVisible
        {
            get => isExtendBtnVisible;
            set
            {
                isExtendBtnVisible = value;
                OnPropertyChanged(nameof(IsExtendBtnVisible));
            }
        }

        public bool IsInfoBtnVisible
        {
            get => isInfoBtnVisible;
            set
            {
                isInfoBtnVisible = value;
                OnPropertyChanged(nameof(IsInfoBtnVisible));
            }
        }

		public bool IsParkingProviderVisible
        {
            get => isParkingProviderVisible;
            set
            {
                isParkingProviderVisible = value;
                OnPropertyChanged(nameof(IsParkingProviderVisible));
            }
        }

		public bool IsCityDescriptionVisible
        {
            get => isCityDescriptionVisible;
            set
            {
                isCityDescriptionVisible = value;
                OnPropertyChanged(nameof(IsCityDescriptionVisible));
            }
        }

        public DateTime ValidFromDateTime
        {
			get => validFromDateTime;
            set
            {
                validFromDateTime = value;
                OnPropertyChanged(nameof(ValidFromDateTime));
            }
        }

		public bool IsZoneCodeVisible
        {
            get => isZoneCodeVisible;
            set
            {
                isZoneCodeVisible = value;
                OnPropertyChanged(nameof(IsZoneCodeVisible));
            }
        }

		public bool IsZoneDescriptionVisible
        {
            get => isZoneDescriptionVisible;
            set
            {
                isZoneDescriptionVisible = value;
                OnPropertyChanged(nameof(IsZoneDescriptionVisible));
            }
        }

		public bool IsInfoStatusVisible
        {
            get => isInfoStatusVisible;
            set
            {
                isInfoStatusVisible = value;
                OnPropertyChanged(nameof(IsInfoStatusVisible));
            }
        }

        public bool IsInfoStatusSecVisible
        {
            get => isInfoStatusSecVisible;

            set
            {
                isInfoStatusSecVisible = value;
                OnPropertyChanged(nameof(IsInfoStatusSecVisible));
            }
        }

        public bool IsInfoStatusExtraVisible
        {
            get => isInfoStatusExtraVisible;

            set
            {
                isInfoStatusExtraVisible = value;
                OnPropertyChanged(nameof(IsInfoStatusExtraVisible));
            }
        }

        public string ServicePinCode
        {
            get => servicePinCode;
            set
            {
                if (servicePinCode != value)
                {
                    servicePinCode = value;
                    OnPropertyChanged(nameof(ServicePinCode));
                }
            }
        }

        public bool IsServicePinCodeVisible
        {
            get => isServicePinCodeVisible;
            set
            {
                isServicePinCodeVisible = value;
                OnPropertyChanged(nameof(IsServicePinCodeVisible));
            }
        }

        public int LabelLines
        {
            get => labelLines;

            set
            {
                labelLines = value;
                OnPropertyChanged(nameof(LabelLines));
            }
        }

        public bool BtnShowMore
        {
            get => btnShowMore;

            set
            {
                btnShowMore = value;
                OnPropertyChanged(nameof(BtnShowMore));
            }
        }

        public bool BtnShowLess
        {
            get => btnShowLess;

            set
            {
                btnShowLess = value;
                OnPropertyChanged(nameof(BtnShowLess));
            }
        }

        public ButtonState ButtonType
        {
            get => buttonType;

            set
            {
                buttonType = value;
                OnPropertyChanged(nameof(ButtonType));
            }
        }

        public String ButtonText
        {
            get => buttonText;

            set
            {
                buttonText = value;
                OnPropertyChanged(nameof(ButtonText));
            }
        }

        /// <summary>
        /// Lower-case name is part of the binding surface; it holds the ticket's PermitInfo once
        /// generateItem has copied it.
        /// </summary>
        public PermitInfo permitInfo { get => permit; set { permit = value; OnPropertyChanged(nameof(permitInfo)); } }

        /// <summary>
        /// Starts as new PaidParking(false) so PaidPark is non-null before the PaidParking
        /// constructor assigns the real ticket.
        /// </summary>
        private PaidParking paidPark = new PaidParking(false);

        public PaidParking PaidPark { get => paidPark; set { paidPark = value; OnPropertyChanged(nameof(PaidPark)); } }

        /// <summary>
        /// Builds the card for one ticket. When connected TicketInformations exist,
        /// ticket.permitInfo must be non-null and each ValidUntil must parse with DateTime.Parse,
        /// otherwise this constructor throws.
        /// </summary>
        public LongTimeTicketsViewModel(PaidParking ticket)
        {
            svc = DependencyService.Get<ILongTermService>();
            PaidPark = ticket;
            if (ticket.TicketInformations != null && ticket.TicketInformations.Count > 0)
            {
                List<DateTime?> listOfDates = new List<DateTime?>();
                foreach(PermitInfo info in ticket.TicketInformations)
                {
                    // Every element added is a parsed value, so the list never holds null and the
                    // cast after Max cannot fail.
                    listOfDates.Add(DateTime.Parse(info.ValidUntil));
                }
                // Keeps the latest instant: of two informations whose ValidUntil parse to an
                // earlier and a later time, the later one becomes connectedTicketValidUntil.
                DateTime max = (DateTime)listOfDates.Max(r => r);
                ticket.permitInfo.connectedTicketValidUntil = max;
            }
            
            // Runs after connectedTicketValidUntil is set, because the active-subscription and
            // active-parking branches format that value into InfoStatusSec.
            generateItem(ticket);
        }

        
        /// <summary>
        /// Sets display state from the ticket in a fixed order: common fields, then the first
        /// matching permit branch, then final overrides. Branch order decides which flag wins; a
        /// permit with both HasActiveSubscription and HasActiveParking is shown as a subscription.
        /// Nothing is cleared beforehand, so calling this again on the same instance keeps values
        /// from the earlier call that the new branch leaves untouched.
        /// </summary>
        public void generateItem(PaidParking ticket)
        {
            IsInfoStatusVisible = true;
            IsParkingProviderVisible = false;
            extendBtnText = Localization.extendPermitParkingButton;


            // The pin line appears only for a non-empty code; otherwise IsServicePinCodeVisible
            // keeps its previous value, false on a new instance.
            if (!String.IsNullOrEmpty(ticket.ServicePinCode))
			{
				IsServicePinCodeVisible = true;
				ServicePinCode = $"{Localization.ServicePinCode}: {ticket.ServicePinCode}";
			}
            
            // A non-null MerchantDescription shows the provider line, but the active-parking
            // branch below sets IsParkingProviderVisible back to false.
            if (ticket.MerchantDescription != null)
            {
                ParkingProvider = $"{Localization.parkingProvider}{ticket.MerchantDescription} ";

                IsParkingProviderVisible = true;
            }

            if (ticket.permitInfo != null)
            {
                permitInfo = ticket.permitInfo;
                CompanyDivisionCode = ticket.permitInfo.CompanyDivisionCode;
                // Copies the offerings into a new list; AppOfferings becomes null when the permit
                // has none.
                AppOfferings = ticket.permitInfo.AppOfferings?.Select(off => off)?.ToList();
                // Keeps only offerings of the permit's own company division whose restriction is
                // "IS_PERMIT", and stores their descriptions. For three such offerings described
                // A, A and B, Zones holds A and B.
                zonesDescription = ticket.permitInfo.AppOfferings?.Where(off => off.companyDivisionCode == ticket.permitInfo.CompanyDivisionCode && off.restriction == "IS_PERMIT")
                    .Select(off => off.description)
                    .ToHashSet();
                Zones = zonesDescription?.Select(desc => desc);
                // Same filter as zonesDescription but without deduplication, so all three
                // offerings in that example stay; this is a lazy query, evaluated again on each
                // enumeration.
                ZonesApp = ticket.permitInfo.AppOfferings?.Where(off => off.companyDivisionCode == ticket.permitInfo.CompanyDivisionCode && off.restriction == "IS_PERMIT")
                                    .Select(off => off);
            }

            // Subscription branch: reads PermitInformations[0], so that list must hold at least
            // one entry, and parses its ValidUntil and the permit's NextCharge with
            // DateTime.Parse. The second InfoStatus assignment replaces statusLabel.
            if(ticket.permitInfo != null && ticket.permitInfo.HasActiveSubscription)
            {
                RegistrationNumber = ticket.permitInfo.RegistrationNumber;
                CityDescription = $"{Localization.parkingProvider}{ticket.permitInfo.CompanyDescription} ";
                IsCityDescriptionVisible = true;
                InfoStatus = Localization.statusLabel;
                IsZoneCodeVisible = true;
                ZoneCode = $"{Localization.ZoneNumber}{ticket.permitInfo.OrderCode} ";
                IsZoneDescriptionVisible = true;
                ZoneDescription = $"{Localization.zoneDescriptionLabel}{ticket.PermitInformations[0].ZoneDescription} ";
                
                InfoStatus = $"{Localization.validUntilLabelPermit}{Utils.parseDateTimeToENCulture(DateTime.Parse(ticket.PermitInformations[0].ValidUntil))}";
                isInfoStatusSecVisible = true;
                // Shows the latest connected-ticket end found by the constructor next to the
                // permit's own end date.
                InfoStatusSec = $"{Localization.validUntilLabel}{Utils.parseDateTimeToENCulture(ticket.permitInfo.connectedTicketValidUntil)}";
                isInfoStatusExtraVisible = true;
                InfoStatusExtra = $"{Localization.parkingNextChargeLabel}{Utils.parseDateTimeToENCulture(DateTime.Parse(ticket.permitInfo.NextCharge))}";


                btnText = Localization.cancelSubscriptionButton;

                Status = STATUS.ACTIVE_SUBSCRIPTION;

                ValidFromDateTime = ticket.ValidFromDateTime;
            }
            else if(ticket.permitInfo != null && ticket.permitInfo.HasPermitManualAppText)
            {
                RegistrationNumber = ticket.permitInfo.RegistrationNumber;
                CityDescription = $"{Localization.parkingProvider}{ticket.permitInfo.CompanyDescription} ";
                IsCityDescriptionVisible = true;
                InfoStatus = Localization.statusLabeAnsok;

                InfoStatusSec = Localization.infoLabelTillstand;
                IsInfoStatusSecVisible = true;
                btnText = Localization.manualApplicationButton;
                IsExtendBtnVisible = false;
                Status = STATUS.AUTO_DENIED;
                ValidFromDateTime = ticket.ValidFromDateTime;
                // CompanyDivisionCode must be non-null here, since Equals is called on it; the
                // codes "ENK" and "SKOBO" each get their own text, and any other code gets two
                // texts joined by a newline.
                if (ticket.permitInfo.CompanyDivisionCode.Equals("ENK"))
                {
                    PermitDescription = Localization.notProcessApplicationAutomaticallyENK;
                }
                else if(ticket.permitInfo.CompanyDivisionCode.Equals("SKOBO"))
                {
                    PermitDescription = Localization.notProcessApplicationAutomaticallySK;
                }
                else
                {
                    PermitDescription = Localization.notProcessApplicationAutomatically + "\n" + Localization.notProcessApplicationAutomaticallyExtend;
                }
                

            }
            else if ( ticket.permitInfo != null && ticket.permitInfo.HasActiveParking)
            {
                RegistrationNumber = ticket.permitInfo.RegistrationNumber;
                CityDescription = $"{Localization.parkingProvider}{ticket.permitInfo.CompanyDescription} ";
                IsCityDescriptionVisible = true;
                IsParkingProviderVisible = false;
                IsZoneCodeVisible = true;

                ZoneCode = $"{Localization.ZoneNumber}{ticket.permitInfo.OrderCode} ";
                IsZoneDescriptionVisible = true;
                ZoneDescription = $"{Localization.zoneDescriptionLabel}{ticket.PermitInformations[0].ZoneDescription} ";
                
                InfoStatus = $"{Localization.validUntilLabelPermit}{Utils.parseDateTimeToENCulture(DateTime.Parse(ticket.PermitInformations[0].ValidUntil))}";
                // A valid-from line is appended only for a start set and still in the future: with
                // ValidFrom non-zero, ValidFromParsed present and ValidFromDateTime one hour after
                // now, InfoStatus gains two newlines and the valid-from text; a start already past
                // adds nothing.
                if (ticket.ValidFrom != 0 && ticket.ValidFromParsed != null && DateTime.Compare(ticket.ValidFromDateTime, DateTime.Now) > 0)
                {
                    InfoStatus += "\n\n" + $"{Localization.validFromLabel}{ticket.ValidFromParsed} ";
                }
                isExtendBtnVisible = false;
                isInfoStatusSecVisible = true;
                InfoStatusSec = $"{Localization.validUntilLabel}{Utils.parseDateTimeToENCulture(ticket.permitInfo.connectedTicketValidUntil)}";
                btnText = Localization.extendPermitParkingButton;
                Status = STATUS.ACTIVE_PARKING;
                ValidFromDateTime = ticket.ValidFromDateTime;
            }
            else if(ticket.permitInfo != null && ticket.permitInfo.HasPaidPermitAboutToExpire)
            {
                RegistrationNumber = ticket.permitInfo.RegistrationNumber;
                CityDescription = $"{Localization.parkingProvider}{ticket.permitInfo.CompanyDescription} ";
                IsCityDescriptionVisible = true;
                InfoStatus = Localization.statusLabel;
                btnText = Localization.extendPermitButton;
                Status = STATUS.PERMIT_EXPIRED;
                ValidFromDateTime = ticket.ValidFromDateTime;

            }
            else if(ticket.permitInfo != null && ticket.permitInfo.HasPaidPermitReallyExpired)
            {
                RegistrationNumber = ticket.permitInfo.RegistrationNumber;
                CityDescription = $"{Localization.parkingProvider}{ticket.permitInfo.CompanyDescription} ";
                IsCityDescriptionVisible = true;
                InfoStatus = Localization.StatusNotValid;
                btnText = Localization.payPermitButton;
                Status = STATUS.PERMIT_EXPIRED;
                ValidFromDateTime = ticket.ValidFromDateTime;
            }else if(ticket.permitInfo!= null && ticket.permitInfo.HasValidParking)
            {
                RegistrationNumber = ticket.permitInfo.RegistrationNumber;
                CityDescription = $"{Localization.parkingProvider}{ticket.permitInfo.CompanyDescription} ";
                IsCityDescriptionVisible = true;

                IsZoneCodeVisible = true;
                ZoneCode = $"{Localization.ZoneNumber}{ticket.permitInfo.OrderCode} ";

                ZoneDescription = $"{Localization.zoneDescriptionLabel}{ticket.permitInfo.ZoneDescription} ";
                IsZoneDescriptionVisible = true;

                InfoStatus = Localization.statusLabel;

                InfoStatusSec = $"{Localization.validUntilLabelPermit}{Utils.parseDateTimeToENCulture(DateTime.Parse(ticket.PermitInformations[0].ValidUntil))}";
                IsInfoStatusSecVisible = true;
                btnText = Localization.createParkingButton;
                IsExtendBtnVisible = false;
                Status = STATUS.VALID_PARKING;
                ValidFromDateTime = ticket.ValidFromDateTime;
            }else if(ticket.permitInfo != null && ticket.permitInfo.IsPermitPaid)
            {
                RegistrationNumber = ticket.permitInfo.RegistrationNumber;
                CityDescription = $"{Localization.parkingProvider}{ticket.permitInfo.CompanyDescription} ";
                IsCityDescriptionVisible = true;
                InfoStatus = Localization.statusLabel;
                btnText = Localization.payPermitButton;
                InfoStatusSec = Localization.infoLabelGodkant;
                IsInfoStatusSecVisible = true;
                Status = STATUS.APPROVED;
                ValidFromDateTime = ticket.ValidFromDateTime;
            }else if(ticket.permitInfo != null && ticket.permitInfo.IsPermitWaitingForManualHandling)
            {
                RegistrationNumber = ticket.permitInfo.RegistrationNumber;
                CityDescription = $"{Localization.parkingProvider}{ticket.permitInfo.CompanyDescription} ";
                IsCityDescriptionVisible = true;
                InfoStatus = Localization.pleaseWait;
                InfoStatusSec = Localization.infoLabelVantar;
                IsInfoStatusSecVisible = true;
                StatusBorderColor = "Yellow";
                IsBtnVisible = false;
                ValidFromDateTime = ticket.ValidFromDateTime;

            }else if(ticket.permitInfo != null && ticket.permitInfo.IsPermitManuallyDenied)
            {
                RegistrationNumber = ticket.permitInfo.RegistrationNumber;
                CityDescription = $"{Localization.parkingProvider}{ticket.permitInfo.CompanyDescription} ";
                IsCityDescriptionVisible = true;
                InfoStatus = Localization.declined;
                InfoStatusSec = Localization.declinedPermit;
                IsInfoStatusSecVisible = true;
                StatusBorderColor = "Red";
                IsBtnVisible = false;
                ValidFromDateTime = ticket.ValidFromDateTime;
            }else if(ticket.permitInfo != null && ticket.permitInfo.IsPermitBlocked)
            {
                RegistrationNumber = ticket.permitInfo.RegistrationNumber;                
                InfoStatus = Localization.declined;
                InfoStatusSec = Localization.declinedClass;
                IsInfoStatusSecVisible = true;
                StatusBorderColor = "Red";
                IsBtnVisible = false;
                ValidFromDateTime = ticket.ValidFromDateTime;
            }else if(ticket.permitInfo != null && ticket.permitInfo.Status == "APPROVED")
            {
                RegistrationNumber = ticket.permitInfo.RegistrationNumber;
                CityDescription = $"{Localization.parkingProvider}{ticket.permitInfo.CompanyDescription} ";
                IsCityDescriptionVisible = true;
                ValidFromDateTime = ticket.ValidFromDateTime;
                InfoStatus = Localization.statusLabel;
                btnText = Localization.payPermitButton;
                InfoStatusSec = Localization.infoLabelGodkant;
                IsInfoStatusSecVisible = true;
                Status = STATUS.APPROVED;
            } else
            {
                // A ticket that requires a utility permit offers only the extend button; any other
                // ticket offers a registration-number change.
                if (ticket.Restriction.Equals(Restriction.REQUIRES_UTILITY_PERMIT))
                {
                    isBtnVisible = false;
                    extendBtnText = Localization.extendPermitParkingButton;
                    isExtendBtnVisible = true;
                }
                else
                {
                    btnText = Localization.ChangeRegistrationNumber;
                    Status = STATUS.CHANGE_REGISTRATION;
                    IsBtnVisible = true;
                }

                IsInfoBtnVisible = true;
                RegistrationNumber = ticket.RegNumber;
                IsZoneCodeVisible = true;

                ZoneCode = $"{Localization.ZoneNumber}{ticket.Zones} ";
                ZoneDescription = $"{Localization.zoneDescriptionLabel}{ticket.Zone} ";
                IsZoneDescriptionVisible = true;

                // Same future-start test as for active parking; when the start is missing or
                // already past, the status line is hidden instead of showing a valid-from text.
                if (ticket.ValidFrom != 0 && ticket.ValidFromParsed != null && DateTime.Compare(ticket.ValidFromDateTime, DateTime.Now) > 0)
                {
                    InfoStatus = $"{Localization.ValidFrom}{ticket.ValidFromParsed} ";
                }
                else
                {
                    IsInfoStatusVisible = false;
                }

                InfoStatusSec = $"{Localization.ValidUntil}{ticket.ValidUntilParsed} ";
                IsInfoStatusSecVisible = true;
                ValidFromDateTime = ticket.ValidFromDateTime;

            }


            // Tickets from merchant codes "SS" and "SP" never show the main button, whatever the
            // branch above set.
            if(ticket.MerchantCode == "SS" || ticket.MerchantCode == "SP")
            {
                IsBtnVisible = false;
            }
            
            // Final say on the extend button: any value set in a branch above is replaced here by
            // ticket.Extendable.
            if (ticket.Extendable)
            {
                IsExtendBtnVisible = true;
            }
            else
            {
                IsExtendBtnVisible = false;
            }
            // Final say on the secondary line: an open-ended ticket hides it, and any other ticket
            // shows it, overriding the branch settings.
            if (ticket.OpenEndDate)
            {
                IsInfoStatusSecVisible = false;
            }
            else
            {
                IsInfoStatusSecVisible = true;
            }
            
        }
    }
}
