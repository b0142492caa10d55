/*
 * Hands page views, events and exceptions to the analytics service. The service is a plain
 * stand-in here: each hit is written to the console (the phone's log), prefixed "analytics:".
 */
using System;

namespace DorneNor.Shared
{
    public static class GoogleAnalyticsServiceConnect
    {
        /// <summary>
        /// Writes one console line per page view; for example, "Start" gives "analytics: page
        /// Start".
        /// </summary>
        public static void TrackAppPage(string pageName)
        {
            Console.WriteLine("analytics: page " + pageName);
        }

        /// <summary>
        /// Category and action are joined by a space: SelectZone with action "open" writes
        /// "analytics: event SelectZone open".
        /// </summary>
        public static void TrackAppEvent(string category, string action)
        {
            Console.WriteLine("analytics: event " + category + " " + action);
        }

        /// <summary>
        /// Exceptions count as fatal unless isFatal is false: "timeout" writes "analytics:
        /// exception fatal timeout", and with false it writes "analytics: exception timeout".
        /// </summary>
        public static void TrackAppException(string message, bool isFatal = true)
        {
            Console.WriteLine("analytics: exception " + (isFatal ? "fatal " : "") + message);
        }
    }

    /// <summary>
    /// The event categories sent with TrackAppEvent. QRLaunch is followed by "/" and the QR
    /// reference.
    /// </summary>
    public static class GoogleAnalyticsEventCategory
    {
        /// <summary>
        /// Each value equals its constant's name. The value, not the name, is what reaches the
        /// console line, so changing a value changes the event text.
        /// </summary>
        public const string AddCarButtonPress = "AddCarButtonPress";
        public const string AddPersonalIdentityNumberPopup = "AddPersonalIdentityNumberPopup";
        public const string AutoStopParkingPopup = "AutoStopParkingPopup";
        public const string AutoStopParkingValue = "AutoStopParkingValue";
        public const string ChangeMapTypeButton = "ChangeMapTypeButton";
        public const string ConfirmDeviceButtonPress = "ConfirmDeviceButtonPress";
        public const string ConfirmDeviceOk = "ConfirmDeviceOk";
        public const string Error = "Error";
        public const string ParkingStoppedAuto = "ParkingStoppedAuto";
        public const string QRLaunch = "QRLaunch";
        public const string RegisterButtonPress = "RegisterButtonPress";
        public const string RegisterOk = "RegisterOk";
        public const string RegisterPopUpAction = "RegisterPopUpAction";
        public const string RemoveCarsButtonAction = "RemoveCarsButtonAction";
        public const string RemoveCarsButtonPress = "RemoveCarsButtonPress";
        public const string SelectZone = "SelectZone";
        public const string SessionCancelled = "SessionCancelled";
        public const string StartParkingButtonPress = "StartParkingButtonPress";
        public const string StartRelatedParkingForElectricChargingPopup = "StartRelatedParkingForElectricChargingPopup";
        /// <summary>
        /// The tracking methods do not check categories against this list; any string passed is
        /// written as given.
        /// </summary>
        public const string StopParkingButtonPress = "StopParkingButtonPress";
        public const string ZoneInfoButtonPress = "ZoneInfoButtonPress";
    }
}
