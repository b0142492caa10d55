/*
 * Lets the user pick a long-term parking offering and writes the choice back into the
 * LongTimeCreateParkingView that opened this page. The constructor builds the header and fires
 * getTicketOfferings, which loads the offerings, folds division descriptions into a company list
 * and calls setUpComponents. That leads to showCompanyOrZoneList, which shows either a company
 * picker or, through showZoneList, a searchable zone list filtered by filterCompany. Tapping a
 * zone runs SelectListItem, which fills the booking screen (building the day, week or thirty-day
 * counters in SetupTimeSelector) and pops this page. The chosen company persists in
 * Settings.SelectedCompanyLongTime, and the static lockedClick flag blocks double taps across all
 * these handlers.
 */
using System;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using XLabs.Forms;
using Xamarin.Forms.Maps;
using Plugin.Geolocator;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using DorneNor.Shared.Standard;
using System.Net.Http;

namespace DorneNor.Shared
{
    /// <summary>
    /// Page whose content is rebuilt in place by swapping child stacks in and out of the vertical
    /// stack, not by navigating between pages.
    /// </summary>
    public class LongTimeZoneView : ContentPage
    {
        /// <summary>
        /// The booking page that opened this one; SelectListItem and SetupTimeSelector write the
        /// chosen offering, button texts, counters and total minutes into it.
        /// </summary>
        private LongTimeCreateParkingView longTimeCreateParkingView;

        /// <summary>
        /// Company entries shown in the picker, built once in getTicketOfferings; a count above one
        /// decides whether the picker and the change-company button appear.
        /// </summary>
        private List<Company> companyCodeList;
        /// <summary>
        /// Distinct companyDivisionDescription values of all offerings; the set ignores repeats, so
        /// adding the same description again in setUpComponents has no effect.
        /// </summary>
        private HashSet<string> uniqueCompanyCodes;
        /// <summary>
        /// The full offerings list from the server, kept for filtering and for the map page.
        /// </summary>
        private List<AppOffering> ticketOfferingsList;
        /// <summary>
        /// The subset shown in the zone list for the current company selection, rebuilt on each
        /// showZoneList call.
        /// </summary>
        private List<AppOffering> filteredTicketOfferingsList;

        private ButtonAppCompat backButton;
        private ButtonAppCompat emptyButton;

        private Image zalreroLogo;
        MapZoneView mapZoneView;

        private StackLayout menuStack;
        private StackLayout mapButtonStack;

        private StackLayout stack;

        private AbsoluteLayout absoluteLayout;

        private ZoneListView zoneListView;
        private CompanyListView companyListView;
        private SearchBar searchbar;
        private StackLayout searchbarStack;
        private StackLayout pageLabelStack;
        private StackLayout companyListStack;
        private StackLayout zoneListStack;

        private ButtonAppCompat selectCompanyButton;

        /// <summary>
        /// One permit offering per division description, filled by filterCompany; being a field,
        /// its entries persist across calls and each later call adds only descriptions not yet
        /// present.
        /// </summary>
        private Dictionary<String, AppOffering> uniqueCompanyCodesForPermits;
        /// <summary>
        /// Compared against 0 in setUpComponents, so a position with zero latitude or longitude
        /// counts as "no location" and skips distance calculation.
        /// </summary>
        private Position gpsPoint;

        /// <summary>
        /// Static double-tap guard shared by every instance and every tap handler; a handler sets
        /// it before acting, and the constructor resets it so a new page starts unlocked.
        /// </summary>
        public static bool lockedClick;

        /// <summary>
        /// Static flag set once offerings have loaded; nothing on this page resets it to false.
        /// </summary>
        public static bool zonesLoaded;

        /// <summary>
        /// Spinner shown in the header while the offerings request runs; it takes the empty
        /// button's slot while visible.
        /// </summary>
        ActivityIndicator activityIndicator = new ActivityIndicator
        {
            HorizontalOptions = LayoutOptions.End,
            Color = Color.StartParkingButton.ToFormsColor(),
            HeightRequest = 50,
            WidthRequest = 50,
            IsVisible = false
        };

        /// <summary>
        /// Builds a header row (back button, logo, spacer button, spinner) and the reusable stacks,
        /// but puts only the header into the page; the lists are added after the async load
        /// completes.
        /// </summary>
        public LongTimeZoneView(LongTimeCreateParkingView longTimeCreateParkingView)
        {
            uniqueCompanyCodes = new HashSet<string>();
            uniqueCompanyCodesForPermits = new Dictionary<String, AppOffering>();
            this.longTimeCreateParkingView = longTimeCreateParkingView;

            // Clears the guard, which may still be set from the back button or a zone tap on an
            // earlier instance.
            lockedClick = false;

            NavigationPage.SetHasNavigationBar(this, false);

            menuStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White.ToFormsColor(),
                HeightRequest = 50,
                Spacing = 0
            };

            backButton = new ButtonAppCompat(18)
            {
                Image = new FileImageSource { File = "ic_arrow_back_black_24dp.png" },
                HeightRequest = 50,
                WidthRequest = 50,
                BackgroundColor = Xamarin.Forms.Color.Transparent
            };
            backButton.Clicked += OnBackButtonClicked;

            zalreroLogo = new Image()
            {
                Source = new FileImageSource { File = "zalrero_logo.png" },
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            // Empty, transparent button the same size as the back button;
            // activateActivityIndicator hides it so the spinner appears in its place.
            emptyButton = new ButtonAppCompat(18)
            {
                HeightRequest = 50,
                WidthRequest = 50,
                BackgroundColor = Xamarin.Forms.Color.Transparent
            };

            menuStack.Children.Add(backButton);
            menuStack.Children.Add(zalreroLogo);
            menuStack.Children.Add(emptyButton);
            menuStack.Children.Add(activityIndicator);

            searchbarStack = new StackLayout
            {
                Padding = 10
            };

            searchbar = new FixedSizeSearchBar(18)
            {
                Placeholder = Localization.search,
                WidthRequest = 400,
                HeightRequest = 50,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                PlaceholderColor = Xamarin.Forms.Color.Black,
                TextColor = Xamarin.Forms.Color.Black
            };
            searchbarStack.Children.Add(searchbar);

            pageLabelStack = new StackLayout
            {
                Padding = 15,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            var pageLabel = new FixedSizeLabel(18)
            {
                Text = Localization.pageLabel,
                TextColor = Color.Black.ToFormsColor()
            };

            pageLabelStack.Children.Add(pageLabel);

            zoneListStack = new StackLayout
            {
                BackgroundColor = Color.White.ToFormsColor(),
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            companyListStack = new StackLayout
            {
                BackgroundColor = Color.White.ToFormsColor(),
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            selectCompanyButton = new ButtonAppCompat(18)
            {
                WidthRequest = 400,
                Text = Localization.selectItemZonePageLabel,
                BackgroundColor = Color.White.ToFormsColor(),
                TextColor = Color.Black.ToFormsColor(),
                CornerRadius = 0
            };

            selectCompanyButton.Clicked += ShowSelectCompanyList;

            mapButtonStack = new StackLayout { Padding = new Thickness(10, 0, 10, 10) };

            stack = new StackLayout
            {
                Spacing = 1
            };

            stack.Children.Add(menuStack);

            absoluteLayout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Background.ToFormsColor()
            };

            // Flags All with bounds 0,0,1,1 make the stack fill the whole absolute layout
            // proportionally.
            AbsoluteLayout.SetLayoutFlags(stack, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(stack, new Rectangle(0, 0, 1, 1));

            absoluteLayout.Children.Add(stack);

            GoogleAnalyticsServiceConnect.TrackAppPage("Zone View");

            Content = absoluteLayout;

            // Fire-and-forget: the constructor returns before offerings arrive, and the rest of
            // the page is assembled later from getTicketOfferings.
            getTicketOfferings();
        }

        /// <summary>
        /// async void, so exceptions from the request are not observed by the caller; the spinner
        /// is shown only while the request awaits.
        /// </summary>
        private async void getTicketOfferings()
        {
            RequestSender requestSender = new RequestSender();
            activateActivityIndicator();
            // Requests long-term offerings; the null second argument is passed through to
            // sendOfferingsRequest as given.
            AppOfferingsResponse appOfferingsResponse = await requestSender.sendOfferingsRequest(ProductType.LONG_TERM, null);
            stopActivityIndicator();
            // A null ticketOfferings list is the failure signal; the server's result code and info
            // text are then shown and the page closes.
            if (appOfferingsResponse.ticketOfferings != null)
            {

                ticketOfferingsList = appOfferingsResponse.ticketOfferings;

                foreach (AppOffering ticketOffering in ticketOfferingsList)
                {
                    uniqueCompanyCodes.Add(ticketOffering.companyDivisionDescription);
                }

                companyCodeList = new List<Company>();

                // Several division descriptions are folded into one city entry each, so a user
                // sees one company per city instead of one per division; filterCompany later
                // expands the city back into its division codes.
                if (uniqueCompanyCodes.Contains("Malmö Gatumark") || uniqueCompanyCodes.Contains("PMalmö"))
                {
                    companyCodeList.Add(new Company("Malmö"));
                }

                if (uniqueCompanyCodes.Contains("Linköping Stångåstaden") || uniqueCompanyCodes.Contains("Linköping") || uniqueCompanyCodes.Contains("Linköping Dukaten"))
                {
                    companyCodeList.Add(new Company("Linköping"));
                }

                if (uniqueCompanyCodes.Contains("Kalmar") || uniqueCompanyCodes.Contains("Kalmar Boendeparkering"))
                {
                    companyCodeList.Add(new Company("Kalmar"));
                }

                // Every description not folded above becomes its own company entry under its raw
                // description; filterCompany then matches those by exact description.
                foreach (string k in uniqueCompanyCodes)
                {
                    if (k != "Malmö Gatumark" && k != "PMalmö" && k != "Kalmar" && k != "Kalmar Boendeparkering" && k != "Linköping Stångåstaden" && k != "Linköping" && k != "Linköping Dukaten")
                    {
                        companyCodeList.Add(new Company(k));
                    }
                }

                // Set before the UI is built so other code can tell the offerings are available.
                zonesLoaded = true;

                setUpComponents();
            }
            else
            {
                // The alert is awaited before goBack, so the page pops only after the user
                // dismisses it.
                await DisplayAlert(appOfferingsResponse.resultCode.resultCode, appOfferingsResponse.resultCode.infoText, "OK");

                goBack();
            }
        }

        /// <summary>
        /// Annotates offerings with a distance string when a non-zero position exists, then hands
        /// off to the list display.
        /// </summary>
        private void setUpComponents()
        {
            foreach (AppOffering ticketOffering in ticketOfferingsList)
            {
                uniqueCompanyCodes.Add(ticketOffering.companyDivisionDescription);

                // Both coordinates must be non-zero; with the default Position both are 0, so no
                // distance is computed.
                if (gpsPoint.Latitude != 0 && gpsPoint.Longitude != 0)
                {
                    try
                    {
                        // Uses only the first zone of each offering; an empty zones list, a null
                        // zone or an unparsable coordinate throws and is swallowed by the empty
                        // catch, leaving distance untouched for that offering.
                        AppZone zone = ticketOffering.zones[0];
                        if (zone.latitude != null && zone.longitude != null)
                        {
                            double latitude = Double.Parse(zone.latitude, System.Globalization.CultureInfo.InvariantCulture);
                            double longitude = Double.Parse(zone.longitude, System.Globalization.CultureInfo.InvariantCulture);

                            Position zonePoint = new Position(latitude, longitude);
                            double distance = CalculateDistance(gpsPoint, zonePoint);
                            // The format "{0:0}" rounds to whole units, so 111.2 becomes "111 km".
                            ticketOffering.distance = string.Format("{0:0}", distance) + " km";
                        }
                    }
                    catch
                    {
                    }
                }
            }

            // Must run after ticketOfferingsList is set, because both the company and zone paths
            // read it.
            showCompanyOrZoneList();
        }

        /// <summary>
        /// Shows the company picker only when no specific company is chosen and there is more than
        /// one company to choose from; otherwise goes straight to the zone list.
        /// </summary>
        private void showCompanyOrZoneList()
        {
            // An empty string or "Alla" both mean "no company chosen"; filterCompany treats the
            // same two values as "return everything".
            if (Settings.SelectedCompanyLongTime == string.Empty || Settings.SelectedCompanyLongTime == "Alla")
            {
                // With zero or one company, the picker is skipped; with one, the zone list still
                // shows every offering because the selection stays empty.
                if (companyCodeList != null && companyCodeList.Count > 1)
                {
                    // Sorts with Company's own comparison before display.
                    companyCodeList.Sort();
                    companyListView = new CompanyListView(companyCodeList, Color.Black.ToFormsColor());
                    companyListView.ItemTapped += (object sender, ItemTappedEventArgs e) =>
                    {
                        // The guard is released at the end of the else-branch before showZoneList;
                        // on a null item it stays set.
                        if (!lockedClick)
                        {
                            lockedClick = true;

                            Company item = (Company)e.Item;

                            if (item == null)
                            {
                                DisplayAlert(Localization.errorTitle, Localization.companyListViewItemMessage, "OK");
                            }
                            else
                            {
                                // Persisting the choice makes filterCompany return only this
                                // company's offerings, and makes later visits skip the picker.
                                Settings.SelectedCompanyLongTime = item.name;

                                // The label and picker are removed before showZoneList adds the
                                // search bar and zone list, so the two views never show together.
                                stack.Children.Remove(pageLabelStack);
                                stack.Children.Remove(companyListStack);
                                companyListStack.Children.Remove(companyListView);

                                // Released before showZoneList so the zone list's own tap handler
                                // can take the guard.
                                lockedClick = false;

                                showZoneList();
                            }

                            ((ListView)sender).SelectedItem = null;
                        }
                    };

                    stack.Children.Add(pageLabelStack);
                    companyListStack.Children.Add(companyListView);
                    stack.Children.Add(companyListStack);
                }
                else
                {
                    showZoneList();
                }
            }
            else
            {
                showZoneList();
            }
        }

        /// <summary>
        /// Filters, sorts and wraps the offerings as ZoneItems, wires search and tap handlers, then
        /// adds the zone UI to the page.
        /// </summary>
        private void showZoneList()
        {
            // filterCompany reads Settings.SelectedCompanyLongTime, so the list reflects the
            // selection at this moment.
            filteredTicketOfferingsList = filterCompany(ticketOfferingsList);
            // Sorts with AppOffering's own comparison, so the code-group order built by
            // filterCompany need not survive.
            filteredTicketOfferingsList.Sort();
            bool isLocationAvailable = false;

            // isLocationAvailable becomes true for the named cities, for a two-company list
            // containing Kalmar whose stored selection names neither, or when any filtered
            // offering's first zone has both coordinates.
            switch (Settings.SelectedCompanyLongTime)
            {
                case "Kalmar":
                case "Östersund":
                case "Malmö":
                case "Växjö":
                    isLocationAvailable = true;
                    break;
                default:
                    if (companyCodeList != null)
                    {
                        // With exactly two companies, one being Kalmar, a stored selection that
                        // names neither is switched to Kalmar; a chosen company is kept.
                        if (companyCodeList.Count == 2 && (companyCodeList[0].name == "Kalmar" || companyCodeList[1].name == "Kalmar") && !companyCodeList.Exists(c => c.name == Settings.SelectedCompanyLongTime))
                        {
                            Settings.SelectedCompanyLongTime = "Kalmar";
                            isLocationAvailable = true;
                            break;
                        }
                    }
                    // Stops at the first offering whose first zone has both coordinates; offerings
                    // whose zones are empty are skipped by the empty catch.
                    foreach (AppOffering ticketOffering in filteredTicketOfferingsList)
                    {
                        try
                        {
                            AppZone zone = ticketOffering.zones[0];
                            if (zone.latitude != null && zone.longitude != null)
                            {
                                isLocationAvailable = true;
                                break;
                            }
                        }
                        catch { }
                    }
                    break;
            }

            // Each offering is wrapped in a ZoneItem; the tap handler unwraps it through
            // ZoneItem.AppOffering.
            var zones = new List<ZoneItem>();
            foreach (AppOffering item in filteredTicketOfferingsList)
            {
                zones.Add(new ZoneItem(item));
            }

            // Builds a new list view on every call; ShowSelectCompanyList removes the old one from
            // zoneListStack before this runs again.
            zoneListView = new ZoneListView(null, zones, Color.Black.ToFormsColor());

            // Typing and pressing search both rerun the same filter with the current company, so
            // results update live and on submit.
            searchbar.TextChanged += (sender, e) =>
            {
                zoneListView.FilterZones(searchbar.Text, Settings.SelectedCompanyLongTime, false);
            };

            searchbar.SearchButtonPressed += (sender, e) =>
            {
                zoneListView.FilterZones(searchbar.Text, Settings.SelectedCompanyLongTime, false);
            };

            // Entries without a ticketCode are ignored before the guard is taken, so they never
            // block later taps.
            zoneListView.ItemTapped += (object sender, ItemTappedEventArgs e) =>
            {
                if (!lockedClick)
                {
                    AppOffering item = ((ZoneItem)e.Item).AppOffering;

                    // An empty or null ticketCode ends the handler before the guard is set.
                    if (string.IsNullOrEmpty(item.ticketCode))
                    {
                        return;
                    }

                    // Not released on the success paths, because SelectListItem pops the page; the
                    // next instance's constructor clears it.
                    lockedClick = true;

                    if (item == null)
                    {
                        DisplayAlert(Localization.errorTitle, Localization.zoneListViewItemMessage, "OK");
                    }
                    else if (Settings.RememberNoteAndResidentialParking)
                    {
                        SelectListItem(item);
                    }
                    else if (item.companyDivisionDescription.Equals("PMalmö") || item.companyDivisionDescription.Equals("Malmö Gatumark"))
                    {
                        // For the grouped Malmö divisions, an offering whose description contains
                        // "boende" first shows a residential notice; the accept button answers
                        // "don't tell again".
                        if (item.description.Contains("boende"))
                        {
                            // DisplayAlert returns true when the accept button is chosen; the
                            // continuation runs on the UI context, so the page and Settings
                            // updates happen on the UI thread.
                            DisplayAlert(Localization.companyDivisionDescriptionTitle, Localization.locationPermit, Localization.dontTellAgain, "Ok")
                                .ContinueWith(t =>
                                {
                                    // Accepting stores the flag, so later taps take the
                                    // RememberNoteAndResidentialParking branch and skip the
                                    // notice; either way the offering is selected.
                                    if (t.Result)
                                    {
                                        Settings.RememberNoteAndResidentialParking = true;
                                        SelectListItem(item);
                                    }
                                    else
                                    {
                                        SelectListItem(item);
                                    }
                                },
                                TaskScheduler.FromCurrentSynchronizationContext());
                        }
                        else
                        {
                            SelectListItem(item);
                        }
                    }
                    else
                    {
                        SelectListItem(item);
                    }

                    ((ListView)sender).SelectedItem = null;
                }
            };

            // The change-company button is shown only when there was a real choice, matching the
            // picker condition in showCompanyOrZoneList.
            if (companyCodeList != null && companyCodeList.Count > 1)
            {
                stack.Children.Add(selectCompanyButton);
            }

            stack.Children.Add(searchbarStack);
            zoneListStack.Children.Add(zoneListView);
            stack.Children.Add(zoneListStack);
        }

        /// <summary>
        /// Keeps offerings with restriction NONE or WARN, collapses IS_PERMIT offerings into one
        /// synthetic permit per division description, drops all other restrictions, then narrows
        /// the result to the selected company.
        /// </summary>
        public List<AppOffering> filterCompany(List<AppOffering> ticketOfferings)
        {
            List<AppOffering> offerings = new List<AppOffering>();

            // Restriction values are compared with Equals, so only the three listed values are
            // handled; anything else is left out.
            foreach (AppOffering ticketOffering in ticketOfferings)
            {
                if (ticketOffering.restriction.Equals(Restriction.NONE) || ticketOffering.restriction.Equals(Restriction.WARN))
                {
                    offerings.Add(ticketOffering);
                }
                else if (ticketOffering.restriction.Equals(Restriction.IS_PERMIT))
                {
                    // The first permit seen for a description wins; later permits for the same
                    // description are ignored, so their prices are never used.
                    if (!uniqueCompanyCodesForPermits.ContainsKey(ticketOffering.companyDivisionDescription))
                    {
                        uniqueCompanyCodesForPermits.Add(ticketOffering.companyDivisionDescription, ticketOffering);
                    }
                }
            }

            // Each stored permit becomes a new offering with ticketCode "Tillstånd", which
            // SelectListItem later recognises to skip the time selector; it copies the price and
            // both division fields from the stored permit.
            foreach (AppOffering offering in uniqueCompanyCodesForPermits.Values)
            {
                // The synthetic offering is created afresh each call, while the dictionary itself
                // persists.
                AppOffering permit = new AppOffering("Tillstånd", "Boendeparkeringstillstånd", offering.priceInCents);
                permit.companyDivisionDescription = offering.companyDivisionDescription;
                permit.companyDivisionCode = offering.companyDivisionCode;
                offerings.Add(permit);
            }

            // Company names here are the ones produced in getTicketOfferings: folded city names or
            // raw descriptions.
            var companyName = Settings.SelectedCompanyLongTime;

            // City groups are matched by division code and concatenated in a fixed code order; for
            // Malmö, offerings with code MMO come first, then PM, MKB, MKBK and MKBS.
            if (companyName.Equals("Malmö"))
            {
                var mmoList = offerings.Where(y => y.companyDivisionCode.Equals("MMO")).ToList();
                var pmList = offerings.Where(y => y.companyDivisionCode.Equals("PM")).ToList();
                var mkbList = offerings.Where(y => y.companyDivisionCode.Equals("MKB")).ToList();
                var mkbkList = offerings.Where(y => y.companyDivisionCode.Equals("MKBK")).ToList();
                var mkbsList = offerings.Where(y => y.companyDivisionCode.Equals("MKBS")).ToList();
                mmoList.AddRange(pmList);
                mmoList.AddRange(mkbList);
                mmoList.AddRange(mkbkList);
                mmoList.AddRange(mkbsList);

                return mmoList;
            }
            else if (companyName.Equals("Linköping"))
            {
                // Linköping, Huddinge and Lund are built from offerings like the other cities, so
                // restriction filtering and the synthetic permit entries apply to them too.
                List<AppOffering> linstaList = offerings.Where(y => y.companyDivisionCode.Equals("LINSTA")).ToList();
                var linList = offerings.Where(y => y.companyDivisionCode.Equals("LIN")).ToList();
                var dukList = offerings.Where(y => y.companyDivisionCode.Equals("DUK")).ToList();
                linstaList.AddRange(linList);
                linstaList.AddRange(dukList);

                return linstaList;
            }
            else if (companyName.Equals("Kalmar"))
            {
                var kalList = offerings.Where(y => y.companyDivisionCode.Equals("KAL")).ToList();
                var kalBoList = offerings.Where(y => y.companyDivisionCode.Equals("KALBO")).ToList();
                kalList.AddRange(kalBoList);
                return kalList;
            }
            else if (companyName.Equals("Huddinge"))
            {
                List<AppOffering> hugList = offerings.Where(y => y.companyDivisionCode.Equals("HUG")).ToList();
                var hukList = offerings.Where(y => y.companyDivisionCode.Equals("HUK")).ToList();
                var husList = offerings.Where(y => y.companyDivisionCode.Equals("HUS")).ToList();
                hugList.AddRange(hukList);
                hugList.AddRange(husList);

                return hugList;
            }
            else if (companyName.Equals("Lund"))
            {
                var lunList = offerings.Where(y => y.companyDivisionCode.Equals("LKP")).ToList();
                return lunList;
            }
            else if (!(companyName.Equals("Alla") || companyName.Equals(string.Empty)))
            {
                // Any other named company keeps only offerings whose description equals the name
                // exactly, including synthetic permits.
                return offerings.Where(y => y.companyDivisionDescription.Equals(companyName)).ToList();
            }

            // Reached for "Alla" or an empty selection: every kept offering plus every synthetic
            // permit.
            return offerings;
        }

        /// <summary>
        /// Passes the offering to the booking page, sets its buttons and counters, then closes this
        /// page.
        /// </summary>
        private void SelectListItem(AppOffering item)
        {
            longTimeCreateParkingView.SetSelectedAppOffering(item);

            // Permit entries have no duration, so the time selector is hidden and the create
            // button gets the permit text.
            if (item.ticketCode.Equals("Tillstånd"))
            {
                longTimeCreateParkingView.createParkingButton.Text = Localization.regPermitMessageLongTime;
                longTimeCreateParkingView.selectZoneButton.Text = item.ticketCode;
                longTimeCreateParkingView.timerSelectorStack.IsVisible = false;
                longTimeCreateParkingView.timerSelectorStack.ForceLayout();

                goBack();
            }
            else
            {
                // Regular tickets get the normal create text, a "code, description" zone label and
                // freshly built counters.
                longTimeCreateParkingView.createParkingButton.Text = Localization.createParkingButton;
                longTimeCreateParkingView.selectZoneButton.Text = item.ticketCode + ", " + item.description;
                SetupTimeSelector(item);

                goBack();
            }
        }

        /// <summary>
        /// async void, so callers continue without waiting for the pop to finish.
        /// </summary>
        private async void goBack()
        {
            await Navigation.PopAsync();
        }


        /// <summary>
        /// Clears the company choice and removes every zone-list piece that is present, so
        /// showCompanyOrZoneList rebuilds the picker from scratch.
        /// </summary>
        private void ShowSelectCompanyList(object sender, EventArgs e)
        {
            // With the selection empty, showCompanyOrZoneList shows the picker whenever there is
            // more than one company.
            Settings.SelectedCompanyLongTime = string.Empty;
            if (stack.Children.Contains(selectCompanyButton))
            {
                stack.Children.Remove(selectCompanyButton);
            }
            if (stack.Children.Contains(searchbarStack))
            {
                stack.Children.Remove(searchbarStack);
            }
            if (stack.Children.Contains(zoneListStack))
            {
                stack.Children.Remove(zoneListStack);
            }
            if (zoneListStack.Children.Contains(zoneListView))
            {
                zoneListStack.Children.Remove(zoneListView);
            }
            if (stack.Children.Contains(mapButtonStack))
            {
                stack.Children.Remove(mapButtonStack);
            }

            // The Contains checks make this safe to run whatever parts are currently attached.
            showCompanyOrZoneList();
        }

        /// <summary>
        /// Converts degrees to radians; 180 degrees gives π.
        /// </summary>
        private static double DegreesToRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }

        /// <summary>
        /// Great-circle distance by the spherical law of cosines, in the unit of the circumference
        /// constant below.
        /// </summary>
        public static double CalculateDistance(Position location1, Position location2)
        {
            // A circumference of 40000 gives a radius of about 6366.2; setUpComponents labels the
            // result in km.
            var radius = 40000 / (2 * Math.PI);
            var distance = 0d;
            var latitude1Rad = DegreesToRadians(location1.Latitude);
            var longitude1Rad = DegreesToRadians(location1.Longitude);
            var latitude2Rad = DegreesToRadians(location2.Latitude);
            var longitude2Rad = DegreesToRadians(location2.Longitude);
            // Wraps the longitude gap to at most π, so 179° and −179° give 2°, not 358°.
            var longitudeDifference = Math.Abs(longitude1Rad - longitude2Rad);
            if (longitudeDifference > Math.PI)
            {
                longitudeDifference = 2 * Math.PI - longitudeDifference;
            }
            // Example: points 1° apart in latitude on the same meridian give an angle of π/180 ≈
            // 0.01745 rad, so distance ≈ 6366.2 × 0.01745 ≈ 111.1.
            var angleCalculation = Math.Acos(Math.Sin(latitude2Rad) * Math.Sin(latitude1Rad) + Math.Cos(latitude2Rad) * Math.Cos(latitude1Rad) * Math.Cos(longitudeDifference));
            distance = radius * angleCalculation;

            return distance;
        }

        /// <summary>
        /// Takes the guard and leaves it set, so further taps on this page are ignored while the
        /// pop runs.
        /// </summary>
        private async void OnBackButtonClicked(object sender, EventArgs e)
        {
            if (!lockedClick)
            {
                lockedClick = true;
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Shows the spinner in place of the empty header button while a request is in flight.
        /// </summary>
        private void activateActivityIndicator()
        {
            activityIndicator.IsRunning = true;
            activityIndicator.IsVisible = true;
            emptyButton.IsVisible = false;
        }

        private void stopActivityIndicator()
        {
            activityIndicator.IsRunning = false;
            activityIndicator.IsVisible = false;
            emptyButton.IsVisible = true;
        }


        /// <summary>
        /// Checks location permission, asking for it if not granted, then pushes a map of all
        /// offerings.
        /// </summary>
        private async void OpenMapView(object sender, EventArgs e)
        {
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);

                // When not granted, the rationale alert (if the platform asks for one) is awaited
                // before the permission request.
                if (status != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location))
                    {
                        await DisplayAlert(Localization.usePositioning, Localization.posiblePositioning, "OK");
                    }

                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                    status = results[Permission.Location];
                }

                // Granted and any definite non-granted status both open the map; only Unknown
                // leaves the page as is.
                if (status == PermissionStatus.Granted)
                {
                    if (!lockedClick)
                    {
                        lockedClick = true;

                        mapZoneView = new MapZoneView(ticketOfferingsList, gpsPoint, null, null, null);

                        await Navigation.PushAsync(mapZoneView);

                        lockedClick = false;
                    }
                }
                else if (status != PermissionStatus.Unknown)
                {
                    // The map still opens without permission, using the stored position.
                    if (!lockedClick)
                    {
                        lockedClick = true;

                        mapZoneView = new MapZoneView(ticketOfferingsList, gpsPoint, null, null, null);

                        await Navigation.PushAsync(mapZoneView);

                        lockedClick = false;
                    }
                }
            }
            catch (Exception)
            {
                // On any exception the map is still pushed; navigationPushAsync is not awaited
                // here, so the guard is released before the push completes.
                if (!lockedClick)
                {
                    lockedClick = true;

                    mapZoneView = new MapZoneView(ticketOfferingsList, gpsPoint, null, null, null);
                    navigationPushAsync();

                    lockedClick = false;
                }
            }
        }

        /// <summary>
        /// Fire-and-forget push of the map page built by the caller.
        /// </summary>
        private async void navigationPushAsync()
        {
            await Navigation.PushAsync(mapZoneView);
        }

        /// <summary>
        /// Builds one counter row per allowed unit (day, weeks, thirty days) into the booking page,
        /// plus a price line, and tracks the total chosen minutes in totalAddedMinutes.
        /// </summary>
        private void SetupTimeSelector(AppOffering item)
        {
            // Counters start at 0, so the shared total must start at 0 too; the rows built below
            // rely on it.
            longTimeCreateParkingView.totalAddedMinutes = 0;
            long DAY_MINUTES = 1440;
            long WEEK_MINUTES = 10080;
            long THIRTY_DAY_MINUTES = 43200;
            string DAY = "DAY";
            string WEEKS = "WEEKS";
            string THIRTY_DAYS = "THIRTY_DAYS";

            // The offering's validity picks the units: 1440 allows days (and weeks if the maximum
            // reaches 10080), 10080 allows weeks (and thirty days if the maximum reaches 43200),
            // and 43200 allows thirty days; any other value produces no rows.
            long validityTimeInMinutes = item.validityTimeInMinutes;
            // Default maximum is 1440 × 60 = 86400 minutes when the offering gives none.
            long maximumTimeMinutes = DAY_MINUTES * 60;

            // A non-zero maxSessionMinutes always wins; otherwise the grouped Malmö divisions get
            // 14 × 24 × 60 = 20160 minutes.
            if (item.maxSessionMinutes != 0)
            {
                maximumTimeMinutes = item.maxSessionMinutes;

            }
            else if (item.companyDivisionDescription.Equals("PMalmö") || item.companyDivisionDescription.Equals("Malmö Gatumark"))
            {
                maximumTimeMinutes = 14 * 24 * 60;
            }

            var timeUnits = new List<string>();

            // Example: validity 1440 with the default 86400 maximum gives a day row and a weeks
            // row.
            if (validityTimeInMinutes == DAY_MINUTES)
            {
                timeUnits.Add(DAY);
                if (maximumTimeMinutes >= WEEK_MINUTES)
                {
                    timeUnits.Add(WEEKS);
                }
            }
            else if (validityTimeInMinutes == WEEK_MINUTES)
            {
                timeUnits.Add(WEEKS);
                if (maximumTimeMinutes >= THIRTY_DAY_MINUTES)
                {
                    timeUnits.Add(THIRTY_DAYS);
                }
            }
            else if (validityTimeInMinutes == THIRTY_DAY_MINUTES)
            {
                timeUnits.Add(THIRTY_DAYS);
            }

            // Clears rows from any earlier selection before adding the new border, rows and price.
            longTimeCreateParkingView.timerSelectorStack.Children.Clear();

            BoxView borderView = new BoxView()
            {
                Color = Color.Background.ToFormsColor(),
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 10, 0, 0)
            };

            BoxView lowerBorderView = new BoxView()
            {
                Color = Color.Background.ToFormsColor(),
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };

            longTimeCreateParkingView.timerSelectorStack.Children.Add(borderView);

            // Each row has its own label and buttons, but all rows share totalAddedMinutes and the
            // same maximum.
            foreach (string timeUnit in timeUnits)
            {
                String timeUnitText = "";
                var unitTime = 0L;
                if (timeUnit.Equals(DAY))
                {
                    timeUnitText = Localization.DaysLabel;
                    unitTime = DAY_MINUTES;
                }
                else if (timeUnit.Equals(WEEKS))
                {
                    timeUnitText = Localization.Weeks;
                    unitTime = WEEK_MINUTES;
                }
                else if (timeUnit.Equals(THIRTY_DAYS))
                {
                    timeUnitText = Localization.labelDays;
                    unitTime = THIRTY_DAY_MINUTES;
                }
                var unitLabel = new FixedSizeLabel(18)
                {
                    Text = timeUnitText,
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.Black.ToFormsColor()
                };
                // The label text holds the row's count; the plus and minus handlers parse it back
                // to an int.
                var selectedUnitsLabel = new FixedSizeLabel(18)
                {
                    Text = "0",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.Black.ToFormsColor(),
                    WidthRequest = 10
                };
                var plusButton = new FontAwesomeButton(FontAwesomeButton.Icon.Plus)
                {
                    FontSize = 18,
                    BackgroundColor = Color.White.ToFormsColor(),
                    TextColor = Color.Black.ToFormsColor(),
                    HeightRequest = 50,
                    WidthRequest = 50,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
                // Disabled at first because every count starts at 0.
                var minusButton = new FontAwesomeButton(FontAwesomeButton.Icon.Minus)
                {
                    FontSize = 18,
                    BackgroundColor = Color.White.ToFormsColor(),
                    TextColor = Color.Black.ToFormsColor(),
                    HeightRequest = 50,
                    WidthRequest = 50,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    IsEnabled = false
                };

                // A press counts only if the new total stays within the maximum and the row stays
                // within its cap: 7 days, 4 weeks or 2 thirty-day periods.
                plusButton.Clicked += (a, b) => {
                    var amount = int.Parse(selectedUnitsLabel.Text);
                    amount++;
                    // Example with a 20160 maximum: two week presses reach 20160; a third, or any
                    // day press, fails this check and changes nothing.
                    if ((longTimeCreateParkingView.totalAddedMinutes + unitTime) <= maximumTimeMinutes)
                    {
                        // The caps apply per row, not to the total.
                        if ((timeUnit.Equals(DAY) && (amount <= 7)) || (timeUnit.Equals(WEEKS) && amount <= 4) || (timeUnit.Equals(THIRTY_DAYS) && amount <= 2))
                        {
                            longTimeCreateParkingView.totalAddedMinutes += unitTime;
                            selectedUnitsLabel.Text = amount.ToString();
                            minusButton.IsEnabled = true;

                            // Disables this row's plus when one more unit would exceed the maximum
                            // or the row has reached its cap; other rows' plus buttons stay
                            // enabled and are held back by the check above.
                            if (longTimeCreateParkingView.totalAddedMinutes + unitTime > maximumTimeMinutes)
                            {
                                plusButton.IsEnabled = false;
                            }
                            else if ((timeUnit.Equals(DAY) && (amount == 7)) || (timeUnit.Equals(WEEKS) && amount == 4) || (timeUnit.Equals(THIRTY_DAYS) && amount == 2))
                            {
                                plusButton.IsEnabled = false;
                            }
                        }
                    }
                };

                // Re-enables this row's plus on every press, since removing a unit always makes
                // room for one more.
                minusButton.Clicked += (a, b) => {
                    plusButton.IsEnabled = true;
                    var amount = int.Parse(selectedUnitsLabel.Text);
                    // A count of 0 is left alone, so the total never goes below what the other
                    // rows hold.
                    if (amount > 0)
                    {
                        amount--;
                        longTimeCreateParkingView.totalAddedMinutes -= unitTime;
                        selectedUnitsLabel.Text = amount.ToString();
                        if (amount == 0)
                        {
                            minusButton.IsEnabled = false;
                        }
                    }
                };

                // Row layout: unit label, minus, count, plus.
                var selectTimeButtonStack = new StackLayout {
                    Orientation = StackOrientation.Horizontal
                };
                selectTimeButtonStack.Children.Add(unitLabel);
                selectTimeButtonStack.Children.Add(minusButton);
                selectTimeButtonStack.Children.Add(selectedUnitsLabel);
                selectTimeButtonStack.Children.Add(plusButton);
                longTimeCreateParkingView.timerSelectorStack.Children.Add(selectTimeButtonStack);
            }

            // The lower border closes the counter section before the price lines.
            longTimeCreateParkingView.timerSelectorStack.Children.Add(lowerBorderView);

            var priceLabel = new FixedSizeLabel(18)
            {
                Text = Localization.priceInformation,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black.ToFormsColor()
            };

            // Falls back to the "no price" text when there is neither a description nor both a
            // validity and a price.
            String priceText = Localization.noPriceInfoAvailable;

            // A non-empty priceDescription always wins over a computed price.
            if (item.priceDescription != null && !item.priceDescription.Equals(String.Empty))
            {
                priceText = item.priceDescription;
            }
            else if (item.validityTimeInMinutes != 0 && item.priceInCents != 0)
            {

                // Converts cents to a two-decimal amount; 12500 gives "125.00", followed by the
                // per-hour, per-day, per-week or thirty-day suffix, and with any other validity no
                // suffixed price is shown and the fallback text stays.
                var price = item.priceInCents / 100.0f;
                String priceString = price.ToString("0.00");

                if (item.validityTimeInMinutes == 60)
                {
                    priceText = priceString + Localization.perHour;
                }
                else if (item.validityTimeInMinutes == DAY_MINUTES)
                {
                    priceText = priceString + Localization.perDay;
                }
                else if (item.validityTimeInMinutes == WEEK_MINUTES)
                {
                    priceText = priceString + Localization.perWeek;
                }
                else if (item.validityTimeInMinutes == THIRTY_DAY_MINUTES)
                {
                    priceText = priceString + Localization.forDays;
                }
            }

            var priceValue = new FixedSizeLabel(18)
            {
                Text = priceText,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black.ToFormsColor()
            };

            longTimeCreateParkingView.timerSelectorStack.Children.Add(priceLabel);
            longTimeCreateParkingView.timerSelectorStack.Children.Add(priceValue);

            // Makes the section visible again, since a permit selection hides it, and forces a
            // layout so the new rows appear.
            longTimeCreateParkingView.timerSelectorStack.IsVisible = true;
            longTimeCreateParkingView.timerSelectorStack.ForceLayout();
        }
    }
}
