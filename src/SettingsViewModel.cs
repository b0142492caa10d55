/*
 * View model for the settings page, where each setter raises a change notification so that bound
 * switches, labels and the log-out button update. The reminder minutes are not kept in a field
 * here but are read from and written to the shared stored settings.
 */
using System;
using Plugin.Settings;
using Xamarin.Forms;
using DorneNor.Shared.Standard;

namespace DorneNor.Shared
{
    public class SettingsViewModel : BaseViewModel
    {
        string loggingText = "";
        bool isToggled;
        bool isReminderToggled;
        bool isRegistrationToggled;
        bool isLogOutBtnVisible;

        public double SelectedMinutes
        {
            // Values below 1 are raised to 1 and saved back, so a stored 0 becomes 1 and is then
            // returned.
            get { Settings.ParkingReminderMinutes = Settings.ParkingReminderMinutes < 1 ? 1 : Settings.ParkingReminderMinutes;
                return Settings.ParkingReminderMinutes; }
            set {
                Settings.ParkingReminderMinutes = value;
                // Notifies SliderValue rather than this property, since the displayed text is
                // derived from the minutes.
                OnPropertyChanged("SliderValue"); }
        }

        public string LabelText => Localization.VisaNotificationLabel;

        public string ImageCode => FontAwesomeButton.Icon.Gear;

        /// <summary>
        /// Assigned by the settings page, which points it at closing the page.
        /// </summary>
        public Command ActionButtonSelectedCommand { get; set; }

        /// <summary>
        /// The "0" format rounds to whole minutes, so 12.6 shows as 13 before the localized suffix.
        /// </summary>
        public string SliderValue { get => String.Format("{0:0} {1}", SelectedMinutes, Localization.beforeParkingExpires); }

        public bool IsToggled
        {
            get { return isToggled; }
            set { isToggled = value;
                OnPropertyChanged("IsToggled");
            }
        }
        public bool ShouldShowParkingStartSwitch
        {
            // True only on Android; on every other platform the switch is hidden.
            get => Device.RuntimePlatform.Equals(Device.Android) ? true : false;
        }
        public bool IsReminderToggled
        {
            get { return isReminderToggled; }
            set
            {
                isReminderToggled = value;
                OnPropertyChanged("IsReminderToggled");
            }
        }

        public bool IsRegistrationToggled
        {
            get { return isRegistrationToggled; }
            set
            {
                isRegistrationToggled = value;
                OnPropertyChanged("IsRegistrationToggled");
            }
        }

        public bool IsLogOutBtnVisible
        {
            get { return isLogOutBtnVisible; }
            set
            {
                isLogOutBtnVisible = value;
                OnPropertyChanged("IsLogOutBtnVisible");
            }
        }

        public string LoggingText
        {
            get { return loggingText; }
            set
            {
                loggingText = value;
                OnPropertyChanged("LoggingText");
            }
        }

    }

}
