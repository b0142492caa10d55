/*
 * Starts the Xamarin.Forms app and sends the user either to registration or to the tabbed main UI.
 * The constructor chooses the first page from stored Settings, then switches layout direction for
 * Arabic, registers REST services with DependencyService and names the Akavache cache. The
 * settings, history, payment and FAQ screens are built on first request and kept in fields until
 * removeAllCache drops them and wipes the stored user. App links and tab switches both run through
 * a fresh BottomBarPage. A missing user id triggers checkForUserId, which either stores the id or
 * falls back to RegisterView.
 */
using System;
using System.Threading.Tasks;
using System.Reactive.Linq;

using Xamarin.Forms;
using Akavache;

using DorneNor.Shared.Standard;
using Rg.Plugins.Popup.Services;
using System.Linq;
using System.Globalization;

namespace DorneNor.Shared
{
    public class App : Application
    {
        public Timer timer = null;
        public bool timerRunning = false;
        /// <summary>
        /// These values are compared against Device.RuntimePlatform to pick platform-specific
        /// behaviour.
        /// </summary>
        public const string ANDROID = "Android";
        public const string IOS = "iOS";
        public const string WINPHONE = "WinPhone";

        public static INavigation Navigation { get; private set; }

        /// <summary>
        /// Only CheckIfShouldImplementAndroidWhiteScreenWorkaround sets this, only to true, and
        /// nothing here clears it. It is static so any page can read it without holding a reference
        /// to App.
        /// </summary>
        public static bool shouldImplementAndroidWhiteScreenWorkaround { get; set; } = false;

        /// <summary>
        /// The order matters. Startup must run first because CheckIfArabicLanguage dereferences
        /// MainPage, which Startup assigns in both of its branches.
        /// </summary>
        public App()
        {
            Startup();

            CheckIfArabicLanguage();

            Register();

            // Sets the application name that Akavache uses for its caches, such as the UserAccount
            // cache that removeAllCache invalidates.
            Akavache.Registrations.Start("AkavacheZalrero");
        }

        /// <summary>
        /// Each getter below fills its field on the first call and returns the same instance after
        /// that. removeAllCache nulls the settings, payment and history screens so they are
        /// rebuilt, but the FAQ view is kept.
        /// </summary>
        private HistoryScreen historyView;
        private PaymentInfoScreen paymentView;
        private SettingsScreen settingsView;
        private FaqWebView faqWebView;
        private StartParkingView startParkingView;

        /// <summary>
        /// MainPage must already be set because it is dereferenced. Only the page assigned at that
        /// moment gets the right-to-left direction here.
        /// </summary>
        public void CheckIfArabicLanguage()
        {
            if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "ar")
            {
                MainPage.FlowDirection = FlowDirection.RightToLeft;
            }
        }

        public SettingsScreen getSettingsScreen()
        {
            if (settingsView != null)
            {
                return settingsView;
            }

            settingsView = new SettingsScreen(this);
            return settingsView;
        }

        /// <summary>
        /// On the first call, the view model's Init is awaited before the screen is constructed, so
        /// the screen is never handed out before Init completes. Later calls return the cached
        /// screen without running Init again.
        /// </summary>
        public async Task<HistoryScreen> getHistoryScreen()
        {
            if (historyView != null)
            {
                return historyView;
            }

            HistoryViewModel vm = new HistoryViewModel();
            await vm.Init();
            historyView = new HistoryScreen(vm);
            return historyView;
        }



        /// <summary>
        /// Follows the same pattern as getHistoryScreen: Init on a new PaymentInfoViewModel is
        /// awaited once, and the screen is reused until removeAllCache clears it.
        /// </summary>
        public async Task<PaymentInfoScreen> getPaymentScreen()
        {
            if (paymentView != null)
            {
                return paymentView;
            }

            PaymentInfoViewModel vm = new PaymentInfoViewModel();
            await vm.Init();
            paymentView = new PaymentInfoScreen(vm);
            return paymentView;
        }

        public FaqWebView getFaqWebView()
        {
            if (faqWebView != null)
            {
                return faqWebView;
            }

            faqWebView = new FaqWebView(this);
            return faqWebView;
        }

        /// <summary>
        /// Reaches the root page of the first tab. MainPage must be a BottomBarPage or the cast
        /// throws. The method returns null when that root is not a StartParkingView, because of the
        /// as-cast.
        /// </summary>
        public StartParkingView getStartView()
        {
            StartParkingView startView = (((BottomBarPage)MainPage).Children[0] as NavigationPage).RootPage as StartParkingView;
            return startView;
        }

        /// <summary>
        /// Chooses the first screen. Unregistered users get RegisterView, and registered users get
        /// the tabbed BottomBarPage with the tab-change handler that SetMainPage adds.
        /// </summary>
        void Startup()
        {
            if (Settings.RegisterStatus == false)
            {
                MainPage = new RegisterView(this);
            }
            else
            {
                //NOTE: This is for when the user does an update and restores from backup, here is when the user is missing the needed value for firstTimeRegisterFunctionality
                if (Settings.firstTimeRegisterFunctionality || string.IsNullOrEmpty(Settings.UserId))
                {
                    // This is a fire-and-forget async call. It clears
                    // firstTimeRegisterFunctionality first, so afterwards this branch runs only
                    // while UserId stays empty. If the lookup fails, it later replaces the tabs
                    // assigned below with RegisterView.
                    checkForUserId();
                }

                MainPage = new BottomBarPage(this);
                SetMainPage();
            }
        }

        /// <summary>
        /// Flags Android devices whose main display reports exactly 1080 by 2400 or 1080 by 2316.
        /// Width is checked first, so a reading in landscape, such as 2400 by 1080, does not match.
        /// </summary>
        public void CheckIfShouldImplementAndroidWhiteScreenWorkaround()
        {
            if (Device.RuntimePlatform.Equals(App.ANDROID))
            {
                var mainDisplayInfo = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;

                var width = mainDisplayInfo.Width;
                var height = mainDisplayInfo.Height;
                if ((width == 1080 && height == 2400) || (width == 1080 && height == 2316))
                {
                    shouldImplementAndroidWhiteScreenWorkaround = true;
                }
            }
        }

        /// <summary>
        /// Each call subscribes one more CurrentPageChanged handler to the current BottomBarPage.
        /// The callers here always pair it with a newly created page, so each page has a single
        /// handler.
        /// </summary>
        public void SetMainPage()
        {
            if (!(MainPage is BottomBarPage))
            {
                MainPage = new BottomBarPage(this);
            }

            ((BottomBarPage)MainPage).CurrentPageChanged += (object sender, EventArgs e) =>
            {
                try
                {
                    // Runs after every tab switch. If the selected tab's navigation stack contains
                    // a MenuPage anywhere, one page is popped without awaiting. It also retries
                    // the user id lookup while UserId is empty.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var currentpage = ((BottomBarPage)sender).CurrentPage;

                        var nav = currentpage.Navigation;

                        var stack = nav.NavigationStack;

                        var firstOrDefault = stack.FirstOrDefault(x => x is MenuPage);
                        if (firstOrDefault != null)
                        {
                            nav.PopAsync();
                        }

                        //Inte kul att behöva göra detta här men nest är man
                        if (String.IsNullOrEmpty(Settings.UserId))
                        {
                            checkForUserId();
                        }
                    });
                }
                catch (Exception)
                {
                }
            };
        }

        /// <summary>
        /// Selects tab i on the main thread after a 10 ms delay and swallows any exception from the
        /// switch. The guard skips indexes past the end: with three tabs, i = 2 passes (3 &gt;= 3)
        /// and i = 3 is ignored.
        /// </summary>
        public void ChangePage(int i)
        {
            if (MainPage != null && MainPage is BottomBarPage
            && ((BottomBarPage)MainPage).Children != null
            && ((BottomBarPage)MainPage).Children.Count > 0
            && ((BottomBarPage)MainPage).Children.Count >= i + 1
            && (((BottomBarPage)MainPage).Children[i] != null))
            {
                var id = ((BottomBarPage)MainPage).Children[i].Id;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        await Task.Delay(10);
                        ((BottomBarPage)MainPage).CurrentPage = ((BottomBarPage)MainPage).Children[i];
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }

        /// <summary>
        /// Logs the user out locally. It drops the cached screens and resets the stored identity
        /// and payment flags, so Startup would show RegisterView next time. It then invalidates
        /// Akavache's UserAccount cache. Because it is async void, callers cannot wait for the
        /// invalidation to finish.
        /// </summary>
        public async void removeAllCache()
        {
            settingsView = null;
            paymentView = null;
            historyView = null;

            Settings.ConfirmationCode = String.Empty;
            Settings.UserId = String.Empty;
            Settings.UserName = String.Empty;
            Settings.Msisdn = String.Empty;
            Settings.customerHasValidPaymentMethod = false;
            Settings.RegisterStatus = false;
            Settings.LastUsedPhoneNumber = String.Empty;
            Settings.hasPersonnummer = false;
            Settings.isConfirmDevicePresented = false;

            await Akavache.BlobCache.UserAccount.InvalidateAll();
        }

        /// <summary>
        /// Moves the page swap onto the main thread, so callers on other threads can use it.
        /// </summary>
        public void GoToRegister()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                MainPage = new RegisterView(this);
            });
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        /// <summary>
        /// Registers these service types so that DependencyService.Get can resolve them later.
        /// </summary>
        private void Register()
        {
            DependencyService.Register<PaymentCardRestService>();
            DependencyService.Register<HistoryService>();
            DependencyService.Register<LongTermService>();
            DependencyService.Register<ChargingService>();
        }

        protected override void OnSleep()
        {
            base.OnSleep();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Handles deep links. Without a registration or user id, the link is dropped and Startup
        /// shows the first screen again. Otherwise the tabs are rebuilt and popups cleared, and
        /// only links whose host contains the expected domain are read further.
        /// </summary>
        protected override async void OnAppLinkRequestReceived(Uri uri)
        {

            base.OnAppLinkRequestReceived(uri);

            if (Settings.RegisterStatus == false || String.IsNullOrEmpty(Settings.UserId))
            {
                Startup();
            }
            else
            {
                GoToLandingInTabbedPage();

                if (uri.Host.Contains("zalrero.se"))
                {
                    // Waits two seconds after rebuilding the tabs, before reading the link or
                    // selecting any tab.
                    await Task.Delay(2000);

                    var product = "";
                    var zoneId = "";
                    var qrRef = "";
                    var outletId = "";
                    var companyDivisionCode = "";
                    var providerCode = "";
                    // Takes the text after the last '?' in the query and splits it into key=value
                    // pairs. Unknown keys are ignored, and keys that are missing leave empty
                    // strings. Example: '?screen=charge&zoneid=12&outletId=7&ref=abc' gives
                    // product 'charge', zoneId '12', outletId '7' and qrRef 'abc'.
                    foreach (var item in uri.Query.Substring(uri.Query.LastIndexOf("?", StringComparison.Ordinal) + 1).Split('&'))
                    {
                        var keyValue = item.Split('=');
                        switch (keyValue[0])
                        {
                            case "screen":
                                product = keyValue[1];
                                break;
                            case "zoneid":
                                zoneId = keyValue[1];
                                break;
                            case "ref":
                                qrRef = keyValue[1];
                                break;
                            case "outletId":
                                outletId = keyValue[1];
                                break;
                            case "companyDivisionCode":
                                companyDivisionCode = keyValue[1];
                                break;
                            case "providerCode":
                                providerCode = keyValue[1];
                                break;
                        }
                    }

                    // 'start' opens the first tab and passes the QR reference and zone to
                    // StartParkingView. 'charge' stores zone, outlet and provider in Settings,
                    // then opens the third tab's ElectricView with the reference. Any other
                    // product value selects no tab.
                    if (product == "start")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {

                            ((BottomBarPage)MainPage).CurrentPage = ((BottomBarPage)MainPage).Children[0];

                            if (((((BottomBarPage)MainPage).CurrentPage as NavigationPage).RootPage) is StartParkingView)
                            {
                                (((((BottomBarPage)MainPage).CurrentPage as NavigationPage).RootPage) as StartParkingView).LinkingWithCache(qrRef, zoneId);
                            }
                        });
                    }
                    else if (product == "charge")
                    {

                        Settings.EZone = zoneId;
                        Settings.EChargerId = outletId;
                        Settings.EProvider = providerCode;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ((BottomBarPage)MainPage).CurrentPage = ((BottomBarPage)MainPage).Children[2];
                            if (((((BottomBarPage)MainPage).CurrentPage as NavigationPage).RootPage) is ElectricView)
                            {
                                (((((BottomBarPage)MainPage).CurrentPage as NavigationPage).RootPage) as ElectricView).LinkingWithCache(qrRef);
                            }
                        });
                    }
                    // Logged for every link with the matching host, whatever the product. The
                    // event name gets '/' plus the reference appended only when a reference is
                    // present, for example '/abc', and the zone id is passed as the second
                    // argument.
                    if (String.IsNullOrEmpty(qrRef))
                    {
                        GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.QRLaunch, zoneId);
                    }
                    else
                    {
                        GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.QRLaunch + "/" + qrRef, zoneId);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the main page with a new tab page, including its handler. It then walks the
        /// popup stack by index and calls RemovePageAsync with animation, without awaiting the
        /// calls.
        /// </summary>
        private void GoToLandingInTabbedPage()
        {
            MainPage = new BottomBarPage(this);
            SetMainPage();
            for (var i = 0; i < PopupNavigation.Instance.PopupStack.Count; i++)
            {
                PopupNavigation.Instance.RemovePageAsync(PopupNavigation.Instance.PopupStack[i], true);
            }
        }

        /// <summary>
        /// Asks the server for a user id using an AppRequest with no fields set. On an OK status
        /// the id is stored in Settings.UserId; any other status switches to RegisterView on the
        /// main thread. The first-time flag is cleared before the request, so a failed call is not
        /// retried through that flag.
        /// </summary>
        public async void checkForUserId()
        {
            Settings.firstTimeRegisterFunctionality = false;
            //if nu användare finns skapa en och lägg in den i Settings, spara ner anviändare med post id (uur appen), om inte registeringsview
            AppRequest request = new AppRequest();
            AppUserIdResponse response = await new RestServiceBase().getUserId(request);

            if (response.status.Equals(UserIdResponseStatus.OK))
            {
                Settings.UserId = response.userId;
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    MainPage = new RegisterView(this);
                });
            }
        }
    }
}
