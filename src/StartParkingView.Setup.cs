/*
 * Sets up and updates a screen for starting and stopping parking sessions: a slide-in side menu,
 * the selected zone and registration number, and the sliders and labels for stop time and end
 * time. Most methods first write shared Settings values (Zone, ZoneText, RegistrationNbr,
 * ZoneSelectedMinutes, ZoneSelectedMinutesTemp, PreliminaryValidFrom/Until) and then rebuild
 * labels, sliders and the start button colour from them. Callers therefore store settings before
 * calling SetupZoneLabel, setZoneSelectedMinutes, setAutostopValues or UpdateEstimates.
 * OnAppearing runs the first-time setup, and LinkingWithCache applies a zone passed in from
 * outside by matching it against freshly fetched offerings. The prepare, show and stop methods
 * switch the screen between a new session and an ongoing one, and many UI writes are queued onto
 * the main thread.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Plugin.Settings;
using System.Net.Http;
using System.Net.Http.Headers;
using DorneNor.Shared.Helpers;
using XLabs.Forms.Controls;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using DorneNor.Shared.Standard;
using static DorneNor.Shared.App;

namespace DorneNor.Shared
{
    public partial class StartParkingView : Helpers.SideBarPage
    {
        /// <summary>
        /// Stores the current tick count in ReviewCounterStartedApp only while it is still 0. This
        /// records the first start once, and ShouldShowReview measures its 10-day wait from that
        /// stored tick.
        /// </summary>
        void CheckForReview()
        {
            if (Settings.ReviewCounterStartedApp == 0)
            {
                Settings.ReviewCounterStartedApp = DateTime.Now.Ticks;
            }
        }
        static bool ShouldShowReview()
        {
            // All five conditions must hold: the done flag is unset, fewer than 3 asks so far,
            // more than 10 days since the stored start tick, at least 5 successes and no errors.
            // For example, a start 11 days ago with 5 successes, 0 errors and 2 asks gives true,
            // while a single recorded error gives false.
            if (!Settings.ReviewIsDone
                      && Settings.ReviewCounterAskedForReview < 3
                      && (new DateTime((long)Settings.ReviewCounterStartedApp).AddDays(10d) < DateTime.Now)
                      && Settings.ReviewCounterSuccess > 4
                      && Settings.ReviewCounterErrors < 1)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Builds the side panel and wires each menu row to its handler. It must run after
        /// mainStack, menuStack, registrationNbrAndZoneGrid and startButton exist, because it
        /// places mainStack and reads their HeightRequest values.
        /// </summary>
        void SetupLeftPanel()
        {
            baseContainer = new RelativeLayout()
            {
                BackgroundColor = Color.White.ToFormsColor()
                ,
                VerticalOptions = LayoutOptions.FillAndExpand
            ,
                HorizontalOptions = LayoutOptions.FillAndExpand
            ,
            };
            // mainStack is pinned at (0,0) and sized to the parent's full width and height, so it
            // fills the container that becomes PanelContainer.
            baseContainer.Children.Add(mainStack
                , Constraint.Constant(0)
                , Constraint.Constant(0)
                , Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width;
                }
                ), Constraint.RelativeToParent((parent) =>
                {
                    return parent.Height;
                }
                ));


            PanelContainer = baseContainer;

            // Left and right are 50. Top is the menu height plus the registration/zone grid
            // height, and bottom is the start button height plus 20. With heights 60, 80 and 70
            // this gives (50, 140, 50, 90).
            TransparentSize = new Thickness(50, menuStack.HeightRequest + registrationNbrAndZoneGrid.HeightRequest, 50, startButton.HeightRequest + 20);

            Init(Helpers.PanelSetEnum.psLeft);

            var settingsSL = MenuDrawer.GetSettingsSL();
            var paymentSL = MenuDrawer.GetPaymentCardSL();
            var historySL = MenuDrawer.GetHistorySL();
            var supportSL = MenuDrawer.GetSupportSL();
            var customerServiceSL = MenuDrawer.GetCustomerServiceSL();
            var faqSL = MenuDrawer.GetFaqSL();
            var termsSL = MenuDrawer.GetTermsSL();

            // Every tap recognizer calls its handler with null sender and null args. None of the
            // handlers in this class read either argument.
            var clickHistoryRec = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    OnHistoryClicked(null, null);
                })
            };
            historySL.GestureRecognizers.Add(clickHistoryRec);

            var clickPaymentCardRec = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    OnPaymentClicked(null, null);
                })
            };
            paymentSL.GestureRecognizers.Add(clickPaymentCardRec);

            var clickSettingsRec = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    OnSettingsClicked(null, null);
                })
            };
            settingsSL.GestureRecognizers.Add(clickSettingsRec);

            var clickSupportRec = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    OnSupportClicked(null, null);
                })
            };
            supportSL.GestureRecognizers.Add(clickSupportRec);

            var clickCustomerServiceRec = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    OnCustomerServiceClicked(null, null);
                })
            };
            customerServiceSL.GestureRecognizers.Add(clickCustomerServiceRec);

            var clickFaqRec = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    OnFaqClicked(null, null);
                })
            };
            faqSL.GestureRecognizers.Add(clickFaqRec);

            var clickTermsRec = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    OnTermsClicked(null, null);
                })
            };
            termsSL.GestureRecognizers.Add(clickTermsRec);
            // Holds the FAQ, customer service and terms rows. The block starts hidden and
            // OnSupportClicked toggles it, so it opens and closes under the support row.
            supportItemsSL = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Xamarin.Forms.Color.FromHex("#254DAFAA"),
                Margin = new Thickness(0, -6, 0, 0),
                Padding = new Xamarin.Forms.Thickness(0, 5, 0, 0),
                Children =
                            {   faqSL
                               ,MenuDrawer.GetItemSeparator()
                               ,customerServiceSL
                               ,MenuDrawer.GetItemSeparator() 

                               ,termsSL
                               ,MenuDrawer.GetItemSeparator()
                            }
            };

            supportItemsSL.IsVisible = false;

            btnLogOut = new ButtonAppCompat(20)
            {
                Text = Localization.logoutButton,
                Font = Xamarin.Forms.Font.SystemFontOfSize(20),
                TextColor = Color.StartParkingButton.ToFormsColor(),
                BorderColor = Color.StartParkingButton.ToFormsColor(),
                BackgroundColor = Color.White.ToFormsColor(),
                HeightRequest = 50,
                CornerRadius = 20 ,
                BorderWidth = 2
            };
            btnLogOut.Clicked += OnLogOut;

            // EndAndExpand takes up the remaining vertical space, so the logout button sits at the
            // bottom of the panel under the menu rows.
            StackLayout btnLogOutBottomSL = new StackLayout()
            {
                Padding = 10,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Children = { btnLogOut }
            };

            LeftPanel.Content = new StackLayout
            {
                BackgroundColor = Color.White.ToFormsColor(),
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0,5),
                Children =
                {
                    historySL
                    , MenuDrawer.GetItemSeparator(),
                    paymentSL
                    , MenuDrawer.GetItemSeparator(),
                    settingsSL
                    , MenuDrawer.GetItemSeparator(),
                    supportSL
                    , MenuDrawer.GetItemSeparator(),
                    supportItemsSL,
                    btnLogOutBottomSL

                }


            };

        }

        /// <summary>
        /// Each tap flips the visibility of the support sub-items: the first tap shows them and the
        /// second hides them.
        /// </summary>
        private void OnSupportClicked(object sender, EventArgs e)
        {
            supportItemsSL.IsVisible = !supportItemsSL.IsVisible;
        }

        async void OnCustomerServiceClicked(object sender, EventArgs e)
        {
            try
            {
                // If the external launch throws, the user sees a generic retry alert instead of
                // the exception.
                await Launcher.OpenAsync(new Uri("https://www.parking-support.example/support"));
            }
            catch (Exception)
            {
                await DisplayAlert(Localization.errorTitle, Localization.errorTryAgain, "OK");
            }
        }

        async void OnFaqClicked(object sender, EventArgs e)
        {
            // lockMenuButtons stops repeated taps from pushing several FAQ pages while the awaits
            // below are pending. The lock is released on both the success path and the error path,
            // so a failure does not leave the menu locked.
            if (!lockMenuButtons)
            {
                lockMenuButtons = true;
                try
                {

                    // Steps run in this order: show the indicator, get the page, close the panel,
                    // hide the indicator, then push the page modally. The panel is therefore
                    // closed before the page covers the screen.
                    activateActivityIndicator();
                    FaqWebView faqWebView = app.getFaqWebView();
                    await CloseLeftPanel();
                    stopActivityIndicator();
                    await Navigation.PushModalAsync(faqWebView);
                    lockMenuButtons = false;
                }
                catch (Exception ex)
                {
                    await DisplayAlert(Localization.errorTitle, ex.Message, "OK");
                    stopActivityIndicator();
                    lockMenuButtons = false;
                }
            }

        }

        void OnTermsClicked(object sender, EventArgs e)
        {

            // The terms PDF is opened through the platform's URI handler and is not shown inside
            // the app.
            Device.OpenUri(new Uri("https://assets.parking-support.example/pdf/Villkor.pdf"));
        }


        /// <summary>
        /// A zoneId of "", null or "1" counts as no zone: the user gets an alert and the
        /// started-session check runs. Any other id is looked up in the offerings fetched while the
        /// activity indicator is shown.
        /// </summary>
        public async void LinkingWithCache(string qrRef = "", string zoneId = "")
        {
            if (zoneId == "" || zoneId == null || zoneId == "1")
            {
                await DisplayAlert(Localization.noZoneSelected, Localization.errorSelectionZone, "Ok");
                checkIfSessionIsStarted("", true);
            }
            else
            {
                activateActivityIndicator();
                List<AppOffering> offerings = await updateOfferings();
                stopActivityIndicator();

                if (offerings == null || offerings.Count == 0)
                {
                    await DisplayAlert(Localization.noZoneSelected, Localization.errorSelectionZone, "Ok");
                    checkIfSessionIsStarted("", true);
                }
                else
                {

                    bool existingZoneId = false;

                    // ForEach visits every offering, so more than one offering with a matching
                    // ticketCode applies each match in turn, and the last one's description and
                    // division code remain in Settings.
                    offerings.ForEach(o =>
                    {
                        if (o.ticketCode == zoneId)
                        {

                            existingZoneId = true;

                            Settings.Zone = zoneId;
                            Settings.ZoneText = o.description;
                            Settings.ZoneCompanyCode = o.companyDivisionCode;
                            // prepareForNewSession(true, 0) runs before the zone is selected. It
                            // clears the registration number, resets the ongoing-session count
                            // shown to 0 and calls SetupZoneLabel, which now sees the zone
                            // settings written just above.
                            prepareForNewSession(true, 0);
                            ZoneView.SelectListItem(o);
                            setZoneSelectedMinutes();
                            setAutostopValues();
                            UpdateEstimates();

                        }
                    });


                    // Reached with false when no offering's ticketCode equals zoneId. The user
                    // gets the same alert as for an empty id.
                    if (!existingZoneId)
                    {
                        await DisplayAlert(Localization.noZoneSelected, Localization.errorSelectionZone, "Ok");
                        checkIfSessionIsStarted("", true);
                    }

                }
            }
        }


        /// <summary>
        /// Empties the three zone settings and the estimate labels, then calls SetupZoneLabel.
        /// Because Zone is now empty, SetupZoneLabel takes its no-zone branch, hides the zone info
        /// and shows the help image.
        /// </summary>
        private void clearZoneAndEstimates()
        {
            Settings.Zone = "";
            Settings.ZoneText = "";
            Settings.ZoneCompanyCode = "";
            zoneLabel.Text = "...";
            endTimeInfoText.IsVisible = false;
            endTimeInfoText.Text = "";
            priceInfoText.IsVisible = false;
            priceInfoText.Text = "";

            SetupZoneLabel();
        }

        /// <summary>
        /// With both Zone and ZoneText set, the labels are filled on the main thread and the
        /// offerings are refreshed, with an alert if none come back. Otherwise the zone widgets are
        /// hidden and a help arrow is shown. In both cases the registration label is normalised and
        /// the start button is recoloured afterwards.
        /// </summary>
        private async void SetupZoneLabel()
        {
            if (Settings.Zone.Length > 0 && Settings.ZoneText.Length > 0)
            {
                try
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        selectedZone = Settings.Zone;
                        zoneLabel.Text = Settings.Zone;
                        cityAndStreetLabel.Text = Settings.ZoneText;
                        cityAndStreetLabel.IsVisible = true;

                        zoneInfoButton.IsVisible = true;
                    });
                    List<AppOffering> offerings = await updateOfferings();
                    if (offerings == null || offerings.Count == 0)
                    {
                        await DisplayAlert(Localization.errorTitle, Localization.errorSelectionZone, "Ok");
                    }
                }
                catch (Exception e)
                {
                    await DisplayAlert(Localization.errorTitle, e.Message, "OK");
                }
            }
            else
            {
                zoneInfoButton.IsVisible = false;
                cityAndStreetLabel.IsVisible = false;
                helpImage.IsVisible = true;

                // The arrow image is set only when a registration number exists. With no number,
                // whatever image was set before stays visible, such as the registration arrow from
                // prepareForNewSession.
                if (Settings.RegistrationNbr.Length > 0)
                {
                    if (Localization.Culture.TwoLetterISOLanguageName == "sv")
                    {
                        helpImage.Source = new FileImageSource { File = "help_zone_arrow.png" };
                    }
                    else
                    {
                        helpImage.Source = new FileImageSource { File = "help_zon_arrow_eng.png" };
                    }
                }
            }
            // Runs after the awaited offerings fetch on the zone branch, so the button colour
            // below reflects label values at that later point.
            registrationLabelFix();

            // Gray when either the zone or the registration label shows the "..." placeholder.
            // Otherwise the colour follows the start button's text: the start colour when it reads
            // the start text, the stop colour for anything else.
            if (zoneLabel.Text == "..." || registrationNbrLabel.Text == "...")
            {
                startButton.BackgroundColor = Color.LightGray.ToFormsColor();
            }
            else if (startButton.Text == DorneNor.Shared.Standard.Localization.startParking)
            {
                startButton.BackgroundColor = Color.StartParkingButton.ToFormsColor();
            }
            else
            {
                startButton.BackgroundColor = Color.StopParkingButton.ToFormsColor();
            }
        }

        /// <summary>
        /// Keeps the label and the setting in step: an empty label becomes "...", and a "..." label
        /// empties Settings.RegistrationNbr.
        /// </summary>
        void registrationLabelFix()
        {
            if (registrationNbrLabel.Text == "")
            {
                registrationNbrLabel.Text = "...";
            }

            if (registrationNbrLabel.Text == "...")
            {
                Settings.RegistrationNbr = string.Empty;
            }
        }

        /// <summary>
        /// Only when no session is running, picks the smaller of the zone maximum and the default
        /// duration. For example, a 60-minute maximum with a 120-minute default gives 60.
        /// </summary>
        void setZoneSelectedMinutes()
        {
            if (!Settings.SessionStarted)
            {
                if (Settings.ZoneMaxMinutes < Settings.zoneDefaultParkingMinutes)
                {
                    Settings.ZoneSelectedMinutes = Settings.ZoneMaxMinutes;
                }
                else
                {
                    Settings.ZoneSelectedMinutes = Settings.zoneDefaultParkingMinutes;
                }
            }
        }

        void setAutostopValues()
        {

            // During an ongoing session the slider is left as it is.
            if (!Settings.SessionStarted)
            { //Reset autostopp values
                long maxValue = getStopSliderMaxSteps();
                // Clamps the step count to at least 1, so even a zone maximum that maps to step 0
                // leaves the slider with a range of one step.
                maxValue = (maxValue < 1) ? 1 : maxValue;
                // The queued lambda reads Settings when it runs. If it runs after the lines below,
                // it sees the minutes those lines store.
                Device.BeginInvokeOnMainThread(() =>
                {
                    autoStopParkingSlider.Maximum = maxValue;
                    autoStopParkingSlider.Value = getValueForAutoStopSlider();
                    reserveTimeInfo.Text = AutoStopSliderValues.getFormatedTextFromPickerMinutes(Settings.ZoneSelectedMinutes);
                    reserveChangeStopTimeInfo.Text = AutoStopSliderValues.getFormatedTextFromPickerMinutes(Settings.ZoneSelectedMinutesTemp);
                });
                autoStopParkingSlider.IsEnabled = true;
                // Zones with a 15- or 30-minute maximum have a fixed duration: the slider is set
                // to 0 and disabled, and both selected-minute settings are set to the maximum.
                if (Settings.ZoneMaxMinutes == 15 || Settings.ZoneMaxMinutes == 30)
                {
                    autoStopParkingSlider.Value = 0;
                    autoStopParkingSlider.IsEnabled = false;
                    Settings.ZoneSelectedMinutes = Settings.ZoneMaxMinutes;
                    Settings.ZoneSelectedMinutesTemp = Settings.ZoneMaxMinutes;
                    reserveTimeInfo.Text = AutoStopSliderValues.getFormatedTextFromPickerMinutes(Settings.ZoneSelectedMinutes);
                    reserveChangeStopTimeInfo.Text = AutoStopSliderValues.getFormatedTextFromPickerMinutes(Settings.ZoneSelectedMinutesTemp);
                }
            }
        }

        /// <summary>
        /// Prepares the change-stop-time slider for a running session. Its minimum becomes the
        /// number of whole steps already elapsed since PreliminaryValidFrom, so the stop time
        /// cannot be moved into the past.
        /// </summary>
        void setChangeStopTimeValues()
        {
            // The temporary value starts from the current duration and is capped by the zone
            // maximum when that maximum is below the default duration.
            Settings.ZoneSelectedMinutesTemp = Settings.ZoneSelectedMinutes;
            if (Settings.ZoneMaxMinutes < Settings.zoneDefaultParkingMinutes)
            {
                Settings.ZoneSelectedMinutesTemp = Settings.ZoneMaxMinutes;
            }

            long maxValue = getStopSliderMaxSteps();
            maxValue = (maxValue < 1) ? 1 : maxValue;
            Device.BeginInvokeOnMainThread(() =>
            {
                changeStopTimeSlider.Maximum = maxValue;
                changeStopTimeSlider.Value = getValueForAutoStopSlider();
                reserveChangeStopTimeInfo.Text = AutoStopSliderValues.getFormatedTextFromPickerMinutes(Settings.ZoneSelectedMinutesTemp);
                changeStopTimeSlider.IsEnabled = true;
                // PreliminaryValidFrom is milliseconds since 1970 and is compared with UtcNow
                // below, so the elapsed minutes do not depend on the local time zone.
                DateTime dateValidFrom = new DateTime(1970, 1, 1, 0, 0, 0).AddMilliseconds(Settings.PreliminaryValidFrom);

                if (Settings.ZoneMaxMinutes == 15 || Settings.ZoneMaxMinutes == 30)
                {
                    // Counts whole 15-minute steps elapsed. For example, 37 minutes gives now = 2
                    // and nowMinutes = 45, the end of the current step.
                    int now = Convert.ToInt32(Math.Floor((DateTime.UtcNow - dateValidFrom).TotalMinutes / 15));
                    int nowMinutes = now * 15 + 15;
                    changeStopTimeSlider.Value = 0;
                    changeStopTimeSlider.IsEnabled = false;
                    Settings.ZoneSelectedMinutesTemp = Settings.ZoneMaxMinutes;
                    reserveChangeStopTimeInfo.Text = AutoStopSliderValues.getFormatedTextFromPickerMinutes(Settings.ZoneSelectedMinutesTemp);

                    // Once the elapsed steps reach the slider maximum, the slider is disabled and
                    // Minimum is left unchanged.
                    if (now >= changeStopTimeSlider.Maximum)
                    {
                        changeStopTimeSlider.IsEnabled = false;
                    }
                    else
                    {
                        changeStopTimeSlider.Minimum = now;
                    }

                    // With 30 minutes selected and now = 2 (30 / 15 = 2), the chosen end has
                    // already passed. The slider snaps to its minimum and the temporary duration
                    // moves to 45 minutes.
                    if (now >= Settings.ZoneSelectedMinutes / 15)
                    {
                        changeStopTimeSlider.Value = changeStopTimeSlider.Minimum;
                        Settings.ZoneSelectedMinutesTemp = nowMinutes;
                    }
                }
                else
                {
                    // The same rule with 30-minute steps. For example, 70 minutes elapsed gives
                    // now = 2 and nowMinutes = 90, and a selected 60 minutes (60 / 30 = 2) is
                    // moved up to 90.
                    int now = Convert.ToInt32(Math.Floor((DateTime.UtcNow - dateValidFrom).TotalMinutes / 30));
                    int nowMinutes = now * 30 + 30;

                    if (now >= changeStopTimeSlider.Maximum)
                    {
                        changeStopTimeSlider.IsEnabled = false;
                    }
                    else
                    {
                        changeStopTimeSlider.Minimum = now;
                    }

                    if (now >= Settings.ZoneSelectedMinutes / 30)
                    {
                        changeStopTimeSlider.Value = changeStopTimeSlider.Minimum;
                        Settings.ZoneSelectedMinutesTemp = nowMinutes;
                    }
                }
                // Estimates are refreshed from the possibly adjusted temporary minutes. The label
                // is then rewritten from the slider's step, which replaces the minute-based text
                // set earlier.
                shouldUpdateEstimates(Settings.ZoneSelectedMinutesTemp, false);

                reserveChangeStopTimeInfo.Text = AutoStopSliderValues.getFormatedTextFromSliderStep(Convert.ToInt64(changeStopTimeSlider.Value));
            });


        }

        /// <summary>
        /// Computes the end time from PreliminaryValidUntil and sets both selected-minute settings
        /// from the length of the valid window. For example, a window of 5,400,000 ms gives 5400000
        /// / 1000 / 60 = 90 minutes, and integer division drops any partial minute.
        /// </summary>
        void setOngoingSessionValues()
        {
            DateTime validUntil = Utils.FromUnixTime(Settings.PreliminaryValidUntil);
            DateTime now = DateTime.Now;
            TimeSpan span = validUntil - now;

            DateTime endTimeDate = DateTime.Now.AddMinutes(span.TotalMinutes);
            string endTime = endTimeDate.ToString("HH:mm");
            string endDay = endTimeDate.ToString("dd MMM");
            Settings.ZoneSelectedMinutes = (Settings.PreliminaryValidUntil - Settings.PreliminaryValidFrom) / 1000 / 60;
            Settings.ZoneSelectedMinutesTemp = Settings.ZoneSelectedMinutes;

            // Only the two-digit day of month is compared. When it matches, the day is left out of
            // the end-time text; otherwise it is added as "dd MMM".
            if (DateTime.Now.ToString("dd").Equals(endTimeDate.ToString("dd")))
            {
                endTimeInfoText.Text = Localization.EndTime + " " + endTime;
                endTimeInfoChangeStopTimeText.Text = "";
            }
            else
            {
                endTimeInfoText.Text = Localization.EndTime + " " + endTime + " " + endDay;
                endTimeInfoChangeStopTimeText.Text = "";
            }

            SetEstimatedPriceAsync(true);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // While an earlier call is suspended at one of the awaits, onAppearingCalled stops a
            // second call from running the setup again. The flag is cleared after the block, so a
            // later appearance runs the full setup.
            if (!onAppearingCalled)
            {
                onAppearingCalled = true;
                var location = await Geolocation.GetLocationAsync();
                if (location != null)
                {
                    gpsPosition = new Xamarin.Forms.Maps.Position(location.Latitude, location.Longitude);
                }

                // Registration and the missing-payment-method flag are read together.
                // comesFromRegister is cleared afterwards, so the suggestion appears once per
                // registration.
                if (Settings.comesFromRegister && !Settings.customerHasValidPaymentMethod)
                {
                    SuggestInvoicePaymentMethod();
                    Settings.comesFromRegister = false;
                }
                // SetupZoneLabel is async void, so this try only catches exceptions thrown before
                // its first await. Later failures are handled inside SetupZoneLabel itself.
                try
                {
                    SetupZoneLabel();
                }
                catch (Exception e)
                {
                    await DisplayAlert(Localization.errorTitle, e.Message, "OK");
                }
                try
                {
                    setZoneSelectedMinutes();
                    setAutostopValues();
                }
                catch (Exception e)
                {
                    await DisplayAlert(Localization.errorTitle, e.Message, "OK");
                }
                // When a started-session check is pending, it decides the screen state. Otherwise
                // estimates are refreshed directly, and only when no session is running.
                if (shouldCheckForStartedSession)
                {
                    try
                    {
                        await checkIfSessionIsStarted("", true);
                    }
                    catch (Exception e)
                    {
                        await DisplayAlert(Localization.errorTitle, e.Message, "OK");
                    }
                }
                else if (!Settings.SessionStarted)
                {
                    UpdateEstimates();
                }

                cancelNotifications();
                CheckIfUserIsLoggedIn();
                CheckForReview();

                if (App.shouldImplementAndroidWhiteScreenWorkaround)
                {
                    new AndroidWhiteScreenWorkaround(this.mainStack);
                }
            }


            onAppearingCalled = false;

        }


        /// <summary>
        /// With prepareForStartSession true, resets the screen for a fresh session: stops the
        /// timer, shows the inputs, clears the registration number and shows the registration help
        /// arrow. The ongoing-session count is updated whatever the flag is.
        /// </summary>
        public void prepareForNewSession(bool prepareForStartSession, int ongoingSessionsCount)
        {
            if (prepareForStartSession)
            {
                shouldCheckForStartedSession = false;
                stopTimer();

                showComponents();

                Settings.RegistrationNbr = "";
                registrationNbrLabel.Text = "...";

                if (Localization.Culture.TwoLetterISOLanguageName == "sv")
                {
                    helpImage.Source = new FileImageSource { File = "help_regnr_arrow.png" };
                }
                else
                {
                    helpImage.Source = new FileImageSource { File = "help_in_regnr_arrow_eng.png" };
                }
                helpImage.IsVisible = true;

                // Runs after the registration label is set to "...". registrationLabelFix then
                // keeps the setting empty and the start button turns gray.
                SetupZoneLabel();
            }

            updateOngoingSessionButton(ongoingSessionsCount);
        }

        /// <summary>
        /// Shows an existing session for the given registration. It stores the ticket, sets the
        /// registration, refreshes the zone display and asks for that session's details.
        /// </summary>
        public void showSessionForRegistrationNumber(TicketData data, int ongoingSessionsCount)
        {
            shouldCheckForStartedSession = false;

            ticketData = data;
            Settings.RegistrationNbr = data.registrationNumber;
            registrationNbrLabel.Text = data.registrationNumber;

            SetupZoneLabel();
            sendOngoingSessionInfoRequest(false, data.registrationNumber);

            updateOngoingSessionButton(ongoingSessionsCount);
        }

        /// <summary>
        /// Same setup as showSessionForRegistrationNumber, then stops the timer and the parking.
        /// The button gets one fewer than the given count, for the session stopped here.
        /// </summary>
        public void stopSessionForRegistrationNumber(TicketData data, int ongoingSessionsCount)
        {
            shouldCheckForStartedSession = false;
            ticketData = data;
            Settings.RegistrationNbr = data.registrationNumber;
            registrationNbrLabel.Text = data.registrationNumber;

            SetupZoneLabel();
            stopTimer();
            showComponents();
            stopParking(true);
            updateOngoingSessionButton(ongoingSessionsCount - 1);
        }

        void updateOngoingSessionButton(int ongoingSessionsCount)
        {
            ongoingSessionsNumberButton.Text = numberOfOngoingSessions(ongoingSessionsCount);
        }

        /// <summary>
        /// Maps the zone's maximum minutes to the nearest slider step, so slider maximums are
        /// counted in steps and not in minutes.
        /// </summary>
        public long getStopSliderMaxSteps()
        {
            long maxValue = (long)Settings.ZoneMaxMinutes;
            return AutoStopSliderValues.GetNearestStepFromMinutes(maxValue);
        }

        public long getValueForAutoStopSlider()
        {
            return (AutoStopSliderValues.GetNearestStepFromMinutes(Settings.ZoneSelectedMinutes));
        }

        public long getValueForAutoStopSliderTemp()
        {
            return (AutoStopSliderValues.GetNearestStepFromMinutes(Settings.ZoneSelectedMinutesTemp));
        }


        /// <summary>
        /// Chooses the end time by case. A running session (stop text shown) on a new ticket uses
        /// local valid-from plus ZoneSelectedMinutes. A new ticket that is not running uses now
        /// plus ZoneSelectedMinutes. A change of stop time uses valid-from plus
        /// ZoneSelectedMinutesTemp and writes to the change-stop label. For example, valid-from
        /// 10:00 with 90 minutes gives 11:30.
        /// </summary>
        public static void SetEstimatedEndTime(bool newTicket = true)
        {
            DateTime endTime;

            if (startButton.Text == DorneNor.Shared.Standard.Localization.StopParking & newTicket)
            {
                long duration = Settings.ZoneSelectedMinutes;
                endTimeInfoText.IsVisible = true;
                DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0);
                dtDateTime = TimeZoneInfo.ConvertTimeFromUtc(dtDateTime.AddMilliseconds(Settings.PreliminaryValidFrom), TimeZoneInfo.Local);

                endTime = dtDateTime.AddMinutes(duration);
            }
            else if (newTicket)
            {
                long duration = Settings.ZoneSelectedMinutes;
                endTimeInfoText.IsVisible = true;
                DateTime now = DateTime.Now;

                endTime = now.AddMinutes(duration);
            }
            else
            {
                long duration = Settings.ZoneSelectedMinutesTemp;
                endTimeInfoChangeStopTimeText.IsVisible = true;
                DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0);
                dtDateTime = TimeZoneInfo.ConvertTimeFromUtc(dtDateTime.AddMilliseconds(Settings.PreliminaryValidFrom), TimeZoneInfo.Local);
                endTime = dtDateTime.AddMinutes(duration);
            }

            string time = endTime.ToString("HH:mm");
            string day = endTime.ToString("dd MMM");

            // The previous timer is cancelled before a new one is made, so only one timer writes
            // these labels at a time.
            if (estimatedTimer != null)
            {
                estimatedTimer.Cancel();
            }
            estimatedTimer = null;
            // The callback reuses the time and day strings captured above. Each run can only
            // change whether the day is shown, as the current date moves past the end date's day
            // of month.
            estimatedTimer = new Timer((o) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (DateTime.Now.ToString("dd").Equals(endTime.ToString("dd")))
                    {
                        if (newTicket)
                        {
                            endTimeInfoText.Text = Localization.EndTime + " " + time;
                        }
                        else
                        {
                            endTimeInfoChangeStopTimeText.Text = Localization.EndTime + " " + time;
                        }
                    }
                    else
                    {
                        if (newTicket)
                        {
                            endTimeInfoText.Text = Localization.EndTime + " " + time + " " + day;
                        }
                        else
                        {
                            endTimeInfoChangeStopTimeText.Text = Localization.EndTime + " " + time + " " + day;
                        }
                    }
                });
            }, null, 0, 60000);
        }
    }
}
