/*
 * Runs the electric-charging screen: the user picks a charger outlet, starts or stops a charge
 * session, and the page keeps its controls in step with the session state the server reports. The
 * chosen outlet and the session id are kept in the persisted Settings E-keys, which
 * CheckSelectedChargingOutlet and the status calls read back. Starting runs StartCharging, then
 * SendStartCharging, then SetupTimer. While shouldPullContinuously holds, a poll timer calls
 * getSessionStatus, and SendOngoingSessionInfoRequest reconciles with the server's session list.
 * Stopping ends in WaitForReceipt and a receipt page, and a side panel opens history, payment,
 * settings and support.
 */
using DorneNor.Shared.Helpers;
using DorneNor.Shared.Standard;
using Akavache;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions.Abstractions;
using Plugin.XamJam.Screen;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using Plugin.Permissions;
using Xamarin.Essentials;
using Position = Xamarin.Forms.Maps.Position;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace DorneNor.Shared
{
    public partial class ElectricView : Helpers.SideBarPage
    {
        /// <summary>
        /// Re-entrancy guard for the page's own actions. It is set while an async action runs so a
        /// second tap is ignored, released when the action ends, and also reset on each
        /// OnAppearing. The receipt and review popups check it too, so a receipt is skipped if
        /// another action still holds it.
        /// </summary>
        public bool lockButtons = false;
        /// <summary>
        /// Separate guard for the side-panel entries, so a menu navigation in progress does not
        /// block, or get blocked by, the charging buttons that use lockButtons.
        /// </summary>
        public bool lockMenuButtons = false;
        /// <summary>
        /// Set true while OnAppearing's setup block runs and cleared at the end of each call. A
        /// second OnAppearing that arrives while the first is still awaiting sees true and skips
        /// the setup block.
        /// </summary>
        public bool onAppearingCalled = false;
        /// <summary>
        /// Holds the FAQ, customer service and terms entries. It is built hidden in SetupLeftPanel
        /// and shown or hidden by OnSupportClicked.
        /// </summary>
        StackLayout supportItemsSL;
        /// <summary>
        /// Popup shown when the start request answers with COMPANY_ACCOUNTS_RESPONSE. It lists each
        /// company account plus a personal entry as buttons. Choosing one stores the account in the
        /// shared static ticketData, closes the popup and resends the start request through the
        /// owning page, so the second request carries the chosen account.
        /// </summary>
        public class SelectCompanyAccountPopupPage : PopupPage
        {
            /// <summary>
            /// Owning page, needed because the button handlers call its SendStartCharging and
            /// SetupTimer after a choice.
            /// </summary>
            ElectricView electricView;
            public SelectCompanyAccountPopupPage(List<CompanyAccount> companyAccounts, ElectricView electricView)
            {
                this.electricView = electricView;
                StackLayout topStackLayout = new StackLayout
                {
                    Margin = 20,
                    Padding = 10,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.White.ToFormsColor(),
                };

                FixedSizeLabel startChargingLabel = new FixedSizeLabel(18)
                {
                    TextColor = Color.Black.ToFormsColor(),
                    Text = Localization.selectPaymentLabel
                };
                // A null list becomes empty so the personal entry below can still be offered. A
                // list that is passed in is changed in place by the Add and Sort.
                if (companyAccounts == null)
                {
                    companyAccounts = new List<CompanyAccount>();
                }
                // The personal entry uses the same id, label and note as the fallback account in
                // StartRelatedParking. Sort with no comparer orders by CompanyAccount's own
                // comparison, so the personal entry lands wherever that ordering puts it.
                companyAccounts.Add(new CompanyAccount(new EntityId("PERSONAL"), Localization.Privat, "NO_NOTE"));
                companyAccounts.Sort();

                ButtonAppCompat closeButton = new ButtonAppCompat(16)
                {
                    TextColor = Color.White.ToFormsColor(),
                    BackgroundColor = Color.DarkGrayButton.ToFormsColor(),
                    Text = Localization.close,
                    HeightRequest = 40,
                    WidthRequest = 240,
                    CornerRadius = 20
                };

                // Closing only dismisses the popup: ticketData keeps whatever account it had and
                // no start request is sent.
                closeButton.Clicked += async (sender, e) =>
                {
                    await PopupNavigation.Instance.PopAsync();
                };

                ScrollView scrollView = new ScrollView { HorizontalOptions = LayoutOptions.Center };

                StackLayout buttonStackLayout = new StackLayout { HorizontalOptions = LayoutOptions.Center, Padding = new Thickness(10, 0, 10, 0) };
                buttonStackLayout.Children.Add(startChargingLabel);
                int buttonCount = 0;
                // buttonCount counts the account buttons including the personal entry; for
                // example, two company accounts give three buttons.
                foreach (CompanyAccount companyAccount in companyAccounts)
                {
                    ButtonAppCompat button = new ButtonAppCompat(16)
                    {
                        TextColor = Color.White.ToFormsColor(),
                        BackgroundColor = Color.DarkGrayButton.ToFormsColor(),
                        Text = companyAccount.name,
                        HeightRequest = 40,
                        WidthRequest = 240,
                        CornerRadius = 20
                    };

                    button.Clicked += async (sender, e) =>
                    {
                        // ticketData is static and is read by SendStartCharging, so the account
                        // must be stored before that call. SetupTimer only creates a display timer
                        // when Settings.ESessionStarted is true, so a start that does not mark the
                        // session started leaves no timer running.
                        ticketData.companyAccount = companyAccount;
                        await PopupNavigation.Instance.PopAsync();
                        await electricView.SendStartCharging();
                        electricView.SetupTimer();
                    };
                    buttonStackLayout.Children.Add(button);
                    buttonCount++;
                }
                buttonStackLayout.Children.Add(closeButton);

                scrollView.Content = buttonStackLayout;

                // Below four buttons, for example three, the outer stack's height request is set
                // from the button stack's Height. With four or more it is left unset and the
                // buttons sit in the ScrollView.
                if (buttonCount < 4)
                {
                    topStackLayout.HeightRequest = buttonStackLayout.Height;
                }
                topStackLayout.Children.Add(scrollView);
                Content = topStackLayout;
            }
        }

        /// <summary>
        /// Bound as BindingContext. Every state flag the XAML shows (charging started, pending,
        /// button enabled, outlet selected) is written through it, and most methods use it without
        /// a null check.
        /// </summary>
        ElectricViewModel Model;
        /// <summary>
        /// Display timer that refreshes the elapsed-time label. Every path that stops it cancels it
        /// and then sets it to null, because UpdateTimer only creates a new one when this is null.
        /// </summary>
        Timer timer;
        public App app;
        DateTime endTime;
        /// <summary>
        /// Poll timer created by StartSessionUpdateTimer. OnTimedEvent counts its ticks and stops
        /// it once no session id is stored.
        /// </summary>
        Timer updateSessionStatusTimer;
        /// <summary>
        /// Ticks since the last poll. OnTimedEvent counts them, and both StartSessionUpdateTimer
        /// and each poll reset the count to zero.
        /// </summary>
        int endUpdateSessionStatusTimerCounter;
        int getSessionFinishedCounter;
        /// <summary>
        /// Attempts made by WaitForReceipt for the current receipt. It resets to zero after a
        /// receipt is shown or after the tenth failure.
        /// </summary>
        int numberOfTimesTriedToShowReceipt;
        /// <summary>
        /// Request data for the next start or stop call. It is static, so the nested account popup
        /// and StartRelatedParking see the same instance. createStartParkSessionData and
        /// CreateStopParkSessionData replace it, which drops any company account chosen earlier.
        /// </summary>
        static TicketData ticketData;
        /// <summary>
        /// Last session id used in a start, stop or status call. It is static and mostly a copy of
        /// Settings.ESessionId.
        /// </summary>
        static string currentChargeSessionId;
        /// <summary>
        /// Set true by StopCharging. SendOngoingSessionInfoRequest has a parameter of the same
        /// name, so inside that method the name refers to the parameter, not this field.
        /// </summary>
        bool isStopCharging;
        /// <summary>
        /// Screen size read once when the page is built. setUpChargerSelection uses the width to
        /// make each outlet cell half the screen width less 40.
        /// </summary>
        double screenWidth = CrossScreen.Current.Size.Width;
        double screenHeight = CrossScreen.Current.Size.Height;
        /// <summary>
        /// Loads charger details for a charger id. LinkingWithCache and OnAppearing read its
        /// ChargingDetailList, and setDataForSelectedOutlet writes the parsed outlet status back
        /// into it.
        /// </summary>
        ElectricListViewModel electricListViewModel = new ElectricListViewModel();
        /// <summary>
        /// Last known device position, shared by all instances. It stays at the default (0, 0)
        /// until GetLocationAsync gets a fix. setUpComponents and OnSelectOutletTapped treat a zero
        /// latitude or longitude as no fix and skip the distance work.
        /// </summary>
        public static Position gpsPosition;
        /// <summary>
        /// Wall-clock time of the latest poll, formatted h:mm:ss.
        /// </summary>
        string sessionStatusRequestTime;
        bool showZoneNotFoundMessage = false;
        /// <summary>
        /// Offerings ordered nearest first by GetClosestItems. The list is rebuilt on each
        /// OnSelectOutletTapped and read by AddMoreOutlets.
        /// </summary>
        List<ZoneItem> sortedZoneItems;
        /// <summary>
        /// Outlet list page last pushed by OnSelectOutletTapped; AddMoreOutlets adds further
        /// offerings to it.
        /// </summary>
        ElectricOutletList electricOutletView;
        /// <summary>
        /// Parking zone linked to the selected outlet, copied in by setDataForSelectedOutlet. When
        /// it is set, the related-parking option is available, and a start that answers
        /// PENDING_CHARGE_START opens related parking on its own.
        /// </summary>
        RelatedParkingZone relatedParkingInfo;
        /// <summary>
        /// Gates polling in OnTimedEvent. It is true in the ongoing and pending states, where the
        /// page waits for a server change, and false once a session is finished, cancelled or
        /// cleared.
        /// </summary>
        bool shouldPullContinuously = true;

        /// <summary>
        /// OnAppearing calls Model.Init without a null check, so a page built with the default null
        /// model fails on first appearance. SetupLeftPanel runs after InitializeComponent because
        /// it looks up XAML-named elements.
        /// </summary>
        public ElectricView(ElectricViewModel eModel = null, App app = null)
        {
            InitializeComponent();
            Model = eModel;
            BindingContext = Model;
            NavigationPage.SetHasNavigationBar(this, false);
            this.app = app;
            SetupLeftPanel();
        }
        /// <summary>
        /// Returns the charging offerings, read from the Akavache user cache when present and
        /// otherwise fetched from the server. Map features from MapPolygonDownloader are obtained
        /// the same way. Both then feed ZoneView.setupMapApiDistances and setUpComponents, which
        /// writes distance fields into each offering in place. A failed cache read turns into null
        /// through Catch and counts as a miss. If the offering fetch fails, an alert with the
        /// server's result code replaces the distance step, and the server's list, possibly null,
        /// is still returned.
        /// </summary>
        public async Task<List<AppOffering>> getOfferingsAsync()
        { 
            List<AppOffering> ticketOfferingsList;
            AppOfferingsResponse appOfferingsResponse = null;
            List<Feature> featureList = await Akavache.BlobCache.UserAccount.GetObject<List<Feature>>("eFeatureList").FirstOrDefaultAsync().Catch(Observable.Return((List<Feature>)null));
            ticketOfferingsList = await Akavache.BlobCache.UserAccount.GetObject<List<AppOffering>>("eticketOfferings").FirstOrDefaultAsync().Catch(Observable.Return((List<AppOffering>)null));

            // An empty cached list counts as a miss, the same as a missing one.
            if (ticketOfferingsList == null || ticketOfferingsList.Count == 0)
            {
                RequestSender sender = new RequestSender();
                appOfferingsResponse = await sender.sendOfferingsRequest(ProductType.CHARGING, null);
                ticketOfferingsList = appOfferingsResponse.ticketOfferings;
                // Only a successful fetch is cached, with an expiry equal to the time left until
                // next midnight: fetched at 18:00, it lives 6 hours. Setting appOfferingsResponse
                // back to null is what later selects setUpComponents, while a failed response
                // stays non-null and selects the alert. On a cache hit it was never set, so
                // setUpComponents runs as well.
                if (appOfferingsResponse.resultCode.resultCode == InternalResultCode.SUCCESS)
                {
                    await Akavache.BlobCache.UserAccount.InsertObject("eticketOfferings", ticketOfferingsList, DateTime.Today.AddDays(1) - DateTime.Now);
                    await Akavache.BlobCache.UserAccount.InsertObject("zonesUpdatedDate", DateTime.Now.ToLocalTime());
                    appOfferingsResponse = null;
                }
            }

            // Features are cached with the same midnight expiry. zonesUpdatedDate is rewritten
            // with the current time whenever either list is fetched.
            if (featureList == null || featureList.Count == 0)
            {
                MapPolygonDownloader mapPolygonDownloader = new MapPolygonDownloader();
                featureList = await mapPolygonDownloader.getPointsFromApi();
                await Akavache.BlobCache.UserAccount.InsertObject("eFeatureList", featureList, DateTime.Today.AddDays(1) - DateTime.Now);
                await Akavache.BlobCache.UserAccount.InsertObject("zonesUpdatedDate", DateTime.Now.ToLocalTime());
            }
            // Distances from the map features, keyed by ticket code. setUpComponents uses them
            // only for offerings whose first zone lacks coordinates.
            Dictionary<string, double> uniqueClosestPointForZone = await ZoneView.setupMapApiDistances(featureList, gpsPosition);
            if (appOfferingsResponse == null)
            {
                setUpComponents(uniqueClosestPointForZone, ticketOfferingsList, featureList);
            }
            else
            {
                await DisplayAlert(appOfferingsResponse.resultCode.resultCode, appOfferingsResponse.resultCode.infoText, "OK");
            }

            return ticketOfferingsList;
        }
        /// <summary>
        /// Writes distance, distancePrinted and distanceInM into each offering in place, with
        /// distances in kilometres; nothing happens without a fix or without features. Because the
        /// || short-circuits, an offering whose first zone has both coordinates never looks up the
        /// map distance. In that case distanceFromMapApi stays 0 and the zone point is used.
        /// Otherwise a nonzero map distance is taken. Any parse or lookup error is caught and
        /// leaves that offering without distance fields.
        /// </summary>
        private void setUpComponents(Dictionary<string, double> uniqueClosestPointForZone, List<AppOffering> ticketOfferingsList, List<Feature> featureList)
        {
            foreach (AppOffering appOffering in ticketOfferingsList)
            {
                if (gpsPosition.Latitude != 0.0 && gpsPosition.Longitude != 0.0 && featureList != null)
                {
                    try
                    {
                        AppZone appZone = null;
                        if (appOffering.zones.Count > 0)
                        {
                            appZone = appOffering.zones[0];
                        }
                        
                        double distanceFromMapApi = 0.0;
                        if (((appZone != null && appZone.latitude != null && appZone.longitude != null) ||
                            uniqueClosestPointForZone.TryGetValue(appOffering.ticketCode, out distanceFromMapApi)))
                        {
                            double distance = 0.0;
                            if (distanceFromMapApi != 0.0)
                            {
                                distance = distanceFromMapApi;
                            }
                            else
                            {
                                // Coordinates are stored as strings and parsed with the invariant
                                // culture, so a dot is the decimal separator whatever the device
                                // locale.
                                double zoneLatitude = Double.Parse(appZone.latitude, CultureInfo.InvariantCulture);
                                double zoneLongitude = Double.Parse(appZone.longitude, CultureInfo.InvariantCulture);
                                Position zonePosition = new Position(zoneLatitude, zoneLongitude);
                                distance = ZoneView.CalculateDistance(gpsPosition, zonePosition);
                            }
                            if (gpsPosition != null)
                            {
                                // distance keeps two decimals in the current culture's format; for
                                // example, 0.4237 becomes 0.42 or 0,42. GetClosestItems uses a
                                // non-empty value here as the sign that the offering has a
                                // distance.
                                appOffering.distance = String.Format("{0:0.00}", distance);
                            }

                            // Up to 1 km the label is in metres, taken from the value rounded to
                            // two decimals: 0.4237 becomes 0.42, so 420 m, and 0.03 becomes 30 m,
                            // shown as < 50 m. Above 1 km it shows whole kilometres, so 3.456
                            // shows 3 km.
                            if (distance <= 1)
                            {
                                distance = Math.Round(distance, 2);
                                double distanceInMeters = distance * 1000;

                                if (distanceInMeters <= 50)
                                {
                                    appOffering.distancePrinted = "< 50 m";
                                }
                                else
                                {
                                    appOffering.distancePrinted = String.Format("{0:0}", distanceInMeters) + " m";
                                }
                            }
                            else
                            {
                                appOffering.distancePrinted = String.Format("{0:0}", distance) + " km";
                            }
                            // Metre value used for sorting, derived from the two-decimal
                            // kilometres: 3.456 gives 3460 and 0.4237 gives 420.
                            appOffering.distanceInM = Math.Round(distance, 2) * 1000;
                        }
                    }
                    catch
                    { }
                }
            }
        }
        /// <summary>
        /// Copies one charger's details into the persisted Settings, which
        /// CheckSelectedChargingOutlet and the start flow read later. detail.appOffering must have
        /// at least one zone, since zones[0] is read. The long price description falls back to the
        /// offering's. The short one is written only when the detail has one, so an earlier value
        /// stays otherwise.
        /// </summary>
        void setDataForSelectedOutlet(AppChargerDetails detail)
        {
            relatedParkingInfo = detail.relatedParkingZone;
            Model.IsRelatedParkingAvailable = false;
            if (relatedParkingInfo != null)
            {
                Model.IsRelatedParkingAvailable = true;
            }
            Settings.EPlats = detail.appOffering.description;
            Settings.EZone = detail.appOffering.ticketCode;
            Settings.EMerchantCode = detail.appOffering.companyDivisionCode;
            Settings.ESiteId = detail.appOffering.zones[0].externalSiteId;
            if (detail.priceDescription != null && detail.priceDescription != "")
            {
                Settings.EZonePriceDescription = detail.priceDescription;
            }
            else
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
            // A missing station name is stored as the localized not-available text, so the zone
            // info sheet has a value to show.
            Settings.EStationName = string.IsNullOrEmpty(detail.stationName) ? Localization.notAvailable : detail.stationName;

            ChargerStatus chargerStatus;

            // An unknown status string leaves chargerStatus at the enum's default value, since
            // TryParse sets it to default on failure.
            Enum.TryParse(detail.status, out chargerStatus);
            electricListViewModel.OutletStatus = chargerStatus;
        }
        /// <summary>
        /// Restores the outlet choice from saved Settings. It returns at once when the charger id
        /// is empty, or when zone and provider are both empty, because &amp;&amp; binds tighter
        /// than ||. With details found for the charger id, it builds the outlet grid. With a
        /// provider code, it loads by provider. With a zone but no details, it clears the saved
        /// choice and opens the outlet list instead.
        /// </summary>
        public async void LinkingWithCache(string qrRef)
        {
            if (string.IsNullOrEmpty(Settings.EZone) && string.IsNullOrEmpty(Settings.EProvider) || string.IsNullOrEmpty(Settings.EChargerId))
            {
                return;
            }
            startActivityIndicator();
            
            // Offerings are loaded first because FetchDataForChargerId takes them as input.
            List<AppOffering> ticketOfferingsList = await getOfferingsAsync();

            electricListViewModel.Init();
            try
            {
                await electricListViewModel.FetchDataForChargerId(Settings.EChargerId, ticketOfferingsList);    
            }
            catch (Exception e)
            {
                await DisplayAlert(Localization.errorTitle, e.Message, "OK");
                return;
            }            
            var chargingDetailList = electricListViewModel.ChargingDetailList;

            if (chargingDetailList.Count > 0)
            {
                setUpChargerSelection(chargingDetailList);
                // Marks the grid as shown so the OnAppearing that follows does not fetch and build
                // it again; OnAppearing resets the flag afterwards.
                Model.HasShownChargerSelection = true;
                stopActivityIndicator();
                return;
            } 
            if (!string.IsNullOrEmpty(Settings.EProvider))
            {
                await Model.FetchDataWithProviderCode(Settings.EProvider, Settings.EChargerId);
                // Provider-linked outlets start with no saved session: the id is cleared and
                // polling stopped before the model is refreshed. If EZone is still empty after the
                // provider fetch, the user is told no outlets are available.
                Settings.ESessionId = string.Empty;
                shouldPullContinuously = false;
                CheckSelectedChargingOutlet();
                stopActivityIndicator();
                if (string.IsNullOrEmpty(Settings.EZone))
                {
                    await DisplayAlert(Localization.errorTitle, Localization.outletsNotAvailable, "OK");
                }
                return;
            }

            if (string.IsNullOrEmpty(Settings.EZone))
            {
                stopActivityIndicator();
                await DisplayAlert(Localization.errorTitle, Localization.outletsNotAvailable, "OK");
                return;
            }

            // Clears the saved outlet choice so OnSelectOutletTapped starts from the list. Unlike
            // ClearChargingVariables, this leaves ESessionStarted, ESessionStartedTime and the
            // offsets untouched, so a running session's timer data survives.
            Settings.EZone = "";
            Settings.EZoneText = "";
            Settings.EZonePriceDescription = "";
            Settings.EZoneShortPriceDescription = "";
            Settings.EZoneCompanyCode = "";
            Settings.EZoneCompanyDescription = "";
            Settings.EPlats = "";
            Settings.EMerchantCode = "";
            Settings.ESiteId = "";
            Settings.EPriceInCents = 0;
            Settings.EChargerId = "";
            Settings.EChargerPublicId = "";
            Settings.EChargerNumber = "";
            Settings.ESupplierName = "";
            Settings.ESupplierEmail = "";
            Settings.ESupplierPhoneNumber = "";
            Settings.EProvider = "";
            OnSelectOutletTapped(null, null);
            stopActivityIndicator();
        }
        /// <summary>
        /// Rebuilds SelectOutletsGrid from the charger details and marks one outlet as chosen: the
        /// one whose number matches Settings.EChargerNumber, or the first when none matches. The
        /// list must not be empty, as index 0 is read; both callers check Count first. If several
        /// details share the saved number, the last one's data is kept. With one outlet the grid
        /// stays hidden; otherwise a two-column grid of tappable cells is shown.
        /// </summary>
        void setUpChargerSelection(ObservableCollection<AppChargerDetails> chargingDetailList)
        {
            SelectOutletsGrid.Children.Clear();
            SelectOutletsGrid.ColumnDefinitions.Clear();
            SelectOutletsGrid.RowDefinitions.Clear();

            bool firstDataResolved = true;
            foreach (AppChargerDetails detail in chargingDetailList)
            {
                if (detail.chargerNumber == Settings.EChargerNumber)
                {
                    setDataForSelectedOutlet(detail);
                    firstDataResolved = false;
                }
            }
            if (firstDataResolved)
            {
                setDataForSelectedOutlet(chargingDetailList[0]);
            }
            if (chargingDetailList.Count == 1)
            {
                Model.IsChargerSelectionVisible = false;
            }
            else
            {
                SelectOutletsGrid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = GridLength.Star,
                });
                SelectOutletsGrid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = GridLength.Star,
                });
                Model.IsChargerSelectionVisible = true;
                // Cells fill row by row in two columns: count 0 goes to row 0 column 0, count 1 to
                // row 0 column 1, and count 2 to row 1 column 0. rowCounter starts at -1 so the
                // first even count moves it to 0, and colCounter is set back to 0 after each cell.
                int rowCounter = -1;
                int colCounter = 0;
                int count = 0;

                foreach (AppChargerDetails detail in chargingDetailList)
                {
                    // The saved outlet starts highlighted, with white text and a visible
                    // checkmark. The others are white with black text and no checkmark, the same
                    // colours the tap handler below applies.
                    Color backGroundColor = detail.chargerNumber == Settings.EChargerNumber ? Color.StartParkingButton : Color.White;
                    Color textColor = detail.chargerNumber == Settings.EChargerNumber ? Color.White : Color.Black;
                    bool isVisible = detail.chargerNumber == Settings.EChargerNumber ? true : false;

                    if (count % 2 != 0)
                    {
                        colCounter = 1;
                    }
                    else
                    {
                        rowCounter = rowCounter + 1;
                    }

                    Image outletImage = new Image
                    {
                        Source = new FileImageSource
                        {
                            File = detail.outletIcon
                        },
                        HeightRequest = 25,
                        WidthRequest = 25,
                        HorizontalOptions = LayoutOptions.Center,
                    };

                    Label outletLabel = new Label
                    {
                        Text = Localization.OutletNumber + " " + detail.chargerNumber,
                        TextColor = textColor.ToFormsColor(),
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        Padding = new Thickness(5, 0, 0, 0),
                        FontSize = 14
                    };

                    FontAwesomeIcon outletSelectedImage = new FontAwesomeIcon(FontAwesomeIcon.Icon.checkmarkIcon)
                    {
                        FontSize = 18,
                        HeightRequest = 40,
                        BackgroundColor = Xamarin.Forms.Color.Transparent,
                        TextColor = Color.White.ToFormsColor(),
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        Padding = new Thickness(0, 6, 0, 0),
                        IsVisible = isVisible
                    };
                    // ClassId carries the charger number so the tap handler can find the matching
                    // detail from the tapped cell.
                    StackLayout gridOutletStack = new StackLayout
                    {
                        Padding = new Thickness(10, 5, 10, 5),
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        BackgroundColor = backGroundColor.ToFormsColor(),
                        HeightRequest = 40,
                        WidthRequest = screenWidth / 2 - 40,
                        Spacing = 0,
                        ClassId = detail.chargerNumber
                    };

                    gridOutletStack.Children.Add(outletImage);
                    gridOutletStack.Children.Add(outletLabel);
                    gridOutletStack.Children.Add(outletSelectedImage);

                    // A tap is ignored while IsChargerSelectionEnabled is false, which
                    // SendStartCharging and the status handlers set during a session. Otherwise
                    // the handler repaints every cell as unselected and highlights the tapped one.
                    // It then stores that outlet's data and refreshes the model. Colour and
                    // visibility changes are posted to the main thread with
                    // BeginInvokeOnMainThread.
                    var touchGesture = new TapGestureRecognizer();
                    touchGesture.Tapped += (sender, e) =>
                    {
                        if (!Model.IsChargerSelectionEnabled)
                        {
                            return;
                        }

                        var children = SelectOutletsGrid.Children;
                        foreach (var child in children)
                        {
                            // Each grid child is a Frame wrapping a StackLayout. The exact GetType
                            // comparisons mean each child matches a branch only by its own runtime
                            // type.
                            if (child is Frame)
                            {
                                var content = ((Frame)child).Content;
                                var type = content.GetType();
                                if (type == typeof(StackLayout))
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ((StackLayout)content).BackgroundColor = Color.White.ToFormsColor();
                                    });
                                    var stackedChildren = ((StackLayout)content).Children;
                                    foreach (var stackChild in stackedChildren)
                                    {
                                        var stackType = stackChild.GetType();
                                        if (stackType == typeof(Label))
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                ((Label)stackChild).TextColor = Color.Black.ToFormsColor();
                                            });
                                        }

                                        if (stackType == typeof(FontAwesomeIcon))
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                ((FontAwesomeIcon)stackChild).IsVisible = false;
                                            });
                                        }
                                    }
                                }
                            }
                        }

                        // The sender is the StackLayout the recognizer was attached to, not its
                        // Frame.
                        StackLayout gridOutletStackClicked = (StackLayout)sender;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            gridOutletStackClicked.BackgroundColor = Color.StartParkingButton.ToFormsColor();
                        });

                        //setting stackLayout content
                        var stackChildren = gridOutletStackClicked.Children;
                        foreach (var selectedStackChild in stackChildren)
                        {
                            var selectedStackType = selectedStackChild.GetType();
                            if (selectedStackType == typeof(Label))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ((Label)selectedStackChild).TextColor = Color.White.ToFormsColor();
                                });
                            }

                            if (selectedStackType == typeof(FontAwesomeIcon))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ((FontAwesomeIcon)selectedStackChild).IsVisible = true;
                                });
                            }
                        }

                        var selectedDetailChargerNumber = gridOutletStackClicked.ClassId;

                        // Details are matched by charger number. If two details share a number,
                        // each match writes Settings in turn and the last one wins.
                        foreach (AppChargerDetails clickedDetail in chargingDetailList)
                        {
                            if (clickedDetail.chargerNumber == selectedDetailChargerNumber)
                            {
                                setDataForSelectedOutlet(clickedDetail);
                                CheckSelectedChargingOutlet();
                            }
                        }
                    };
                    gridOutletStack.GestureRecognizers.Add(touchGesture);

                    Frame outletFrame = new Frame
                    {
                        Padding = 0,
                        CornerRadius = 10,
                        BorderColor = Color.StartParkingButton.ToFormsColor(),
                        IsClippedToBounds = true,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Start,
                        HasShadow = false,
                        Content = gridOutletStack
                    };
                    SelectOutletsGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
                    SelectOutletsGrid.Children.Add(outletFrame, colCounter, rowCounter);
                    colCounter = 0;
                    count++;
                }
            }
            // Refreshes the model from the chosen outlet. When no session is marked started, any
            // leftover session id is dropped and polling stopped, so a stale id is not polled for
            // this outlet.
            CheckSelectedChargingOutlet();
            if (!Settings.ESessionStarted)
            {
                Settings.ESessionId = string.Empty;
                shouldPullContinuously = false;
            }
        }

        /// <summary>
        /// Runs setup on each appearance unless an earlier OnAppearing is still inside its setup
        /// block. Model.Init comes first because the checks after it write model flags. The
        /// geolocation check is posted without awaiting, so distances computed just below may still
        /// use the previous gpsPosition. The saved charger's grid is fetched here only when
        /// LinkingWithCache has not already built it.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing(); 
            if (!onAppearingCalled)
            {
                startActivityIndicator();
                onAppearingCalled = true;
                Model.Init();
                CheckIsOngoingCharging();
                CheckSelectedChargingOutlet();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await CheckGeoLocation();
                });

                if (!Model.HasShownChargerSelection && !string.IsNullOrEmpty(Settings.EChargerId))
                {
                    electricListViewModel.Init();
                    List<AppOffering> ticketOfferingsList = await getOfferingsAsync();

                    try
                    {
                        await electricListViewModel.FetchDataForChargerId(Settings.EChargerId, ticketOfferingsList);
                    }
                    catch (Exception e)
                    {
                        await DisplayAlert(Localization.errorTitle, e.Message, "OK");
                        // The flag is cleared on failure too, so the next appearance tries again.
                        Model.HasShownChargerSelection = false;
                        stopActivityIndicator();
                        return;
                    }

                    if (electricListViewModel.ChargingDetailList != null && electricListViewModel.ChargingDetailList.Count > 0)
                    {
                        setUpChargerSelection(electricListViewModel.ChargingDetailList);
                    }
                }

                // The flag is reset each time, so the grid is fetched again on the next
                // appearance.
                Model.HasShownChargerSelection = false;
                stopActivityIndicator();
            }

            onAppearingCalled = false;
            // The Android workaround is applied on every appearance while the app flag is set,
            // outside the setup guard.
            if (App.shouldImplementAndroidWhiteScreenWorkaround == true)
            {
                new AndroidWhiteScreenWorkaround(electricViewMainStack);
            }
            // Releases the main guard whenever the page shows again, for example after returning
            // from the outlet list or the receipt page.
            lockButtons = false;
        }

        /// <summary>
        /// Asks for location-when-in-use permission if it is not yet granted. The rationale alert
        /// is shown first when the platform reports that one should be shown. With permission
        /// granted it reads the location; any failure is swallowed, leaving gpsPosition as it was.
        /// </summary>
        async Task CheckGeoLocation()
        {
            try
            {
                PermissionStatus permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.LocationWhenInUse);
                if (permissionStatus != PermissionStatus.Granted)
                {
                    bool showPermissionInfo = await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.LocationWhenInUse);

                    if (showPermissionInfo)
                    {
                        await this.DisplayAlert(Localization.usePositioning, Localization.positioningMessage, "OK");
                    }

                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.LocationWhenInUse);
                    // The request result replaces the earlier status, so a grant made in the
                    // dialog leads straight to GetLocationAsync.
                    permissionStatus = results[Permission.LocationWhenInUse];
                }

                if (permissionStatus == PermissionStatus.Granted)
                {
                    await GetLocationAsync();
                }
            }
            catch (Exception e)
            {
                //Unable to get location CheckGeoLocation()
            }
        }
        /// <summary>
        /// Enters the busy state: the spinner shows and emptyButton hides, and
        /// stopActivityIndicator reverses both. Calls are not counted, so one stop ends the busy
        /// state for every caller.
        /// </summary>
        private void startActivityIndicator()
        {
            activityIndicator.IsVisible = true;
            activityIndicator.IsRunning = true;
            emptyButton.IsVisible = false;
        }
        private void stopActivityIndicator()
        {
            activityIndicator.IsRunning = false;
            activityIndicator.IsVisible = false;
            emptyButton.IsVisible = true;
        }
        /// <summary>
        /// Static, so it updates the shared gpsPosition for every instance. The last known
        /// position, if any, is stored first as a quick value, and a fresh fix with a 10-second
        /// timeout then overwrites it. If that fix throws, the catch keeps the last known value.
        /// Nothing changes when location services are off. A DesiredAccuracy of 50 asks the
        /// geolocator for about 50 metres.
        /// </summary>
        public static async Task GetLocationAsync()
        {
            try
            {
                IGeolocator locator = CrossGeolocator.Current;
                locator.DesiredAccuracy = 50;
                if (locator.IsGeolocationEnabled)
                {
                    Plugin.Geolocator.Abstractions.Position position;
                    position = await locator.GetLastKnownLocationAsync();
                    if (position != null)
                    {
                        ElectricView.gpsPosition = new Position(position.Latitude, position.Longitude);
                    }
                    
                    position = await locator.GetPositionAsync(TimeSpan.FromSeconds(10));
                    ElectricView.gpsPosition = new Position(position.Latitude, position.Longitude);
                }
            }
            catch (Exception e)
            {
                //Get location error
            }
        }
        /// <summary>
        /// Opens the outlet list, unless charging has already started or another action holds
        /// lockButtons. Offerings are loaded with their distances. With a fix they are sorted
        /// nearest first and the nearest becomes the page's selected offering; without a fix the
        /// first offering is used. A null offering list ends the action and releases the guard.
        /// </summary>
        private async void OnSelectOutletTapped(object sender, EventArgs e)
        {
            if (Model.IsChargingStarted)
            {
                return;
            }

            if (!lockButtons)
            {
                lockButtons = true;
                startActivityIndicator();

                sortedZoneItems = new List<ZoneItem>();

                List<AppOffering> ticketOfferingsList = await getOfferingsAsync();
                if (ticketOfferingsList == null)
                {
                    stopActivityIndicator();
                    lockButtons = false;
                    return;
                }

                // A zero latitude or longitude means no fix yet, so sorting is skipped and
                // sortedZoneItems stays empty.
                if (gpsPosition.Latitude != 0.0 && gpsPosition.Longitude != 0.0)
                {
                    GetClosestItems(sortedZoneItems, ticketOfferingsList);
                }
                AppOffering selectedOffering;
                if (sortedZoneItems.Count > 0)
                {
                    selectedOffering = sortedZoneItems[0].AppOffering;
                }
                else
                {
                    selectedOffering = ticketOfferingsList.FirstOrDefault();
                }
                electricOutletView = new ElectricOutletList(selectedOffering, gpsPosition);
                var list = new List<AppOffering>();
                foreach (ZoneItem item in sortedZoneItems)
                {
                    list.Add(item.AppOffering);
                }
                // The outlet page gets the full, unsorted offering list in addition to the chosen
                // offering.
                electricOutletView.ticketOfferingsList = ticketOfferingsList;
                await Navigation.PushAsync(electricOutletView);
                stopActivityIndicator();
                lockButtons = false;
            }
        }
        /// <summary>
        /// Adds every offering after the first in sortedZoneItems to the outlet page, since the
        /// first is already its constructor argument. OnSelectOutletTapped must have run first so
        /// that both fields are set.
        /// </summary>
        void AddMoreOutlets()
        {
            if (sortedZoneItems.Count > 1)
            {
                for (int i = 1; i < sortedZoneItems.Count; i++)
                {
                    electricOutletView.AddOutletsFromNewOffering(sortedZoneItems[i].AppOffering);
                }
            }
        }
        /// <summary>
        /// Appends offerings to items, nearest first, using a selection sort on distanceInM. Each
        /// pass starts from the first remaining offering and switches to any offering that has a
        /// distance string and a strictly smaller distanceInM, then moves the winner out. Example:
        /// A 800, B 300 and C 120 come out as C, B, A, and ties keep the earlier offering. The loop
        /// runs once per offering, so all of them are moved. items is added to, not cleared.
        /// </summary>
        private static void GetClosestItems(List<ZoneItem> items, List<AppOffering> offerings)
        {
            if (offerings == null || offerings.Count == 0)
            {
                return;
            }
            
            var copyOfZoneItems = new List<AppOffering>();
            copyOfZoneItems.AddRange(offerings);

            for (var i = offerings.Count; i != 0; i--)
            {
                AppOffering appOfferingItem = copyOfZoneItems[0];
                
                foreach (AppOffering zone in copyOfZoneItems)
                {
                    if (!string.IsNullOrEmpty(zone.distance))
                    {
                        if (zone.distanceInM < appOfferingItem.distanceInM)
                        {
                            appOfferingItem = zone;
                        }
                    }
                }
                copyOfZoneItems.Remove(appOfferingItem);

                items.Add(new ZoneItem(appOfferingItem));
            }
        }
        /// <summary>
        /// The start button is enabled only when both a zone and a charger id are saved. The texts
        /// come from Settings through SetModelTexts.
        /// </summary>
        void CheckSelectedChargingOutlet()
        {
            if (!string.IsNullOrEmpty(Settings.EZone) && ! string.IsNullOrEmpty(Settings.EChargerId))
            {
                Model.SupplierName = Settings.ESupplierName;
                Model.IsOutletSelected = true;
                Model.IsButtonEnabled = true;
                SetModelTexts();
            }
            else
            {
                Model.SupplierName = "";
                Model.IsButtonEnabled = false;
                Model.IsOutletSelected = false;
            }
        }
        /// <summary>
        /// One button both starts and stops. While charging is started or pending, it stops the
        /// saved session, and does nothing when no session id is stored; otherwise it starts. The
        /// model is refreshed afterwards in both branches.
        /// </summary>
        private async void OnStartChargingClicked(object sender, EventArgs e)
        {
            if (Model.IsChargingStarted || Model.IsChargingPending)
            {
                if (!string.IsNullOrEmpty(Settings.ESessionId))
                {
                    currentChargeSessionId = Settings.ESessionId;
                    await StopCharging(currentChargeSessionId);
                }
            }
            else
            {
                await StartCharging();
            }
            CheckSelectedChargingOutlet();
        }
        private void OnRelatedParkingClicked(object sender, System.EventArgs e)
        {
            StartRelatedParking();
        }
        /// <summary>
        /// Shows the outlet's saved details in an action sheet. The call and e-mail entries fill
        /// the sheet's cancel and destructive slots, and each is null when the matching contact is
        /// missing. When both are missing, an Ok entry takes the destructive slot so the sheet
        /// still has a dismiss entry. The remaining lines are informational buttons whose choice is
        /// not acted on.
        /// </summary>
        private async void OnZoneInfoButtonClicked(object sender, EventArgs e)
        {
            GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.ZoneInfoButtonPress, "Zone info button pressed");

            string priceInfo;
            // Descriptions of two characters or fewer are treated as missing and replaced by the
            // localized no-price text.
            if (Settings.EZonePriceDescription != null && Settings.EZonePriceDescription != string.Empty && Settings.EZonePriceDescription.Length > 2)
            {
                priceInfo = Settings.EZonePriceDescription;
            }
            else
            {
                priceInfo = Localization.noPriceInfoChargingAvailable;
            }

            string contactText = string.Format(Localization.contactZoneText, Settings.ESupplierName);

            var callSupport = !string.IsNullOrEmpty(Settings.ESupplierPhoneNumber) ? Localization.callSupport : null;
            var emailSupport = !string.IsNullOrEmpty(Settings.ESupplierEmail) ? Localization.emailSupport : null;
            if (string.IsNullOrEmpty(callSupport) && string.IsNullOrEmpty(emailSupport))
            {
                emailSupport = "Ok";
            }

            string ticketAction = await DisplayActionSheet(Localization.ZoneInfo, callSupport, emailSupport, Settings.EZoneCompanyDescription, Localization.ZoneNumber + " " + Settings.EZone, Localization.Name + Settings.EZoneText, Localization.stationName + Settings.EStationName, Localization.Outlet + ": " + Settings.EChargerPublicId, Localization.PriceAndRules + priceInfo, contactText);

            // The choice is matched by its localized label text, the same strings used to build
            // the sheet.
            if (Localization.callSupport == ticketAction)
            {
                await Launcher.OpenAsync(new Uri("tel:" + Settings.ESupplierPhoneNumber));
            }
            else if (Localization.emailSupport == ticketAction)
            {
                List<string> recipients = new List<string>();
                recipients.Add(Settings.ESupplierEmail);
                await SendEmail(String.Empty, string.Empty, recipients);
            }
        }
        /// <summary>
        /// Opens the device mail composer. Any failure, not only an unsupported feature, shows the
        /// same alert.
        /// </summary>
        public async Task SendEmail(string subject, string body, List<string> recipients)
        {
            try
            {
                var message = new EmailMessage
                {
                    Subject = subject,
                    Body = body,
                    To = recipients
                };

                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException fbsEx)
            {
                await DisplayAlert("Email is not supported on this device", null, "OK");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Email is not supported on this device", null, "OK");
            }
        }
        /// <summary>
        /// Fills the outlet name, time and price in the model from Settings. The time becomes
        /// 00:00:00 only when it is empty, so a running value is kept. Without a short description,
        /// the price is EPriceInCents divided by 100, formatted in the current culture: 350 gives
        /// 3.50 kr/kWh.
        /// </summary>
        private void SetModelTexts()
        {
            Model.ChargingOutletName = Settings.EChargerPublicId;
            if (Model.ChargingOutletTime.Equals(""))
            {
                Model.ChargingOutletTime = "00:00:00";
            }
            if (Settings.EZoneShortPriceDescription != null && Settings.EZoneShortPriceDescription != "")
            {
                Model.ChargingOutletPrice = Settings.EZoneShortPriceDescription;
            }
            else
            {
                float priceInKWh = (float)(Settings.EPriceInCents / 100.0);
                var roundPriceInKWh = priceInKWh.ToString("0.00");
                Model.ChargingOutletPrice = roundPriceInKWh + " kr/kWh";
            }
            Model.ChargingOutletDetail = "";
        }
        /// <summary>
        /// Stops the given session and moves the page to the outcome. A SUCCESS or
        /// SESSION_CANCELLED response ends the session and fetches the receipt through
        /// StopChargingUIChanges. PENDING_CHARGE_STOP keeps polling until the server finishes. Any
        /// other code, or a null response, is treated as still charging. The ongoing-session
        /// request is then sent with isStopCharging true, so its reply decides the final state.
        /// </summary>
        private async Task StopCharging(string sessionId)
        {
            startActivityIndicator();
            // Rebuilding ticketData for the stop drops any company account stored with the start.
            CreateStopParkSessionData();

            // The button stays disabled while the stop request is in flight.
            // CheckSelectedChargingOutlet in the caller enables it again when an outlet is saved.
            Model.IsButtonEnabled = false;
            PurchaseAppChargeSessionResponse response;
            response = await Model.StopCharging(sessionId);

            stopActivityIndicator();
            if (response != null)
            {
                // On any reply, the display timer stops and the time resets to 00:00:00 before the
                // result code is checked.
                if (timer != null)
                {
                    timer.Cancel();
                    timer = null;
                }
                Model.ChargingOutletTime = "00:00:00";
                SetModelTexts();
                isStopCharging = true;
                if (response.resultCode.resultCode == InternalResultCode.SUCCESS)
                {
                    StopChargingUIChanges(response);
                    Model.IsChargingStarted = false;
                    Model.IsChargingPending = false;
                    Model.SessionStatusValue = SessionStatus.FINISHED;
                    Settings.ESessionId = string.Empty;
                    shouldPullContinuously = false;
                    Settings.ESessionStarted = false;
                }
                else if (response.resultCode.resultCode == InternalResultCode.SESSION_CANCELLED)
                {
                    GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.SessionCancelled, "Charging Session cancelled");

                    StopChargingUIChanges(response);
                    Model.IsChargingStarted = false;
                    Model.IsChargingPending = false;
                    Model.SessionStatusValue = SessionStatus.FINISHED;
                    Settings.ESessionId = string.Empty;
                    shouldPullContinuously = false;
                    Settings.ESessionStarted = false;
                }
                else if (response.resultCode.resultCode == InternalResultCode.PENDING_CHARGE_STOP)
                {
                    GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.SessionCancelled, "Charging Session pending cancel");
                    Model.IsChargingPending = true;
                    Model.SessionStatusValue = SessionStatus.PENDING_STOP;
                    shouldPullContinuously = true;
                    SendOngoingSessionInfoRequest(true);
                }
                else
                {
                    GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.Error, "Stop charging error: " + response.resultCode.infoText);
                    Model.IsChargingStarted = true;
                    Model.SessionStatusValue = SessionStatus.ONGOING;
                    shouldPullContinuously = true;
                    SendOngoingSessionInfoRequest(true);
                }
            }
            else
            {
                await DisplayAlert(Localization.errorTitle, Localization.ticketDataMessage, "OK");
                Model.IsChargingStarted = true;
                Model.SessionStatusValue = SessionStatus.ONGOING;
                shouldPullContinuously = true;
                SendOngoingSessionInfoRequest(true);
            }
        }
        /// <summary>
        /// Ends the session locally: it clears the offset and display timer, resets the model and
        /// the session Settings, and stops polling. It then starts WaitForReceipt without awaiting
        /// it, since WaitForReceipt is async void.
        /// </summary>
        private void StopChargingUIChanges(PurchaseAppChargeSessionResponse response)
        {
            Settings.EOffsetMilliseconds = 0;
            if (timer != null)
            {
                timer.Cancel();
                timer = null;
            }
            Model.ChargingOutletTime = "";
            Model.SessionStatusValue = SessionStatus.FINISHED;
            Model.IsChargingStarted = false;
            Model.IsChargingPending = false;
            Settings.ESessionId = string.Empty;
            shouldPullContinuously = false;
            Settings.ESessionStarted = false;
            WaitForReceipt(response.appTicketResponse, response.appChargerDetails);
        }
        /// <summary>
        /// Needs a saved charger id and zone. It builds new start data and records the zone as a
        /// recent pick; a failure there is only logged. It then either sends the start request
        /// straight away or, when StartParkingConfirmation is on, waits for the start-info popup's
        /// confirm button. The display timer is set up only after a start that reports success.
        /// </summary>
        private async Task StartCharging()
        {
            if (string.IsNullOrEmpty(Settings.EChargerId) || string.IsNullOrEmpty(Settings.EZone))
            {
                await DisplayAlert(Localization.errorTitle, Localization.zoneInformationNotDownloaded, "OK");
                return;
            }
            createStartParkSessionData(Settings.EChargerId);
           
            try
            {
                await AddOrReplaceFavouriteItem(Settings.EZone, Settings.EZoneCompanyCode);
            }
            catch (Exception e)
            {
                GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.Error, "AddOrReplaceFavouriteItem FAIL: " + e.Message);
            }

            if (Settings.StartParkingConfirmation)
            {
                var startParkingInfoViewModel = new StartParkingInfoViewModel(true);
                await PopupNavigation.Instance.PushAsync(new StartParkingInfoPopup(startParkingInfoViewModel), true);
                // Confirm and close arrive as the view model's events. Closing only releases
                // lockButtons.
                startParkingInfoViewModel.OnConfirmClick += async (s, c) =>
                {
                    bool startChargingIsSuccess = await SendStartCharging();
                    if (startChargingIsSuccess)
                    {
                        SetupTimer();
                    }
                };
                startParkingInfoViewModel.OnCloseClick += (s, c) =>
                {
                    lockButtons = false;
                };
            }
            else
            {
                bool startChargingIsSuccess = await SendStartCharging();
                if (startChargingIsSuccess)
                {
                    SetupTimer();
                }
            }
        }
        /// <summary>
        /// Sends the start request; if a session id is already saved, it checks that session's
        /// status instead and reports it as started. Each result code sets the model, Settings and
        /// polling state, and success also starts polling. It returns true for success and for an
        /// existing session or ticket, and false for all other outcomes, including a pending start,
        /// which polls on its own. Charger selection is turned off exactly when true is returned.
        /// </summary>
        public async Task<bool> SendStartCharging()
        {
            bool isStarted = false;
            if (Settings.ESessionId != string.Empty)
            {
                currentChargeSessionId = Settings.ESessionId;
                isStarted = true;
                getSessionStatus(currentChargeSessionId);
            }
            else
            {
                try
                {
                    Model.IsButtonEnabled = false;
                    startActivityIndicator();
                    PurchaseAppChargeSessionResponse response;
                    response = await Model.StartCharging(Settings.EChargerId, Settings.EChargerNumber, ticketData);
                    stopActivityIndicator();
                    // The session id is saved whenever the reply carries a ticket, before the
                    // result code is checked. The failure branches below clear it again.
                    if (response.appTicketResponse != null)
                    {
                        currentChargeSessionId = response.appTicketResponse.chargeSessionId;
                        Settings.ESessionId = currentChargeSessionId;
                    }

                    if (response.resultCode.resultCode == InternalResultCode.SUCCESS)
                    {
                        isStarted = true;
                        Settings.ESessionStarted = true;
                        // Stores the start time in local-clock milliseconds since 1970, the same
                        // scale SetTimer uses for the current time, so the elapsed time comes out
                        // the same whatever the time zone.
                        Settings.ESessionStartedTime = (long)MillisecondsTimeStamp(Utils.FromUnixTime(response.appTicketResponse.validFrom));
                        Model.IsChargingStarted = true;
                        Model.SessionStatusValue = SessionStatus.ONGOING;
                        shouldPullContinuously = true;
                        StartSessionUpdateTimer();
                    }
                    else if (response.resultCode.resultCode == InternalResultCode.REGISTRATION_REQUIRED)
                    {
                        isStarted = false;
                        Settings.RegisterStatus = false;
                        await DisplayAlert(Localization.madePaymentTitle, Localization.madePaymentMessage, "OK");
                        // Needs the app passed to the constructor to move to registration.
                        app.GoToRegister();
                    }
                    else if (response.resultCode.resultCode == InternalResultCode.INVALID_REGISTRATION_BAD_SSN_CHECKSUM)
                    {
                        isStarted = false;
                        await DisplayAlert(Localization.errorTitle, response.resultCode.infoText, "OK");
                    }
                    else if (response.resultCode.resultCode == InternalResultCode.REGISTRATION_COMPLETE_UNKNOWN_USER)
                    {
                        isStarted = false;
                    }
                    else if (response.resultCode.resultCode == InternalResultCode.REGISTRATION_COMPLETE_APP)
                    {
                        isStarted = false;
                        await DisplayAlert(Localization.WelcomeHeader, response.resultCode.infoText, "OK");
                    }
                    else if (response.resultCode.resultCode == InternalResultCode.SESSION_ALREADY_EXISTS)
                    {
                        isStarted = true;
                        // An existing session or ticket is adopted through the ongoing-session
                        // request rather than treated as an error.
                        SendOngoingSessionInfoRequest(false);
                    }
                    else if (response.resultCode.resultCode == InternalResultCode.VALID_TICKET_ALREADY_EXISTS)
                    {
                        isStarted = true;
                        SendOngoingSessionInfoRequest(false);
                    }
                    else if (response.resultCode.resultCode == InternalResultCode.COMPANY_ACCOUNTS_RESPONSE)
                    {
                        isStarted = false;
                        lockButtons = false;
                        Model.IsButtonEnabled = true;

                        // The guard and the button are released while the user picks an account in
                        // the popup, which resends the start.
                        ShowSelectCompanyAccountPopup(response.companyAccounts);
                    }
                    else if (response.resultCode.resultCode == InternalResultCode.PENDING_CHARGE_START)
                    {
                        isStarted = false;
                        Model.IsChargingPending = true;
                        Model.SessionStatusValue = SessionStatus.PENDING_START;
                        shouldPullContinuously = true;
                        // A charge waiting to start opens related parking at once when the outlet
                        // has one. Polling then follows the session until it starts.
                        if (relatedParkingInfo != null)
                        {
                            StartRelatedParking();
                        }
                        SendOngoingSessionInfoRequest(false);
                    }
                    else if (response.resultCode.resultCode == InternalResultCode.RESERVE_FAILED_PERSONAL_IDENTITY_NUMBER_REQUIRED
                        || response.resultCode.resultCode == InternalResultCode.RESERVE_FAILED_CARD_DENIED
                        || response.resultCode.resultCode == InternalResultCode.RESERVE_FAILED_CARD_EXPIRED)
                    {
                        Model.IsChargingStarted = false;
                        Model.IsChargingPending = false;
                        Model.SessionStatusValue = SessionStatus.FINISHED;
                        Settings.ESessionId = string.Empty;
                        shouldPullContinuously = false;
                        Settings.ESessionStarted = false;
                        lockButtons = false;
                        isStarted = false;
                        // For card and identity failures, a customer without a valid payment
                        // method is offered the payment screen. The alert returns false for its
                        // second button, selectNow, and that opens payment.
                        if (!Settings.customerHasValidPaymentMethod)
                        {
                            bool result = await DisplayAlert(Localization.selectPaymentMethodTitle, Localization.selectPaymentMethodText, Localization.selectLater, Localization.selectNow);
                            if (!result)
                            {
                                OnPaymentClicked(null, null);
                            }
                        }
                        else
                        {
                            await DisplayAlert(Localization.errorTitle, response.resultCode.infoText, "OK");
                        }
                    }
                    else if (response.resultCode.resultCode == InternalResultCode.RESERVE_FAILED
                        || response.resultCode.resultCode == InternalResultCode.RESERVE_FAILED_INSUFFICIENT_FUNDS
                        || response.resultCode.resultCode == InternalResultCode.RESERVE_FAILED_LIMIT_REACHED
                        || response.resultCode.resultCode == InternalResultCode.RESERVE_FAILED_REGISTRATION_REQUIRED
                        || response.resultCode.resultCode == InternalResultCode.RESERVE_FAILED_UNDERAGE
                        || response.resultCode.resultCode == InternalResultCode.RESERVE_FAILED_MUST_USE_CARD
                        || response.resultCode.resultCode == InternalResultCode.RESERVE_FAILED_RESERVED_RESPONSE
                        || response.resultCode.resultCode == InternalResultCode.RESERVE_FAILED_TOO_LARGE_AMOUNT)
                    {
                        Model.IsChargingStarted = false;
                        Model.IsChargingPending = false;
                        Model.SessionStatusValue = SessionStatus.FINISHED;
                        Settings.ESessionId = string.Empty;
                        shouldPullContinuously = false;
                        Settings.ESessionStarted = false;
                        lockButtons = false;
                        isStarted = false;
                        await DisplayAlert(Localization.errorTitle, response.resultCode.infoText, "OK");
                    }
                    else
                    {
                        Model.IsChargingStarted = false;
                        Model.IsChargingPending = false;
                        Model.SessionStatusValue = SessionStatus.FINISHED;
                        Settings.ESessionId = string.Empty;
                        shouldPullContinuously = false;
                        Settings.ESessionStarted = false;
                        lockButtons = false;
                        isStarted = false;
                        await DisplayAlert(Localization.errorTitle, Localization.communicationErrorMessage, "OK");
                    }
                }
                catch (Exception e)
                {
                    Model.IsChargingStarted = false;
                    Model.IsChargingPending = false;
                    Model.SessionStatusValue = SessionStatus.FINISHED;
                    Settings.ESessionId = string.Empty;
                    shouldPullContinuously = false;
                    Settings.ESessionStarted = false;
                    lockButtons = false;
                    isStarted = false;
                    await DisplayAlert(Localization.errorTitle, e.Message, "OK");
                }
            }

            Model.IsChargerSelectionEnabled = !isStarted;
            return isStarted;
        }
        /// <summary>
        /// Creates the page's display timer, only when a session is marked started and no timer is
        /// running. Each tick posts SetTimer to the main thread, where the bound time label is
        /// updated.
        /// </summary>
        void UpdateTimer()
        {
            if (Settings.ESessionStarted && timer == null)
            {
                timer = new Timer((o) =>
                {
                    Device.BeginInvokeOnMainThread(() => {
                        SetTimer();
                    });
                }, null, 0, 1000);
            }
        }
        /// <summary>
        /// Cancels, then creates, so a restart leaves a single display timer updating the label.
        /// </summary>
        void SetupTimer()
        {
            if (timer != null)
            {
                timer.Cancel();
                timer = null;
            }
            UpdateTimer();
        }
        /// <summary>
        /// Shows elapsed time only while charging is started. Elapsed milliseconds are the current
        /// time minus the stored start minus EOffsetMilliseconds, all on the local clock since
        /// 1970. Example: a start of 1,000,000 and a current time of 1,125,500 with no offset give
        /// 125,500 ms, which is 125 s, shown as 00:02:05.
        /// </summary>
        void SetTimer()
        {
            if (!Model.IsChargingStarted)
            {
                return;
            }

            TimeSpan unixTimeSpan = DateTime.Now - new DateTime(1970, 1, 1);
            long millisecondsSinceStart = (long)unixTimeSpan.TotalMilliseconds - Settings.ESessionStartedTime - Settings.EOffsetMilliseconds;

            long seconds = (int)(millisecondsSinceStart / 1000);
            if (seconds % 10 == 0)
            {
                seconds = (int)(millisecondsSinceStart / 1000);
            }

            var formattedTime = FormatTimer((int)seconds);
            // The first eight characters of the TimeSpan text are hh:mm:ss for any duration under
            // one day.
            Model.ChargingOutletTime = formattedTime.Substring(0, 8);
        }
        string FormatTimer(int seconds)
        {
            TimeSpan time = TimeSpan.FromSeconds(seconds);
            return time.ToString();
        }
        /// <summary>
        /// Returns the milliseconds from 1970-01-01 to TheDate read on the local clock. ToLocalTime
        /// leaves a Local date as it is and treats an Unspecified or Utc one as UTC. In UTC+1, a
        /// start at 10:00 UTC becomes 11:00, one hour above true Unix time. SetTimer's current time
        /// carries the same shift, so the difference still matches.
        /// </summary>
        public Double MillisecondsTimeStamp(DateTime TheDate)
        {
            DateTime d1 = new DateTime(1970, 1, 1);
            DateTime d2 = TheDate.ToLocalTime();
            TimeSpan ts = new TimeSpan(d2.Ticks - d1.Ticks);

            return ts.TotalMilliseconds;
        }
        /// <summary>
        /// Replaces any running poll timer and resets the tick counter, so several calls in a row
        /// leave one poller.
        /// </summary>
        void StartSessionUpdateTimer()
        {
            if (updateSessionStatusTimer != null)
            {
                updateSessionStatusTimer.Cancel();
                updateSessionStatusTimer = null;
            }
            endUpdateSessionStatusTimerCounter = 0;

            updateSessionStatusTimer = new Timer((o) =>
            {
                Device.BeginInvokeOnMainThread(() => {
                    OnTimedEvent();
                });
            }, null, 0, 1000);
        }
        /// <summary>
        /// Polls on every sixth tick: the counter goes from 0 to 5 over five ticks, and the sixth
        /// tick polls and resets it. A poll needs a saved session id and shouldPullContinuously.
        /// With no id, the poll timer is cancelled and dropped until StartSessionUpdateTimer runs
        /// again. With an id but pulling off, ticks continue without requests.
        /// </summary>
        void OnTimedEvent()
        {
            if (endUpdateSessionStatusTimerCounter == 5)
            {
                sessionStatusRequestTime = DateTime.Now.ToString("h:mm:ss");
                endUpdateSessionStatusTimerCounter = 0;
                if (Settings.ESessionId != string.Empty)
                {
                    currentChargeSessionId = Settings.ESessionId;
                    if (shouldPullContinuously)
                    {
                        getSessionStatus(currentChargeSessionId);
                    }
                }
                else
                {
                    shouldPullContinuously = false;
                    updateSessionStatusTimer.Cancel();
                    updateSessionStatusTimer = null;
                }
            }
            else
            {
                endUpdateSessionStatusTimerCounter++;
            }
        }
        /// <summary>
        /// Stop data uses the saved zone as the order code, while start data uses the charger id.
        /// </summary>
        void CreateStopParkSessionData()
        {
            ticketData = new TicketData();
            ticketData.session = AppTicketRequest.Session.STOP;
            ticketData.orderCode = Settings.EZone;
            ticketData.companyCode = Settings.EZoneCompanyCode;
        }
        /// <summary>
        /// Start data also carries the minutes in Settings.ZoneSelectedMinutes. Any company account
        /// has to be added afterwards, as the account popup does.
        /// </summary>
        void createStartParkSessionData(string eChargerId)
        {
            ticketData = new TicketData();
            ticketData.session = AppTicketRequest.Session.START;
            ticketData.orderCode = eChargerId;
            ticketData.companyCode = Settings.EZoneCompanyCode;
            ticketData.reserveMinutes = Settings.ZoneSelectedMinutes;
        }
        /// <summary>
        /// Wipes every saved outlet and session field except ESessionId. It resets the session
        /// start time and offsets to zero and stops the display timer.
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
            Settings.EProvider = "";
            if (timer != null)
            {
                timer.Cancel();
                timer = null;
            }
        }
        /// <summary>
        /// Keeps the recent-picks list in the Akavache key ElastPickedItems at three entries at
        /// most, newest last. An entry with the same ticket and company code is removed first. The
        /// oldest entries are then dropped until two remain, and the new pick is added. Example:
        /// three stored picks, none matching, lose their oldest and become three again with the new
        /// one. A failed cache read gives an empty list.
        /// </summary>
        static async Task AddOrReplaceFavouriteItem(String ticketCode, String companyDivisionCode)
        {
            LastPickedItem lastPickedItem = new LastPickedItem(ticketCode, DateTime.Now, companyDivisionCode);
            List<LastPickedItem> listItems = await Akavache.BlobCache.UserAccount.GetObject<List<LastPickedItem>>("ElastPickedItems").FirstOrDefaultAsync().Catch(Observable.Return(new List<LastPickedItem>()));
            LastPickedItem itemToRemove = null;
            if (listItems == null)
            {
                return;
            }
            foreach (LastPickedItem item in listItems)
            {
                if (item.TicketCode.Equals(lastPickedItem.TicketCode) && item.CompanyDivisionCode.Equals(lastPickedItem.CompanyDivisionCode))
                {
                    itemToRemove = item;
                    break;
                }
            }
            if (itemToRemove != null)
            {
                listItems.Remove(itemToRemove);
            }
            // Each pass finds the entry with the earliest date before now and removes it. The loop
            // runs once for each entry above two.
            for (int i = listItems.Count; i > 2; i--)
            {
                DateTime referenceDate = DateTime.Now;
                LastPickedItem oldestItem = null;
                foreach (LastPickedItem item in listItems)
                {
                    if (DateTime.Compare(item.Date, referenceDate) < 0)
                    {
                        referenceDate = item.Date;
                        oldestItem = item;
                    }
                }
                listItems.Remove(oldestItem);
            }
            listItems.Add(lastPickedItem);
            // The old entry is invalidated before the new list is inserted, and Flush writes the
            // cache out before returning.
            await Akavache.BlobCache.UserAccount.Invalidate("ElastPickedItems");
            await Akavache.BlobCache.UserAccount.InsertObject<List<LastPickedItem>>("ElastPickedItems", listItems);
            await Akavache.BlobCache.UserAccount.Flush();
        }
        /// <summary>
        /// Fetches the ongoing-session info after a 250 ms pause and shows the receipt with it. On
        /// InvalidOperationException it calls itself again, so up to ten attempts are made, each
        /// after its own pause. After the tenth failure the counter resets and an error alert is
        /// shown. The retry is not awaited because the method is async void.
        /// </summary>
        private async void WaitForReceipt(AppTicketResponse appTicketResponse, AppChargerDetails appChargerDetails)
        {
            await Task.Delay(250);
            try
            {
                numberOfTimesTriedToShowReceipt++;
                RequestSender sender = new RequestSender();
                startActivityIndicator();

                AppOngoingSessionInfoResponse ongoingSessionResponse = await sender.sendOngoingSessionInfoRequest(true, "");

                stopActivityIndicator();

                ShowReceiptPopup(appTicketResponse, ongoingSessionResponse, appChargerDetails);
                numberOfTimesTriedToShowReceipt = 0;
            }
            catch (InvalidOperationException opException)
            {
                if (numberOfTimesTriedToShowReceipt < 10)
                {
                    WaitForReceipt(appTicketResponse, appChargerDetails);
                }
                else
                {
                    numberOfTimesTriedToShowReceipt = 0;
                    await DisplayAlert(Localization.errorTitle, Localization.unableToDisplayReceipt, "OK");
                }
            }
        }
        /// <summary>
        /// Pushes the receipt page unless lockButtons is held, in which case nothing is shown.
        /// Closing the receipt starts the review flow.
        /// </summary>
        private async void ShowReceiptPopup(AppTicketResponse ticket, AppOngoingSessionInfoResponse ongoingResponse, AppChargerDetails appChargerDetails)
        {
            if (!lockButtons)
            {
                lockButtons = true;
            
                ReceiptView receiptView = new ReceiptView(ticket, ongoingResponse, appChargerDetails);
                receiptView.setUpViewValues();
                receiptView.PopupClosed += (() => {
                    HandleReviewFlow();
                });
                await Navigation.PushAsync(receiptView);
                lockButtons = false;
            }
        }

        /// <summary>
        /// Shows the review popup when ShouldShowReview allows it, then increments the count of
        /// review requests.
        /// </summary>
        public async void HandleReviewFlow()
        {
            if (ShouldShowReview())
            {
                ShowReviewPopup(true);
                Settings.ReviewCounterAskedForReview++;
            }
        }
        /// <summary>
        /// True only when no review has been done, fewer than three requests have been made, ten
        /// days have passed since ReviewCounterStartedApp (read as ticks), there have been at least
        /// five successes and there have been no errors.
        /// </summary>
        private static bool ShouldShowReview()
        {
            if (!Settings.ReviewIsDone && Settings.ReviewCounterAskedForReview < 3)
            {
                if (new DateTime(Settings.ReviewCounterStartedApp).AddDays(10) < DateTime.Now && Settings.ReviewCounterSuccess > 4 && Settings.ReviewCounterErrors < 1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// HandleReviewFlow passes true. The popup is skipped when lockButtons is held.
        /// </summary>
        private async void ShowReviewPopup(bool isAndroid)
        {
            if (!lockButtons)
            {
                lockButtons = true;
                ReviewPopup reviewPopup = new ReviewPopup(isAndroid);
                await Navigation.PushPopupAsync(reviewPopup, true);

                lockButtons = false;
            }
        }
        /// <summary>
        /// Restores session state when the page appears. With a session marked started, the
        /// server's ongoing-session list decides. With only a saved id, that session's status is
        /// requested. With neither, everything is reset to idle and charger selection is enabled.
        /// </summary>
        public void CheckIsOngoingCharging()
        {
            if (Settings.ESessionStarted)
            {
                SendOngoingSessionInfoRequest(false);
            }
            else
            {
                if (Settings.ESessionId != string.Empty)
                {
                    currentChargeSessionId = Settings.ESessionId;
                    getSessionStatus(currentChargeSessionId);
                }
                else
                {
                    if (timer != null)
                    {
                        timer.Cancel();
                        timer = null;
                    }
                    Model.IsChargerSelectionEnabled = true;
                    Settings.ESessionId = string.Empty;
                    Settings.ESessionStarted = false;
                    Model.IsChargingStarted = false;
                    Model.IsChargingPending = false;
                    Model.SessionStatusValue = SessionStatus.FINISHED;
                    Model.IsOutletSelected = false;
                    shouldPullContinuously = false;
                }
            }
        }

        /// <summary>
        /// Asks for one session's status and maps it onto the model, Settings and timers. FINISHED
        /// follows up with the ongoing-session request with isStopCharging true, which can show a
        /// receipt. ONGOING restarts polling and the display timer, while the pending states keep
        /// polling without the display timer. Cancelled and all other statuses clear the session
        /// and show the server's message or a default one. A null reply or any exception only shows
        /// an alert.
        /// </summary>
        private async void getSessionStatus(string sessionId)
        {
            try
            {
                startActivityIndicator();
                AppOngoingSessionStatusResponse response;
                response = await Model.ChargingSessionStatus(sessionId);
                stopActivityIndicator();
                if (response != null)
                {
                    if (response.status == SessionStatus.FINISHED)
                    {
                        Model.IsChargingStarted = false;
                        Model.IsChargingPending = false;
                        Model.SessionStatusValue = SessionStatus.FINISHED;
                        currentChargeSessionId = response.chargeSessionId;
                        Settings.ESessionId = string.Empty;
                        Settings.ESessionStarted = false;
                        shouldPullContinuously = false;
                        SendOngoingSessionInfoRequest(true);
                        Model.IsChargerSelectionEnabled = true;
                    }
                    else if (response.status == SessionStatus.ONGOING)
                    {
                        Model.IsChargingStarted = true;
                        Model.IsChargingPending = false;
                        Model.SessionStatusValue = SessionStatus.ONGOING;
                        currentChargeSessionId = response.chargeSessionId;
                        Settings.ESessionId = currentChargeSessionId;
                        Settings.ESessionStarted = true;
                        shouldPullContinuously = true;
                        StartSessionUpdateTimer();
                        Model.IsChargerSelectionEnabled = false;
                        // SetupTimer already creates the timer here, since ESessionStarted was
                        // just set, so the UpdateTimer call after it finds a timer and does
                        // nothing.
                        SetupTimer();
                        UpdateTimer();
                    }
                    else if (response.status == SessionStatus.PENDING_START)
                    {
                        Model.ChargingOutletTime = "";
                        SetModelTexts();
                        Model.IsChargingPending = true;
                        Model.IsChargingStarted = false;
                        Model.SessionStatusValue = SessionStatus.PENDING_START;
                        currentChargeSessionId = response.chargeSessionId;
                        Settings.ESessionId = currentChargeSessionId;
                        shouldPullContinuously = true;
                        Model.IsChargerSelectionEnabled = false;
                        StartSessionUpdateTimer();
                    }
                    else if (response.status == SessionStatus.PENDING_STOP)
                    {
                        Model.IsChargingPendingStop = true;
                        Model.IsChargingPending = true;
                        Model.IsChargingStarted = true;
                        Model.SessionStatusValue = SessionStatus.PENDING_STOP;
                        currentChargeSessionId = response.chargeSessionId;
                        Settings.ESessionId = currentChargeSessionId;
                        shouldPullContinuously = true;
                        Model.IsChargerSelectionEnabled = false;
                        StartSessionUpdateTimer();
                    }
                    else if (response.status == SessionStatus.CANCELLED_START_CHARGE_TIMEOUT
                        || response.status == SessionStatus.CANCELLED_BY_END_CUSTOMER)
                    {
                        Model.IsChargingStarted = false;
                        Model.IsChargingPending = false;
                        Model.SessionStatusValue = SessionStatus.FINISHED;
                        currentChargeSessionId = response.chargeSessionId;
                        Settings.ESessionId = string.Empty;
                        Settings.ESessionStarted = false;
                        shouldPullContinuously = false;
                        Model.IsChargerSelectionEnabled = true;
                        if (!string.IsNullOrEmpty(response.errorMessage))
                        {
                            await DisplayAlert(Localization.errorTitle, response.errorMessage, "OK");
                        }
                        else
                        {
                            await DisplayAlert(Localization.errorTitle, Localization.elChargingSessionCantStart, "OK");
                        }
                    }
                    else
                    {
                        Model.IsChargingStarted = false;
                        Model.IsChargingPending = false;
                        Model.SessionStatusValue = SessionStatus.FINISHED;
                        currentChargeSessionId = response.chargeSessionId;
                        Settings.ESessionId = string.Empty;
                        Settings.ESessionStarted = false;
                        shouldPullContinuously = false;
                        Model.IsChargerSelectionEnabled = true;
                        if (!string.IsNullOrEmpty(response.errorMessage))
                        {
                            await DisplayAlert(Localization.errorTitle, response.errorMessage, "Yes");
                        }
                        else
                        {
                            await DisplayAlert(Localization.errorTitle, Localization.elChargingSessionCantStart, "Yes");
                        }
                    }
                }
                else
                {
                    await DisplayAlert(Localization.errorTitle, "Fel", "OK");
                }
            }
            catch (Exception e)
            {
                await DisplayAlert(Localization.errorTitle, Localization.ticketDataMessage, "OK");
            }
        }
        /// <summary>
        /// Asks the server for ongoing sessions and takes the first charging session. With none,
        /// the session is reset to idle, with an error only when stopping. With one, its session id
        /// is saved; when it has no id, the session is reset with an alert, and the status branches
        /// below still run. The status then sets Settings, timers and polling. When the status is
        /// FINISHED during a stop, a receipt is built from the session info if mCodeNumber is set.
        /// </summary>
        private async void SendOngoingSessionInfoRequest(bool isStopCharging)
        {
            RequestSender sender = new RequestSender();
            startActivityIndicator();
            AppOngoingSessionInfoResponse response = await sender.sendOngoingSessionInfoRequest(true, "");

            stopActivityIndicator();
            List<OngoingSessionInfo> ongoingSessionsInfo = null;
            if (response != null)
            {
                // Only CHARGING_SESSION entries count; other session types in the reply are
                // ignored.
                ongoingSessionsInfo = response.ongoingSessionInfo.Where(y => y.sessionType == OngoingSessionInfo.SessionType.CHARGING_SESSION).ToList();
            }
            OngoingSessionInfo ongoingSessionInfo = null;
            if (ongoingSessionsInfo != null && ongoingSessionsInfo.Count != 0)
            {
                ongoingSessionInfo = ongoingSessionsInfo[0];
            }
            if (ongoingSessionInfo != null)
            {
                if (!string.IsNullOrEmpty(ongoingSessionInfo.chargeSessionId))
                {
                    currentChargeSessionId = ongoingSessionInfo.chargeSessionId;
                    Settings.ESessionId = currentChargeSessionId;
                }
                else
                {
                    Model.IsChargingStarted = false;
                    Model.IsChargingPending = false;
                    Model.SessionStatusValue = SessionStatus.FINISHED;
                    Model.IsChargerSelectionEnabled = true;
                    Settings.ESessionId = string.Empty;
                    shouldPullContinuously = false;
                    Settings.ESessionStarted = false;
                    if (isStopCharging)
                    {
                        await DisplayAlert(Localization.errorTitle, Localization.errorStoppingParking, "OK");
                    }
                    else
                    {
                        await DisplayAlert(Localization.errorTitle, Localization.loginErrorLabelExtended, "OK");
                    }
                }
                // ONGOING restores the zone and validity window from the server, recomputes the
                // local start time, and runs the display and poll timers.
                if (ongoingSessionInfo.sessionStatus.Equals(OngoingSessionInfo.SessionStatus.ONGOING))
                {
                    AppOffering appOffering = ongoingSessionInfo.appOffering;
                    Settings.EZone = appOffering.ticketCode;
                    Settings.EZoneText = appOffering.description;
                    Settings.EZoneCompanyCode = appOffering.companyDivisionCode;
                    Settings.EPreliminaryValidFrom = ongoingSessionInfo.validFrom;
                    Settings.EPreliminaryValidUntil = ongoingSessionInfo.validUntil;
                    Settings.ESessionStarted = true;
                    Settings.ESessionStartedTime = (long)MillisecondsTimeStamp(Utils.FromUnixTime(ongoingSessionInfo.startDate));
                    Model.IsOutletSelected = true;
                    SetupTimer();
                    UpdateTimer();
                    Model.IsChargingStarted = true;
                    Model.IsChargingPending = false;
                    Model.SessionStatusValue = SessionStatus.ONGOING;
                    Model.IsChargerSelectionEnabled = false;
                    shouldPullContinuously = true;
                    StartSessionUpdateTimer();
                }
                else if (ongoingSessionInfo.sessionStatus.Equals(OngoingSessionInfo.SessionStatus.PENDING_START))
                {
                    // PENDING_START stores the same data but leaves ESessionStarted false and
                    // stops the display timer, so no elapsed time shows until charging begins.
                    AppOffering appOffering = ongoingSessionInfo.appOffering;
                    Settings.EZone = appOffering.ticketCode;
                    Settings.EZoneText = appOffering.description;
                    Settings.EZoneCompanyCode = appOffering.companyDivisionCode;
                    Settings.EPreliminaryValidFrom = ongoingSessionInfo.validFrom;
                    Settings.EPreliminaryValidUntil = ongoingSessionInfo.validUntil;
                    Settings.ESessionStarted = false;
                    Settings.ESessionStartedTime = (long)MillisecondsTimeStamp(Utils.FromUnixTime(ongoingSessionInfo.startDate));
                    Model.IsOutletSelected = true;
                    Model.ChargingOutletTime = "";
                    SetModelTexts();
                    if (timer != null)
                    {
                        timer.Cancel();
                        timer = null;
                    }
                    Model.IsChargingPending = true;
                    Model.IsChargingStarted = false;
                    Model.SessionStatusValue = SessionStatus.PENDING_START;
                    Model.IsChargerSelectionEnabled = false;
                    shouldPullContinuously = true;
                    StartSessionUpdateTimer();
                }
                else if (ongoingSessionInfo.sessionStatus.Equals(OngoingSessionInfo.SessionStatus.PENDING_STOP))
                {
                    Model.SessionStatusValue = SessionStatus.PENDING_STOP;
                    Model.IsChargerSelectionEnabled = false;
                    Model.IsChargingPending = true;
                    Model.IsChargingStarted = true;
                    shouldPullContinuously = true;
                    StartSessionUpdateTimer();
                }
                else if (ongoingSessionInfo.sessionStatus.Equals(OngoingSessionInfo.SessionStatus.FINISHED))
                {
                    // When FINISHED arrives during a stop and mCodeNumber is set, a receipt is
                    // built from the session's price, tax, validity, ticket and energy values. It
                    // is shown without an ongoing-session response.
                    Model.IsChargingStarted = false;
                    Model.IsChargingPending = false;
                    Model.SessionStatusValue = SessionStatus.FINISHED;
                    Model.IsChargerSelectionEnabled = true;
                    Settings.ESessionId = string.Empty;
                    Settings.ESessionStarted = false;
                    shouldPullContinuously = false;
                    if (isStopCharging)
                    {
                        //Cannot stop parking
                        if (ongoingSessionInfo.mCodeNumber != null)
                        {
                            GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.Error, "Stop parking error. No ongoing session found. Show receipt");
                            AppTicketResponse ticket = new AppTicketResponse();
                            ticket.mCodeNumber = ongoingSessionInfo.mCodeNumber;
                            ticket.priceInCents = ongoingSessionInfo.priceInCents;
                            ticket.taxInCents = ongoingSessionInfo.taxInCents;
                            ticket.validFrom = ongoingSessionInfo.validFrom;
                            ticket.validUntil = ongoingSessionInfo.validUntil;
                            ticket.ticketCode = ongoingSessionInfo.ticketCode;
                            ticket.ticketDescription = ongoingSessionInfo.ticketDescription;
                            AppChargerDetails charger = new AppChargerDetails();
                            charger.kWhConsumed = ongoingSessionInfo.kWhConsumed;
                            Settings.EOffsetMilliseconds = 0;
                            ShowReceiptPopup(ticket, null, charger);
                        }
                        else
                        {
                            GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.Error, "Stop parking error. No ongoing session found.");
                            await DisplayAlert(Localization.errorTitle, Localization.errorStoppingParking, "OK");
                        }
                        // This assigns the parameter, so the field keeps its value.
                        isStopCharging = false;
                    }
                }
                else
                {
                    Settings.ESessionId = string.Empty;
                    Settings.ESessionStarted = false;
                    shouldPullContinuously = false;
                    Model.IsChargingStarted = false;
                    Model.IsChargingPending = false;
                    Model.SessionStatusValue = SessionStatus.FINISHED;
                    Model.IsChargerSelectionEnabled = true;
                    if (isStopCharging)
                    {
                        GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.Error, "Stop parking error. No ongoing session found");
                        await DisplayAlert(Localization.errorTitle, Localization.errorStoppingParking, "OK");
                    }
                }
            }
            else
            {
                Model.IsChargingStarted = false;
                Model.IsChargingPending = false;
                Model.SessionStatusValue = SessionStatus.FINISHED;
                Model.IsChargerSelectionEnabled = true;
                Settings.ESessionId = string.Empty;
                Settings.ESessionStarted = false;
                shouldPullContinuously = false;
                if (isStopCharging)
                {
                    GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.Error, "Stop parking error. No ongoing session found");
                    await DisplayAlert(Localization.errorTitle, Localization.errorStoppingParking, "OK");
                }
            }
        }
        /// <summary>
        /// Builds the side menu through the SideBarPage base. It looks up baseContainer and
        /// MenuStack from the XAML, sizes the transparent area from MenuStack's height request, and
        /// sets the panel on the left. Each MenuDrawer entry gets a tap command that calls its
        /// handler with null arguments. The support sub-items start hidden below the support entry.
        /// </summary>
        private void SetupLeftPanel()
        {
            PanelContainer = (RelativeLayout)Content.FindByName("baseContainer");
            TransparentSize = new Thickness(50, ((StackLayout)Content.FindByName("MenuStack")).HeightRequest, 50, 0);
            Init(DorneNor.Shared.Helpers.PanelSetEnum.psLeft);

            StackLayout mySettingsStackLayout = MenuDrawer.GetSettingsSL();
            StackLayout paymentInformationStackLayout = MenuDrawer.GetPaymentCardSL();
            StackLayout historyStackLayout = MenuDrawer.GetHistorySL();
            StackLayout supportStackLayout = MenuDrawer.GetSupportSL();
            StackLayout customerServiceStackLayout = MenuDrawer.GetCustomerServiceSL();
            StackLayout faqStackLayout = MenuDrawer.GetFaqSL();
            StackLayout termsStackLayout = MenuDrawer.GetTermsSL();

            var TapHistoryClick = new TapGestureRecognizer()
            {
                Command = new Command(() => { OnHistoryClicked(null, null); })
            };
            historyStackLayout.GestureRecognizers.Add(TapHistoryClick);

            var TapPaymnentClick = new TapGestureRecognizer()
            {
                Command = new Command(() => { OnPaymentClicked(null, null); })
            };
            paymentInformationStackLayout.GestureRecognizers.Add(TapPaymnentClick);

            var TapSettingsClick = new TapGestureRecognizer()
            {
                Command = new Command(() => { OnSettingsClicked(null, null); })
            };
            mySettingsStackLayout.GestureRecognizers.Add(TapSettingsClick);

            var TapSupportClick = new TapGestureRecognizer()
            {
                Command = new Command(() => { OnSupportClicked(null, null); })
            };
            supportStackLayout.GestureRecognizers.Add(TapSupportClick);

            var TapCustomerServiceClick = new TapGestureRecognizer()
            {
                Command = new Command(() => { OnCustomerServiceClicked(null, null); })
            };
            customerServiceStackLayout.GestureRecognizers.Add(TapCustomerServiceClick);

            var TapFaqClick = new TapGestureRecognizer()
            {
                Command = new Command(() => { OnFaqClicked(null, null); })
            };
            faqStackLayout.GestureRecognizers.Add(TapFaqClick);

            var TapTermsClick = new TapGestureRecognizer()
            {
                Command = new Command(() => { OnTermsClicked(null, null); })
            };
            termsStackLayout.GestureRecognizers.Add(TapTermsClick);

            supportItemsSL = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Xamarin.Forms.Color.FromHex("#254DAFAA"),
                Margin = new Thickness(0, -6, 0, 0),
                Padding = new Thickness(0, 5, 0, 0),
                Children =
                {
                    faqStackLayout,
                    MenuDrawer.GetItemSeparator(),
                    customerServiceStackLayout,
                    MenuDrawer.GetItemSeparator(),
                    termsStackLayout,
                    MenuDrawer.GetItemSeparator()
                }
            };
            supportItemsSL.IsVisible = false;

            LeftPanel.Content = new StackLayout()
            {
                BackgroundColor = Color.White.ToFormsColor(),
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 5),
                Children =
                {
                    historyStackLayout,
                    MenuDrawer.GetItemSeparator(),
                    paymentInformationStackLayout,
                    MenuDrawer.GetItemSeparator(),
                    mySettingsStackLayout,
                    MenuDrawer.GetItemSeparator(),
                    supportStackLayout,
                    MenuDrawer.GetItemSeparator(),
                    supportItemsSL,
                }
            };
        }
        /// <summary>
        /// Shows or hides the support sub-items.
        /// </summary>
        private void OnSupportClicked(object sender, EventArgs e)
        {
            supportItemsSL.IsVisible = ! supportItemsSL.IsVisible;
        }
        /// <summary>
        /// Opens the customer service page with the system launcher; an error is ignored.
        /// </summary>
        private async void OnCustomerServiceClicked(object sender, EventArgs e)
        {
            try
            {
                await Launcher.OpenAsync(new Uri("https://parking-support.example/support"));
            }
            catch (Exception ex)
            {
                //Opening in browser FAILED
            }
        }
        /// <summary>
        /// Opens the FAQ page modally after closing the side panel. On any error it shows the
        /// message, and lockMenuButtons is released on both paths.
        /// </summary>
        private async void OnFaqClicked(object sender, EventArgs e)
        {
            if (!lockMenuButtons)
            {
                lockMenuButtons = true;
                try
                {
                    startActivityIndicator();
                    FaqWebView faqWebView = app.getFaqWebView();
                    await CloseLeftPanel();
                    stopActivityIndicator();
                    await Navigation.PushModalAsync(faqWebView);
                    lockMenuButtons = false;
                }
                catch (Exception exception)
                {
                    await DisplayAlert(Localization.errorTitle, exception.Message, "OK");
                    stopActivityIndicator();
                    lockMenuButtons = false;
                }
            }
        }
        /// <summary>
        /// Opens the terms document with the system's URI handler.
        /// </summary>
        private void OnTermsClicked(object sender, EventArgs e)
        {
                Device.OpenUri(new Uri("https://webassets.example/pdf/Villkor.pdf"));
        }
        /// <summary>
        /// Refreshes the stored user name before opening the settings page modally. The inner
        /// handler covers building and showing the page, and the outer one covers the profile
        /// refresh. Both show the error and release the guard.
        /// </summary>
        private async void OnSettingsClicked(object sender, EventArgs e)
        {
            if (!lockMenuButtons)
            {
                lockMenuButtons = true;
                try
                {
                    startActivityIndicator();
                    await CheckUserName();
                    try
                    {
                        SettingsScreen settingsView = app.getSettingsScreen();
                        await CloseLeftPanel();
                        stopActivityIndicator();
                        await Navigation.PushModalAsync(settingsView);
                        lockMenuButtons = false;

                    }
                    catch (Exception exception)
                    {
                        await DisplayAlert(Localization.errorTitle, exception.Message, "OK");
                        stopActivityIndicator();
                        lockMenuButtons = false;
                    }
                }
                catch (Exception exception)
                {
                    await DisplayAlert(Localization.errorTitle, exception.Message, "OK");
                    stopActivityIndicator();
                    lockMenuButtons = false;
                }
            }
        }
        /// <summary>
        /// Follows the same pattern as settings for the payment page, which is built
        /// asynchronously. SendStartCharging also calls this after a card or identity failure.
        /// </summary>
        private async void OnPaymentClicked(object sender, EventArgs e)
        {
            if (!lockMenuButtons)
            {
                lockMenuButtons = true;
                try
                {
                    startActivityIndicator();
                    await CheckUserName();
                    try
                    {
                        PaymentInfoScreen paymentView = await app.getPaymentScreen();
                        await CloseLeftPanel();
                        stopActivityIndicator();
                        await Navigation.PushModalAsync(paymentView);
                        lockMenuButtons = false;
                    }
                    catch (Exception exception)
                    {
                        await DisplayAlert(Localization.errorTitle, exception.Message, "OK");
                        stopActivityIndicator();
                        lockMenuButtons = false;
                    }
                }
                catch (Exception exception)
                {
                    await DisplayAlert(Localization.errorTitle, exception.Message, "OK");
                    stopActivityIndicator();
                    lockMenuButtons = false;
                }
            }
        }
        /// <summary>
        /// Opens the history page modally after closing the side panel.
        /// </summary>
        private async void OnHistoryClicked(object sender, EventArgs e)
        {
            if (!lockMenuButtons)
            {
                lockMenuButtons = true;
                try
                {
                    startActivityIndicator();
                    HistoryScreen historyView = await app.getHistoryScreen();
                    await CloseLeftPanel();
                    stopActivityIndicator();
                    await Navigation.PushModalAsync(historyView);
                    lockMenuButtons = false;
                }
                catch (Exception exception)
                {
                    await DisplayAlert(Localization.errorTitle, exception.Message, "OK");
                    stopActivityIndicator();
                    lockMenuButtons = false;
                }
            }
        }
        /// <summary>
        /// Does nothing without a saved user id. Otherwise it fetches the full profile and stores
        /// its user name when the reply has a user.
        /// </summary>
        async Task CheckUserName()
        {
            if (string.IsNullOrEmpty(Settings.UserId))
            {
                return;
            }
            startActivityIndicator();
            FullProfile response;
            response = await new RestServiceBase().GetFullProfile();
            if (response != null && response.User != null)
            {
                Settings.UserName = response.User.UserName;
            }
            stopActivityIndicator();
        }
        /// <summary>
        /// Toggles the side panel unless lockButtons is held.
        /// </summary>
        private async void OnMenuButtonClick(object sender, EventArgs e)
        {
            if (!lockButtons)
            {
                IsShowLeftPanel = !IsShowLeftPanel;
            }
        }
        /// <summary>
        /// Expects a Button whose CommandParameter is a LongTimeTicketsViewModel, and opens the
        /// info popup for that model's PaidPark.
        /// </summary>
        private async void OnInfoClicked(object sender, EventArgs e)
        {
            if (!lockButtons)
            {
                lockButtons = true;
                LongTimeTicketsViewModel model = (sender as Button).CommandParameter as LongTimeTicketsViewModel;
                await PopupNavigation.Instance.PushAsync(new InfoTicketPopup(model.PaidPark), true);
                lockButtons = false;
            }
        }
        /// <summary>
        /// Opens the account popup; the popup itself resends the start once an account is picked.
        /// </summary>
        async void ShowSelectCompanyAccountPopup(List<CompanyAccount> companyAccounts)
        {
            SelectCompanyAccountPopupPage selectCompanyAccountPopupPage = new SelectCompanyAccountPopupPage(companyAccounts, this);
            await PopupNavigation.Instance.PushAsync(selectCompanyAccountPopupPage, true);
        }
        /// <summary>
        /// Opens related parking for the selected outlet's zone. It uses the company account from
        /// the latest ticketData when one was picked, and otherwise a personal account with the
        /// same values as the popup's personal entry.
        /// </summary>
        public async void StartRelatedParking()
        {
            ElectricViewRelatedParkingModel electricViewRelatedParkingModel = new ElectricViewRelatedParkingModel();
            electricViewRelatedParkingModel.relatedParkingInfo = relatedParkingInfo;
            if (ticketData != null && ticketData.companyAccount != null)
            {
                electricViewRelatedParkingModel.companyAccount = ticketData.companyAccount;
            }
            else
            {
                electricViewRelatedParkingModel.companyAccount = new CompanyAccount(new EntityId("PERSONAL"), Localization.Privat, "NO_NOTE");
            }
            ElectricViewRelatedParking electricViewRelatedParking = new ElectricViewRelatedParking(electricViewRelatedParkingModel, app);
            await PopupNavigation.Instance.PushAsync(electricViewRelatedParking, true);
        }
    }
}
