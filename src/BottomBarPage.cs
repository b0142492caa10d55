/*
 * Builds a tabbed page of three navigation stacks, with the tabs shown at the bottom. The
 * constructor walks the static title array and takes the icon at the same position. It picks each
 * root page by position: 1 gives long-time parking, 2 gives electric, and anything else gives the
 * start-parking view. Each root page receives the shared App object. Bar and tab colors are
 * applied in OnAppearing. The Android settings put the toolbar at the bottom and turn off swipe
 * paging and smooth scrolling.
 */
using DorneNor.Shared.Standard;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace DorneNor.Shared
{
    public class BottomBarPage : Xamarin.Forms.TabbedPage
    {
        /// <summary>
        /// Static fields, so the colors are converted to Forms colors once, when the type is
        /// initialized, and every instance reuses them.
        /// </summary>
        static Xamarin.Forms.Color barTextColor = Color.Black.ToFormsColor();
        static Xamarin.Forms.Color barBackgroundColor = Color.White.ToFormsColor();
        static Xamarin.Forms.Color selectedTabColor = Color.StartParkingButton.ToFormsColor();
        static Xamarin.Forms.Color unselectedTabColor = Color.Gray.ToFormsColor();


        /// <summary>
        /// The localized titles are read once, at type initialization. The two arrays are paired by
        /// position, so tabIcons must be at least as long as tabTitles, or the icon lookup throws
        /// IndexOutOfRangeException.
        /// </summary>
        static string[] tabTitles = { Localization.tab1Title, Localization.tab2Title, Localization.tabElectric };
        static string[] tabIcons = { "ic_access_time_black_24dp.png", "ic_date_range_black_24dp.png", "ic_tab_electric.png" };

        public bool FixedMode { get; set; }
        public BarThemeTypes BarTheme { get; set; }

        public BottomBarPage(App app)
        {
            On<Xamarin.Forms.PlatformConfiguration.Android>().SetIsSwipePagingEnabled(false);
            On<Xamarin.Forms.PlatformConfiguration.Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);
            On<Xamarin.Forms.PlatformConfiguration.Android>().SetIsSmoothScrollEnabled(false);

            // index counts the loop passes. It selects both the icon and the switch case, so the
            // tab order matches the array order.
            int index = 0;
            foreach (var tabTitle in tabTitles)
            {
                var tabIcon = tabIcons[index];
                FileImageSource iconImageSource =
                                    new FileImageSource
                                    {
                                        // set the File property   
                                        File = tabIcon,

                                    };
                NavigationPage navigationPage = null;
                switch (index)
                {
                    case 1:
                        {
                            LongTimeMainViewModel longTimeMainViewModel = new LongTimeMainViewModel();
                            navigationPage = new NavigationPage(new LongTimeParkingMainScreen(longTimeMainViewModel, app))
                            {
                                IconImageSource = iconImageSource,
                                Title = tabTitle
                            };
                            break;
                        }
                    case 2:
                        {
                            ElectricViewModel electricViewModel = new ElectricViewModel();
                            navigationPage = new NavigationPage(new ElectricView(electricViewModel, app))
                            {
                                IconImageSource = iconImageSource,
                                Title = tabTitle
                            };

                            break;
                        }


                    // Index 0 lands here, so the first tab shows the start-parking view.
                    default:
                        {
                            StartParkingView startParkingView = new StartParkingView(app);
                            navigationPage = new NavigationPage(startParkingView)
                            {
                                IconImageSource = iconImageSource,
                                Title = tabTitle
                            };

                            break;
                        }
                }
                Children.Add(navigationPage);
                index++;
            }
        }

        public enum BarThemeTypes
        {
            Light, //white
            DarkWithAlpha,
            DarkWithoutAlpha
        }

        /// <summary>
        /// Exposes the protected OnCurrentPageChanged so that code outside the class can raise
        /// CurrentPageChanged.
        /// </summary>
        public void RaiseCurrentPageChanged()
        {
            OnCurrentPageChanged();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            BarTextColor = barTextColor;
            BarBackgroundColor = barBackgroundColor;
            SelectedTabColor = selectedTabColor;
            UnselectedTabColor = unselectedTabColor;
        }
    } // class BottomBarPage
} // ns
