using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
#if __ANDROID__
using Android.Support.V4.View;
using JellyfishDroid;
using DorneNor.Shared.Droid;
using Plugin.LocalNotification;
#endif
using DorneNor.Shared.Helpers;
using DorneNor.Shared.Standard;
using Newtonsoft.Json;
using Plugin.LocalNotifications;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public partial class StartParkingView : SideBarPage
    {

        public async void sendStartParking(bool isRegisterRequest = false, bool newTicket = true)
        {
            autoStopParkingSlider.IsEnabled = false;
            RequestSender requestSender = new RequestSender();
            lockButtons = true;
            activateActivityIndicator();

            var res = await requestSender.sendTicketRequest(ticketData, isRegisterRequest, newTicket, 15);

            autoStopParkingSlider.IsEnabled = true;
            stopActivityIndicator();
            lockButtons = false;

            if (res != null)
            {
                if (res.ticket != null)
                {
                    if (res.ticket.allowUpdateStopTime)
                    {
                        //Change stop time
                        Settings.AllowUpdateStopTime = true;
                        changeStopTimeButton.IsVisible = true;
                    }
                    else
                    {
                        //Change stop time
                        Settings.AllowUpdateStopTime = false;
                        changeStopTimeButton.IsVisible = false;
                    }
                }

                if (res.resultCode.resultCode == InternalResultCode.REGISTRATION_COMPLETE_APP)
                {
                    //We have new userName to store for success message
                    Settings.UserName = res.userName;
                    CheckIfUserIsLoggedIn();
                }
                if (res.resultCode.resultCode == InternalResultCode.SUCCESS)
                {
                    Settings.RegistrationNbr = registrationNbrLabel.Text;
                    Settings.SessionStarted = true;

                    Settings.PreliminaryPriceInCents = res.ticket.priceInCents;
                    Settings.PreliminaryTaxInCents = res.ticket.taxInCents;
                    Settings.PreliminaryValidFrom = res.ticket.validFrom;
                    Settings.PreliminaryValidUntil = res.ticket.validUntil;
                    Settings.PreliminaryMcodeNumber = res.ticket.mCodeNumber;
                    Settings.ticketIdSettings = res.ticket.mCodeNumber;
                    Settings.AllowUpdateStopTime = res.ticket.allowUpdateStopTime;
                    Settings.ValueForNoteOnPurchase = ticketData.valueForNoteOnPurchase;

                    Settings.SessionStartedTime = (long)MillisecondsTimeStamp(Utils.FromUnixTime(res.ticket.validFrom));
                    if (ticketData.companyAccount != null)
                    {
                        Settings.CompanyAccountName = ticketData.companyAccount.name;
                    }
                    else
                    {
                        Settings.CompanyAccountName = string.Empty;
                    }

                    if (res.ticket.priceInCents > 0)
                    {
                        Settings.HaveEverMadePayment = true;
                        priceInfoText.Text = Localization.EstimatedPrice + " " + ((float)res.ticket.priceInCents / 100).ToString("0.00") + " SEK";
                        priceInfoChangeStopTimeText.Text = Localization.EstimatedPrice + " " + ((float)res.ticket.priceInCents / 100).ToString("0.00") + " SEK";
                        if (res.ticket.showServiceFee)
                        {
                            Settings.ServiceFeeAmount = Convert.ToInt64(res.ticket.serviceFeeAmount);
                            addServiceFeeAmount(priceInfoText);
                            addServiceFeeAmount(priceInfoChangeStopTimeText);
                        }
                    }

                    long currentTimeMillisecond = (long)(DateTime.Now - new System.DateTime(1970, 1, 1)).TotalMilliseconds;
                    long timeDiff = currentTimeMillisecond - Settings.SessionStartedTime;
                    if (timeDiff < 0 || timeDiff > 15000)
                    {
                        Settings.OffsetMilliseconds = timeDiff;
                    }
                    else
                    {
                        Settings.OffsetMilliseconds = 0;
                    }
                    try
                    {
                        int shownSessionsCount = int.Parse(ongoingSessionsNumberButton.Text);
                        ongoingSessionsNumberButton.Text = numberOfOngoingSessions(shownSessionsCount + 1);
                    }
                    catch (FormatException e)
                    {
                        Console.WriteLine(e.Message);
                    }
                    checkIfSessionIsStarted("", false);
                    startTimer();
                    hideComponents();
                    createNotification();
                }
                else if (res.resultCode.resultCode == InternalResultCode.REGISTRATION_REQUIRED)
                {
                    startButtonPressed = false;
                    lockButtons = false;
                    registrationNbrLabel.IsEnabled = true;
                    zoneLabel.IsEnabled = true;
                    Settings.RegisterStatus = false;
                    await DisplayAlert(Localization.madePaymentTitle, Localization.madePaymentMessage, "OK");
                    app.GoToRegister();
                }
                else if (res.resultCode.resultCode == InternalResultCode.INVALID_REGISTRATION_BAD_SSN_CHECKSUM)
                {
                    startButtonPressed = false;
                    lockButtons = false;
                    registrationNbrLabel.IsEnabled = true;
                    zoneLabel.IsEnabled = true;
                    await DisplayAlert(Localization.errorTitle, res.resultCode.infoText, "OK");
                }
                else if (res.resultCode.resultCode == InternalResultCode.REGISTRATION_COMPLETE_UNKNOWN_USER)
                {
                    startButtonPressed = false;
                    lockButtons = false;
                    registrationNbrLabel.IsEnabled = true;
                    zoneLabel.IsEnabled = true;
                    ShowSelectPaymentPopup(res.password);
                }
                else if (res.resultCode.resultCode == InternalResultCode.REGISTRATION_COMPLETE_APP)
                {
                    startButtonPressed = false;
                    lockButtons = false;
                    registrationNbrLabel.IsEnabled = true;
                    zoneLabel.IsEnabled = true;
                    await DisplayAlert(Localization.WelcomeHeader, res.resultCode.infoText, "OK");
                }
                else if (res.resultCode.resultCode == InternalResultCode.SESSION_ALREADY_EXISTS)
                {
                    await DisplayAlert(Localization.errorTitle, res.resultCode.infoText, "OK");
                    sendOngoingSessionInfoRequest(false, "");
                    ClearAndHideEstimatedEndTime();
                }
                else if (res.resultCode.resultCode == InternalResultCode.COMPANY_ACCOUNTS_RESPONSE)
                {
                    startButtonPressed = false;
                    lockButtons = false;
                    registrationNbrLabel.IsEnabled = true;
                    zoneLabel.IsEnabled = true;
                    ShowSelectCompanyAccountPopup(res.companyAccounts);
                }
                else if (res.resultCode.resultCode == InternalResultCode.RESERVE_FAILED_PERSONAL_IDENTITY_NUMBER_REQUIRED ||
                         res.resultCode.resultCode == InternalResultCode.RESERVE_FAILED_CARD_DENIED)
                {
                    startButtonPressed = false;
                    lockButtons = false;
                    registrationNbrLabel.IsEnabled = true;
                    zoneLabel.IsEnabled = true;
                    if (!Settings.customerHasValidPaymentMethod)
                    {
                        var setUpPayment = await DisplayAlert(Localization.selectPaymentMethodTitle, Localization.selectPaymentMethodText, Localization.selectLater, Localization.selectNow);
                        if (!setUpPayment)
                        {
                            OnPaymentClicked(null, null);
                        }
                    }
                    else
                    {
                        await DisplayAlert(Localization.errorTitle, res.resultCode.infoText, "OK");
                    }
                }
                else if (res.resultCode.resultCode == InternalResultCode.RESERVE_FAILED)
                {
                    startButtonPressed = false;
                    lockButtons = false;
                    registrationNbrLabel.IsEnabled = true;
                    zoneLabel.IsEnabled = true;
                    await DisplayAlert(Localization.errorTitle, res.resultCode.infoText, "OK");
                }
                else
                {
                    startButtonPressed = false;
                    lockButtons = false;
                    registrationNbrLabel.IsEnabled = true;
                    zoneLabel.IsEnabled = true;
                    await DisplayAlert(Localization.errorTitle, res.resultCode.infoText, "OK");
                }
            }
            else
            {

                GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.Error, "Start parking error");
                startButtonPressed = false;
                lockButtons = false;
                registrationNbrLabel.IsEnabled = true;
                zoneLabel.IsEnabled = true;
                await DisplayAlert(Localization.errorTitle, Localization.errorTitle, "OK");
            }
        }

        async void stopParking(bool isFromMultiSession = false)
        {
            autoStopParkingSlider.IsEnabled = true;
            if (!isFromMultiSession)
            {
                //Stop parking button pressed
                createStopParkSessionData(registrationNbrLabel.Text);
            }
            RequestSender requestSender = new RequestSender();
            activateActivityIndicator();

            var res = await requestSender.sendTicketRequest(ticketData, false, true, 15);
            startButtonPressed = false;
            stopTimer();
            stopActivityIndicator();
            stopNotification();
            changeStopTimeButton.IsVisible = false;

            if (res != null)
            {
                if (res.resultCode.resultCode == InternalResultCode.SUCCESS)
                {
                    Settings.ReviewCounterSuccess++;
                    showComponents();
                    setAutostopValues();
                    showReceiptPopup(res.ticket, null);
                }
                else if (res.resultCode.resultCode == InternalResultCode.SESSION_CANCELLED)
                {
                    GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.SessionCancelled, "Session cancelled");
                    showComponents();
                    setAutostopValues();
                    await DisplayAlert(Localization.parkingCancelled, res.resultCode.infoText, "OK");
                }
                else
                {
                    GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.Error, "Stop parking error: " + res.resultCode.infoText);
                    Settings.SessionStarted = false;
                    setAutostopValues();
                    await DisplayAlert("Info", res.resultCode.infoText, "OK");
                }
                startButton.Text = Localization.startParking;
            }
            else
            {
                setAutostopValues();
                await DisplayAlert(Localization.errorTitle, Localization.ticketDataMessage, "OK");
            }
            checkIfSessionIsStarted("", true);
        }

        private void parkingStoppedAuto()
        {
            GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.ParkingStoppedAuto, "Parking stopped auto");
            showComponents();
            stopNotification(true);
            waitForReceipt();
        }

        private async void waitForReceipt()
        {
            await Task.Delay(250);
            try
            {
                numberOfTimesTriedToShowReceipt++;
                RequestSender requestSender = new RequestSender();
                activateActivityIndicator();
                var res = await requestSender.sendOngoingSessionInfoRequest(false, "");
                stopActivityIndicator();
                showReceiptPopup(null, res);

            }
            catch (InvalidOperationException)
            {
                stopActivityIndicator();
                if (numberOfTimesTriedToShowReceipt < 10)
                {
                    waitForReceipt();
                }
                else
                {
                    await DisplayAlert(Localization.errorTitle, Localization.unableToDisplayReceipt, "OK");
                }
            }
        }

        bool checkIfParkingHasAutoStopped(long milliseconds)
        {
            long valueTotal = Settings.PreliminaryValidUntil - Settings.PreliminaryValidFrom;
            if (milliseconds >= valueTotal && valueTotal != 0)
            {
                return true;
            }
            return false;
        }

        private void createOngoingNotification()
        {
            DateTime notifyTime = DateTime.Now.AddSeconds(5);
            const int id = 909093;
            LocalNotification notification = new LocalNotification()
            {
                Text = Localization.onGoingParkingSession,
                Title = Localization.ActivateParking,
                Id = id,
                NotifyTime = notifyTime
            };

            if (Device.RuntimePlatform.Equals("Android"))
            {
                
                DependencyService.Get<ILocalNotifier>().Notify(notification);
                

            }
        }

        private void createParkingReminderNotification()
        {
            DateTime notifyTime = Utils.FromUnixTime(Settings.PreliminaryValidUntil);
            notifyTime = notifyTime.AddMinutes(-Settings.ParkingReminderMinutes);
            string message = string.Format(Localization.ParkingExpire, Settings.ParkingReminderMinutes);
            const int id = 909090;
            LocalNotification notification = new LocalNotification()
            {
                Text = message,
                Title = Localization.ParkingReminder,
                Id = id,
                NotifyTime = notifyTime
            };


            if (Device.RuntimePlatform.Equals("Android"))
            {
                
                DependencyService.Get<ILocalNotifier>().Notify(notification);
                

            }
            else
            {
                // iOS
                CrossLocalNotifications.Current.Show(Localization.ParkingReminder, message, id, notifyTime);
            }
        }

        private void createAutoStopNotification()
        {
            DateTime notifyTime = Utils.FromUnixTime(Settings.PreliminaryValidUntil);
            const int id = 909092;
            LocalNotification notification = new LocalNotification()
            {
                Text = Localization.ParkingSessionEnded,
                Title = Localization.ParkingReminder,
                Id = id,
                NotifyTime = notifyTime
            };

            if (Device.RuntimePlatform.Equals("Android"))
            {
                
                DependencyService.Get<ILocalNotifier>().Notify(notification);
                

            }
            else
            {
                // iOS
                CrossLocalNotifications.Current.Show(Localization.ParkingReminder, Localization.ParkingSessionEnded, id, notifyTime);

            }
        }

        void createNotification()
        {
            if (Settings.OngoingNotificationEnabled)
            {
                createOngoingNotification();
            }
            if (Settings.ParkingReminderMinutes < Settings.ZoneSelectedMinutes)
            {
                createParkingReminderNotification();
            }
            createAutoStopNotification();
        }

        void stopNotification(bool isAutoStopped = false)
        {
            if (Device.RuntimePlatform.Equals("Android"))
            {
                
                DependencyService.Get<ILocalNotifier>().Cancel(909090);
                if (!isAutoStopped)
                {
                    DependencyService.Get<ILocalNotifier>().Cancel(909092);
                }
                DependencyService.Get<ILocalNotifier>().Cancel(909093);

            }
            else
            {
                CrossLocalNotifications.Current.Cancel(909090);
                if (!isAutoStopped)
                {
                    CrossLocalNotifications.Current.Cancel(909092);
                }
            }
        }

        void setScreenState(ScreenState state)
        {
            switch (state)
            {
                case ScreenState.FirstStart:
                    firstStartScreenState();
                    break;
                case ScreenState.NoOngoingSessions:
                    setNoSessionScreenState();
                    break;
                case ScreenState.HasOngoingSession:
                    setOngoingSessionScreenState();
                    break;
                default:
                   setOngoingSessionScreenState();
                    break;
            }

        }

        private void firstStartScreenState()
        {
            SetupZoneLabel();
            stopTimer();
            timerLabel.Text = "00:00:00";
            lockButtons = false;
            startButton.Text = Localization.startParking;
            startButton.BackgroundColor = Color.StartParkingButton.ToFormsColor();
            startButtonPressed = false;
            ongoingTicketButton.IsVisible = false;
            changeStopTimeButton.IsVisible = false;
            changeStopTimeMode = false;
            changeStopTimeStack.IsVisible = false;
            registrationNbrLabel.IsEnabled = true;
            registrationNbrLabel.TextColor = Xamarin.Forms.Color.Black;
            registrationNbrLabel.Text = "...";
            zoneLabel.IsEnabled = true;
            zoneLabel.TextColor = Xamarin.Forms.Color.Black;
            zoneLabel.Text = "...";
            zoneInfoButton.IsVisible = false;
            timerStopTime.IsVisible = false;
            timerStopTime.Text = "";
            timerChangeStopTime.IsVisible = false;
            timerChangeStopTime.Text = "";
            helpImage.IsVisible = true;
            autoStopParkingSlider.IsVisible = true;
            reserveTimeInfo.IsVisible = false;
            reserveTimeInfo.Text = "";
            timerStack.IsVisible = false;
            endTimeInfoText.IsVisible = false;
            endTimeInfoText.Text = "";
            priceInfoText.IsVisible = false;
            priceInfoText.Text = "";
            endTimeInfoChangeStopTimeText.IsVisible = false;
            endTimeInfoChangeStopTimeText.Text = "";
            priceInfoChangeStopTimeText.IsVisible = true;
            priceInfoChangeStopTimeText.Text = "";
            reserveChangeStopTimeInfo.IsVisible = true;
            reserveChangeStopTimeInfo.Text = "";


            Settings.SessionStarted = false;
        }

        private void setNoSessionScreenState()
        {
            SetupZoneLabel();
            stopTimer();
            timerLabel.Text = "00:00:00";
            lockButtons = false;
            startButton.Text = Localization.startParking;
            startButton.BackgroundColor = Color.StartParkingButton.ToFormsColor();
            startButtonPressed = false;
            registrationNbrLabel.IsEnabled = true;
            registrationNbrLabel.TextColor = Xamarin.Forms.Color.Black;
            zoneLabel.IsEnabled = true;
            zoneLabel.TextColor = Xamarin.Forms.Color.Black;
            zoneInfoButton.IsVisible = true;
            ongoingSessionsAbsoluteLayout.IsVisible = false;
            timerChangeStopTime.IsVisible = false;
            timerChangeStopTime.Text = "";
            endTimeInfoChangeStopTimeText.IsVisible = false;
            endTimeInfoChangeStopTimeText.Text = "";
            priceInfoChangeStopTimeText.IsVisible = true;
            priceInfoChangeStopTimeText.Text = "";
            reserveChangeStopTimeInfo.IsVisible = true;
            reserveChangeStopTimeInfo.Text = "";
            changeStopTimeButton.IsVisible = false;
            changeStopTimeMode = false;
            changeStopTimeStack.IsVisible = false;
            ongoingTicketButton.IsVisible = false;
            timerStopTime.IsVisible = false;
            timerStopTime.Text = "";
            autoStopParkingSlider.IsVisible = true;
            endTimeInfoText.IsVisible = true;
            endTimeInfoText.Text = "";
            priceInfoText.IsVisible = true;
            priceInfoText.Text = "";
            Settings.SessionStarted = false;
            setZoneSelectedMinutes();
            setAutostopValues();
            UpdateEstimates();
            reserveTimeInfo.IsVisible = true;
            reserveTimeInfo.Text = AutoStopSliderValues.getFormatedTextFromPickerMinutes(Settings.ZoneSelectedMinutes);
            timerStack.IsVisible = true;
        }


        private void setOngoingSessionScreenState()
        {
            
        }

        void hideComponents()
        {
            startButton.Text = Localization.StopParking;
            ongoingTicketButton.IsVisible = true;
            changeStopTimeButton.IsVisible = true;
            lockButtons = true;
            registrationNbrLabel.IsEnabled = false;
            registrationNbrLabel.TextColor = Color.LightGray.ToFormsColor();
            zoneLabel.IsEnabled = false;
            zoneLabel.TextColor = Color.LightGray.ToFormsColor();
            startButtonPressed = false;
            timerStopTime.IsVisible = true;
            zoneInfoButton.IsVisible = true;
            helpImage.IsVisible = false;

            if (Settings.CompanyAccountName != null && Settings.CompanyAccountName != string.Empty)
            {
                timerStopTime.Text = Localization.Payment + Settings.CompanyAccountName;
                timerChangeStopTime.Text = Localization.Payment + Settings.CompanyAccountName;
            }
            autoStopParkingSlider.IsVisible = false;
            reserveTimeInfo.IsVisible = false;
            autoStopParkingButton.IsVisible = false;
        }

        void showComponents()
        {
            stopTimer();
            secondsParked = 0;
            Settings.SessionStarted = false;
            Settings.AllowUpdateStopTime = false;
            timerLabel.Text = "00:00:00";
            startButton.IsEnabled = true;
            startButton.Opacity = 1;
            startButton.Text = Localization.startParking;
            ongoingTicketButton.IsVisible = false;
            changeStopTimeMode = false;
            changeStopTimeButton.IsVisible = false;
            changeStopTimeStack.IsVisible = false;
            lockButtons = false;
            registrationNbrLabel.IsEnabled = true;
            registrationNbrLabel.TextColor = Color.Black.ToFormsColor();
            zoneLabel.IsEnabled = true;
            zoneLabel.TextColor = Color.Black.ToFormsColor();
            timerStopTime.IsVisible = false;
            autoStopParkingButton.IsVisible = true;
            reserveTimeInfo.IsVisible = true;
            autoStopParkingSlider.IsVisible = true;
        }

        void stopTimer()
        {
            if(app.timer != null)
            {
                app.timer.Cancel();
            }
            
            app.timerRunning = false;
            startButton.BackgroundColor = Color.StartParkingButton.ToFormsColor();
            if (App.shouldImplementAndroidWhiteScreenWorkaround)
            {
                new AndroidWhiteScreenWorkaround(mainStack);
            }

        }

        void startTimer()
        {
            if (!app.timerRunning)
            {
                app.timerRunning = true;
                app.timer = new Timer(o =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        UpdateTimer();
                    });
                }, null, 0, 1000);
            }

            startButton.BackgroundColor = Color.StopParkingButton.ToFormsColor();
            if (App.shouldImplementAndroidWhiteScreenWorkaround)
            {
                new AndroidWhiteScreenWorkaround(mainStack);
            }
        }

        void createStartParkSessionData(string orderCode, string registrationNumber)
        {
            Settings.ZoneText = cityAndStreetLabel.Text;
            ticketData = new TicketData();
            ticketData.registrationNumber = registrationNumber;
            ticketData.session = AppTicketRequest.Session.START;
            ticketData.orderCode = orderCode;
            ticketData.companyCode = Settings.ZoneCompanyCode;
            ticketData.reserveMinutes = Settings.ZoneSelectedMinutes;
        }

        void changeParkSessionData(string orderCode, string registrationNumber)
        {
            Settings.ZoneText = cityAndStreetLabel.Text;
            ticketData = new TicketData();
            ticketData.registrationNumber = registrationNumber;
            ticketData.session = AppTicketRequest.Session.START;
            ticketData.orderCode = orderCode;
            ticketData.companyCode = Settings.ZoneCompanyCode;
            ticketData.reserveMinutes = Settings.ZoneSelectedMinutesTemp;
        }

        void createStopParkSessionData(string registrationNumber)
        {
            ticketData = new TicketData();
            ticketData.registrationNumber = registrationNumber;
            ticketData.session = AppTicketRequest.Session.STOP;
            ticketData.orderCode = Settings.Zone;
            ticketData.companyCode = Settings.ZoneCompanyCode;
        }

        async void showReceiptPopup(AppTicketResponse ticket, AppOngoingSessionInfoResponse ongoingResponse)
        {
            if (!lockButtons)
            {
                lockButtons = true;
                var popup = new ReceiptView(ticket, ongoingResponse, null);
                popup.setUpViewValues();
                popup.PopupClosed += delegate {
                    HandleReviewFlow();
                };
                await Navigation.PushAsync(popup);
                lockButtons = false;
                startButtonPressed = false;
            }
        }

        public void HandleReviewFlow()
        {
            if (ShouldShowReview())
            {
                ShowReviewPopup(true);
                Settings.ReviewCounterAskedForReview++;
            }
        }

        async void ShowReviewPopup(bool isAndroid)
        {
            if (!lockButtons)
            {
                lockButtons = true;
                await Navigation.PushPopupAsync(new ReviewPopup(isAndroid));
                lockButtons = false;
            }
        }

        async void showAutoStopParkingPopup()
        {
            if (!lockButtons)
            {
                var popup = new AutoStopPopupPage(this);
                await Navigation.PushPopupAsync(popup);
            }
        }

        static void shouldUpdateEstimates(long minutes, bool newTicket)
        {
            if (selectedZone != null)
            {
                Settings.shouldStartTimer = false;
                int tick = 0;
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    if (tick == 1)
                    {
                        SetEstimatedEndTime(newTicket);
                        SetEstimatedPriceAsync(newTicket);
                        Settings.shouldStartTimer = true;
                        return false;
                    }
                    tick++;
                    return true;
                });

            }
        }


        static void OnReserveTimeSliderValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (!lockButtons)
            {
                int Precision = 1;
                var newValue = Math.Round(e.NewValue / Precision);
                long roundedMinutes = AutoStopSliderValues.getReserveMinutesFromStep((long)newValue);
                if (!Settings.comesFromPicker)
                {
                    Settings.ZoneSelectedMinutes = roundedMinutes;
                    reserveTimeInfo.Text = AutoStopSliderValues.getFormatedTextFromSliderStep((long)newValue);
                    if (Settings.shouldStartTimer)
                    {
                        priceInfoText.Text = Localization.EstimatedPrice + string.Format(" - SEK");
                        shouldUpdateEstimates(Settings.ZoneSelectedMinutes, true);
                    }
                }
                else
                {
                    Settings.comesFromPicker = false;
                }
            }
        }

        static void OnChangeStopTimeSliderValueChanged(object sender, ValueChangedEventArgs e)
        {
            int Precision = 1;
            var newValue = Math.Round(e.NewValue / Precision);
            long roundedMinutes = AutoStopSliderValues.getReserveMinutesFromStep((long)newValue);
            if (!Settings.comesFromPicker)
            {
                Settings.ZoneSelectedMinutesTemp = roundedMinutes;
                reserveChangeStopTimeInfo.Text = AutoStopSliderValues.getFormatedTextFromSliderStep((long)newValue);
                if (Settings.shouldStartTimer)
                {
                    priceInfoChangeStopTimeText.Text = Localization.EstimatedPrice + string.Format( " - SEK");
                    shouldUpdateEstimates(Settings.ZoneSelectedMinutesTemp, false);
                }
            }
            else
            {
                Settings.comesFromPicker = false;
            }
        }
    }
}
