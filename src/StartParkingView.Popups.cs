/*
 * Drives the parking start screen: it decomposes the stored auto-stop minutes into day, hour and
 * minute pickers and writes the user's choice back to Settings. It then refreshes the screen's
 * slider, end time and price. Popups for payment setup, invoice suggestion, company accounts and
 * purchase notes are pushed through the popup navigation stack. The payment popup holds the shared
 * lockButtons flag until it is dismissed. A running timer label is rebuilt from the stored session
 * start on each tick. Menu handlers share lockMenuButtons so that only one settings, payment,
 * history or log-out action can run at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Settings;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Localization = DorneNor.Shared.Standard.Localization;
using Plugin.LocalNotifications;
using Xamarin.Forms.Platform.Android;
using DorneNor.Shared.Helpers;
using DorneNor.Shared.Standard;

namespace DorneNor.Shared
{
    public partial class StartParkingView : SideBarPage
    {
        static bool startButtonPressed = false;
        public static bool changeStopTimeMode = false;
        /// <summary>
        /// Read from Settings once, when the type is first initialised; later changes to the
        /// setting are not picked up here unless the field is reassigned.
        /// </summary>
        public static bool shouldStartTimer = Settings.shouldStartTimer;
        public static bool showServiceFeeAmount = false;

        /// <summary>
        /// Pushes the payment setup popup with the given password, which the popup shows next to
        /// the stored Msisdn.
        /// </summary>
        async void ShowSelectPaymentPopup(string password)
        {
            var page = new SelectPaymentPopup(password);
            await Navigation.PushPopupAsync(page, true);
        }
        /// <summary>
        /// The popup sets lockButtons when it is built and clears it on every way it can close:
        /// either button or a background tap. The back button is swallowed, so those are the only
        /// exits.
        /// </summary>
        public class SelectPaymentPopup : PopupPage
        {
            public SelectPaymentPopup(string password)
            {

                StackLayout stackLayout = new StackLayout()
                {
                    Margin = 20,
                    Padding = 10,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.White.ToFormsColor()
                };

                FixedSizeLabel selectPaymentLabel = new FixedSizeLabel(18) { TextColor = Color.Black.ToFormsColor(), Text = Localization.selectPaymentInfoLabel + "\n" + Localization.selectPaymentInfoLabelExtend };
                FontAwesomeIcon cardIcon = new FontAwesomeIcon(FontAwesomeIcon.Icon.CreditCard) { FontSize = 50, TextColor = Color.Black.ToFormsColor(), HorizontalOptions = LayoutOptions.Center };
                FixedSizeLabel label = new FixedSizeLabel(18) { TextColor = Color.Black.ToFormsColor(), Text = Localization.myZalreroLabel + Settings.Msisdn + Localization.andPassword + password };
                ButtonAppCompat addCardButton = new ButtonAppCompat(14) { TextColor = Color.White.ToFormsColor(), BackgroundColor = Color.DarkGrayButton.ToFormsColor(), Text = Localization.addCard, HeightRequest = 40, WidthRequest = 240, CornerRadius = 20 };

                ButtonAppCompat invoiceButton = new ButtonAppCompat(14)
                { TextColor = Color.White.ToFormsColor(), BackgroundColor = Color.DarkGrayButton.ToFormsColor(), Text = Localization.selectInvoice, HeightRequest = 40, WidthRequest = 240, CornerRadius = 20 };

                // Records an analytics event, releases the lock and closes the popup, then opens
                // the account web page in the device browser so the user can add a card.
                addCardButton.Clicked += (s, e) =>
                {
                    GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.RegisterPopUpAction, "Register popup my zalrero button pressed");
                    lockButtons = false;
                    PopupNavigation.Instance.PopAsync(true);
                    Device.OpenUri(new Uri("https://my.account.example/"));
                };

                // Choosing invoice only records the event, releases the lock and closes the popup;
                // nothing else is set from here.
                invoiceButton.Clicked += (s, e) =>
                {
                    GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.RegisterPopUpAction, "Register popup invoice button pressed");
                    lockButtons = false;
                    PopupNavigation.Instance.PopAsync(true);
                };

                ScrollView scrollView = new ScrollView { HorizontalOptions = LayoutOptions.Center };
                StackLayout stackLayout2 = new StackLayout { HorizontalOptions = LayoutOptions.Center, Padding = new Thickness(10, 0, 10, 0) };

                stackLayout2.Children.Add(selectPaymentLabel);
                stackLayout2.Children.Add(invoiceButton);
                stackLayout2.Children.Add(cardIcon);
                stackLayout2.Children.Add(label);
                stackLayout2.Children.Add(addCardButton);
                scrollView.Content = stackLayout2;


                stackLayout.Children.Add(scrollView);
                Content = stackLayout;

                // Set last, after both handlers are attached, so the lock is held for as long as
                // the popup is shown.
                lockButtons = true;
            }

            protected override void OnAppearing()
            {
                base.OnAppearing();
            }

            protected override void OnDisappearing()
            {
                base.OnDisappearing();
            }

            /// <summary>
            /// Returning true consumes the hardware back press, so lockButtons cannot be left set
            /// by leaving through back.
            /// </summary>
            protected override bool OnBackButtonPressed()
            {
                //Prevent going back from PopupPage
                return true;
            }

            protected override bool OnBackgroundClicked()
            {
                // A background tap also closes the popup, so the lock is released here before the
                // base handling runs.
                lockButtons = false;
                return base.OnBackgroundClicked();
            }
        }

        /// <summary>
        /// Passes this view to the popup so that the popup can call back into the screen once an
        /// account is picked.
        /// </summary>
        async void ShowSelectCompanyAccountPopup(List<CompanyAccount> companyAccounts)
        {
            var page = new SelectCompanyAccountPopupPage(companyAccounts, this);
            await Navigation.PushPopupAsync(page, true);
        }
        /// <summary>
        /// Lets the user choose when the session stops by itself, with whole days, hours and
        /// minutes capped by Settings.ZoneMaxMinutes. On OK it saves the total and refreshes the
        /// owning StartParkingView.
        /// </summary>
        public class AutoStopPopupPage : PopupPage
        {
            private StartParkingView startParkingView;
            /// <summary>
            /// Static, so every new popup replaces the pickers that an earlier one created;
            /// maxDaySelected and minimumMinutesSetup always act on the most recently built set.
            /// </summary>
            private static Picker daysPicker, hoursPicker, minutesPicker;

            /// <summary>
            /// Current choice in units; each equals the selected index of its picker, so list item
            /// i stands for i units.
            /// </summary>
            private long days, hours, minutes;

            private List<string> daysList;

            private List<int> values = new List<int>();

            public AutoStopPopupPage(StartParkingView startParkingView)
            {
                this.startParkingView = startParkingView;
                GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.AutoStopParkingPopup, "Auto stop parking button pressed");

                var daysOptions = AutoStopSliderValues.autoStopDaysDictionary().Values.ToList();
                // The day list is cut to as many entries as the zone maximum allows. One extra
                // entry built from that count is then appended, so the last index equals the full
                // number of days.
                var numberOfDays = AutoStopSliderValues.daysForMaxReserve(Settings.ZoneMaxMinutes);

                daysList = daysOptions.GetRange(0, Convert.ToInt32(numberOfDays));

                var lastDay = daysList.Count + " dagar";
                daysList.Add(lastDay);

                var hoursOptions = AutoStopSliderValues.autoStopHoursDictionary().Values.ToList();
                var numberOfHours = AutoStopSliderValues.hoursForMaxReserve(Settings.ZoneMaxMinutes);

                var listHours = hoursOptions.GetRange(0, Convert.ToInt32(numberOfHours));

                var minutesOptions = AutoStopSliderValues.autoStopMinutesDictionary().Values.ToList();

                var selectedMinutes = Settings.ZoneSelectedMinutes;


                // Clamps the stored choice to the zone maximum before splitting it, so the
                // preselected indices never exceed what the lists hold.
                if (selectedMinutes > Settings.ZoneMaxMinutes)
                {
                    selectedMinutes = Settings.ZoneMaxMinutes;
                }

                // Splits the minutes into one, two or three parts; the count tells the switch
                // below which pickers to preselect. For 1530 minutes as a whole number, integer
                // division gives 1 day, 25 minus 24 = 1 hour and 1530 minus 1500 = 30 minutes.
                if (selectedMinutes > 59)
                {
                    if (selectedMinutes > 1439)
                    {
                        var dayPart = selectedMinutes / 24 / 60;
                        var hourPart = selectedMinutes / 60 - dayPart * 24;
                        var minutePart = selectedMinutes - (hourPart * 60 + dayPart * 24 * 60);

                        values.Add(Convert.ToInt32(dayPart));
                        values.Add(Convert.ToInt32(hourPart));
                        values.Add(Convert.ToInt32(minutePart));
                    }
                    else
                    {
                        // Under a day only hours and minutes are produced: 90 minutes gives 1 hour
                        // and 30 minutes.
                        var hourPart = selectedMinutes / 60;
                        var minutePart = (selectedMinutes - hourPart * 60);

                        values.Add(Convert.ToInt32(hourPart));
                        values.Add(Convert.ToInt32(minutePart));
                    }
                }
                else
                {
                    // Under an hour the single value is the minute index.
                    values.Add(Convert.ToInt32(selectedMinutes));
                }

                StackLayout stackLayout = new StackLayout()
                {
                    Margin = 20,
                    Padding = 10,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.White.ToFormsColor()
                };

                FixedSizeLabel autoStopHourLabel = new FixedSizeLabel(18) { TextColor = Color.Black.ToFormsColor(), FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center, Text = Localization.AutomaticStopTime };
                FixedSizeLabel autoStopLabelInfo = new FixedSizeLabel(18) { TextColor = Color.Black.ToFormsColor(), HorizontalOptions = LayoutOptions.Center, Text = Localization.SelectParkingSessionBeforeAutomaticallyStopped + "\n" + Localization.SelectTime };

                // Sized from the device screen width, with 20 subtracted for the surrounding
                // margin; each picker then takes a quarter of the width.
                StackLayout pickerLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 5,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = Plugin.XamJam.Screen.CrossScreen.Current.Size.Width - 20
                };

                daysPicker = new Picker { Title = Localization.DaysCapital, BackgroundColor = Color.White.ToFormsColor() };

                daysPicker.ItemsSource = daysList;
                daysPicker.IsEnabled = true;

                hoursPicker = new Picker { Title = Localization.Hours, BackgroundColor = Color.White.ToFormsColor() };
                hoursPicker.ItemsSource = listHours;
                hoursPicker.IsEnabled = true;

                minutesPicker = new Picker { Title = Localization.Minutes, BackgroundColor = Color.White.ToFormsColor() };
                minutesPicker.ItemsSource = minutesOptions;
                minutesPicker.IsEnabled = true;

                daysPicker.WidthRequest = Plugin.XamJam.Screen.CrossScreen.Current.Size.Width / 4;
                hoursPicker.WidthRequest = Plugin.XamJam.Screen.CrossScreen.Current.Size.Width / 4;
                minutesPicker.WidthRequest = Plugin.XamJam.Screen.CrossScreen.Current.Size.Width / 4;


                // When the saved choice already equals the zone maximum, hours and minutes are
                // locked so the total cannot be raised past it.
                if (Settings.ZoneSelectedMinutes == Settings.ZoneMaxMinutes)
                {
                    hoursPicker.IsEnabled = false;
                    minutesPicker.IsEnabled = false;
                }

                // The split values double as picker indices. Parts that are not produced keep
                // their field at 0 and leave their picker unselected.
                switch (values.Count)
                {
                    case 1:
                        minutesPicker.SelectedIndex = values[0];
                        minutes = values[0];
                        break;
                    case 2:
                        hoursPicker.SelectedIndex = values[0];
                        hours = values[0];

                        minutesPicker.SelectedIndex = values[1];
                        minutes = values[1];
                        break;
                    case 3:
                        daysPicker.SelectedIndex = values[0];
                        days = values[0];

                        hoursPicker.SelectedIndex = values[1];
                        hours = values[1];

                        minutesPicker.SelectedIndex = values[2];
                        minutes = values[2];
                        break;
                }


                // Each change stores the new index as a unit count and reapplies the 30-minute
                // floor. A change of day also locks or unlocks hours and minutes through
                // maxDaySelected.
                daysPicker.SelectedIndexChanged += (sender, args) =>
                {
                    days = daysPicker.SelectedIndex;
                    minimumMinutesSetup();
                    maxDaySelected(days);
                };

                hoursPicker.SelectedIndexChanged += (sender, args) =>
                {
                    hours = hoursPicker.SelectedIndex;

                    minimumMinutesSetup();
                };

                minutesPicker.SelectedIndexChanged += (sender, args) =>
                {
                    minutes = minutesPicker.SelectedIndex;
                    minimumMinutesSetup();


                };


                pickerLayout.Children.Add(daysPicker);
                pickerLayout.Children.Add(hoursPicker);
                pickerLayout.Children.Add(minutesPicker);

                ButtonAppCompat okButton = new ButtonAppCompat(16) { TextColor = Color.White.ToFormsColor(), BackgroundColor = Color.DarkGrayButton.ToFormsColor(), HorizontalOptions = LayoutOptions.FillAndExpand, Text = "OK", HeightRequest = 40, CornerRadius = 20, Margin = new Thickness(0, 10, 0, 10) };

                // Converts the three parts to minutes and saves them, clamped to the zone maximum.
                // 2 days, 3 hours and 15 minutes gives 2880 + 180 + 15 = 3075.
                okButton.Clicked += async (s, e) =>
                {
                    long minutesToSet = 0;
                    minutesToSet += days * 24 * 60;
                    minutesToSet += hours * 60;
                    minutesToSet += minutes;

                    Settings.ZoneSelectedMinutes = minutesToSet;

                    if (minutesToSet > Settings.ZoneMaxMinutes)
                    {
                        Settings.ZoneSelectedMinutes = Settings.ZoneMaxMinutes;
                    }

                    // The flag is set before the slider value changes, so the slider's own change
                    // handling can tell the value came from this popup.
                    Settings.comesFromPicker = true;
                    // The slider, label, end time and price are refreshed from the new setting in
                    // that order before the popup closes. The label and analytics text use the
                    // clamped total.
                    startParkingView.autoStopParkingSlider.Value = startParkingView.getValueForAutoStopSlider();
                    StartParkingView.reserveTimeInfo.Text = AutoStopSliderValues.getFormatedTextFromPickerMinutes(Settings.ZoneSelectedMinutes);
                    StartParkingView.SetEstimatedEndTime(true);
                    StartParkingView.SetEstimatedPriceAsync(true);
                    minutesToSet = 0;

                    GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.AutoStopParkingValue, "Auto stop parking value: " + AutoStopSliderValues.getFormatedTextFromPickerMinutes(Settings.ZoneSelectedMinutes));
                    PopupNavigation.Instance.PopAsync(true);
                };


                StackLayout stackLayout2 = new StackLayout
                {
                    Padding = 5,
                    Spacing = 10
                };

                ScrollView scrollView = new ScrollView { HorizontalOptions = LayoutOptions.Center };

                stackLayout2.Children.Add(autoStopHourLabel);
                stackLayout2.Children.Add(autoStopLabelInfo);
                stackLayout2.Children.Add(pickerLayout);

                // With no positive zone maximum, the info text is replaced by a single message
                // about reserve cost time.
                if (Settings.ZoneMaxMinutes <= 0)
                {
                    autoStopLabelInfo.Text = "\n" + Localization.SelectParkTimeReserveCostTime;
                }

                stackLayout2.Children.Add(okButton);
                scrollView.Content = stackLayout2;

                stackLayout.Children.Add(scrollView);
                Content = stackLayout;


            }

            /// <summary>
            /// The last day entry is the appended maximum. Choosing it resets hours and minutes to
            /// index 0 and disables them, so the total equals whole days only; any other day
            /// re-enables both.
            /// </summary>
            public void maxDaySelected(long day)
            {
                if (day == daysList.Count - 1)
                {
                    hoursPicker.SelectedIndex = 0;
                    hoursPicker.IsEnabled = false;

                    minutesPicker.SelectedIndex = 0;
                    minutesPicker.IsEnabled = false;
                }
                else
                {
                    hoursPicker.IsEnabled = true;
                    minutesPicker.IsEnabled = true;
                }
            }

            /// <summary>
            /// Enforces a floor of 30 minutes only when days and hours are both zero. Selecting 0
            /// days, 0 hours and 10 minutes moves the minute field and picker to 30.
            /// </summary>
            public void minimumMinutesSetup()
            {
                if (days <= 0 && hours <= 0)
                {
                    int minimumMinute = 30;

                    if (minutes < minimumMinute)
                    {
                        minutes = minimumMinute;
                        minutesPicker.SelectedIndex = minimumMinute;
                    }
                }
            }

            protected override void OnAppearing()
            {
                base.OnAppearing();
            }

            protected override void OnDisappearing()
            {
                base.OnDisappearing();
            }

            /// <summary>
            /// Back is consumed so the popup closes only through OK or a background tap.
            /// </summary>
            protected override bool OnBackButtonPressed()
            {
                //Prevent going back from PopupPage
                return true;
            }

            protected override bool OnBackgroundClicked()
            {
                return base.OnBackgroundClicked();
            }
        }
        /// <summary>
        /// Passes this view along so the note page can return to the screen after the company
        /// account purchase note is entered.
        /// </summary>
        public async void ShowNoteOnPurchasePopup(CompanyAccount companyAccount)
        {
            var page = new AddNoteOnPurchasePage(companyAccount, this);
            await Navigation.PushPopupAsync(page, true);
        }
        /// <summary>
        /// The popup is pushed first and its events are wired afterwards. Confirm and close only
        /// pop it, while the payment choice pops it and then runs the normal payment menu flow,
        /// including its lock check.
        /// </summary>
        public async void SuggestInvoicePaymentMethod()
        {
            var popUpModel = new PaymentPopUpViewModel();
            await Navigation.PushPopupAsync(new PaymentPopUpView(popUpModel));

            popUpModel.OnConfirmClick += (s, c) =>
            {
                PopupNavigation.Instance.PopAsync();
            };

            popUpModel.OnCloseClick += (s, c) =>
            {
                PopupNavigation.Instance.PopAsync();
            };

            popUpModel.OnGoToPaymentClick += (s, c) =>
            {
                PopupNavigation.Instance.PopAsync();
                OnPaymentClicked(null, null);
            };
        }
        /// <summary>
        /// The three alerts below share one pattern: a localized title and message with a single OK
        /// button, awaited but with no follow-up.
        /// </summary>
        async void showPersonalNumberError()
        {
            await DisplayAlert(Localization.personNumberTitle, Localization.personNumberMessage, "OK");
        }
        async void showCheckBoxError()
        {
            await DisplayAlert(Localization.CheckBoxErrorTitle, Localization.CheckBoxErrorMessage, "OK");
        }
        async void showCompanySelectionError()
        {
            await DisplayAlert(Localization.NoPaymentSourceSelected, Localization.youMustSelectCompanyAccount, "OK");
        }
        /// <summary>
        /// Builds the ticket used for personal number registration. It copies the shown zone label
        /// into Settings and marks the ticket as a non-session order whose order code is the
        /// personal number.
        /// </summary>
        public void createRegisterPersonalNumberData(string personalNumber)
        {
            Settings.ZoneText = cityAndStreetLabel.Text;
            ticketData = new TicketData();
            ticketData.session = AppTicketRequest.Session.NO;
            ticketData.orderCode = personalNumber;
            ticketData.companyCode = RequestSender.COMPANY_CODE;
        }
        /// <summary>
        /// Milliseconds since the Unix epoch, computed in UTC, so the result does not depend on the
        /// device time zone.
        /// </summary>
        private long ToUnixTime(DateTime now)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return (long)(now.ToUniversalTime() - epoch.ToUniversalTime()).TotalMilliseconds;
        }
        /// <summary>
        /// Measures from a 1970 date with no kind against the local time, so the result is shifted
        /// from ToUnixTime by the local UTC offset.
        /// </summary>
        public double MillisecondsTimeStamp(DateTime date)
        {
            DateTime epoch = new DateTime(1970, 1, 1);
            DateTime localDate = date.ToLocalTime();
            TimeSpan ts = new TimeSpan(localDate.Ticks - epoch.Ticks);
            return ts.TotalMilliseconds;
        }
        /// <summary>
        /// Called once per tick while app.timerRunning is set. The elapsed time is the current time
        /// since 1970 minus the stored start and offset, in milliseconds.
        /// </summary>
        private void UpdateTimer()
        {
            if (app.timerRunning)
            {
                var now = DateTime.Now.Subtract(new DateTime(1970, 1, 1));
                var millisecondsParked = (long)now.TotalMilliseconds - Settings.SessionStartedTime - Settings.OffsetMilliseconds;
                
                // An automatic stop ends the session handling for this tick before the label is
                // touched.
                if (checkIfParkingHasAutoStopped(millisecondsParked))
                {
                    parkingStoppedAuto();
                    return;
                }

                // The count is normally advanced by one per tick and re-read from the clock only
                // when it is a multiple of 10, so drift is corrected every ten ticks.
                if (secondsParked % 10 == 0)
                {
                    secondsParked = (int)millisecondsParked / 1000;
                }

                // TimeSpan text is hh:mm:ss below one day (8 characters) and d.hh:mm:ss from one
                // day on. 90000 seconds prints 1.01:00:00, which is why the length switches at
                // 86400.
                var timerText = formatTimer(secondsParked);
                if (secondsParked >= 86400)
                {
                    timerLabel.Text = timerText.Substring(0, 10);
                }
                else
                {
                    timerLabel.Text = timerText.Substring(0, 8);
                }
                secondsParked++;
            }
        }

        /// <summary>
        /// Whole seconds give a TimeSpan with no fractional part, so the string has no trailing
        /// fraction for the caller to cut.
        /// </summary>
        private string formatTimer(int seconds)
        {
            TimeSpan timeFromSeconds = TimeSpan.FromSeconds(seconds);
            return timeFromSeconds.ToString();
        }

        /// <summary>
        /// Example: 180 degrees gives pi and 90 gives pi / 2.
        /// </summary>
        private static double DegreesToRadians(double degrees)
        {
            return degrees * System.Math.PI / 180.0;
        }

        private void CheckIfUserIsLoggedIn()
        {
            if (string.IsNullOrEmpty(Settings.UserId))
            {
                btnLogOut.IsVisible = false;
            }
            else
            {
                btnLogOut.IsVisible = false;
            }
        }
        /// <summary>
        /// lockMenuButtons blocks a second menu action while the confirm dialog is open. It is
        /// released whether the user answers yes or no.
        /// </summary>
        async void OnLogOut(object sender, EventArgs e)
        {
            if (!lockMenuButtons)
            {
                lockMenuButtons = true;

                bool result;
                result = await DisplayAlert(Localization.LogOut, Localization.AreYouSureToLogOut, Localization.yes, Localization.no);

                if (result == true)
                {
                    // The cache is cleared before the main page is replaced with the register
                    // view, so that view starts without the old user's data.
                    app.removeAllCache();
                    app.MainPage = new RegisterView(app);
                    CheckIfUserIsLoggedIn();
                }

                lockMenuButtons = false;
            }
        }
        /// <summary>
        /// The outer catch covers a failing profile refresh and the inner one covers building or
        /// showing the settings screen. Each path stops the activity indicator and releases the
        /// menu lock, so a failure never leaves the menu blocked.
        /// </summary>
        async void OnSettingsClicked(object sender, EventArgs e)
        {
            if (!lockMenuButtons)
            {
                lockMenuButtons = true;

                try
                {
                    activateActivityIndicator();
                    await CheckUserName();

                    try
                    {
                        // The side panel is closed and the indicator stopped before the modal
                        // push, so the settings screen opens over a settled page.
                        var settingsView = app.getSettingsScreen();
                        await CloseLeftPanel();
                        stopActivityIndicator();
                        await Navigation.PushModalAsync(settingsView);
                        lockMenuButtons = false;
                    }
                    catch (Exception error)
                    {
                        await DisplayAlert(Localization.errorTitle, error.Message, "OK");
                        stopActivityIndicator();
                        lockMenuButtons = false;
                    }
                }
                catch (Exception error)
                {
                    await DisplayAlert(Localization.errorTitle, error.Message, "OK");
                    stopActivityIndicator();
                    lockMenuButtons = false;
                }
            }
        }
        /// <summary>
        /// Same lock, profile refresh and two-level error handling as settings. Here the payment
        /// screen is built asynchronously, and the refreshed customerHasValidPaymentMethod is
        /// stored before it opens.
        /// </summary>
        async void OnPaymentClicked(object sender, EventArgs e)
        {
            if (!lockMenuButtons)
            {
                lockMenuButtons = true;

                try
                {
                    activateActivityIndicator();
                    await CheckUserName();

                    try
                    {
                        var paymentView = await app.getPaymentScreen();
                        await CloseLeftPanel();
                        stopActivityIndicator();
                        await Navigation.PushModalAsync(paymentView);
                        lockMenuButtons = false;
                    }
                    catch (Exception error)
                    {
                        await DisplayAlert(Localization.errorTitle, error.Message, "OK");
                        stopActivityIndicator();
                        lockMenuButtons = false;
                    }
                }
                catch (Exception error)
                {
                    await DisplayAlert(Localization.errorTitle, error.Message, "OK");
                    stopActivityIndicator();
                    lockMenuButtons = false;
                }
            }
        }
        /// <summary>
        /// Unlike settings and payment, history skips the profile refresh and needs only one level
        /// of error handling.
        /// </summary>
        async void OnHistoryClicked(object sender, EventArgs e)
        {
            if (!lockMenuButtons)
            {
                lockMenuButtons = true;

                try
                {
                    activateActivityIndicator();
                    var historyView = await app.getHistoryScreen();
                    await CloseLeftPanel();
                    stopActivityIndicator();
                    await Navigation.PushModalAsync(historyView);
                    lockMenuButtons = false;
                }
                catch (Exception error)
                {
                    await DisplayAlert(Localization.errorTitle, error.Message, "OK");
                    stopActivityIndicator();
                    lockMenuButtons = false;
                }
            }
        }
        /// <summary>
        /// Loads the stored list of last picked items and hands it to Save together with the new
        /// pair of ticket and division codes.
        /// </summary>
        private async static Task AddOrReplaceFavouriteItem(string ticketCode, string companyDivisionCode)
        {
            var lastPickedItem = new LastPickedItem(ticketCode, companyDivisionCode);
            List<LastPickedItem> favItems = await LastPickedItem.Get();
            await LastPickedItem.Save(favItems, lastPickedItem);
        }
        /// <summary>
        /// Runs only for a logged-in user. A null profile or user leaves the stored payment flag
        /// and user name unchanged, and an exception skips stopActivityIndicator here, leaving the
        /// callers' catch blocks to stop it.
        /// </summary>
        private async Task CheckUserName()
        {
            if (!string.IsNullOrEmpty(Settings.UserId))
            {
                activateActivityIndicator();
                FullProfile profile = await new RestServiceBase().GetFullProfile();

                if (profile != null)
                {
                    if (profile.User != null)
                    {
                        Settings.customerHasValidPaymentMethod = profile.User.customerHasValidPaymentMethod;
                        Settings.UserName = profile.User.UserName;
                    }
                }

                stopActivityIndicator();
            }
        }
        /// <summary>
        /// Adapts the tap to the button handler, which takes a sender and event arguments; both are
        /// passed as null.
        /// </summary>
        private void OnRegNbrTapped()
        {
            OnRegNbrButtonClicked(null, null);
        }
        /// <summary>
        /// Forwards a tap on the zone area to the same action as the zone button.
        /// </summary>
        private void OnZoneTapped()
        {
            zoneButtonClicked();
        }
    }
}
