/*
 * View model for an electric charging screen. Init resolves an IChargingService, and the start,
 * stop, status and fetch methods call through it. Charging offerings are read from a per-user
 * Akavache cache, or from the server when the cache is empty. The fetch methods match a charger's
 * status to an offering, and SetChargerDetails writes the match into the static Settings store,
 * which ButtonSelectOutletText later reads. Setting SessionStatusValue makes bindings re-read
 * ChargingButtonText, whose getter also sets the button's enabled state, color, spinner and info
 * label.
 */
namespace DorneNor.Shared 
{
	using System;
	using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using DorneNor.Shared.Standard;
	using System.Collections.Generic;
    using System.Reactive.Linq;
    using Akavache;

    public class ElectricViewModel : BaseViewModel
    {

		/// <summary>
		/// Null until Init runs; every method that calls the service dereferences it, so Init must
		/// come first.
		/// </summary>
		IChargingService svc;

		bool isButtonEnabled;
		string buttonColor;
		string chargingOutletName = "";
		string chargingOutletTime = "";
		bool isOutletSelected;
        bool isChargingStarted;
		bool isChargingPending;
		bool isChargingPendingStop;

		/// <summary>
		/// Starting at FINISHED makes the button first read as start charging.
		/// </summary>
		SessionStatus sessionStatusValue = SessionStatus.FINISHED;
		bool sessionStatusActivityIndicator;
		string sessionStatusInfoLabel = "";

		string chargingOutletPrice = "";
		string chargingOutletDetail = "";
		string supplierName = "";

		bool isChargerSelectionVisible;
		bool hasShownChargerSelection;
		bool isChargerSelectionEnabled = true;
		bool isRelatedParkingAvailable;

		public ElectricViewModel()
        {
        }

		public void Init()
		{
			// Resolves the service once; repeated Init calls keep the first instance.
			if (svc == null)
				svc = DependencyService.Get<IChargingService>();
		}

		public async Task<List<AppOffering>> getOfferingsAsync()
		{
			// Any error from the cache, including a missing key, is turned into null by Catch, so
			// a miss falls through to the network request instead of throwing.
			List<AppOffering> items = await BlobCache.UserAccount.GetObject<List<AppOffering>>("eticketOfferings").FirstOrDefaultAsync().Catch(Observable.Return<List<AppOffering>>(null));
			// An empty cached list counts as a miss and triggers a fresh request.
			if (items == null || items.Count == 0)
			{
				RequestSender rs = new RequestSender();
				AppOfferingsResponse response = await rs.sendOfferingsRequest(ProductType.CHARGING);
				// items is taken from the response before resultCode is checked, so a failed
				// response's list is still returned, just not cached.
				items = response.ticketOfferings;

				if (response.resultCode.resultCode == InternalResultCode.SUCCESS)
				{
					// The expiry is the time left until midnight: at 18:00, Today.AddDays(1) minus
					// Now is 6 hours, so cached offerings last until the day changes.
					await BlobCache.UserAccount.InsertObject<List<AppOffering>>("eticketOfferings", items, DateTime.Today.AddDays(1) - DateTime.Now);
					await BlobCache.UserAccount.InsertObject("zonesUpdatedDate", DateTime.Now.ToLocalTime());
				}
			}

			return items;
        }

        public async Task<PurchaseAppChargeSessionResponse> StartCharging(string chargerId, string chargerNumber, TicketData ticketData)
        {
			AppChargerDetails appChargerDetails = new AppChargerDetails();
			appChargerDetails.chargerId = chargerId;
			appChargerDetails.chargerNumber = chargerNumber;
			return await svc.GetChargeSession(ticketData, appChargerDetails);
         }

        public async Task<PurchaseAppChargeSessionResponse> StopCharging(string chargeSessionId)
        {
			return await svc.StopChargeSession(chargeSessionId);
        }

		public async Task<AppOngoingSessionStatusResponse> ChargingSessionStatus(string chargeSessionId)
        {
			return await svc.GetChargeSessionStatus(chargeSessionId);
        }

		/// <summary>
		/// Looks up one outlet by provider and charger id, then picks the offering whose first
		/// zone's externalSiteId equals the outlet's siteId and applies it.
		/// </summary>
		public async Task FetchDataWithProviderCode(string providerId, string chargerId)
		{
			try
			{
				AppGetOutletDetailsResponse res = await svc.GetOutletStatus(chargerId, providerId);
				AppOffering selectedOffer = null;

				var offerings = await getOfferingsAsync();

                // The loop does not break, so if several offerings match, the last one wins. If
                // none match, selectedOffer stays null, and the available branch of
                // SetChargerDetails then throws into the catch below.
                foreach (var appOffering in offerings)
                {
					// zones[0] is read without a check; an offering with no zones throws and lands
					// in the catch.
					if ( appOffering.zones[0].externalSiteId == res.chargerDetails.siteId)
                    {
						selectedOffer = appOffering;
					}
                }

				SetChargerDetails(selectedOffer, res.chargerDetails);
			}
			catch
			{
				// Any failure clears only EZone; the other E settings keep their previous values.
				Settings.EZone = "";
			}
        }

        /// <summary>
        /// Here the offering is given, so the site's full charger list is fetched and filtered by
        /// chargerId.
        /// </summary>
        public async Task FetchData(AppOffering appOffering, string chargerId)
		{
			// Read outside the try, so a null offering or empty zones throws to the caller.
			string externalSiteId = appOffering.zones[0].externalSiteId;
			string companyDivisionCode = appOffering.companyDivisionCode;

			try
			{
				AppGetChargerDetailsResponse res = await svc.GetChargerStatus(externalSiteId, companyDivisionCode);

				// If no charger matches, Settings stay untouched; errors are swallowed by the
				// empty catch.
				foreach (AppChargerDetails appChargerDetails in res.chargerDetails)
				{
					if (appChargerDetails.chargerId == chargerId)
					{
						SetChargerDetails(appOffering, appChargerDetails);
					}
				}

			}
			catch { }

		}

	/// <summary>
	/// Only a status of exactly "AVAILABLE" or "PREPARING" (case-sensitive Equals) stores the
	/// charger as selected; any other status clears the selection, and a null status throws.
	/// </summary>
	void SetChargerDetails(AppOffering appOffering, AppChargerDetails detail)
		{
			if (detail.status.Equals("AVAILABLE") || detail.status.Equals("PREPARING"))
			{
				Settings.EZone = appOffering.ticketCode;
				Settings.EZoneText = appOffering.description;

				// Charger-specific price text wins over the offering's when it is non-empty.
				if (detail.priceDescription != null && detail.priceDescription != "")
				{
					Settings.EZonePriceDescription = detail.priceDescription;
				}
				else
				{
					Settings.EZonePriceDescription = appOffering.priceDescription;
				}
				// There is no fallback here, so a charger without short price text leaves the
				// previous EZoneShortPriceDescription in place.
				if (detail.shortPriceDescription != null && detail.shortPriceDescription != "")
				{
					Settings.EZoneShortPriceDescription = detail.shortPriceDescription;
				}

				Settings.EZoneCompanyCode = appOffering.companyDivisionCode;
				Settings.EZoneCompanyDescription = appOffering.companyDivisionDescription;
				Settings.EPriceInCents = appOffering.priceInCents;
				Settings.EChargerId = detail.chargerId;
				Settings.EChargerNumber = detail.chargerNumber;
				Settings.ESupplierName = detail.providerName;
				Settings.ESupplierEmail = detail.providerEmail;
				Settings.ESupplierPhoneNumber = detail.providerPhoneNumber;
				Settings.EChargerPublicId = detail.publicOutletId;
				// EPlats gets the same description as EZoneText; ButtonSelectOutletText needs both
				// EZone and EPlats non-empty.
				Settings.EPlats = appOffering.description;
				Settings.EMerchantCode = appOffering.companyDivisionCode;
				Settings.ESiteId = appOffering.zones[0].externalSiteId;
			}
			else
			{
				Settings.EZone = "";
				Settings.EZoneText = "";
				Settings.EZonePriceDescription = "";
				Settings.EZoneShortPriceDescription = "";
				Settings.EZoneCompanyCode = "";
				Settings.EZoneCompanyDescription = "";
				Settings.EPriceInCents = 0;
				Settings.EChargerId = "";
				Settings.EChargerNumber = "";
				Settings.ESupplierName = "";
				Settings.ESupplierEmail = "";
				Settings.ESupplierPhoneNumber = "";
				Settings.EChargerPublicId = "";
				// EProvider is cleared in this branch but not set in the available branch.
				Settings.EProvider = "";
				Settings.EPlats = "";
				Settings.EMerchantCode = "";
				Settings.ESiteId = "";
			}

		}

		public string ArrowCode
		{
			get { return FontAwesomeIcon.Icon.ChevronRight; }
		}

		public bool IsButtonEnabled
		{
			get => isButtonEnabled;
			set
			{
                isButtonEnabled = value;
				// The event is raised on every set, even for an unchanged value, and
				// ChargingButtonText sets this on each read.
				OnPropertyChanged(nameof(IsButtonEnabled));
			}
		}

		public string ButtonColor
		{
			get
			{
				return buttonColor;
			}
			set
			{
				buttonColor = value;
				OnPropertyChanged(nameof(ButtonColor));
			}
		}

		public bool IsOutletSelected
		{
			get
            {
                return isOutletSelected;
            }
			set
			{
				isOutletSelected = value;
				OnPropertyChanged(nameof(IsOutletSelected));
				// Also refreshes the outlet button text, which is built from Settings rather than
				// from this field.
				OnPropertyChanged(nameof(ButtonSelectOutletText));
			}
		}

		public bool IsChargingStarted
		{
			get
			{
				return isChargingStarted;
			}
			set
			{
				isChargingStarted = value;
				OnPropertyChanged(nameof(IsChargingStarted));
                // The text does not depend on this flag; the notification makes bindings re-read
                // ChargingButtonText, which re-applies the button state for the current session
                // status.
                OnPropertyChanged(nameof(ChargingButtonText));
			}
		}

        public bool IsChargingPending
		{
			get
			{
				return isChargingPending;
			}
			set
			{
				isChargingPending = value;
				OnPropertyChanged(nameof(IsChargingPending));

			}
		}

        public bool IsChargingPendingStop
		{
			get
			{
				return isChargingPendingStop;
			}
			set
			{
				isChargingPendingStop = value;
				OnPropertyChanged(nameof(IsChargingPendingStop));

			}
		}

		/// <summary>
		/// The getter has side effects: each read sets SessionStatusInfoLabel,
		/// SessionStatusActivityIndicator, IsButtonEnabled and ButtonColor to match
		/// sessionStatusValue, so those bindings change only when this is read. The pending states
		/// disable the button and show the spinner.
		/// </summary>
		public string ChargingButtonText
		{
			get
			{
				if(sessionStatusValue == SessionStatus.FINISHED)
                {
					SessionStatusInfoLabel = "";
					SessionStatusActivityIndicator = false;
					IsButtonEnabled = true;
					ButtonColor = "#05B2AB";
					return Localization.StartCharging;
				}
				else if(sessionStatusValue == SessionStatus.ONGOING)
                {
					SessionStatusInfoLabel = "";
					SessionStatusActivityIndicator = false;
					IsButtonEnabled = true;
					ButtonColor = "#990000";
					return Localization.StopCharging;
				} 
				else if(sessionStatusValue == SessionStatus.PENDING_START)
				{
					SessionStatusInfoLabel = Localization.PendingStartText;
					SessionStatusActivityIndicator = true;
					IsButtonEnabled = false;
					ButtonColor = "#D3D3D3";
					return Localization.PendingStartCharging;
				}
				else if (sessionStatusValue == SessionStatus.PENDING_STOP){

					SessionStatusInfoLabel = Localization.PendingStopText;
					SessionStatusActivityIndicator = true;
					IsButtonEnabled = false;
					ButtonColor = "#D3D3D3";
					return Localization.PendingStopCharging;
				}

				// Any SessionStatus value not listed above gets the same state as FINISHED.
				SessionStatusInfoLabel = "";
				SessionStatusActivityIndicator = false;
				IsButtonEnabled = true;
				ButtonColor = "#05B2AB";
				return Localization.StartCharging;
			}
		}

		public bool SessionStatusActivityIndicator
		{
			get => sessionStatusActivityIndicator;
			set
			{
				// The equality guard skips the notification when the value is unchanged.
				if (sessionStatusActivityIndicator == value)
                    return;
				sessionStatusActivityIndicator = value;
				OnPropertyChanged(nameof(SessionStatusActivityIndicator));
			}
		}

		public string ChargingOutletName
		{
			
			get => chargingOutletName;
			set
			{
				chargingOutletName = value;
				OnPropertyChanged(nameof(ChargingOutletName));
			}
		}

		public string ChargingOutletTime
		{
			get => chargingOutletTime;
			set
			{
				chargingOutletTime = value;
				OnPropertyChanged(nameof(ChargingOutletTime));
			}
		}

		public SessionStatus SessionStatusValue
		{
			get
			{
				return sessionStatusValue;
			}
			set
			{
				sessionStatusValue = value;
				OnPropertyChanged(nameof(SessionStatusValue));
				// Notifying ChargingButtonText is what pushes the new label, color and enabled
				// state, through that getter's side effects.
				OnPropertyChanged(nameof(ChargingButtonText));
			}
		}

		public string SessionStatusInfoLabel
		{
			get => sessionStatusInfoLabel;

			set
			{
				sessionStatusInfoLabel = value;
				OnPropertyChanged(nameof(SessionStatusInfoLabel));
			}
		}


		public string ChargingOutletPrice
		{
			get => chargingOutletPrice;
			set
			{
				// The setter adds the localized price label, so the value "25 kr" is stored as
				// Localization.Price + " 25 kr"; assigning the getter's result back would add the
				// label twice.
				chargingOutletPrice = Localization.Price + " " + value;
				OnPropertyChanged(nameof(ChargingOutletPrice));
			}
		}

		public string ChargingOutletDetail
		{
			get => chargingOutletDetail;

			set
			{
				chargingOutletDetail = value;
				OnPropertyChanged(nameof(ChargingOutletDetail));
			}
		}

		public string SupplierName
		{
			get => supplierName;

			set
			{
				supplierName = value;
				OnPropertyChanged(nameof(SupplierName));
			}
		}

		public string ButtonSelectOutletText
		{
			get
			{
				// Shows the zone and spot joined by a comma only when both are non-empty;
				// otherwise it shows the localized select-outlet prompt.
				if (!Settings.EZone.Equals("") && !Settings.EPlats.Equals(""))
					return Settings.EZone + ", " + Settings.EPlats;
				return Localization.SelectOutlet;
			}
		}

		public Xamarin.Forms.Color DarkGrayButtonColor
		{
			get
			{
				// Color in this body is not Xamarin.Forms.Color, which is why the return type is
				// fully qualified; ToFormsColor converts between them.
				return Color.DarkGrayButton.ToFormsColor();
			}
		}

		public bool IsChargerSelectionVisible
		{
			get => isChargerSelectionVisible;
			set
			{
				isChargerSelectionVisible = value;
				OnPropertyChanged(nameof(IsChargerSelectionVisible));
			}
		}

		public bool HasShownChargerSelection
		{
			get => hasShownChargerSelection;
			set
			{
				hasShownChargerSelection = value;
				OnPropertyChanged(nameof(HasShownChargerSelection));
			}
		}

		public bool IsChargerSelectionEnabled
		{
			get => isChargerSelectionEnabled;
			set
			{
				isChargerSelectionEnabled = value;
				OnPropertyChanged(nameof(IsChargerSelectionEnabled));
			}
		}

		public bool IsRelatedParkingAvailable
		{
			get => isRelatedParkingAvailable;
			set
			{
				isRelatedParkingAvailable = value;
				OnPropertyChanged(nameof(IsRelatedParkingAvailable));
			}
		}
	}
}
