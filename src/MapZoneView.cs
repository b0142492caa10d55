/*
 * Shows a map page where the user picks a parking or charging zone, either by tapping a pin built
 * from the ticket offerings or by tapping a polygon zone. The constructor builds the menu row, the
 * map, the floating buttons and the price panel, and centres the map on the passed GPS point or on
 * a fixed fallback region. OnAppearing then centres the map on the user, builds a quad tree and
 * polygon list from the GeoJSON-like features on a background task, and, in electric mode, fits
 * the view to all pins. Selecting a zone stores it in Settings and navigates, and the isElectric
 * flag picks which settings and which page are used.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Maps;

using System.Linq;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using System.Globalization;
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using System.Drawing;
using DorneNor.Shared.Helpers.QuadTreeLib;
using DorneNor.Shared.Standard;
using Image = Xamarin.Forms.Image;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Point = Xamarin.Forms.Point;
using Position = Xamarin.Forms.Maps.Position;
using Rectangle = Xamarin.Forms.Rectangle;
using Size = System.Drawing.Size;

namespace DorneNor.Shared
{
    public class MapZoneView : ContentPage
    {
        private double screenWidth;
        private double screenHeight;
        private ButtonAppCompat backButton;
        private ButtonAppCompat emptyButton;
        private ImageButton mapTypeButton;
        private ImageButton userLocationButton;
        private ButtonAppCompat polygonSelectionButton;
        private Label priceDescriptionLabel;
        private Image zalreroLogo;
        /// <summary>
        /// Static, so every MapZoneView shares it and each new instance replaces it; other code
        /// such as selectPolygon and addPinsFromPosition always acts on the latest map.
        /// </summary>
        public static CustomMap map;
        private StackLayout menuStack;
        private StackLayout stack;
        private StackLayout priceDescriptionStack;
        private ElectricOutletList electricOutletView;
        private List<AppOffering> ticketOfferingsList;

        /// <summary>
        /// Source features for addFeatureListToQuadTree; in electric mode the constructor replaces
        /// it with an empty list so no zones are indexed.
        /// </summary>
        public List<Feature> featureList;
        private String mapPolygonZone;

        /// <summary>
        /// Set only after the background build in OnAppearing finishes, so it stays null until the
        /// first page appearance has a non-empty featureList.
        /// </summary>
        public QuadTree<QuadMapItem> quadTree;

        public Dictionary<String, Feature> uniqueFeatureZones;
        /// <summary>
        /// Filled from the background task in addFeatureListToQuadTree, one entry per Polygon ring,
        /// so it grows again each time that method runs.
        /// </summary>
        public List<MapPolygon> listWithPolygons;
        /// <summary>
        /// Every pin built from the offerings; only those inside the visible bounds are copied onto
        /// map.Pins by addPinsFromPosition.
        /// </summary>
        public List<Pin> pins;

        /// <summary>
        /// Start centre and radius, reused by the fallback moves in OnAppearing and
        /// GetLocationAsync.
        /// </summary>
        private Position selectedPosition;
        private Distance selectedDistance;

        //Parking related
        private bool isElectric;

        private ActivityIndicator activityIndicator;

        /// <summary>
        /// A point counts as missing when its latitude or longitude is exactly 0, so the checks
        /// below treat (0,0) as unknown.
        /// </summary>
        public Position gpsPoint;

        /// <summary>
        /// The uniqueFeatureZones field always starts as a new empty dictionary here, and the map
        /// and layout are built before any location lookup, which happens later in OnAppearing.
        /// </summary>
        public MapZoneView(List<AppOffering> ticketOfferings, Position gpsPoint, List<Feature> featureList, QuadTree<QuadMapItem> quadTree, Dictionary<String, Feature> uniqueFeatureZones, bool isElectric = false, ElectricOutletList electricOutletView = null)
        {
            screenWidth = Plugin.XamJam.Screen.CrossScreen.Current.Size.Width;
            screenHeight = Plugin.XamJam.Screen.CrossScreen.Current.Size.Height;
            this.uniqueFeatureZones = new Dictionary<String, Feature>();
            this.listWithPolygons = new List<MapPolygon>();

            activityIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.End,
                Color = Color.StartParkingButton.ToFormsColor(),
                HeightRequest = 50,
                WidthRequest = 50,
                IsVisible = false,
            };

            // On iOS a 20-unit top padding and the safe area keep the menu row clear of the status
            // bar.
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                this.Padding = new Thickness(0, 20, 0, 0);
                this.On<iOS>().SetUseSafeArea(true);
            }
            NavigationPage.SetHasNavigationBar(this, false);

            //Setting ticketOfferings
            this.ticketOfferingsList = ticketOfferings;
            this.gpsPoint = gpsPoint;
            this.featureList = featureList;
            this.isElectric = isElectric;

            // Emptying the list makes the featureList.Count check in OnAppearing skip the quad
            // tree build.
            if (isElectric)
            {
                this.featureList = new List<Feature>();
            }

            // Kept only when given, so zoneSelected can hand the chosen offering back to that page
            // and pop instead of pushing a new one.
            if (electricOutletView != null)
            {
                this.electricOutletView = electricOutletView;
            }

            //Building the map menus/buttons/elements
            menuStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White.ToFormsColor(),
                HeightRequest = 50,
                Spacing = 0,
            };

            backButton = new ButtonAppCompat(18)
            {
                Image = new FileImageSource { File = "ic_arrow_back_black_24dp.png" },
                HeightRequest = 50,
                WidthRequest = 50,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
            };

            backButton.Clicked += OnBackButtonClicked;

            zalreroLogo = new Image()
            {
                Source = new FileImageSource { File = "zalrero_logo.png" },
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };

            // Has no image or handler; activateActivityIndicator and stopActivityIndicator toggle
            // it opposite to the spinner in the menu row.
            emptyButton = new ButtonAppCompat(18)
            {
                HeightRequest = 50,
                WidthRequest = 50,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
            };

            mapTypeButton = new ImageButton()
            {
                Source = new FileImageSource { File = "mapLayers.png" },
                WidthRequest = 30,
                HeightRequest = 30,
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            mapTypeButton.Clicked += OnMapTypeButtonClicked;

            userLocationButton = new ImageButton()
            {
                Source = new FileImageSource { File = "userPosition.png" },
                WidthRequest = 30,
                HeightRequest = 30,
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            userLocationButton.Clicked += OnUserLocationClicked;

            // Hidden until a pin or polygon is tapped; its width, and that of its two children, is
            // the screen width minus 100.
            priceDescriptionStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White.ToFormsColor(),
                IsVisible = false,
                WidthRequest = screenWidth - 100,
                Spacing = 0,
            };

            // At most four lines, with the tail cut off, so a long occupancy plus price text stays
            // inside the panel.
            priceDescriptionLabel = new FixedSizeLabel(18)
            {
                TextColor = Color.Black.ToFormsColor(),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = "",
                Padding = 10,
                WidthRequest = screenWidth - 100,
                MaxLines = 4,
                LineBreakMode = LineBreakMode.TailTruncation,
            };

            // Shown only for polygon taps through selectPolygon; its text gets the zone code and
            // description appended there.
            polygonSelectionButton = new ButtonAppCompat(16)
            {
                HeightRequest = 45,
                WidthRequest = screenWidth - 100,
                TextColor = Color.White.ToFormsColor(),
                BackgroundColor = Color.StartParkingButton.ToFormsColor(),
                Text = Localization.selectSatellite,
                IsVisible = false,
            };

            polygonSelectionButton.Clicked += OnPolygonSelectionButtonClicked;

            priceDescriptionStack.Children.Add(priceDescriptionLabel);
            priceDescriptionStack.Children.Add(polygonSelectionButton);


            menuStack.Children.Add(backButton);
            menuStack.Children.Add(zalreroLogo);
            menuStack.Children.Add(emptyButton);
            // Children are laid out left to right: back, logo, placeholder, spinner.
            menuStack.Children.Add(activityIndicator);

            //First check if we have a valid preset location from GPS
            if (gpsPoint.Latitude != 0 && gpsPoint.Longitude != 0)
            {
                selectedPosition = gpsPoint;
                selectedDistance = Distance.FromKilometers(1);
            }
            else
            {
                selectedPosition = new Position(63.176683, 14.636068);
                selectedDistance = Distance.FromKilometers(800);
            }

            // The map receives this page, so the custom map can call back into members such as
            // selectPolygon or addPinsFromPosition.
            map = new CustomMap(MapSpan.FromCenterAndRadius(selectedPosition, selectedDistance), this)
            {
                IsShowingUser = true
            };

            // Pins are built once from the offerings passed in, before any of them is placed on
            // the map.
            pins = getPins(ticketOfferingsList);

            stack = new StackLayout
            {
                Spacing = 0,
            };

            AbsoluteLayout absoluteLayout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // With AbsoluteLayoutFlags.All every bound is proportional, so (0, 0, 1, 1) makes the
            // map fill the whole layout.
            AbsoluteLayout.SetLayoutFlags(map, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(map, new Rectangle(0, 0, 1, 1));

            absoluteLayout.Children.Add(map);

            AbsoluteLayout.SetLayoutFlags(mapTypeButton, AbsoluteLayoutFlags.All);
            // Proportional x 0.975 puts the button near the right edge, and y 0.08 versus 0.14 for
            // the location button stacks the two vertically.
            AbsoluteLayout.SetLayoutBounds(mapTypeButton, new Rectangle(0.975f, 0.08f, 0.1f, 0.1f));

            absoluteLayout.Children.Add(mapTypeButton);

            AbsoluteLayout.SetLayoutFlags(userLocationButton, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(userLocationButton, new Rectangle(0.975f, 0.14f, 0.1f, 0.1f));

            absoluteLayout.Children.Add(userLocationButton);

            AbsoluteLayout.SetLayoutFlags(priceDescriptionStack, AbsoluteLayoutFlags.All);
            // Centred horizontally at 0.5, anchored near the bottom at 0.90, taking 80% of the
            // width and 20% of the height.
            AbsoluteLayout.SetLayoutBounds(priceDescriptionStack, new Rectangle(0.5f, 0.90f, 0.8f, 0.2f));

            absoluteLayout.Children.Add(priceDescriptionStack);

            stack.Children.Add(menuStack);
            stack.Children.Add(absoluteLayout);

            GoogleAnalyticsServiceConnect.TrackAppPage("Map View");

            Content = stack;
        }

        /// <summary>
        /// async void, so exceptions after an await are not observed by the caller; the spinner
        /// stays visible until the quad tree build finishes.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            activateActivityIndicator();

            //First check if we have a valid preset location from GPS
            if (gpsPoint.Latitude != 0 && gpsPoint.Longitude != 0)
            {
                // A known GPS point skips the permission check entirely and turns on the user dot
                // and the ShouldShowUser setting.
                PositionMapFromGps(gpsPoint);
                Settings.ShouldShowUser = true;
                map.IsShowingUser = true;
            }
            else
            {
                // Only the when-in-use location permission is checked, never requested, here.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.LocationWhenInUse);
                if (status == PermissionStatus.Granted)
                {
                    Console.WriteLine("Setting: Settings.ShouldShowUser = true");
                    Settings.ShouldShowUser = true;
                    map.IsShowingUser = true;

                    // Repeats the outer gpsPoint check after the permission await; when it fails,
                    // a live fix is fetched through GetLocationAsync.
                    if (gpsPoint.Latitude != 0 && gpsPoint.Longitude != 0)
                    {
                        Console.WriteLine("Found a valid gpsPoint");
                        PositionMapFromGps(gpsPoint);
                    }
                    else
                    {
                        await GetLocationAsync();
                    }
                }
                else
                {
                    // Without permission the map is moved once, 10 ms later, to the start centre
                    // nudged by 0.00001 degrees of latitude with the start radius; returning false
                    // stops the timer after one run.
                    Device.StartTimer(TimeSpan.FromMilliseconds(10), () =>
                    {
                        //Handle the issue with rendering the map

                        var currentLocation = new Position(selectedPosition.Latitude + 0.00001, selectedPosition.Longitude);

                        map.MoveToRegion(MapSpan.FromCenterAndRadius(currentLocation, selectedDistance));

                        return false;
                    });
                }
            }

            // Awaiting here returns the tree on the UI context and also assigns it on each
            // appearance, rebuilding it every time the page shows.
            if (featureList.Count > 0)
            {
                quadTree = await addFeatureListToQuadTree();
            }
            stopActivityIndicator();

            //Fix the view to display all pins
            if(pins.Count > 0 && isElectric) 
            {
                // Pins.Count is checked first because PositionMap averages and takes min and max
                // over the pins, which would fail on an empty list.
                PositionMap(pins);
            }

            if (App.shouldImplementAndroidWhiteScreenWorkaround)
            {
                //We have to implement a workaround so the map will be rendered/
                //Just forcing a small layout update/change will make the map render
                new AndroidWhiteScreenWorkaround(stack);
            }
        }

        /// <summary>
        /// Walks every feature ring on a thread-pool task and indexes each ring in a new quad tree
        /// by its longitude/latitude bounding box, also building a MapPolygon for each Polygon
        /// ring. The continuation runs on the captured synchronization context, so calling it from
        /// the UI thread delivers the tree there; t.Result rethrows if the background work failed.
        /// </summary>
        private async Task<QuadTree<QuadMapItem>> addFeatureListToQuadTree()
        {

            QuadTree<QuadMapItem> tree = await Task.Factory.StartNew(() =>
            {
                Console.WriteLine("addFeatureListToQuadTree");

                //Cordinates of sweden with some margin [11.2,55.25,24,69.00] W,S-E,N
                RectangleF mapBounds = new RectangleF((float)11.2, (float)55.25, (float)12.75, (float)(69.00 - 55.25));

                QuadTree<QuadMapItem> quadTreeBackground = new QuadTree<QuadMapItem>(new Size(100, 100), 0, true);

                // Maps ticketCode to the first stroke colour seen, so every MultiLineString with
                // the same ticket code is drawn in one colour even if later features carry
                // another.
                Dictionary<String, string> ticketStrokeCodeCollector = new Dictionary<string, string>();

                foreach (Feature feature in featureList)
                {
                    List<List<List<double>>> coordinates = feature.geometry.coordinates;

                    foreach (List<List<double>> allCoordinatesForSingleZone in coordinates)
                    {
                        // Bounds start at the opposite extremes so the first coordinate pair sets
                        // all four; a ring with no pairs keeps them, giving a rectangle from left
                        // 180 to right -180.
                        double upperBoundLat = -90;
                        double lowerBoundLat = 90;
                        double upperBoundLon = -180;
                        double lowerBoundLon = 180;

                        // Only MultiLineString and Polygon are indexed; any other geometry type is
                        // skipped silently.
                        if (feature.geometry.type.Equals("MultiLineString"))
                        {
                            foreach (List<double> coordinatePair in allCoordinatesForSingleZone)
                            {
                                upperBoundLat = Math.Max(upperBoundLat, coordinatePair[1]); //send 0: Longitude, 1: Latitude
                                lowerBoundLat = Math.Min(lowerBoundLat, coordinatePair[1]);
                                upperBoundLon = Math.Max(upperBoundLon, coordinatePair[0]);
                                lowerBoundLon = Math.Min(lowerBoundLon, coordinatePair[0]);
                            }

                            String geometryType = feature.geometry.type;
                            String ticketCode = feature.properties.ticketCode;

                            String fillStrokeColor;

                            if (!ticketStrokeCodeCollector.ContainsKey(feature.properties.ticketCode))
                            {
                                ticketStrokeCodeCollector.Add(feature.properties.ticketCode, feature.properties.stroke);
                                fillStrokeColor = feature.properties.stroke;
                            }
                            else
                            {
                                // GetValueOrDefault returns the colour stored for the first
                                // feature with this ticket code.
                                fillStrokeColor = ticketStrokeCodeCollector.GetValueOrDefault(feature.properties.ticketCode);
                            }

                            MapItemObject mapItemObject = new MapItemObject(fillStrokeColor, geometryType, allCoordinatesForSingleZone, ticketCode);
                            // X is longitude and Y is latitude; for pairs [14.1, 63.2] and [14.3,
                            // 63.0] the rectangle runs left 14.1, top 63.0, right 14.3, bottom
                            // 63.2.
                            RectangleF mapItemArea = RectangleF.FromLTRB((float)lowerBoundLon, (float)lowerBoundLat, (float)upperBoundLon, (float)upperBoundLat);

                            quadTreeBackground.Insert(new QuadMapItem(mapItemArea, mapItemObject));
                        }
                        else if (feature.geometry.type.Equals("Polygon"))
                        {
                            List<Point> polygonPoints = new List<Point>();

                            foreach (List<double> coordinatePair in allCoordinatesForSingleZone)
                            {
                                upperBoundLat = Math.Max(upperBoundLat, coordinatePair[1]); //send 0: Longitude, 1: Latitude
                                lowerBoundLat = Math.Min(lowerBoundLat, coordinatePair[1]);
                                upperBoundLon = Math.Max(upperBoundLon, coordinatePair[0]);
                                lowerBoundLon = Math.Min(lowerBoundLon, coordinatePair[0]);

                                // Unlike the quad tree rectangles, the polygon points put latitude
                                // in X and longitude in Y.
                                polygonPoints.Add(new Point(coordinatePair[1], coordinatePair[0]));
                            }

                            RectangleF mapItemArea = RectangleF.FromLTRB((float)lowerBoundLon, (float)lowerBoundLat, (float)upperBoundLon, (float)upperBoundLat);

                            // Polygons use the fill colour and no per-ticket colour sharing,
                            // unlike the MultiLineString branch.
                            MapItemObject mapItemObject = new MapItemObject(feature.properties.fill,
                                                                            feature.geometry.type,
                                                                            allCoordinatesForSingleZone,
                                                                            feature.properties.ticketCode);

                            quadTreeBackground.Insert(new QuadMapItem(mapItemArea, mapItemObject));

                            listWithPolygons.Add(new MapPolygon(polygonPoints.ToArray(), feature.properties.ticketCode, feature.properties.fill));

                        }
                    }
                }
                return quadTreeBackground;
            })
            .ContinueWith((t) =>
            {
                //Returning the results on the UI-thread
                return t.Result;
            }, TaskScheduler.FromCurrentSynchronizationContext());

            return tree;
        }

        /// <summary>
        /// Adds each stored pin strictly inside the given corners to the map, so pins exactly on an
        /// edge are left out; it does not check whether a pin is already on the map.
        /// </summary>
        internal void addPinsFromPosition(Position southWest, Position northEast)
        {
            foreach (Pin pin in pins)
            {
                if (pin.Position.Longitude > southWest.Longitude &&
                    pin.Position.Latitude > southWest.Latitude &&
                    pin.Position.Longitude < northEast.Longitude &&
                    pin.Position.Latitude < northEast.Latitude)
                {
                    //Add the pin
                    map.Pins.Add(pin);
                }
            }
        }

        internal void removePins()
        {
            // Removes every pin from the shared static map, including any not added by
            // addPinsFromPosition.
            map.Pins.Clear();
        }

        /// <summary>
        /// Builds one pin per zone that has both coordinate strings, parsed with the invariant
        /// culture so a dot is the decimal separator. The label is "ticketCode, description", which
        /// zoneSelected later splits at the first comma.
        /// </summary>
        public List<Pin> getPins(List<AppOffering> ticketOfferingsList)
        {
            List<Pin> pins = new List<Pin>();

            foreach (AppOffering appOffering in ticketOfferingsList)
            {
                // The try wraps the whole zone loop, so a parse failure or null zones list ends
                // that offering; pins added for its earlier zones are kept and later offerings
                // still run.
                try
                {
                    foreach (AppZone appZone in appOffering.zones)
                    {
                        if (appZone.latitude != null && appZone.longitude != null)
                        {
                            double parsedLatitude = double.Parse(appZone.latitude, CultureInfo.InvariantCulture);
                            double parsedLongitude = double.Parse(appZone.longitude, CultureInfo.InvariantCulture);

                            Position position = new Position(parsedLatitude, parsedLongitude);
                            
                            Pin selectedPin = new Pin
                            {
                                Type = PinType.Place,
                                Position = position,
                                Label = appOffering.ticketCode + ", " + appOffering.description,
                                Address = Localization.tapHereToSelect

                            };

                            // The info window tap selects the zone; the marker tap only fills the
                            // price panel.
                            selectedPin.InfoWindowClicked += (sender, args) =>
                            {
                                zoneSelected(selectedPin.Label, true);
                            };

                            selectedPin.MarkerClicked += (sender, args) =>
                            {
                                polygonSelectionButton.IsVisible = false;

                                // Example: maxOccupancy 40 shows occupancyString, a newline, then
                                // priceDescription; 0 or less shows priceDescription alone.
                                String priceAndDescriptionLabelString = appOffering.maxOccupancy > 0 ? appOffering.occupancyString + "\n" + appOffering.priceDescription
                                    : appOffering.priceDescription;

                                priceDescriptionLabel.Text = priceAndDescriptionLabelString;

                                // In electric mode the price panel stays hidden even though its
                                // text is updated.
                                if (isElectric)
                                {
                                    priceDescriptionStack.IsVisible = false;
                                }
                                else
                                {
                                    priceDescriptionStack.IsVisible = true;
                                }
                            };
                            
                            pins.Add(selectedPin);
                        }
                    }
                } catch
                {

                }
            }

            return pins;
        }

        /// <summary>
        /// Resolves the zone code from a pin label or polygon zone, looks up its offering, and
        /// either saves it as the parking zone and returns to the root page, or saves it as the
        /// charging zone and opens or updates the outlet list.
        /// </summary>
        private async void zoneSelected(String pinLabel, bool pinClick)
        {
            String selectedZone;
            if (pinClick)
            {
                // Pin labels from getPins always contain ", ", so for "A12, Main St" the zone is
                // "A12".
                selectedZone = pinLabel.Substring(0, pinLabel.IndexOf(","));
            }
            else
            {
                selectedZone = pinLabel;
            }

            String cityAndStreet;
            String priceDescription;
            long maxMinutes;
            String companyCode;
            String companyDescription;

            // A null offering means the ticket code is not in the list, and the defaults below are
            // used instead.
            AppOffering appOffering = findAppOfferingFromZone(selectedZone);

            if (appOffering != null)
            {
                cityAndStreet = appOffering.description;
                priceDescription = appOffering.priceDescription;
                maxMinutes = appOffering.maxReserveMinutes;
                companyCode = appOffering.companyDivisionCode;
                companyDescription = appOffering.companyDivisionDescription;
            }
            else
            {
                if (pinClick)
                {
                    // Skips the comma and the following space: "A12, Main St" gives "Main St".
                    cityAndStreet = pinLabel.Substring(pinLabel.IndexOf(",") + 2);
                }
                else
                {
                    cityAndStreet = pinLabel;
                }
                priceDescription = String.Empty;
                // Unknown zones get a fixed 1440 maximum minutes and empty price and company
                // fields.
                maxMinutes = 1440;
                companyCode = "";
                companyDescription = "";
            }

            // Parking mode writes the Zone settings and the static StartParkingView controls;
            // ZoneMaxMinutes is written only in this branch.
            if (!isElectric)
            {
                //Saving in settings
                Settings.Zone = selectedZone;
                Settings.ZoneText = cityAndStreet;
                Settings.ZonePriceDescription = priceDescription;
                Settings.ZoneCompanyCode = companyCode;
                Settings.ZoneCompanyDescription = companyDescription;

                //Updating the current view
                StartParkingView.zoneLabel.Text = selectedZone;
                StartParkingView.cityAndStreetLabel.Text = cityAndStreet;
                StartParkingView.selectedZone = selectedZone;
                Settings.ZoneMaxMinutes = maxMinutes;

                StartParkingView.helpImage.IsVisible = false;
                StartParkingView.cityAndStreetLabel.IsVisible = true;
                StartParkingView.zoneInfoButton.IsVisible = true;
                
                // Not awaited, so the analytics event below is sent while the navigation is still
                // running.
                goToStartParkingView();
            }
            else
            {
                //Setting app settings
                Settings.EZone = selectedZone;
                Settings.EZoneText = cityAndStreet;
                Settings.EZonePriceDescription = priceDescription;
                Settings.EZoneCompanyCode = companyCode;
                Settings.EZoneCompanyDescription = companyDescription;

                // When an outlet list opened this page, the offering is handed back and this page
                // is popped; otherwise a new list is pushed, possibly with a null offering.
                if (electricOutletView != null)
                {
                    electricOutletView.SetNewAppOffering(appOffering, gpsPoint);
                    await Navigation.PopAsync();
                }
                else
                {
                    var electricOutletList = new ElectricOutletList(appOffering, gpsPoint);
                    electricOutletList.ticketOfferingsList = ticketOfferingsList;
                    await Navigation.PushAsync(electricOutletList);
                }
            }

            // Sent after both branches, once the electric navigation has been awaited.
            GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.SelectZone,
                "Zone selected from map");
        }

        /// <summary>
        /// Fills the price panel for a tapped polygon zone and remembers it in mapPolygonZone for
        /// the selection button; a null zone hides the panel and the button. The button stays
        /// hidden when the tap comes from an Android pin.
        /// </summary>
        public void selectPolygon(String zone, bool comesFromAndroidPin = false)
        {
            if (zone != null)
            {
                mapPolygonZone = zone;

                polygonSelectionButton.IsVisible = !comesFromAndroidPin;
                AppOffering appOffering = findAppOfferingFromZone(zone);

                if (appOffering != null)
                {
                    // Same text rule as the pin marker tap: occupancy line first only when
                    // maxOccupancy is above 0.
                    String priceAndDescriptionLabelString = appOffering.maxOccupancy > 0 ? appOffering.occupancyString + "\n" + appOffering.priceDescription
                    :appOffering.priceDescription;

                    polygonSelectionButton.Text = Localization.selectSatellite + appOffering.ticketCode + ", " + appOffering.description;
                    priceDescriptionLabel.Text = priceAndDescriptionLabelString;
                }
                else
                {
                    // With no matching offering the raw zone string is shown as the whole panel
                    // text.
                    String priceAndDescriptionLabelString = zone;

                    polygonSelectionButton.Text = Localization.selectSatellite + zone;
                    priceDescriptionLabel.Text = priceAndDescriptionLabelString;
                }
                
                if (isElectric)
                {
                    priceDescriptionStack.IsVisible = false;
                }
                else
                {
                    priceDescriptionStack.IsVisible = true;
                }
            }
            else
            {
                polygonSelectionButton.IsVisible = false;
                priceDescriptionStack.IsVisible = false;
            }
        }

        /// <summary>
        /// Linear search returning the first offering whose ticketCode equals the zone exactly, or
        /// null when none matches or the list is null.
        /// </summary>
        private AppOffering findAppOfferingFromZone(String zone)
        {
            if (this.ticketOfferingsList != null)
            {
                foreach (AppOffering appOffering in ticketOfferingsList)
                {
                    if (appOffering.ticketCode.Equals(zone))
                    {
                        return appOffering;
                    }
                }
            }
                
            return null;
        }

        private void OnMapTypeButtonClicked(Object sender, EventArgs e)
        {
            // Hybrid switches to Street; Street or any other type switches to Hybrid.
            if (map.MapType.Equals(MapType.Hybrid))
            {
                GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.ChangeMapTypeButton,
                    "Change to map button pressed");

                map.MapType = MapType.Street;
            }
            else
            {
                GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.ChangeMapTypeButton,
                    "Change to satellite button pressed");
                map.MapType = MapType.Hybrid;
            }
        }

        private async void OnUserLocationClicked(Object sender, EventArgs e)
        {
            await GetLocationAsync();
        }

        /// <summary>
        /// Uses the zone last stored by selectPolygon, passing false so the text is taken as a zone
        /// code, not a pin label.
        /// </summary>
        private void OnPolygonSelectionButtonClicked(Object sender, EventArgs e)
        {
            zoneSelected(mapPolygonZone, false);
        }

        private async void goToStartParkingView()
        {
            // Returns to the root page, where the StartParkingView labels were just updated.
            await Navigation.PopToRootAsync();
        }

        private async void OnBackButtonClicked(Object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Centres on the average pin position and uses half the distance between the south-west
        /// and north-east corners of all pins as radius, passed to Distance.FromMiles. The move is
        /// repeated once after 500 ms.
        /// </summary>
        private void PositionMap(List<Pin> pins)
        {
            var centerPosition = new Position(pins.Average(x => x.Position.Latitude), pins.Average(x => x.Position.Longitude));

            var southWestLongitude = pins.Min(x => x.Position.Longitude);
            var southWestLatitude = pins.Min(x => x.Position.Latitude);
            var northEastLongitude = pins.Max(x => x.Position.Longitude);
            var northEastLatitude = pins.Max(x => x.Position.Latitude);
            
            // MapHelper.CalculateDistance is called with 'M' and its result is read as miles
            // below; halving the corner-to-corner distance turns the diagonal into a radius.
            var distance = MapHelper.CalculateDistance(southWestLatitude, southWestLongitude, northEastLatitude, northEastLongitude, 'M') / 2;

            map.MoveToRegion(MapSpan.FromCenterAndRadius(centerPosition, Distance.FromMiles(distance)));

            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                map.MoveToRegion(MapSpan.FromCenterAndRadius(centerPosition, Distance.FromMiles(distance)));

                return false;
            });
        }

        /// <summary>
        /// With no map yet it only creates one from the gpsPoint field, ignoring the position
        /// argument; with a map it moves there after 500 ms.
        /// </summary>
        public void PositionMapFromGps(Position position)
        {
            if (map == null)
            {
                // Same choice as the constructor: a 1 km span on a non-zero gpsPoint, otherwise
                // the fixed centre with 800 km.
                if (gpsPoint.Latitude != 0 && gpsPoint.Longitude != 0)
                {
                    map = new CustomMap(MapSpan.FromCenterAndRadius(gpsPoint, Distance.FromKilometers(1)), this)
                    {
                        IsShowingUser = true
                    };
                }
                else
                {
                    map = new CustomMap(MapSpan.FromCenterAndRadius(new Position(63.176683, 14.636068), Distance.FromKilometers(800)), this)
                    {
                        IsShowingUser = true
                    };
                }
            }
            else
            {
                // Runs once after 500 ms and swallows every exception, including the Android
                // IllegalStateException, so a failed move leaves the map where it was.
                Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                {
                    try
                    {
                        //The map gets broken when rendering if no width/height is set
                        if (map.Width != 0 && map.Height != 0)
                        {
                            // A 0.3 mile radius around the position; the move is skipped while the
                            // map still has zero width or height.
                            map.MoveToRegion(MapSpan.FromCenterAndRadius(position, Xamarin.Forms.Maps.Distance.FromMiles(0.3)));
                        }
                    }
                    catch (Java.Lang.IllegalStateException)
                    {
                        //Returns a illegal state - should be app wont crash
                    }
                    catch (Exception)
                    {
                    }

                    return false;

                });
            }
        }

        /// <summary>
        /// Asks the geolocator for one fix with a 7 second timeout and centres the map on it; when
        /// location is off or anything throws, it falls back to the nudged start region.
        /// </summary>
        public async Task GetLocationAsync()
        {
            try
            {
                var locator = CrossGeolocator.Current;
                // Sets the accuracy on the shared CrossGeolocator instance, so it also applies to
                // other users of it.
                locator.DesiredAccuracy = 50;

                if (locator.IsGeolocationEnabled)
                {
                    // A timeout or denied access throws and is handled by the catch below.
                    var position = await locator.GetPositionAsync(TimeSpan.FromSeconds(7));

                    Position pos = new Position(position.Latitude, position.Longitude);

                    PositionMapFromGps(pos);

                    return;
                }
                else
                {
                    // Same one-shot fallback as in OnAppearing: the start centre nudged by 0.00001
                    // degrees of latitude, with the start radius.
                    Device.StartTimer(TimeSpan.FromMilliseconds(10), () =>
                    {
                        //Handle the issue with rendering the map

                        var currentLocation = new Position(selectedPosition.Latitude + 0.00001, selectedPosition.Longitude);

                        map.MoveToRegion(MapSpan.FromCenterAndRadius(currentLocation, selectedDistance));

                        return false;
                    });
                }
            }
            catch (Exception)
            {
                // Any failure, including a timeout, ends in the same fallback move, so callers
                // never see an exception from this method.
                Device.StartTimer(TimeSpan.FromMilliseconds(10), () =>
                {
                    //Handle the issue with rendering the map

                    var currentLocation = new Position(selectedPosition.Latitude + 0.00001, selectedPosition.Longitude);
                    map.MoveToRegion(MapSpan.FromCenterAndRadius(currentLocation, selectedDistance));

                    return false;
                });
            }
        }

        /// <summary>
        /// Shows the spinner in place of the placeholder button; stopActivityIndicator reverses
        /// both, so the two are meant to be called in pairs.
        /// </summary>
        public void activateActivityIndicator()
        {
            activityIndicator.IsRunning = true;
            activityIndicator.IsVisible = true;
            emptyButton.IsVisible = false;
        }

        public void stopActivityIndicator()
        {
            activityIndicator.IsRunning = false;
            activityIndicator.IsVisible = false;
            emptyButton.IsVisible = true;
        }
    }

  
}
