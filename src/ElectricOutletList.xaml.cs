/*
 * Code-behind for the page that lists the charging outlets of one offering and lets the user pick
 * one. On appearing it shows a spinner, initialises the view model, refreshes the shared GPS
 * position if location permission is already granted, then loads the offering's outlets. Typing in
 * the search box filters the loaded list, and the search button asks the service for outlets
 * matching the text, linking them to offerings in ticketOfferingsList. Tapping a selectable outlet
 * copies its details and its offering's details into Settings and returns to the root page. The
 * map button opens a zone map built from cached or downloaded features.
 */
using Akavache;
using DorneNor.Shared;
using DorneNor.Shared.Standard;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace DorneNor.Shared
{
    public partial class ElectricOutletList : ContentPage
    {
        /// <summary>
        /// Set while a tap is handled, so that another tap in that time is ignored.
        /// </summary>
        public bool lockButtons = false;
        /// <summary>
        /// Static, so it is shared by every instance of this page. The constructor,
        /// SetNewAppOffering and GetLocationAsync all overwrite it, and the map view receives its
        /// current value.
        /// </summary>
        static Xamarin.Forms.Maps.Position gpsPosition;
        AppOffering appOffering;
        public List<AppOffering> ticketOfferingsList;
        public List<Feature> featureList;
        ChargerStatus chargerStatus;
        /// <summary>
        /// True while OnAppearing is loading, so an appearance during that load does not start a
        /// second one.
        /// </summary>
        public bool onAppearingCalled;
        ElectricListViewModel Model = new ElectricListViewModel();
        public string searchBarText = "";


        public ElectricOutletList(AppOffering item, Xamarin.Forms.Maps.Position position)
        {
            InitializeComponent();
            gpsPosition = position;
            appOffering = item;
            BindingContext = Model;
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Empties the lists but does not fetch. The outlets for the new offering are loaded the
        /// next time the page appears.
        /// </summary>
        public void SetNewAppOffering(AppOffering item, Xamarin.Forms.Maps.Position position)
        {
            Model.ClearList();
            appOffering = item;
            gpsPosition = position;
        }

        void OnBackButtonClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (onAppearingCalled != true)
            {
                // The flag is set before the first await because OnAppearing is async void and
                // hands control back to the caller there.
                onAppearingCalled = true;
                startActivityIndicator();
                Model.Init();
                Model.OutletListTitle = Localization.SelectOutlet;
                // The location lookup runs off the UI thread but is awaited. The outlet fetch
                // therefore starts only after it finishes, which can take up to the 10-second fix
                // timeout in GetLocationAsync.
                await Task.Run(async () =>
                {
                    await CheckGeoLocation();
                });
                try
                {
                    await Model.FetchData(appOffering);
                }
                catch (Exception ex)
                {
                    await DisplayAlert(Localization.errorTitle, ex.Message, "OK");
                }

                stopActivityIndicator();

            }
            // Cleared after every appearance, so the next appearance loads again.
            onAppearingCalled = false;
            if (App.shouldImplementAndroidWhiteScreenWorkaround == true)
            {
                new AndroidWhiteScreenWorkaround(electricOutletListMainStack);
            }
        }

        /// <summary>
        /// Checks the permission without asking for it. Without a granted permission, or on any
        /// error, the position passed to the constructor stays in place.
        /// </summary>
        private async Task CheckGeoLocation()
        {
            try
            {
                var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.LocationWhenInUse);
                if (permissionStatus == PermissionStatus.Granted)
                {
                    await GetLocationAsync();
                }
            }
            catch (Exception ex)
            {

            }
        }

        public static async Task GetLocationAsync()
        {
            try
            {
                var locator = CrossGeolocator.Current;
                locator.DesiredAccuracy = 50;

                if (locator.IsGeolocationEnabled)
                {
                    // The last known fix is stored first, then replaced by a fresh fix. If the
                    // fresh request fails or runs past 10 seconds, the exception is swallowed and
                    // the last known fix, if there was one, remains.
                    var position = await locator.GetLastKnownLocationAsync();
                    if (position != null)
                    {
                        gpsPosition = new Xamarin.Forms.Maps.Position(position.Latitude, position.Longitude);
                    }
                    var lastKnownPosition = await locator.GetPositionAsync(TimeSpan.FromSeconds(10));
                    gpsPosition = new Xamarin.Forms.Maps.Position(lastKnownPosition.Latitude, lastKnownPosition.Longitude);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Loads another offering's outlets; FetchData clears the current list first. It relies on
        /// Init having run during an earlier OnAppearing.
        /// </summary>
        public async void AddOutletsFromNewOffering(AppOffering newOffering)
        {
            startActivityIndicator();
            try
            {
                await Model.FetchData(newOffering);
            }
            catch (Exception ex)
            {
                await DisplayAlert(Localization.errorTitle, ex.Message, "OK");
            }

            stopActivityIndicator();
        }

        void OnTextChange(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // The text is kept for the search button, and it also filters the loaded list on each
            // keystroke.
            searchBarText = e.NewTextValue;
            Model.FilterOutlets(e.NewTextValue);
        }

        void OnItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            if (lockButtons == false)
            {
                lockButtons = true;
                var elem = e.Item as AppChargerDetails;
                ((ListView)sender).SelectedItem = null;
                // Statuses are compared exactly, so casing matters. AVAILABLE and PREPARING select
                // the outlet. UNAVAILABLE only updates OutletStatus and stays on this page. Any
                // other status, or a null one, is rewritten to UNKNOWN and still selected.
                if (elem.status != null && elem.status.Equals("AVAILABLE"))
                {
                    setDataForSelectedOutlet(elem, ChargerStatus.AVAILABLE);
                }
                else if (elem.status != null && elem.status.Equals("PREPARING"))
                {
                    setDataForSelectedOutlet(elem, ChargerStatus.PREPARING);
                }
                else if (elem.status != null && elem.status.Equals("UNAVAILABLE"))
                {
                    chargerStatus = ChargerStatus.UNAVAILABLE;
                    Model.OutletStatus = chargerStatus;
                }
                else
                {
                    elem.status = "UNKNOWN";
                    setDataForSelectedOutlet(elem, ChargerStatus.UNKNOWN);
                }
                lockButtons = false;
            }
        }

        /// <summary>
        /// Copies the tapped outlet's details and its offering's details into Settings, then pops
        /// to the root page. The detail must carry its offering, as outlets loaded by FetchData and
        /// matched search results do.
        /// </summary>
        async void setDataForSelectedOutlet(AppChargerDetails detail, ChargerStatus status)
        {
            Settings.EPlats = detail.appOffering.description;
            Settings.EZone = detail.appOffering.ticketCode;
            Settings.EMerchantCode = detail.appOffering.companyDivisionCode;
            Settings.ESiteId = detail.appOffering.zones[0].externalSiteId;
            // The outlet's own price description wins when it is non-empty; otherwise the
            // offering's is used. The short description is overwritten only when the outlet has
            // one, so an empty value leaves the previous one in Settings.
            if(detail.priceDescription != null && detail.priceDescription != "")
            {
                Settings.EZonePriceDescription = detail.priceDescription;
            } else
            {
                Settings.EZonePriceDescription = detail.appOffering.priceDescription;
            }
            if (detail.shortPriceDescription != null && detail.shortPriceDescription != "")
            {
                Settings.EZoneShortPriceDescription = detail.shortPriceDescription;
            }
            Settings.EZoneCompanyDescription = detail.appOffering.companyDivisionDescription;
            Settings.EZoneText = detail.appOffering.description;
            Settings.EPriceInCents = detail.appOffering.priceInCents;
            Settings.EChargerId = detail.chargerId;
            Settings.EChargerNumber = detail.chargerNumber;
            Settings.ESupplierName = detail.providerName;
            Settings.ESupplierEmail = detail.providerEmail;
            Settings.ESupplierPhoneNumber = detail.providerPhoneNumber;
            Settings.EChargerPublicId = detail.publicOutletId;
            // A missing station name is stored as the localized not-available text, the same
            // placeholder ClearChargingVariables uses.
            Settings.EStationName = string.IsNullOrEmpty(detail.stationName)
                    ? Localization.notAvailable : detail.stationName;
            chargerStatus = status;
            Model.OutletStatus = chargerStatus;
            await Navigation.PopToRootAsync();
        }

        void startActivityIndicator()
        {
            // emptyButton is hidden while the spinner runs and shown again when it stops.
            activityIndicator.IsVisible = true;
            activityIndicator.IsRunning = true;
            emptyButton.IsVisible = false;
        }

        void stopActivityIndicator()
        {
            activityIndicator.IsRunning = false;
            activityIndicator.IsVisible = false;
            emptyButton.IsVisible = true;
        }

        private async void OnSearchChargersClicked(object sender, EventArgs e)
        {
            try
            {
                // Uses the text recorded by OnTextChange; an empty box sends no request.
                if (!string.IsNullOrEmpty(searchBarText))
                {
                    await Model.FetchDataForChargerId(searchBarText, ticketOfferingsList);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(Localization.errorTitle, ex.Message, "OK");
            }

        }

        private async void OnChangeMapViewClicked(object sender, EventArgs e)
        {
            // A missing cache entry and a cache error both become null through Catch, and null
            // triggers a download.
            featureList = await Akavache.BlobCache.UserAccount.GetObject<List<Feature>>("eFeatureList")
                        .FirstOrDefaultAsync()
                        .Catch(Observable.Return<List<Feature>>(null));
            if (featureList == null || featureList.Count == 0)
            {
                MapPolygonDownloader mapPolygonDownloader = new MapPolygonDownloader();
                featureList = await mapPolygonDownloader.getPointsFromApi();
                // Cached until local midnight, computed as today plus one day minus now. A
                // download at 18:00, for example, expires after six hours. The download time is
                // stored alongside.
                await Akavache.BlobCache.UserAccount.InsertObject<List<Feature>>("eFeatureList", featureList, DateTime.Today.AddDays(1) - DateTime.Now);
                await Akavache.BlobCache.UserAccount.InsertObject("zonesUpdatedDate", DateTime.Now.ToLocalTime());
            }
            // The download can still return null, in which case an alert is shown instead of the
            // map.
            if (featureList != null)
            {
                var mapZoneView = new MapZoneView(ticketOfferingsList, gpsPosition, featureList, null, null, true, this);
                await Navigation.PushAsync(mapZoneView);
            } else
            {
                await DisplayAlert(Localization.errorTitle, Localization.UnableToGetMapInformation, "OK");
            }
        }

        /// <summary>
        /// Resets the charging values in Settings to empty or zero, including session fields that
        /// setDataForSelectedOutlet does not set. The station name goes back to the localized
        /// placeholder.
        /// </summary>
        void ClearChargingVariables()
        {
            Settings.EZone = "";
            Settings.EMerchantCode = "";
            Settings.ESiteId = "";
            Settings.EZonePriceDescription = "";
            Settings.EZoneShortPriceDescription = "";
            Settings.EZoneCompanyDescription = "";
            Settings.EZoneText = "";
            Settings.ESessionStarted = false;
            Settings.ESessionStartedTime = 0;
            Settings.EOffsetMilliseconds = 0;
            Settings.EPlats = "";
            Settings.EZoneCompanyCode = "";
            Settings.EPriceInCents = 0;
            Settings.EPreliminaryValidFrom = 0;
            Settings.EPreliminaryValidUntil = 0;
            Settings.ESupplierName = "";
            Settings.ESupplierEmail = "";
            Settings.ESupplierPhoneNumber = "";
            Settings.EChargerId = "";
            Settings.EChargerNumber = "";
            Settings.EStationName = Localization.notAvailable;
            Settings.EProvider = "";
        }
    }
}
