/*
 * Declares one part of a parking page class: field references to its buttons, labels, sliders and
 * layouts, plus state such as the ticket data, a GPS position, a timer and several counters. Many
 * fields are static, so every instance of the page shares one value, and other classes can reach
 * the public ones through the class name. The only method shown turns a session count into the
 * text for a badge.
 */
using System.Reactive.Linq;
using Akavache;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Settings;
using Plugin.StoreReview;
using Plugin.XamJam.Screen;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Essentials;
using DorneNor.Shared.Helpers;
using Position = Xamarin.Forms.Maps.Position;

namespace DorneNor.Shared
{
    public partial class StartParkingView : SideBarPage
    {
        /// <summary>
        /// Static flags start unlocked, and one value is shared by every page instance and by any
        /// code that reads them through the class name.
        /// </summary>
        public static bool lockButtons = false;
        public static bool lockMenuButtons = false;

        /// <summary>
        /// Private but static, so a button assigned by one instance is the one every other instance
        /// sees.
        /// </summary>
        static ButtonAppCompat startButton;
        ButtonAppCompat ongoingTicketButton;
        public static ButtonAppCompat zoneInfoButton;
        public static ButtonAppCompat autoStopParkingButton;
        public static FixedSizeLabel autoStopParkingTimeLabel;
        public static ButtonAppCompat registrationNbrLabel;
        public static ButtonAppCompat zoneLabel;
        public static string selectedZone;
        public static FixedSizeLabel cityAndStreetLabel;

        ButtonAppCompat btnLogOut;
        StackLayout supportItemsSL;


        ZoneView zoneView;
        ButtonAppCompat menuButton;
        static ButtonAppCompat emptyButton;
        Image zalreroLogo;
        public App app;
        public static IconView helpImage;

        StackLayout menuStack;
        Grid registrationNbrAndZoneGrid;
        StackLayout cityAndStreetStack;
        StackLayout timerStack;
        StackLayout startButtonStack;
        StackLayout ongoingTicketStack;
        StackLayout sliderStack;

        Grid changeStopTimeSliderStack;
        public Slider autoStopParkingSlider;
        public Slider changeStopTimeSliderDisabled;
        public Slider changeStopTimeSlider;
        BoxView disabledSlider;
        Label fixedTimeLabel;
        ButtonAppCompat
        changeStopTimeButton;
        StackLayout changeStopTimeButtonsStack;
        ButtonAppCompat changeStopTimeButtonSave;
        ButtonAppCompat changeStopTimeButtonCancel;
        StackLayout changeStopTimeStack;

        StackLayout mainStack;
        StackLayout mainContainer;
        StackLayout timerTimeStack;
        RelativeLayout baseContainer;
        Label timerLabel;
        Label timerStopTime;
        Label timerChangeStopTime;
        public static Label reserveTimeInfo;
        public static Label reserveChangeStopTimeInfo;
        /// <summary>
        /// Starts at zero for each new page instance; a plain int, so it holds up to about 68 years
        /// of seconds.
        /// </summary>
        int secondsParked = 0;

        public TicketData ticketData;
        public static Position gpsPosition;

        /// <summary>
        /// Per-instance counter that starts at zero.
        /// </summary>
        int numberOfTimesTriedToShowReceipt = 0;

        public static Label priceInfoText;
        public static Label priceInfoChangeStopTimeText;
        public static Label endTimeInfoText;
        public static Label endTimeInfoChangeStopTimeText;
        public static Timer estimatedTimer;
        /// <summary>
        /// Static, so one price value is shared across all page instances.
        /// </summary>
        static double tempPrice;

        AbsoluteLayout ongoingSessionsAbsoluteLayout;
        Grid ongoingSessionsGridLayout;
        Button ongoingSessionsNumberButton;

        public bool shouldCheckForStartedSession;

        ActivityIndicator activityIndicator;

        /// <summary>
        /// Starts false on each new instance.
        /// </summary>
        public bool onAppearingCalled = false;

        /// <summary>
        /// Returns "+" for zero, and also when called with no argument, since zero is the default.
        /// Any other value comes back as its plain decimal text: 3 gives "3" and -2 gives "-2".
        /// </summary>
        string numberOfOngoingSessions(int numberOfSessions = 0)
        {
            if (numberOfSessions == 0)
            {
                return "+";
            }
            return numberOfSessions.ToString();
        }
    }
}
