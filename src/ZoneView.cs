/*
 * Builds a zone picker page whose constructor lays out only a header bar and an empty scrollable
 * container. When the page appears it asks for location permission and, the first time, runs
 * getTicketOfferings. That method reads zone offerings and map polygons from the Akavache user
 * cache, or fetches them and caches them until midnight, then works out each ticket code's nearest
 * polygon vertex off the UI thread. setUpComponents writes distance text onto each offering and
 * builds the company list, and showZoneList assembles the last-picked rows, the nearest zones, the
 * search bar and the list view. A tap goes through SelectListItem, which stores the zone in
 * Settings and on the start-parking page, and the static lockedClick flag is shared by every
 * instance to keep taps and navigations from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using System.Threading.Tasks;
using ModernHttpClient;
using System.Globalization;
using System.Reactive.Linq;
using Akavache;
using DorneNor.Shared.Standard;

using Plugin.XamJam.Screen;

using Xamarin.Essentials;

namespace DorneNor.Shared
{
    /// <summary>
    /// A position of exactly (0, 0) is treated throughout as "no location", and isElectric switches
    /// every cache key to its electric variant and the server request to the charging product type.
    /// </summary>
    public class ZoneView : ContentPage
    {
        /// <summary>
        /// Rows shown before any search: an optional header with up to three last-picked zones,
        /// then an optional header with up to 25 nearest zones. showZoneList builds a new list on
        /// each call.
        /// </summary>
        List<ZoneItem> sortedItems = new List<ZoneItem>();
        List<Company> companyCodeList;
        /// <summary>
        /// Division descriptions collected from the offerings. Being a set, repeated descriptions
        /// collapse to one, and it is never cleared, so it keeps growing across reloads and
        /// redraws.
        /// </summary>
        HashSet<string> uniqueCompanyDescriptions = new HashSet<string>();
        List<AppOffering> ticketOfferingsList;
        List<Feature> featureList;
        ButtonAppCompat backButton;
        ButtonAppCompat emptyButton;
        Image zalreroLogo;
        MapZoneView mapZoneView;
        StackLayout menuStack;
        StackLayout mapButtonStack;
        StackLayout stack;
        StackLayout mainContainer;
        StackLayout noGPSStack;
        AbsoluteLayout absoluteLayout;
        ButtonAppCompat mapButton;
        ZoneListView zoneListView;
        CompanyListView companyListView;
        SearchBar searchbar;
        StackLayout searchbarStack;
        StackLayout companyListStack;
        StackLayout zoneListStack;
        ScrollView mainContainerScrollView;
        Position gpsPoint;
        Dictionary<String, Feature> uniqueFeatureZones = new Dictionary<string, Feature>();
        /// <summary>
        /// Static, so it is shared by all ZoneView instances. It is true while a tap, back press or
        /// map push is being handled, and the constructor resets it to false for each new page.
        /// </summary>
        public static bool lockedClick = false;
        /// <summary>
        /// Static and set once offerings have been applied. redrawListWithNewDistance rebuilds the
        /// list only when it is true; otherwise it just stores the new position.
        /// </summary>
        public static bool zonesLoaded = false;
        public bool isElectric;
        public bool shouldPopUpMessage = false;
        /// <summary>
        /// Last auto-stop message shown by FinishSelectItem, so the same text is not shown twice in
        /// a row on this page instance.
        /// </summary>
        public String oldMessage = "";
        private int sortedItemsCounter = 1;
        IChargingService svc;
        ActivityIndicator activityIndicator;

        /// <summary>
        /// gpsPoint may be (0, 0) when no fix is known yet. shouldPopUpMessage makes OnAppearing
        /// show the zone-not-found alert on every appearance.
        /// </summary>
        public ZoneView(Position gpsPoint, bool isElectric = false, bool shouldPopUpMessage = false)
        {
            // The spinner sits at the right end of the header. activate and stop swap it with
            // emptyButton, so the logo always stays between two 50-wide slots.
            activityIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.End,
                Color = Shared.Color.StartParkingButton.ToFormsColor(),
                HeightRequest = 50,
                WidthRequest = 50,
                IsVisible = false
            };

            svc = DependencyService.Get<IChargingService>();

            this.isElectric = isElectric;
            this.shouldPopUpMessage = shouldPopUpMessage;
            // Reset here because the flag is static and a previous page could have left it set.
            lockedClick = false;
            this.gpsPoint = gpsPoint;
            NavigationPage.SetHasNavigationBar(this, false);

            menuStack = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Shared.Color.White.ToFormsColor(),
                HeightRequest = 50,
                Spacing = 0
            };

            backButton = new ButtonAppCompat(18f)
            {
                ImageSource = new FileImageSource { File = "ic_arrow_back_black_24dp.png" },
                HeightRequest = 50,
                WidthRequest = 50,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
            };
            backButton.Clicked += OnBackButtonClicked;

            zalreroLogo = new Image
            {
                Source = new FileImageSource { File = "zalrero_logo.png" },
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };

            // Has no image and no handler. It only fills the right-hand slot so the
            // CenterAndExpand logo stays centred against the back button.
            emptyButton = new ButtonAppCompat(18f)
            {
                HeightRequest = 50,
                WidthRequest = 50,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
            };

            menuStack.Children.Add(backButton);
            menuStack.Children.Add(zalreroLogo);
            menuStack.Children.Add(emptyButton);
            menuStack.Children.Add(activityIndicator);

            searchbarStack = new StackLayout()
            {
                Padding = new Thickness(10, 0, 10, 10)
            };
            searchbar = new FixedSizeSearchBar(18f)
            {
                Placeholder = Localization.search,
                WidthRequest = 400,
                HeightRequest = 50,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                PlaceholderColor = Xamarin.Forms.Color.Black,
                TextColor = Xamarin.Forms.Color.Black,
            };

            searchbarStack.Children.Add(searchbar);

            // The screen height is read once at construction, and the list area below asks for a
            // third of it, so a height of 1920 gives a request of 640.
            double height = CrossScreen.Current.Size.Height;

            zoneListStack = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = height / 3,
                BackgroundColor = Shared.Color.White.ToFormsColor()
            };

            mapButtonStack = new StackLayout()
            {
                Padding = new Thickness(10, 10, 10, 10),
            };

            mapButton = new ButtonAppCompat(18f)
            {
                Text = Localization.mapButton,
                TextColor = Shared.Color.White.ToFormsColor(),
                WidthRequest = 400,
                HeightRequest = 50,
                BackgroundColor = Shared.Color.DarkGrayButton.ToFormsColor(),
                VerticalOptions = LayoutOptions.End,
                CornerRadius = 20
            };

            mapButtonStack.Children.Add(mapButton);

            mapButton.Clicked += OpenMapView;

            // The "GPS disabled" notice starts visible only when both coordinates are zero.
            // CheckGPSVisibility and the search handler change it later.
            noGPSStack = new StackLayout()
            {
                Padding = new Thickness(5, 10, 5, 10),
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Shared.Color.Background.ToFormsColor(),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 50,
                IsVisible = gpsPoint.Latitude == 0 && gpsPoint.Longitude == 0,
                Children =
                {
                    new StackLayout()
                    {
                        Orientation = StackOrientation.Vertical,
                        Children = {new Label() {Text = Localization.GPSDisabledHeader, TextColor = Shared.Color.Black.ToFormsColor(), FontAttributes = FontAttributes.Bold }, new Label() {Text = Localization.GPSDisabled} }
                    }
                }
            };

            // The outer stack holds the header and the scroll view. mainContainer stays empty
            // until showZoneList adds the map button, search bar, list and notice.
            stack = new StackLayout()
            {
                Spacing = 1,
                Children =
                {
                    menuStack,
                }
            };

            mainContainer = new StackLayout()
            {
                Spacing = 1,
            };

            mainContainerScrollView = new ScrollView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            mainContainerScrollView.Content = mainContainer;

            stack.Children.Add(mainContainerScrollView);

            absoluteLayout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Shared.Color.Background.ToFormsColor()
            };
            // The All flags with proportional bounds (0, 0, 1, 1) stretch the stack over the whole
            // AbsoluteLayout.
            AbsoluteLayout.SetLayoutFlags(stack, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(stack, new Rectangle(0f, 0f, 1f, 1f));
            absoluteLayout.Children.Add(stack);

            GoogleAnalyticsServiceConnect.TrackAppPage("Zone View");

            Content = absoluteLayout;
        }

        /// <summary>
        /// When permission is denied it shows an alert and calls CheckGPSVisibility with the
        /// position it already has. When permission is granted it takes one fix, replaces gpsPoint,
        /// and calls CheckGPSVisibility; a non-zero fix makes the list reload with the new
        /// distances.
        /// </summary>
        public async Task GetLocationAsync()
        {
            var status = await CheckAndRequestLocationPermission();
            if (status != PermissionStatus.Granted)
            {
                await DisplayAlert(Localization.usePositioning, Localization.positioningMessage, "OK");
                CheckGPSVisibility();
                return;
            }

            var location = await Geolocation.GetLocationAsync();
            gpsPoint = new Position(location.Latitude, location.Longitude);
            CheckGPSVisibility();
        }

        /// <summary>
        /// It only shows the system prompt when permission is not already granted, and it returns
        /// whatever status the request yields, such as Denied.
        /// </summary>
        public async Task<PermissionStatus> CheckAndRequestLocationPermission()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (status == PermissionStatus.Granted)
                return status;

            status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            return status;
        }

        private bool onAppearingCalled = false;

        /// <summary>
        /// Runs on every appearance, including returns from the map page. GetLocationAsync is
        /// started without being awaited, so it runs alongside the first load, and a later non-zero
        /// fix starts a second load through CheckGPSVisibility.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            GetLocationAsync();

            // Only the first appearance starts the data load directly; later appearances rely on
            // the location path to refresh.
            if (!onAppearingCalled)
            {
                onAppearingCalled = true;
                getTicketOfferings();
            }

            if (shouldPopUpMessage)
                await DisplayAlert(Localization.zoneNotFoundMessageTitle, Localization.zoneNotFoundMessageText, Localization.close);
        }


        async void getTicketOfferings()
        {
            activateActivityIndicator();
            AppOfferingsResponse response = null;

            // Observable.Catch replaces a missing key or a failed cache read with null, so an
            // absent cache falls through to the download below instead of throwing.
            featureList =  await Observable.Catch(BlobCache.UserAccount.GetObject<List<Feature>>(isElectric? "eFeatureList": "featureList").FirstOrDefaultAsync(), Observable.Return<List<Feature>>(null));

            List<AppOffering> savedTicketOfferingsList = await Observable.Catch(BlobCache.UserAccount.GetObject<List<AppOffering>>(isElectric? "eticketOfferings": "ticketOfferings").FirstOrDefaultAsync(), Observable.Return<List<AppOffering>>(null));

            // Offerings are fetched only when the cache is empty or missing; otherwise response
            // stays null and the cached list is used.
            if(savedTicketOfferingsList == null || savedTicketOfferingsList.Count == 0)
            {
                RequestSender requestSender = new RequestSender();
                if (!isElectric)
                {
                    response = await requestSender.sendOfferingsRequest(ProductType.REGULAR);
                }
                else
                {
                    response = await requestSender.sendOfferingsRequest(ProductType.CHARGING);
                }
                
                // The list is taken from the response before the result code is checked; on
                // failure the non-null response later routes to the error alert instead of the
                // list.
                savedTicketOfferingsList = response.ticketOfferings;
                if(response.resultCode.resultCode == InternalResultCode.SUCCESS)
                {
                    // The expiry is the time left until the next local midnight. A call at 18:30
                    // gives 5 h 30 min, so the cached offerings last until the end of the day.
                    await BlobCache.UserAccount.InsertObject(isElectric ? "eticketOfferings" : "ticketOfferings", savedTicketOfferingsList, DateTime.Today.AddDays(1) - DateTime.Now);

                    await BlobCache.UserAccount.InsertObject("zonesUpdatedDate", DateTime.Now.ToLocalTime());

                    // Clearing response marks success. Below, a null response means either a cache
                    // hit or a successful download, and only a non-null one shows the error.
                    response = null;
                }
            }


            // Polygons are downloaded and cached in the same way, with the same midnight expiry,
            // whenever the cache gave nothing.
            if (featureList == null || featureList.Count == 0)
            {
                MapPolygonDownloader downloader = new MapPolygonDownloader();
                featureList = await downloader.getPointsFromApi();
                await BlobCache.UserAccount.InsertObject(isElectric ? "eFeatureList" : "featureList", featureList, DateTime.Today.AddDays(1) - DateTime.Now);

                await BlobCache.UserAccount.InsertObject("zonesUpdatedDate", DateTime.Now.ToLocalTime());
            }

            // Gives a map from ticket code to the km distance of that zone's nearest polygon
            // vertex; it is empty when featureList is null.
            var uniqueClosestPointForZone = await setupMapApiDistances(featureList, gpsPoint);

            stopActivityIndicator();
            // Only this branch publishes the offerings and builds the list; a failed request
            // leaves ticketOfferingsList and zonesLoaded as they were.
            if (response == null)
            {
                ticketOfferingsList = savedTicketOfferingsList;
                zonesLoaded = true;

                setUpComponents(uniqueClosestPointForZone);
            }
            else
            {
                await DisplayAlert(response.resultCode.resultCode, response.resultCode.infoText, "OK");
            }

            // Applied after every load, successful or not, whenever the app-wide flag is set.
            if(App.shouldImplementAndroidWhiteScreenWorkaround) new AndroidWhiteScreenWorkaround(stack);
        }

        /// <summary>
        /// Fills distance, distancePrinted and distanceInM on each offering, which GetClosestItems
        /// later sorts on. It then builds the company filter list and calls showZoneList.
        /// </summary>
        private void setUpComponents(Dictionary<string, double> uniqueClosestPointForZone)
        {
            foreach (AppOffering offering in ticketOfferingsList)
            {
                uniqueCompanyDescriptions.Add(offering.companyDivisionDescription);

                // Distances are computed only when both coordinates are non-zero and polygons are
                // loaded; otherwise offerings keep whatever distance fields they already had.
                if (gpsPoint.Latitude != 0 && gpsPoint.Longitude != 0 && featureList is not null)
                {
                    try
                    {
                        AppZone zone = null;
                        if (offering.zones.Count > 0)
                        {
                            zone = offering.zones[0];
                        }
                        double distance = 0;
                        // Because || short-circuits, the polygon lookup runs only when the first
                        // zone lacks coordinates. An offering with centre coordinates always
                        // measures to that centre and leaves distance at 0.
                        if (((zone != null && zone.latitude != null && zone.longitude != null)) || uniqueClosestPointForZone.TryGetValue(offering.ticketCode, out distance))
                        {
                            double zoneDistance;
                            // A polygon distance of exactly 0 also falls through to the centre
                            // calculation.
                            if(distance != 0)
                                zoneDistance = distance;
                            else
                            {
                                double latitude = double.Parse(zone.latitude, CultureInfo.InvariantCulture);
                                double longitude = double.Parse(zone.longitude, CultureInfo.InvariantCulture);
                                Position position = new Position(latitude, longitude);

                                zoneDistance = CalculateDistance(gpsPoint, position);
                            }
                            // Kept in km with two decimals, for example 0.4237 becomes "0.42".
                            // GetClosestItems treats a non-empty value as "has a distance".
                            offering.distance = string.Format("{0:0.00}", zoneDistance);

                            // Up to 1 km the value is shown in metres rounded to 10 m: 0.4237
                            // gives 0.42 and then "420 m", and 0.04 gives 40, which shows as "< 50
                            // m". Beyond 1 km it shows whole km, so 3.6 gives "4 km".
                            if (zoneDistance <= 1)
                            {
                                zoneDistance = Math.Round(zoneDistance, 2);
                                double distancePrinted = zoneDistance * 1000;
                                if (distancePrinted <= 50)
                                {
                                    offering.distancePrinted = "< 50 m";
                                }
                                else
                                {
                                    offering.distancePrinted = String.Format("{0:0}", distancePrinted) + " m";
                                }

                            }
                            else
                            {
                                offering.distancePrinted = string.Format("{0:0}", zoneDistance) + " km";
                            }

                            // Used for sorting: 1.234 km rounds to 1.23 and is stored as 1230.
                            offering.distanceInM = Math.Round(zoneDistance, 2) * 1000;
                        }
                    }
                    catch
                    { }
                }
            }

            // The first entry is always the catch-all. Two groups of division descriptions are
            // each folded into a single city entry, added only when one of the group is present.
            companyCodeList = new List<Company>();
            companyCodeList.Add(new Company("Alla", null));
            if (uniqueCompanyDescriptions.Contains("Malmö Gatumark") || uniqueCompanyDescriptions.Contains("ObmeVel"))
            {
                companyCodeList.Add(new Company("Malmö", null));
            }
            if (uniqueCompanyDescriptions.Contains("Linköping Peldavia") || uniqueCompanyDescriptions.Contains("Linköping") || uniqueCompanyDescriptions.Contains("Linköping Welbetix"))
            {
                companyCodeList.Add(new Company("Linköping", null));
            }

            // All other descriptions get their own entry. HashSet iteration order is not defined,
            // so the order of these entries is not fixed either.
            foreach (string companyDescription in uniqueCompanyDescriptions)
            {
                if (!(companyDescription == "Malmö Gatumark" || companyDescription == "ObmeVel" || companyDescription == "Linköping Peldavia" || companyDescription == "Linköping" || companyDescription == "Linköping Welbetix"))
                {
                    companyCodeList.Add(new Company(companyDescription, null));
                }
            }

            showZoneList();
        }

        /// <summary>
        /// Measures from gpsPoint to every vertex of every polygon. Coordinates come as
        /// longitude-then-latitude pairs, so d[1] is the latitude. For each ticket code it keeps
        /// the smallest value: two polygons at 0.8 and 0.3 km give 0.3. The loop runs on a worker
        /// task, and the continuation returns the result on the caller's synchronization context.
        /// </summary>
        public static async Task<Dictionary<String, double>> setupMapApiDistances(List<Feature> featureList, Position gpsPoint)
        {
            Dictionary<String, double> uniqueClosestPoint = new Dictionary<string, double>();

            if (featureList is not null)
            {
                Dictionary<String, double> uniqueClosestPointReturn = await Task.Factory.StartNew(() =>
                {
                    foreach (Feature feature in featureList)
                    {
                        // A feature whose geometry has no vertices keeps double.MaxValue, and that
                        // value is still recorded for its ticket code.
                        double minDistance = double.MaxValue;

                        if (feature.geometry != null && feature.geometry.coordinates != null)
                        {
                            var coords = feature.geometry.coordinates;
                            foreach(var c in coords)
                            {
                                foreach(var d in c)
                                {
                                    double distance = CalculateDistance(gpsPoint, new Position(d[1], d[0]));

                                    if (distance < minDistance)
                                    {
                                        minDistance = distance;
                                    }
                                }
                            }


                            // Features without a ticket code all share the empty-string key, so
                            // only the nearest of them is kept.
                            String ticketCode = "";
                            if(feature.properties != null && feature.properties.ticketCode != null)
                            {
                                ticketCode = feature.properties.ticketCode;
                            }

                            double oldvalue;
                            if (uniqueClosestPoint.TryGetValue(ticketCode, out oldvalue))
                            {
                                if (minDistance < oldvalue)
                                    uniqueClosestPoint[ticketCode] = minDistance;
                            }
                            else
                            {
                                uniqueClosestPoint.Add(ticketCode, minDistance);
                            }
                        }
                    }
                    return uniqueClosestPoint;
                }).ContinueWith((t) =>
                {
                    return t.Result;
                }, TaskScheduler.FromCurrentSynchronizationContext());

                return uniqueClosestPointReturn;
            }
            return uniqueClosestPoint;
        }


        /// <summary>
        /// Decides whether to show the map button, builds the sorted rows and the full row list for
        /// search, wires the search and tap handlers, then adds the sections to mainContainer in
        /// display order.
        /// </summary>
        async void showZoneList()
        {
            bool addMapButton = false;

            // The first entry is always the catch-all, so a count of two means exactly one other
            // entry, and the button is shown when that entry matches the name compared here.
            if(companyCodeList.Count == 2)
            {
                if (companyCodeList[0].name == "Kalmar" || companyCodeList[1].name == "Kalmar")
                {
                    addMapButton = true;
                }
            }

            // The button is also shown as soon as any offering's first zone has centre
            // coordinates. Offerings with no zones throw on [0] and are skipped by the empty
            // catch.
            foreach(AppOffering offering in ticketOfferingsList)
            {

                try
                {
                    AppZone zone = offering.zones[0];
                    if(zone.latitude != null && zone.longitude != null)
                    {
                        addMapButton = true;
                        break;
                    }
                }
                catch { }
            }


            // Favourites come first, then the closest zones. Both sections add their own header
            // rows.
            sortedItems = new List<ZoneItem>();

            try
            {
                await GetFavouriteItems(sortedItems, ticketOfferingsList);
            }
            catch(Exception e) { GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.Error, "GetFavouriteItems FAIL: " + e.Message); }

            // The closest-zone section needs a known position; without one, only favourites and
            // the search list are available.
            if (gpsPoint.Latitude != 0 && gpsPoint.Longitude != 0)
            {
                GetClosestItems(sortedItems, ticketOfferingsList, isElectric);
            }

            // Every offering, unsorted, is passed as the second list to ZoneListView, alongside
            // the sorted rows.
            List<ZoneItem> allItems = new List<ZoneItem>();

            foreach (AppOffering o in ticketOfferingsList)
            {
                allItems.Add(new ZoneItem(o));
            }

            zoneListView = new ZoneListView(sortedItems, allItems, Color.Black.ToFormsColor())
            {
                HasUnevenRows = true,
            };

            // Filters on every keystroke. Once any text is entered the no-GPS notice is hidden so
            // it does not sit under the results.
            searchbar.TextChanged += (sender, e) =>
            {

                zoneListView.FilterZones(searchbar.Text, "", true);
                if (!String.IsNullOrEmpty(searchbar.Text))
                {
                    noGPSStack.IsVisible = false;
                }
                
            };

            searchbar.SearchButtonPressed += (sender, e) =>
            {
                zoneListView.FilterZones(searchbar.Text, "", true);
            };
            

            // Clearing SelectedItem lets the same row be tapped again. Rows with an empty ticket
            // code return before the lock is taken.
            zoneListView.ItemTapped += (sender, e) =>
            {
                if (!lockedClick)
                {
                    AppOffering item = ((ZoneItem)e.Item).AppOffering;
                    ((ListView)sender).SelectedItem = null;

                    if (String.IsNullOrEmpty(item.ticketCode))
                    {
                        return;
                    }

                    lockedClick = true;
                    if (item == null)
                    {
                        DisplayAlert(Localization.errorTitle, Localization.zoneListViewItemMessage, "OK");
                    }
                    else if (Settings.RememberNoteAndResidentialParking)
                    {
                        FinishSelectItem(item);
                    }
                    else if (item.companyDivisionDescription.Equals("ObmeVel") || item.companyDivisionDescription.Equals("Malmö Gatumark"))
                    {
                        if (item.description.Contains("boende"))
                        {
                            (DisplayAlert(Localization.companyDivisionDescriptionTitle, Localization.locationPermit, Localization.dontTellAgain, "Ok")).
                                ContinueWith((t) =>
                                {
                                    if (t.Result)
                                    {
                                        Settings.RememberNoteAndResidentialParking = true;
                                        FinishSelectItem(item);
                                    }
                                    else
                                    {
                                        FinishSelectItem(item);
                                    }
                                }, TaskScheduler.FromCurrentSynchronizationContext());
                        }
                        else
                        {
                            FinishSelectItem(item);
                        }
                    }
                    else
                    {
                        FinishSelectItem(item);
                    }
                    // The lock is released as soon as the handler returns, so in the dialog path
                    // it is already false while the alert is still open.
                    lockedClick = false;
                }
            };

            // The order of these calls sets the screen order: map button, search bar, list, then
            // the no-GPS notice.
            if (addMapButton)
            {
                mainContainer.Children.Add(mapButtonStack);
            }
            mainContainer.Children.Add(searchbarStack);
            mainContainer.Children.Add(zoneListStack);
            zoneListStack.Children.Add(zoneListView);
            mainContainer.Children.Add(noGPSStack);
        }

        /// <summary>
        /// Applies the selection. For regular parking it shows the auto-stop notice unless it
        /// matches the last one shown, then pops to the root page. An electric selection stores the
        /// settings and stays on this page.
        /// </summary>
        private void FinishSelectItem(AppOffering item)
        {
            string autoStopMessage = SelectListItem(item, isElectric);
            if (!isElectric)
            {
                if (autoStopMessage != null && oldMessage != autoStopMessage)
                {
                    DisplayAlert(Localization.AutoStopTitle, autoStopMessage, "Ok");
                    oldMessage = autoStopMessage;
                }

                goBack();
            }
        }

        /// <summary>
        /// With no position it only shows the notice. With a position it removes all list sections
        /// and reloads through getTicketOfferings, which rebuilds them with the new distances; the
        /// cached offerings avoid a second download until midnight.
        /// </summary>
        void CheckGPSVisibility()
        {
            if(gpsPoint.Latitude == 0 && gpsPoint.Longitude == 0)
            {
                noGPSStack.IsVisible = true;
            }
            else
            {
                mainContainer.Children.Remove(mapButtonStack);
                mainContainer.Children.Remove(searchbarStack);
                mainContainer.Children.Remove(zoneListStack);
                zoneListStack.Children.Remove(zoneListView);
                mainContainer.Children.Remove(noGPSStack);
                noGPSStack.IsVisible = false;
                getTicketOfferings();
            }
        }

        /// <summary>
        /// Loads the stored pick history, trims it to the three newest entries, and matches each
        /// one to a current offering by ticket code and division code. Entries that no longer match
        /// are dropped from the history.
        /// </summary>
        private async Task GetFavouriteItems(List<ZoneItem> items, List<AppOffering> offerings)
        {
            int counter = 3;
            List<LastPickedItem> lastPickedItems =
                    await Observable.Catch(BlobCache.UserAccount.GetObject<List<LastPickedItem>>(isElectric ? "ElastPickedItems":"lastPickedItems").FirstOrDefaultAsync(), Observable.Return<List<LastPickedItem>>(new List<LastPickedItem>()));

            int count = lastPickedItems.Count;
            // Each pass removes the entry with the earliest Date, so five stored entries lose
            // their two oldest.
            while (count > counter)
            {
                DateTime minDate = DateTime.Now;
                LastPickedItem oldestItem = null;
                foreach (LastPickedItem item in lastPickedItems)
                {
                    if (DateTime.Compare(item.Date, minDate) < 0)
                    {
                        minDate = item.Date;
                        oldestItem = item;
                    }
                }
                lastPickedItems.Remove(oldestItem);
                count--;
            }
            List<ZoneItem> favouriteItems = new List<ZoneItem>();
            // The count is taken after trimming, so only entries dropped for having no matching
            // offering cause the history to be rewritten below.
            int lastPickedItemsCount = lastPickedItems.Count;
            count = lastPickedItems.Count;
            if (count > 0)
            {
                // Walking from the end lets RemoveAt(count - 1) drop an entry without shifting the
                // ones still to visit. It also adds rows in reverse stored order, so [A, B, C] is
                // shown as C, B, A.
                while (count != 0)
                {
                    bool isAvailableOffer = false;
                    foreach (AppOffering o in offerings)
                    {
                        if (o.ticketCode.Equals(lastPickedItems[count - 1].TicketCode) &&
                            o.companyDivisionCode.Equals(lastPickedItems[count - 1].CompanyDivisionCode))
                        {
                            favouriteItems.Add(new ZoneItem(o));
                            isAvailableOffer = true;
                            break;
                        }

                    }
                    if (!isAvailableOffer)
                    {
                        lastPickedItems.RemoveAt(count - 1);
                    }
                    count--;
                }
            }

            if(lastPickedItemsCount != lastPickedItems.Count)
            {
                // The key is invalidated, rewritten and flushed so the shortened history is
                // persisted right away.
                await BlobCache.UserAccount.Invalidate(isElectric ? "ElastPickedItems" : "lastPickedItems");
                await BlobCache.UserAccount.InsertObject(isElectric ? "ElastPickedItems" : "lastPickedItems", lastPickedItems);
                await BlobCache.UserAccount.Flush();
            }

            // The header is added only when at least one stored zone still exists.
            if(favouriteItems.Count > 0)
            {
                items.Add(new ZoneItem(Localization.LastThreePickedZones, ""));
                items.AddRange(favouriteItems);
            }
        }

        /// <summary>
        /// A selection sort limited to 25 rounds. Each round starts from the first offering that
        /// has a distance, scans for a smaller distanceInM, then moves the winner from the working
        /// copy into items. If no offering has a distance, the first remaining offering is taken
        /// each round, so rows keep list order.
        /// </summary>
        private static void GetClosestItems(List<ZoneItem> items, List<AppOffering> offerings, bool isElectric = false)
        {
            if (offerings != null && offerings.Count != 0)
            {
                items.Add(new ZoneItem(Localization.ClosestZones, ""));

                List<AppOffering> remainingOfferings = new List<AppOffering>();
                remainingOfferings.AddRange(offerings);

                // The loop runs min(Count, 25) times, for example 25 for 30 offerings and 7 for 7.
                for (int i = offerings.Count > 25 ? 25 : offerings.Count; i != 0; i--)
                {
                    AppOffering closestTicket = remainingOfferings[0];
                    foreach (AppOffering offer in remainingOfferings)
                    {
                        if (!String.IsNullOrEmpty(offer.distance))
                        {
                            closestTicket = offer;
                            break;
                        }
                    }
                    foreach (AppOffering offer in remainingOfferings)
                    {
                        if (!String.IsNullOrEmpty(offer.distance) && offer.distanceInM < closestTicket.distanceInM)
                        {
                            closestTicket = offer;
                        }
                    }
                    remainingOfferings.Remove(closestTicket);
                    items.Add(new ZoneItem(closestTicket));
                }
            }
        }

        /// <summary>
        /// Static, so it holds no page state. It writes the zone to the electric or regular
        /// Settings keys, and for regular parking it also updates the start-parking page's static
        /// controls. It returns an auto-stop message when the stored minutes exceed the zone's
        /// maximum, otherwise null.
        /// </summary>
        public static String SelectListItem(AppOffering item, bool isElectric = false)
        {
            string autoStopMessage = null;

            // Read before any setting is written, so the comparison below uses the previously
            // saved minutes.
            long previousMinutes = Settings.ZoneSelectedMinutes;

            if (isElectric)
            {
                Settings.EZone = item.ticketCode;
                Settings.EZoneText = item.description;
                Settings.EZonePriceDescription = item.priceDescription;
                Settings.EZoneCompanyCode = item.companyDivisionCode;
                Settings.EZoneCompanyDescription = item.companyDivisionDescription;

            }
            else
            {
                // The default duration is capped at the zone maximum, so a slider of 180 with a
                // maximum of 120 becomes 120. The offering object itself is changed.
                if (item.autoStopSliderMinutes > item.maxReserveMinutes)
                {
                    item.autoStopSliderMinutes = item.maxReserveMinutes;
                }

                Settings.Zone = item.ticketCode;
                Settings.ZoneText = item.description;
                Settings.ZonePriceDescription = item.priceDescription;
                Settings.zoneDefaultParkingMinutes = item.autoStopSliderMinutes;
                Settings.ZoneCompanyCode = item.companyDivisionCode;
                Settings.ZoneCompanyDescription = item.companyDivisionDescription;
                Settings.ZoneMaxMinutes = item.maxReserveMinutes;


                StartParkingView.zoneLabel.Text = item.ticketCode;
                StartParkingView.cityAndStreetLabel.Text = item.description;
                StartParkingView.selectedZone = item.ticketCode;
                // The detail controls are revealed only when a registration number is stored;
                // otherwise the help image stays.
                if (Settings.RegistrationNbr.Length > 0)
                {
                    StartParkingView.helpImage.IsVisible = false;
                    StartParkingView.cityAndStreetLabel.IsVisible = true;
                    StartParkingView.zoneInfoButton.IsVisible = true;
                }
            }

            // For example, a saved 240 minutes in a zone with a maximum of 120 gives a message
            // that cites 120.
            if (previousMinutes > item.maxReserveMinutes)
            {
                autoStopMessage = Localization.AutoStopMessage + item.maxReserveMinutes.ToString() + Localization.AutoStopMessagePart2;
            }

            GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.SelectZone, "Zone selected from list");
            return autoStopMessage;
        }

        async void goBack()
        {
            await Navigation.PopToRootAsync();

        }

        private static Double DegreesToRadians(Double degrees)
        {
            return degrees * Math.PI / 180;
        }

        /// <summary>
        /// Uses the spherical law of cosines on a sphere with a 40000 km circumference, returning
        /// km. Two points one degree of latitude apart on the same meridian give an angle of π/180,
        /// which is 40000 / 360 ≈ 111.1 km.
        /// </summary>
        public static double CalculateDistance(Position location1, Position location2)
        {
            var circumference = 40000.0; // Earth's circumference at the equator in km
            double distance = 0;

            //Calculate radians
            var latitude1Rad = DegreesToRadians(location1.Latitude);
            var longitude1Rad = DegreesToRadians(location1.Longitude);
            var latitude2Rad = DegreesToRadians(location2.Latitude);
            var longitude2Rad = DegreesToRadians(location2.Longitude);

            var longitudeDiff = Math.Abs(longitude1Rad - longitude2Rad);

            // The longitude gap is folded into 0..π, so a 350° difference is treated as 10°.
            if (longitudeDiff > Math.PI)
            {
                longitudeDiff = 2.0 * Math.PI - longitudeDiff;
            }

            var angleCalculation =
                Math.Acos(
                  Math.Sin(latitude2Rad) * Math.Sin(latitude1Rad) +
                  Math.Cos(latitude2Rad) * Math.Cos(latitude1Rad) * Math.Cos(longitudeDiff));

            // The central angle in radians times the circumference over 2π is the arc length in
            // km.
            distance = circumference * angleCalculation / (2.0 * Math.PI);

            return distance;
        }

        /// <summary>
        /// The static lock stops a second pop, or a list tap, from starting while this navigation
        /// is running.
        /// </summary>
        async void OnBackButtonClicked(object sender, EventArgs e)
        {
            if (!lockedClick)
            {
                lockedClick = true;
                await Navigation.PopToRootAsync();
                lockedClick = false;
            }
        }

        /// <summary>
        /// The spinner replaces the empty slot, so the header keeps the same layout while loading.
        /// </summary>
        void activateActivityIndicator()
        {
            activityIndicator.IsRunning = true;
            activityIndicator.IsVisible = true;
            emptyButton.IsVisible = false;
        }

        void stopActivityIndicator()
        {
            activityIndicator.IsRunning = false;
            activityIndicator.IsVisible = false;
            emptyButton.IsVisible = true;
        }

        /// <summary>
        /// The map needs the polygons; without them only an error alert is shown. It passes the
        /// current offerings, position and polygons, together with two null arguments and the
        /// electric flag, to a new map page under the shared lock.
        /// </summary>
        async void OpenMapView(object sender, EventArgs e)
        {
            if(featureList != null)
            {
                if (!lockedClick)
                {
                    lockedClick = true;
                    mapZoneView = new MapZoneView(ticketOfferingsList, gpsPoint, featureList, null, null, isElectric);
                    await Navigation.PushAsync(mapZoneView);
                    lockedClick = false;
                }
            }
            else
            {
                await DisplayAlert(Localization.errorTitle, Localization.UnableToGetMapInformation, "OK");
            }
        }

        async void navigationPushAsync()
        {
            await Navigation.PushAsync(mapZoneView);
        }

        /// <summary>
        /// Once zones are loaded, it stores the new position, writes each offering's centre
        /// distance as a whole-km string, removes the list sections and rebuilds them. Before
        /// loading it only stores the position, so the pending load measures from it. Errors
        /// anywhere are swallowed.
        /// </summary>
        public void redrawListWithNewDistance(Position gpsPoint)
        {
            try
            {
                if (zonesLoaded)
                {
                    this.gpsPoint = gpsPoint;

                    foreach (AppOffering offering in ticketOfferingsList)
                    {
                        uniqueCompanyDescriptions.Add(offering.companyDivisionDescription);
                        try
                        {
                            // Offerings with no zones, or with coordinates that fail to parse, are
                            // skipped by the empty catch and keep their old distance.
                            AppZone zone = offering.zones[0];
                            if (zone.latitude != null && zone.longitude != null)
                            {
                                double latitude = double.Parse(zone.latitude, CultureInfo.InvariantCulture);
                                double longitude = double.Parse(zone.longitude, CultureInfo.InvariantCulture);
                                Position position = new Position(latitude, longitude);
                                double zoneDistance = CalculateDistance(gpsPoint, position);
                                offering.distance = String.Format("{0:0}", zoneDistance) + " km";
                                offering.distanceInM = Math.Round(zoneDistance, 2) * 1000;

                            }
                        }
                        catch
                        { }

                    }
                    // The removal is queued on the main thread, while showZoneList below is called
                    // right away.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        mainContainer.Children.Remove(mapButtonStack);
                        mainContainer.Children.Remove(searchbarStack);
                        mainContainer.Children.Remove(zoneListStack);
                        zoneListStack.Children.Remove(zoneListView);
                        mainContainer.Children.Remove(noGPSStack);
                    });
                    showZoneList();
                }
                else
                {
                    this.gpsPoint = gpsPoint;
                }

            }
            catch { }

        }

    }
}
