/*
 * Handles the user's actions on the parking screen: starting and stopping a parking, changing the
 * stop time of an ongoing one, picking a zone or a vehicle, and showing ticket and zone details.
 * Most actions call the server through a new RequestSender, copy the answer into Settings, and
 * then refresh labels from Settings. Two shared flags prevent repeated taps. lockButtons blocks
 * the navigation buttons and the start button while something runs, and startButtonPressed stops a
 * second start or stop from being sent before the first is finished. Change-stop-time mode
 * detaches the start button's handler when it begins. Save and Cancel reattach it.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using XLabs.Forms.Controls;
using DorneNor.Shared;
using DorneNor.Shared.Helpers;
using System.Timers;
using Akavache;
using DorneNor.Shared.Standard;
using Rg.Plugins.Popup.Extensions;

namespace DorneNor.Shared
{
    public partial class StartParkingView : SideBarPage
    {
        /// <summary>
        /// Cancels the pending estimate timer, if there is one, and clears the field, so code that
        /// checks estimatedTimer for null sees that no estimate is running.
        /// </summary>
        public void ClearAndHideEstimatedEndTime()
        {
            if(estimatedTimer != null)
            {
                estimatedTimer.Cancel();
            }
            estimatedTimer = null;
        }

        /// <summary>
        /// Gets a price estimate for the vehicle in the label. When newTicket is true, the result
        /// goes to the main price label and Settings.PreliminaryPrice. When it is false, the result
        /// goes to the change-stop-time label and Settings.PreliminaryPriceTemp. Both paths update
        /// ServiceFeeAmount, showServiceFeeAmount and tempPrice, which later screens read.
        /// </summary>
        public static async Task SetEstimatedPriceAsync(bool newTicket = true)
        {
            string cleanedRegNr = null;
            if (registrationNbrLabel.Text != null) 
            {
                // Uppercases the text and then removes every run of characters that are not
                // letters (including Å, Ä and Ö) or digits. For example, "abc-12 3" becomes
                // "ABC123".
                cleanedRegNr = Regex.Replace(registrationNbrLabel.Text.ToUpper(), "[^A-ZÅÄÖa-zåäö0-9]+", "");
            }

            RequestSender requestSender = new RequestSender();
            AppPriceInfoResponse appPriceInfoResponse = await requestSender.GetAppPriceInfo(null, null, 0, true, cleanedRegNr, newTicket);
            
            if(newTicket)
            {
                priceInfoText.IsVisible = true;
                // A result code of "Fel" only hides the label. The price and fee fields below are
                // still written from the same response.
                if(appPriceInfoResponse.internalResultCode.resultCode == "Fel")
                {
                    priceInfoText.IsVisible = false;
                }
                Settings.PreliminaryPrice = $"{appPriceInfoResponse.price}";
                // Stores the fee in hundredths, so a fee of 4.5 becomes 450. The fee is later
                // divided by 100 again for display.
                Settings.ServiceFeeAmount = Convert.ToInt64(appPriceInfoResponse.serviceFeeAmount * 100); 
                priceInfoText.Text = Localization.EstimatedPrice + $" {appPriceInfoResponse.price} SEK";
                // The flag set here is shared: ongoingTicketButtonClicked and
                // sendChangeParkingTime read it to decide whether to show the fee. The fee text is
                // appended only after Text has just been assigned a fresh value.
                if (appPriceInfoResponse.showServiceFee)
                {
                    showServiceFeeAmount = true;
                    addServiceFeeAmount(priceInfoText);
                }
                else
                {
                    showServiceFeeAmount = false;
                }
            } else
            {
                Settings.PreliminaryPriceTemp = $"{appPriceInfoResponse.price}";
                Settings.ServiceFeeAmount = Convert.ToInt64(appPriceInfoResponse.serviceFeeAmount * 100);
                priceInfoChangeStopTimeText.Text = Localization.EstimatedPrice + $" {appPriceInfoResponse.price} SEK";
                if(appPriceInfoResponse.showServiceFee)
                {
                    showServiceFeeAmount = true;
                    addServiceFeeAmount(priceInfoChangeStopTimeText);
                } 
                else 
                {
                    showServiceFeeAmount = false;
                }
            }
            // The price is kept in tempPrice whichever label was updated.
            tempPrice = appPriceInfoResponse.price;
        }

        /// <summary>
        /// Wraps timerLabel in a centred horizontal stack with five units of padding on the left
        /// and right, so timerLabel must already exist when this runs.
        /// </summary>
        public void setupTimerStacks()
        {
            timerTimeStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = (LayoutOptions.Center),
                Padding = new Thickness(5, 0, 5, 0),
            };
            timerTimeStack.Children.Add(timerLabel);
        }

        /// <summary>
        /// Asks the server for the ongoing sessions of all the user's vehicles. If the answer is
        /// APP_INFO_RESPONSE with at least one session, the screen switches to ongoing-session
        /// mode. Any other answer sets the NoOngoingSessions state and stops the notification. The
        /// activity indicator is shown while this method runs.
        /// </summary>
        public async Task checkIfSessionIsStarted(string registrationNumber = "", bool shouldSendOngoingSessionInfoRequest = true)
        {
            activateActivityIndicator();
            RequestSender requestSender = new RequestSender();
            ListOfOngoingSessionInfoResponse allOngoingSessions = await requestSender.sendOngoingSessionInfoRequestForAllRegNumbers();

            // Both conditions are required. A successful answer with an empty list is treated the
            // same as having no session.
            if (allOngoingSessions.internalResultCode.resultCode.Equals(InternalResultCode.APP_INFO_RESPONSE) && allOngoingSessions.ongoingSessions.Count != 0)
            {
                changeStopTimeButton.IsVisible = true;
                ongoingTicketButton.IsVisible = true;
                // The button text shows how many sessions the server listed.
                ongoingSessionsNumberButton.Text = numberOfOngoingSessions(allOngoingSessions.ongoingSessions.Count);

                hideComponents();
                ClearAndHideEstimatedEndTime();

                // Ongoing session, set Settings
                Settings.SessionStarted = true;
                if (String.IsNullOrEmpty(registrationNumber))
                {
                    // When the caller gives no registration number, the first session in the
                    // server's list is the one loaded into the screen.
                    registrationNumber = allOngoingSessions.ongoingSessions[0].registrationNumber; // Pick the first running session
                }

                if (shouldSendOngoingSessionInfoRequest)
                {
                    // This call is not awaited. It shows its own activity indicator, runs its own
                    // request, and fills Settings when the answer comes back.
                    sendOngoingSessionInfoRequest(false, registrationNumber);
                }

                // The multi-session panel appears if at least one session allows multiple
                // sessions. The loop stops at the first such session.
                foreach(OngoingSessionInfoForAllSessions ongoingSession in allOngoingSessions.ongoingSessions)
                {
                    if (ongoingSession.allowMultipleSessions)
                    {
                        ongoingSessionsAbsoluteLayout.IsVisible = true;
                        break;
                    }
                }
            }
            else
            {
                setScreenState(ScreenState.NoOngoingSessions);
                stopNotification();
            }
            stopActivityIndicator();
        }

        void ongoingSessionsView(object sender, EventArgs e)
        {
            // Passes this page to the new screen.
            Navigation.PushAsync(new OngoingSessionsScreen(this));
        }

        /// <summary>
        /// Fills the ticket popup from the values Settings holds for the current session, then
        /// shows it as a popup over this page.
        /// </summary>
        async void ongoingTicketButtonClicked(object sender, EventArgs e)
        {
            OngoingParkingTicketViewModel ongoingParkingTicketViewModel = new OngoingParkingTicketViewModel();
            long validFrom = Settings.PreliminaryValidFrom;
            DateTime start = Utils.FromUnixTime(validFrom);
            string ticketStartTimeText = Utils.parseDateTimeToENCulture(start);
            ongoingParkingTicketViewModel.ticketStartTime = ticketStartTimeText;

            long validUntil = Settings.PreliminaryValidUntil;
            DateTime stop = Utils.FromUnixTime(validUntil);
            string ticketEndTimeText = Utils.parseDateTimeToENCulture(stop);
            ongoingParkingTicketViewModel.ticketStopTime = ticketEndTimeText;
            
            // Treats both timestamps as milliseconds and splits the difference into days, hours
            // and minutes. For example, 93,780,000 ms is 93,780 s, which is 1,563 min. That gives
            // minutes 3 and 26 hours, so hours 2 and days 1, and the text "1 day 2h 3m". Zero
            // parts are left out, so a duration under a minute gives an empty string.
            long durationMs = validUntil - validFrom;
            long durationSec = (durationMs) / 1000L;
            long durationMin = durationSec / 60;
            long minutes = (durationMin) % 60;
            long durationHr = durationMin / 60;
            long hours = durationHr % 24;
            long durationDay = durationHr / 24;
            string parkingTicketTime = "";
            if (durationDay != 0)
            {
                parkingTicketTime = parkingTicketTime + durationDay.ToString() + " day ";
            }
            if (hours != 0)
            {
                parkingTicketTime = parkingTicketTime + hours.ToString() + "h ";
            }
            if (minutes != 0)
            {
                parkingTicketTime = parkingTicketTime + minutes.ToString() + "m";
            }
            ongoingParkingTicketViewModel.parkingTicketDuration = parkingTicketTime;                                                                                             
            ongoingParkingTicketViewModel.ticketZoneNumber = Settings.Zone + ", " + Settings.ZoneText; 
            // Converts cents to currency with two decimals, so 2550 becomes "25.50 SEK ". The
            // decimal separator follows the current culture.
            ongoingParkingTicketViewModel.parkingPrice = (Settings.PreliminaryPriceInCents / 100F).ToString("0.00") + " SEK ";
            ongoingParkingTicketViewModel.parkingPriceVat = (Settings.PreliminaryTaxInCents / 100F).ToString("0.00") + " SEK ";

            if(showServiceFeeAmount)
            {
                // The fee row is shown only when the last price lookup or change set
                // showServiceFeeAmount. A null value is passed otherwise.
                ongoingParkingTicketViewModel.parkingPriceServiceFee = (Settings.ServiceFeeAmount / 100F).ToString("0.00") + " SEK ";
            } else
            {
                ongoingParkingTicketViewModel.parkingPriceServiceFee = null;
            }
            ongoingParkingTicketViewModel.parkingMerchantName = Settings.PreliminaryMcodeNumber;
            ongoingParkingTicketViewModel.parkingTicketId = Settings.ticketIdSettings; 
            // Only an exact empty string selects the private label. Any other company name is
            // shown as it is.
            ongoingParkingTicketViewModel.parkingTicketCompany = Settings.CompanyAccountName == string.Empty ? Localization.Privat : Settings.CompanyAccountName;
            ongoingParkingTicketViewModel.registrationNumber = Settings.RegistrationNbr;
            ongoingParkingTicketViewModel.zoneCompanyDescription = Settings.ZoneCompanyDescription;
            await Navigation.PushPopupAsync(new OngoingParkingTicketPopup(ongoingParkingTicketViewModel));
        }

        /// <summary>
        /// Chooses the action from the start button's current text. The lock is bypassed when the
        /// button reads "stop", so stopping is still possible while other buttons are locked.
        /// startButtonPressed blocks a second start or stop until startParking or the stop flow
        /// resets it. Any other text is reset to the start label.
        /// </summary>
        void startButtonClicked(object sender, EventArgs e)
        {
            if(lockButtons == false || startButton.Text == Localization.StopParking)
            {
                lockButtons = true;
                if (startButton.Text == Localization.startParking)
                {
                    if (startButtonPressed == false)
                    {
                        startButtonPressed = true;
                        GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.StartParkingButtonPress, "Start parking button pressed");
                        startParking(true);
                    }
                } 
                else if(startButton.Text == Localization.StopParking)
                {
                    if (startButtonPressed == false)
                    {
                        GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.StopParkingButtonPress, "Stop parking button pressed");
                        startButtonPressed = true;
                        stopParking();
                    }
                }
                else
                {
                    startButton.Text = Localization.startParking;
                }
            }
        }

        void zoneButtonClicked()
        {
            goToZoneView();
        }

        private void OnZoneButtonClicked(object sender, EventArgs e)
        {
            goToZoneView();
        }

        /// <summary>
        /// Locks the buttons only while the zone view is being pushed. They are unlocked as soon as
        /// the push finishes, not when the zone view closes.
        /// </summary>
        async void goToZoneView()
        {
            if (lockButtons == false)
            {
                lockButtons = true;
                zoneView = new ZoneView(gpsPosition);
                await Navigation.PushAsync(zoneView);
                lockButtons = false;
            }
        }

        /// <summary>
        /// Opens the car list and, after the push finishes, subscribes to its selection event. The
        /// lock is released at the end of this method, and the handler also releases it when a zone
        /// is already chosen.
        /// </summary>
        async void OnRegNbrButtonClicked(object sender, EventArgs e)
        {
            if (lockButtons == false)
            {
                lockButtons = true;
                var carViewScreen = new CarViewScreen(new CarViewViewModel(true), null);
                await Navigation.PushAsync(carViewScreen);

                carViewScreen.Model.OnCarSelected += (s, c) =>
                {
                    // A null car restores the "..." placeholder, which the rest of the page treats
                    // as "no vehicle chosen".
                    registrationNbrLabel.Text = c != null ? c.regNbr : "...";

                    // With a zone chosen, the street info and zone info button are shown. Without
                    // one, the help arrow image is set in a Swedish or English version, depending
                    // on the UI language.
                    if (zoneLabel.Text != "...")
                    {
                        helpImage.IsVisible = false;
                        cityAndStreetLabel.IsVisible = zoneInfoButton.IsVisible = true;
                        lockButtons = false;
                    } else if (Localization.Culture.TwoLetterISOLanguageName == "sv")
                    {
                        helpImage.Source = new FileImageSource { File = "help_zone_arrow.png" };
                    } else
                    {
                        helpImage.Source = new FileImageSource { File = "help_zon_arrow_eng.png" };
                    }

                    registrationLabelFix();
                    // The colour follows the page state: grey while the zone or the vehicle is
                    // still "...", the start colour while the button reads "start", and the stop
                    // colour otherwise.
                    if (zoneLabel.Text == "..." || registrationNbrLabel.Text == "...")
                        startButton.BackgroundColor = Color.LightGray.ToFormsColor();
                    else if (startButton.Text == Localization.startParking)
                        startButton.BackgroundColor = Color.StartParkingButton.ToFormsColor();
                    else
                        startButton.BackgroundColor = Color.StopParkingButton.ToFormsColor();
                };
                lockButtons = false;
            }
        }

        /// <summary>
        /// Enters change-stop-time mode. It dims the start button, removes its Clicked handler so
        /// taps do nothing, and swaps the normal end-time and price texts for their
        /// change-stop-time versions. Each entry must be matched by exactly one Save or Cancel.
        /// Those reattach the handler, and attaching it twice would make startButtonClicked run
        /// twice per tap.
        /// </summary>
        private void OnChangeStopTimeClicked(object sender, EventArgs e)
        {
            changeStopTimeMode = true;
            changeStopTimeStack.IsVisible = true;
            changeStopTimeButton.IsVisible = false;
            ongoingTicketButton.IsVisible = false;
            startButton.Opacity = 0.3;
            timerStack.IsVisible = true;
            startButton.Clicked -= startButtonClicked;
            endTimeInfoText.IsVisible = false;
            priceInfoText.IsVisible = false;
            timerStopTime.IsVisible = false;
            endTimeInfoChangeStopTimeText.IsVisible = true;
            priceInfoChangeStopTimeText.IsVisible = true;
            reserveChangeStopTimeInfo.IsVisible = true;
            timerChangeStopTime.IsVisible = true;
            setChangeStopTimeValues();
        }

        /// <summary>
        /// Leaves change-stop-time mode first, then sends the new stop time only if it is still in
        /// the future. If it is not, an alert is shown and nothing is sent.
        /// </summary>
        async void OnChangeStopTimeSaveClicked(object sender, EventArgs e)
        {
            changeStopTimeMode = false;
            changeStopTimeStack.IsVisible = false;
            changeStopTimeButton.IsVisible = true;
            ongoingTicketButton.IsVisible = true;
            startButton.Opacity = 1;
            startButton.Clicked += startButtonClicked;
            endTimeInfoText.IsVisible = true;
            priceInfoText.IsVisible = true;
            timerStopTime.IsVisible = true;

            // Builds the proposed end time from the epoch plus PreliminaryValidFrom plus the
            // chosen minutes in milliseconds. For example, 90 minutes adds 5,400,000 ms. The
            // result is compared with UtcNow as a UTC time.
            DateTime priceOutdatedCheck = new DateTime(1970, 1, 1, 0, 0, 0)
                .AddMilliseconds(Settings.PreliminaryValidFrom + Settings.ZoneSelectedMinutesTemp * 60L * 1000L);

            if(DateTime.UtcNow.CompareTo(priceOutdatedCheck) < 0)
            {
                // Updates the session data for the current zone and vehicle, then sends the change
                // request with isRegisterRequest set to false.
                changeParkSessionData(selectedZone, registrationNbrLabel.Text);
                sendChangeParkingTime(false);
            }
            else
            {
                await this.DisplayAlert(Localization.errorTitle, Localization.InvalidChoice, "OK");
            }
        }

        /// <summary>
        /// Leaves change-stop-time mode without sending anything.
        /// </summary>
        private void OnChangeStopTimeCancelClicked(object sender, EventArgs e)
        {
            changeStopTimeMode = false;
            changeStopTimeStack.IsVisible = false;
            changeStopTimeButton.IsVisible = true;
            ongoingTicketButton.IsVisible = true;
            startButton.Opacity = 1;
            startButton.Clicked += startButtonClicked;
            // Resets the temporary minutes to the saved value, so a later Save, which reads
            // ZoneSelectedMinutesTemp, does not pick up the abandoned slider choice.
            Settings.ZoneSelectedMinutesTemp = Settings.ZoneSelectedMinutes;

            endTimeInfoText.IsVisible = true;
            priceInfoText.IsVisible = true;
            timerStopTime.IsVisible = true;
        }

        void OnMenuButtonClicked(object sender, EventArgs e)
        {
            // Checks the login state before the side panel is opened or closed.
            CheckIfUserIsLoggedIn();
            IsShowLeftPanel = !IsShowLeftPanel;
        }

        async void OnZoneInfoButtonClicked(object sender, EventArgs e)
        {
            GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.ZoneInfoButtonPress, "Zone info button pressed");
            string text;
            // Uses the stored description only when it is longer than two characters. Null, empty
            // and very short values fall back to the "no price info" text. The null check must
            // come first so that Length is never read on null.
            if (Settings.ZonePriceDescription != null && Settings.ZonePriceDescription != string.Empty && Settings.ZonePriceDescription.Length > 2)
            {
                text = Settings.ZonePriceDescription;
            } else {
                text = Localization.noPriceInfoAvailable;
            }
            await DisplayAlert(Localization.ZoneInfo, Settings.ZoneCompanyDescription + "\n" + Localization.ZoneNumber + Settings.Zone + "\n" + Localization.Name + Settings.ZoneText + "\n" + Localization.PriceAndRules + text, "OK");
        }

        void OnAutoStopParkingButtonClicked(object sender, EventArgs e)
        {
            showAutoStopParkingPopup();
        }

        /// <summary>
        /// Refreshes the end-time estimate and then the price estimate, using the default newTicket
        /// = true, so the main price label and Settings.PreliminaryPrice are updated.
        /// </summary>
        public async static void UpdateEstimates()
        {
            SetEstimatedEndTime();
            await SetEstimatedPriceAsync();
        }

        /// <summary>
        /// Checks, in order, for a missing vehicle, a missing zone, and missing zone company data.
        /// Each failure resets startButtonPressed and lockButtons and re-enables both labels so the
        /// user can try again. When all checks pass, the start is sent either directly or after the
        /// confirmation popup, depending on Settings.StartParkingConfirmation.
        /// </summary>
        private async void startParking(bool newTicket = true)
        {
            registrationLabelFix();

            if (registrationNbrLabel.Text == "...")
            {
                startButtonPressed = false;
                lockButtons = false;
                registrationNbrLabel.IsEnabled = zoneLabel.IsEnabled = true;
                await DisplayAlert(Localization.noRegistrationNumber, Localization.selectRegNumber, "OK");
            }
            else if (zoneLabel.Text == "...")
            {
                startButtonPressed = false;
                lockButtons = false;
                registrationNbrLabel.IsEnabled = zoneLabel.IsEnabled = true;
                await DisplayAlert(Localization.zoneValid, Localization.selectZone, "OK");
            }
            else
            {
                createStartParkSessionData(selectedZone, registrationNbrLabel.Text);

                // createStartParkSessionData fills ticketData. A null companyCode is reported as
                // zone information that was not downloaded.
                if(ticketData.companyCode == null)
                {
                    startButtonPressed = false;
                    lockButtons = false;
                    registrationNbrLabel.IsEnabled = zoneLabel.IsEnabled = true;
                    await DisplayAlert(Localization.errorTitle, Localization.zoneInformationNotDownloaded, "OK");
                } else
                {
                    try
                    {
                        // A failure to save the zone as a favourite is only logged as an analytics
                        // event and does not stop the parking from starting.
                        await AddOrReplaceFavouriteItem(Settings.Zone, Settings.ZoneCompanyCode);
                    }
                    catch (Exception ex)
                    {
                        GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.Error, "AddOrReplaceFavouriteItem FAIL: " + ex.Message);
                    }

                    if(Settings.StartParkingConfirmation)
                    {
                        // Only the parking texts are set. The model is created with isElectric
                        // false, so its rows come from these four values.
                        StartParkingInfoViewModel startParkingInfoViewModel = new StartParkingInfoViewModel();
                        startParkingInfoViewModel.registrationNumber = registrationNbrLabel.Text;
                        startParkingInfoViewModel.infoForParkingDuration = reserveTimeInfo.Text;
                        startParkingInfoViewModel.PreliminaryPrice = Settings.PreliminaryPrice;
                        startParkingInfoViewModel.infoForParkingZone = Settings.Zone + ", " + Settings.ZoneText;

                        await Navigation.PushPopupAsync(new StartParkingInfoPopup(startParkingInfoViewModel));
                        
                        // On confirm, the labels are locked and the start is sent. If sending
                        // throws, the exception is logged and the server is asked again, with the
                        // stored registration number, whether a session is running.
                        startParkingInfoViewModel.OnConfirmClick += async (s, c) =>
                        {
                            startButtonPressed = true;
                            registrationNbrLabel.IsEnabled = zoneLabel.IsEnabled = false;
                            try
                            {
                                sendStartParking(false, newTicket);
                            }
                            catch (Exception ex)
                            {
                                String message = "sendStartParking exception: " + ex.Message;
                                GoogleAnalyticsServiceConnect.TrackAppException(message);
                                try
                                {
                                    await checkIfSessionIsStarted(Settings.RegistrationNbr, true);
                                }
                                catch (Exception ex2)
                                {
                                    DisplayAlert(Localization.errorTitle, ex2.Message, "OK");
                                }
                            }
                        };

                        // Closing the popup undoes all three guards, so the start button and
                        // labels work again.
                        startParkingInfoViewModel.OnCloseClick += (s, c) =>
                        {
                            lockButtons = false;
                            startButtonPressed = false;
                            registrationNbrLabel.IsEnabled = zoneLabel.IsEnabled = true;
                        };

                    } else
                    {
                        // Without confirmation, this performs the same steps as the popup's
                        // confirm handler.
                        startButtonPressed = true;
                        registrationNbrLabel.IsEnabled = zoneLabel.IsEnabled = false;
                        try
                        {
                            sendStartParking(false, newTicket);
                        }
                        catch (Exception ex)
                        {
                            String message = "sendStartParking exception: " + ex.Message;
                            GoogleAnalyticsServiceConnect.TrackAppException(message);
                            try
                            {
                                await checkIfSessionIsStarted(Settings.RegistrationNbr, true);
                            }
                            catch (Exception ex2)
                            {
                                await DisplayAlert(Localization.errorTitle, ex2.Message, "OK");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The activity indicator and emptyButton are swapped, so only one of them is visible at a
        /// time.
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
        /// Asks the server about the session of one vehicle and updates the page from the answer.
        /// isStopParking selects the stop-specific error messages and the receipt fallback.
        /// startButtonPressed stays true while the request is running, so the start button cannot
        /// send anything.
        /// </summary>
        async void sendOngoingSessionInfoRequest(bool isStopParking, string registrationNbr = "")
        {
            startButtonPressed = true;
            if (String.IsNullOrEmpty(registrationNbr))
            {
                // An empty argument falls back to the stored registration number. The label shows
                // the number before the request is sent.
                registrationNbr = Settings.RegistrationNbr; 
            }
            registrationNbrLabel.Text = registrationNbr;
          
            RequestSender requestSender = new RequestSender();
           
            activateActivityIndicator();
            AppOngoingSessionInfoResponse ongoingSessionInfoResponse = await requestSender.sendOngoingSessionInfoRequest(false, registrationNbr);
            stopActivityIndicator();
            startButtonPressed = false;
            if (ongoingSessionInfoResponse != null)
            {
                // For an ongoing session, the server's values replace the zone, validity, price,
                // tax, ticket id and start time in Settings, and the running timer restarts from
                // them.
                if (ongoingSessionInfoResponse.status.Equals(ResultCode.ONGOING_SESSION))
                {
                    // Ongoing session
                    AppOffering appOffering = ongoingSessionInfoResponse.appOffering;
                    Settings.Zone = appOffering.ticketCode;
                    Settings.ZoneText = appOffering.description;
                    Settings.ZoneCompanyCode = appOffering.companyDivisionCode;

                    // Use server as truth
                    Settings.PreliminaryValidFrom = ongoingSessionInfoResponse.validFrom;
                    Settings.PreliminaryValidUntil = ongoingSessionInfoResponse.validUntil;
                    Settings.PreliminaryPriceInCents = ongoingSessionInfoResponse.priceInCents;
                    Settings.PreliminaryTaxInCents = ongoingSessionInfoResponse.taxInCents;
                    Settings.PreliminaryMcodeNumber = Settings.ticketIdSettings = ongoingSessionInfoResponse.mCodeNumber;

                    Settings.SessionStarted = true;
                    Settings.SessionStartedTime = (long)MillisecondsTimeStamp(Utils.FromUnixTime(ongoingSessionInfoResponse.startDate));
                    Settings.RegistrationNbr = ongoingSessionInfoResponse.registrationNumber;
                    Settings.ZonePriceDescription = ongoingSessionInfoResponse.appOffering.priceDescription;

                    // The parked time is the current time since the epoch, minus the start time
                    // and the stored offset, in milliseconds. For example, a difference of 60,000
                    // ms gives secondsParked = 60.
                    var now = DateTime.Now - new DateTime(1970, 1, 1);
                    long difference = (long)now.TotalMilliseconds - Settings.SessionStartedTime - Settings.OffsetMilliseconds;
                    secondsParked = (int)difference / 1000;

                    startTimer();

                    zoneLabel.Text = Settings.Zone;
                    cityAndStreetLabel.Text = Settings.ZoneText;
                    selectedZone = Settings.Zone;
                    hideComponents();
                    setOngoingSessionValues();
                }
                else if (ongoingSessionInfoResponse.status.Equals(ResultCode.NO_ONGOING_SESSION))
                {
                    //No ongoing session
                    if (isStopParking)
                    {
                        if (ongoingSessionInfoResponse.mCodeNumber != null)
                        {
                            GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.Error, "Stop parking error. No ongoing session found. Show receipt");

                            AppTicketResponse appTicketResponse = new AppTicketResponse();
                            appTicketResponse.mCodeNumber = ongoingSessionInfoResponse.mCodeNumber;
                            appTicketResponse.priceInCents = ongoingSessionInfoResponse.priceInCents;
                            appTicketResponse.taxInCents = ongoingSessionInfoResponse.taxInCents;
                            appTicketResponse.validFrom = ongoingSessionInfoResponse.validFrom;
                            appTicketResponse.validUntil = ongoingSessionInfoResponse.validUntil;
                            appTicketResponse.ticketCode = ongoingSessionInfoResponse.ticketCode;
                            appTicketResponse.ticketDescription = ongoingSessionInfoResponse.ticketDescription;

                            showReceiptPopup(appTicketResponse, null);
                        } else
                        {
                            GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.Error, "Stop parking error. No ongoing session found.");
                            await DisplayAlert(Localization.errorTitle, Localization.errorStoppingParking, "OK");
                        }
                    }
                    showComponents();
                }
                else if (ongoingSessionInfoResponse.status.Equals(ResultCode.MORE_THAN_ONE_ONGOING_SESSION))
                {
                    GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.Error, "More than one ongoing session");
                    await DisplayAlert(Localization.errorTitle, Localization.errorFoundTwoSessions, "OK");
                    showComponents();
                }
                else if (ongoingSessionInfoResponse.status.Equals(ResultCode.ERROR))
                {
                    if (isStopParking)
                    {
                        GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.Error, "Stop parking error. No ongoing session found");
                        await DisplayAlert(Localization.errorTitle, Localization.errorStoppingParking, "OK");
                    } else
                    {
                        await DisplayAlert(Localization.errorTitle, Localization.errorInternetConnection, "OK");
                    }
                } else if (isStopParking)
                {
                    GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.Error, "Stop parking error. No ongoing session found");
                    await DisplayAlert(Localization.errorTitle, Localization.errorStoppingParking, "OK");
                }
            }
            else if (isStopParking)
            {
                GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.Error, "Stop parking error. No ongoing session found");
                await DisplayAlert(Localization.errorTitle, Localization.errorStoppingParking, "OK");
            }
        }

        /// <summary>
        /// Appends the fee to whatever the label already shows. For example, a stored value of 250
        /// adds "2.50 SEK". Calling it twice on the same text would append the fee twice.
        /// </summary>
        static void addServiceFeeAmount(Label priceInfo)
        {
            priceInfo.Text = priceInfo.Text + " (" + Localization.OfWhich + (Settings.ServiceFeeAmount / 100F).ToString("0.00") + " SEK " +
                                       Localization.In + Localization.ServiceFee + ")";
        }

        /// <summary>
        /// Equality is the only test, so any different value, including a smaller one, clears the
        /// cache. The new value is stored before the clear is awaited.
        /// </summary>
        async void shouldClearCache(long zonesUpdatedDate)
        {
            //When the server updates the zones a new timestamp is generated, this is checked and if its a new timestamp then cache is cleared so that the client will fetch new data about the zones
            if(zonesUpdatedDate != Settings.zonesUpdatedValue)
            {
                Settings.zonesUpdatedValue = zonesUpdatedDate;
                await Settings.zonesInformationUpdated.ClearCache<string>();
            }
        }

        /// <summary>
        /// Sends the changed ticket and updates Settings and the labels from the answer. The slider
        /// and buttons are disabled while the request runs and are enabled again whatever the
        /// result. A validUntil of 0 is treated as a rejection. A null answer changes nothing and
        /// shows no message.
        /// </summary>
        public async void sendChangeParkingTime(bool isRegisterRequest = false)
        {
            changeStopTimeSlider.IsEnabled = false;
            RequestSender requestSender = new RequestSender();
            lockButtons = true;
            activateActivityIndicator();

            UpdateStopTimeResponse updatedTicket = await requestSender.sendChangeTicketRequest(ticketData, isRegisterRequest);

            if(updatedTicket != null && updatedTicket.validUntil == 0)
            {
                await this.DisplayAlert(Localization.errorTitle, Localization.errorTryAgain, "OK");
            }
            else if(updatedTicket != null)
            {
                Settings.PreliminaryPriceInCents = updatedTicket.priceInCents;
                Settings.PreliminaryTaxInCents = updatedTicket.taxInCents;
                Settings.PreliminaryValidUntil = updatedTicket.validUntil;
                // Saves the temporary minutes as the accepted ones only after the server has
                // confirmed the change.
                Settings.ZoneSelectedMinutes = Settings.ZoneSelectedMinutesTemp;
                createNotification();

                long validUntil = Settings.PreliminaryValidUntil;
                DateTime stop = Utils.FromUnixTime(validUntil);
                // Adding the remaining minutes to now gives the new end time in local time. Only
                // the "HH:mm" part is shown when the day-of-month strings match. Otherwise the day
                // and short month name are added.
                TimeSpan timeDifference = stop - DateTime.Now;

                DateTime endTime = DateTime.Now.AddMinutes(timeDifference.TotalMinutes);
                string endHoursMinutes = endTime.ToString("HH:mm");
                string endMonthDay = endTime.ToString("dd MMM");

                if (DateTime.Now.ToString("dd").Equals(endTime.ToString("dd")))
                {
                    endTimeInfoText.Text = Localization.EndTime + " " + endHoursMinutes;
                    endTimeInfoChangeStopTimeText.Text = "";
                }
                else
                {
                    endTimeInfoText.Text = Localization.EndTime + " " + endHoursMinutes + " " + endMonthDay;
                    endTimeInfoChangeStopTimeText.Text = "";
                }

                // The price labels are rewritten only for a positive price, so a price of zero
                // leaves the previous text in place. The fee is appended to both labels after
                // their text has been reset.
                if (updatedTicket.priceInCents > 0)
                {
                    priceInfoText.Text = Localization.EstimatedPrice + " " + (updatedTicket.priceInCents / 100F).ToString("0.00") + " SEK";
                    priceInfoChangeStopTimeText.Text = Localization.EstimatedPrice + " " + (updatedTicket.priceInCents / 100F).ToString("0.00") + " SEK";

                    if (showServiceFeeAmount)
                    {
                        addServiceFeeAmount(priceInfoText);
                        addServiceFeeAmount(priceInfoChangeStopTimeText);
                    }
                }
            }

            changeStopTimeSlider.IsEnabled = true;
            stopActivityIndicator();
            lockButtons = false;
        }
    }
}
