/*
 * Modal page where the user enters the four-digit SMS code that activates the device. The
 * constructor builds the layout and wires up the inputs: an SMS-received message that fills in the
 * code, the terms switch and its tappable row that enable or disable the Activate button, and the
 * button itself. Pressing Activate checks the code locally, then sends it through RequestSender. A
 * valid activate-and-login reply stores the user and invoice data in Settings, closes the modal
 * and resets the app's main page. Every other outcome shows an alert and clears the buttonPressed
 * flag, which blocks a second send while one is pending.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

using Color = DorneNor.Shared.Color;
using System.Text.RegularExpressions;
using DorneNor.Shared.Standard;
using Newtonsoft.Json;


namespace DorneNor.Shared
{
    public class ConfirmDeviceView : BaseView
    {
        ButtonAppCompat confirmButton;
        Entry confirmationCodeEntry;
        App app;
        /// <summary>
        /// Set on the first accepted click and cleared on every error path; while it is true,
        /// further clicks do nothing. It stays set on success, because the page then closes.
        /// </summary>
        bool buttonPressed;
        Switch acceptTermsAndConditionSwitch;
        Xamarin.Forms.ActivityIndicator activityIndicator;
        /// <summary>
        /// Mirrors the terms switch; both the switch's Toggled handler and a tap on the accept row
        /// keep it in step.
        /// </summary>
        public bool IsToggled { get; set; }
        protected override bool OnBackButtonPressed()
        {
            // Going back clears the remembered phone number before the default back handling runs.
            Settings.LastUsedPhoneNumber = String.Empty;
            return base.OnBackButtonPressed();
        }
        /// <summary>
        /// phoneNbr is only shown, appended to the "SMS sent" text.
        /// </summary>
        public ConfirmDeviceView(App app, String phoneNbr)
        {
            this.acceptTermsAndConditionSwitch = new Switch();
            this.activityIndicator = new Xamarin.Forms.ActivityIndicator { HorizontalOptions = LayoutOptions.End, Color = Color.Blue.ToFormsColor() };
            {
                // Clears the static flag on RegisterView as well as this page's own flag, so both
                // start unpressed.
                RegisterView.buttonPressed = false;
                this.buttonPressed = false;
                this.app = app;
                Utilities.Subscribe<string>(this, Events.SmsRecieved, code =>
                {
                    // Blanking the text first means that assigning the same code again still
                    // counts as a change and raises TextChanged.
                    this.confirmationCodeEntry.Text = "";
                    this.confirmationCodeEntry.Text = code;
                });

                // Created ahead of the layout so the same label can be placed in the row and also
                // handed to the tap command.
                Label termsAndConditionLabel = new Label
                {
                    Text = Localization.TermsAndCondition,
                    TextColor = Color.Black.ToFormsColor(),
                    FontSize = 15,
                    TextDecorations = TextDecorations.Underline,
                    LineBreakMode = LineBreakMode.WordWrap,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                };

                GoogleAnalyticsServiceConnect.TrackAppPage("Confirm device View");

                // The Activate button starts grey and disabled; only switchButtonAvailability
                // turns it on, which first happens when the terms switch is turned on.
                this.Content = new StackLayout
                {

                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Background.ToFormsColor(),
                    Spacing = 20,
                    Children =
                    {
                        new ScrollView
                        {
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Content = new StackLayout
                            {
                                Padding = new Thickness(20, 50),
                                Margin = new Thickness(10, 10, 10, 10),
                                BackgroundColor = Color.White.ToFormsColor(),
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Children =
                                {
                                    new StackLayout
                                    {
                                        Children =
                                        {
                                            new ButtonAppCompat (18)
                                            {
                                                HeightRequest = 50,
                                                WidthRequest = 50,
                                                BackgroundColor = Xamarin.Forms.Color.Transparent,

                                            },
                                        new FontAwesomeIcon(FontAwesomeIcon.Icon.MobilePhone)
                                        {
                                            FontSize = 50,
                                            TextColor = Color.Black.ToFormsColor(),
                                            HorizontalOptions = LayoutOptions.Center,
                                        },
                                        this.activityIndicator
                                    },
                                        Orientation = StackOrientation.Horizontal,
                                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                                        },
                                    new Label
                                    {
                                        Text = Localization.Enter4DigitCode,
                                        TextColor = Color.Black.ToFormsColor(),
                                        FontSize = 24,
                                        LineBreakMode = LineBreakMode.WordWrap,
                                    },
                                    (this.confirmationCodeEntry = new CustomEntry
                                    {
                                        Placeholder = Localization.ActivationCode,
                                        FontSize = 24,
                                        BackgroundColor = Color.White.ToFormsColor(),
                                        TextColor = Color.Black.ToFormsColor(),
                                        Keyboard = Keyboard.Numeric
                                    }),
                                    new Label
                                    {
                                        Text= Localization.SentSMSActivationCode+phoneNbr,
                                        TextColor = Color.Black.ToFormsColor(),
                                        LineBreakMode = LineBreakMode.WordWrap
                                    },
                                    new StackLayout
                                    {
                                        Orientation = StackOrientation.Vertical,
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        Margin =  new Thickness(0,10,0,30),
                                        Children = {
                                            new StackLayout
                                            {
                                                Orientation = StackOrientation.Horizontal,
                                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                                HeightRequest = 40,
                                                GestureRecognizers =
                                                {
                                                    new TapGestureRecognizer
                                                    {
                                                        Command = new Command(() => OnTermsAndConditionsClick(termsAndConditionLabel, null))
                                                    }
                                                },
                                                Children = {
                                                    termsAndConditionLabel,
                                                    new FontAwesomeIcon(FontAwesomeIcon.Icon.ChevronRight)
                                                    {
                                                        FontSize = (12),
                                                        TextColor = Color.Black.ToFormsColor(),
                                                        Padding = new Thickness(0,15,0,0)
                                                    },
                                                },
                                            },
                                            new StackLayout
                                            {
                                                Orientation = StackOrientation.Horizontal,
                                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                                HeightRequest = 40,
                                                Margin = new Thickness(0,10,0,10),
                                                Padding = new Thickness(0,-10,0,10),
                                                GestureRecognizers =
                                                {
                                                    new TapGestureRecognizer
                                                    {
                                                        // Tapping anywhere on the accept row flips the
                                                        // switch through OnTermsAndConditionsAccepted, the
                                                        // same result as flipping the switch itself.
                                                        Command = new Command(() => OnTermsAndConditionsAccepted(acceptTermsAndConditionSwitch, null))
                                                    }
                                                },
                                                Children = {
                                                    new Label
                                                    {
                                                        Text = Localization.AcceptTerms,
                                                        TextColor = Color.Black.ToFormsColor(),
                                                        FontSize = 15,
                                                        TextDecorations = TextDecorations.Underline,
                                                        LineBreakMode = LineBreakMode.WordWrap,
                                                        HorizontalOptions = LayoutOptions.Center,
                                                        VerticalOptions = LayoutOptions.Center,

                                                    },
                                                    this.acceptTermsAndConditionSwitch,
                                                }
                                            },
                                        },
                                    },
                                    (this.confirmButton = new ButtonAppCompat (24)
                                    {
                                        Text = Localization.Activate,
                                        TextColor = Color.White.ToFormsColor(),
                                        BackgroundColor = Color.LightGray.ToFormsColor(),
                                        FontSize = 24,
                                        CornerRadius = 20,
                                        IsEnabled = false,
                                    }),
                                    new Label
                                    {
                                        Text = Localization.SendANewCode,
                                        TextColor = Color.Link.ToFormsColor(),
                                        LineBreakMode = LineBreakMode.WordWrap,
                                        GestureRecognizers =
                                        {
                                            new TapGestureRecognizer
                                            {
                                                // The "send a new code" link closes this modal; the
                                                // null arguments are ignored by the handler.
                                                Command = new Command(() => OnNewCodeTapped(null, null))
                                            }
                                        }
                                    },
                                    }
                            }
                        }
                    }
                };

                this.confirmationCodeEntry.TextChanged += ConfirmationCodeEntry_TextChanged;
                // Copies the switch state into IsToggled and enables the Activate button only
                // while the switch is on.
                this.acceptTermsAndConditionSwitch.Toggled += (object sender, ToggledEventArgs e) =>
                {
                    IsToggled = (sender as Switch).IsToggled;
                    switchButtonAvailability(IsToggled);
                };
                this.confirmButton.Clicked += this.OnButtonClicked;
            }

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The presented flag stays true until the new-code link or a successful activation
            // clears it.
            Settings.isConfirmDevicePresented = true;
            this.confirmationCodeEntry.Focus();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Runs on every text change; only when the entry has focus and holds at least four
        /// characters does it switch IsEnabled off and straight back on.
        /// </summary>
        void ConfirmationCodeEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = sender as Entry;
            if (entry.IsFocused && entry.Text.Length >= 4)
            {
                entry.IsEnabled = false;
                entry.IsEnabled = true;


            }

        }

        async void OnNewCodeTapped(object sender, EventArgs e)
        {
            // Clears the remembered number and the presented flag before leaving, so neither
            // carries over to the page beneath.
            Settings.LastUsedPhoneNumber = String.Empty;
            Settings.isConfirmDevicePresented = false;
            await this.Navigation.PopModalAsync();
        }


        void OnButtonClicked(object sender, EventArgs e)
        {
            // The event is recorded on every click, including clicks ignored by the buttonPressed
            // guard.
            GoogleAnalyticsServiceConnect.TrackAppEvent
                (GoogleAnalyticsEventCategory.ConfirmDeviceButtonPress, "Confirm device button pressed");

            if (!this.buttonPressed)
            {
                this.buttonPressed = true;


                // Accepted only when there are exactly four characters and all are digits: "0427"
                // is sent, while "427" or "42a7" gives the error alert. In .NET, \d also matches
                // non-ASCII Unicode digits.
                if (this.confirmationCodeEntry.Text != null && this.confirmationCodeEntry.Text.Length == 4 
                    && Regex.IsMatch(this.confirmationCodeEntry.Text, @"^\d+$"))
                {
                    confirmDevice();
                 
                }
                else
                {
                    this.showConfirmCodeError();
                }
            }
        }
        async void showConfirmCodeError()
        {
           
            // The flag is cleared before the alert is awaited, so the button works again as soon
            // as the check fails.
            this.buttonPressed = false;
            await DisplayAlert(Localization.errorTitle,
              Localization.ActivationCodeMustBe4Digits, "OK");
        }
        /// <summary>
        /// Shows the spinner and disables Activate for the whole round trip, then branches first on
        /// response.ok and then on messageType. Each failure branch stops the spinner, clears
        /// buttonPressed and shows its own alert.
        /// </summary>
        async void confirmDevice()
        {
            this.activityIndicator.IsRunning = true;
            this.switchButtonAvailability(false);
            var sender = new RequestSender();
            AuthenticatedMessageResponse response = await sender.sendConfirmDeviceRequest(this.confirmationCodeEntry.Text);
            if (response.ok)
            {

                var message = response.message;
                // Only this message type carries a ConfirmDeviceResult as its JSON body.
                if (response.messageType.Equals(MessageType.APP_ACTIVATE_AND_LOGIN_RESPONSE))
                {
                    ConfirmDeviceResult confirmDeviceResult =
                        JsonConvert.DeserializeObject<ConfirmDeviceResult>(message);
                    // An ok reply with a missing or empty confirmationCode still counts as a
                    // failed check.
                    if (confirmDeviceResult.confirmationCode == null ||
                        confirmDeviceResult.confirmationCode.Length == 0)
                    {
                        this.buttonPressed = false;
                        this.activityIndicator.IsRunning = false;
                        await DisplayAlert(Localization.errorTitle,
                            Localization.ErrorCheckCode, "OK");
                    }
                    else
                    {
                        GoogleAnalyticsServiceConnect.TrackAppEvent
                            (GoogleAnalyticsEventCategory.ConfirmDeviceOk, "Confirm device OK");

                        // Identity, payment and invoice-fee values from the reply are all written
                        // to Settings before navigation, so the main page set below can read them.
                        Settings.ConfirmationCode = confirmDeviceResult.confirmationCode;
                        Settings.UserId = confirmDeviceResult.userId;
                        Settings.UserName = confirmDeviceResult.userName;
                        Settings.Msisdn = confirmDeviceResult.msisdn;
                        Settings.customerHasValidPaymentMethod = confirmDeviceResult.customerHasValidPaymentMethod;
                        Settings.invoiceTimeframeElectronic = confirmDeviceResult.invoiceFeeConfiguration.invoiceTimeframeInDaysElectronic;
                        Settings.invoiceTimeframeDaysPaper = confirmDeviceResult.invoiceFeeConfiguration.invoiceTimeframeInDaysPaper;
                        Settings.invoiceFeePaper = confirmDeviceResult.invoiceFeeConfiguration.invoiceFeePaper;
                        Settings.invoiceFeeElectronic = confirmDeviceResult.invoiceFeeConfiguration.invoiceFeeElectronic;
                        Settings.RegisterStatus = true;
                        Settings.comesFromRegister = true;
                        Settings.isConfirmDevicePresented = false;
                        // The modal pop is queued on the main thread and not awaited, so
                        // SetMainPage runs right after it on the current path.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.Navigation.PopModalAsync();

                        });
                        app.SetMainPage();
                    }
                }
                else if (response.messageType.Equals(MessageType.APP_ERROR_RESPONSE))
                {
                    AppErrorResponse errorResponse =
                        JsonConvert.DeserializeObject<AppErrorResponse>(message);
                    // An UNAUTHORIZED error means the code was wrong; any other error string falls
                    // back to the generic "check the code" message.
                    if (errorResponse.error.Equals("UNAUTHORIZED"))
                    {
                        this.buttonPressed = false;
                        this.activityIndicator.IsRunning = false;
                        await DisplayAlert(Localization.errorTitle,
                            Localization.WrongCode, "OK");
                    }
                    else
                    {
                        this.buttonPressed = false;
                        this.activityIndicator.IsRunning = false;
                        await DisplayAlert(Localization.errorTitle,
                            Localization.ErrorCheckCode,
                            "OK");
                    }
                   
                }
                else
                {
                    // Any other message type gets the same connection-error alert as a reply that
                    // was not ok.
                    this.buttonPressed = false;
                    this.activityIndicator.IsRunning = false;
                    await DisplayAlert(Localization.errorTitle,
                        Localization.ErrorInternetConnectionCode, "OK");
                }
            }
            else
            {
                this.buttonPressed = false;
                this.activityIndicator.IsRunning = false;
                await DisplayAlert(Localization.errorTitle,
                    Localization.ErrorInternetConnectionCode, "OK");
            }

            // Runs after every branch, success included, and turns Activate back on directly
            // rather than through IsToggled.
            this.switchButtonAvailability(true);
        }

        public void OnTermsAndConditionsClick(object sender, EventArgs e)
        {
            // Opens the terms document outside the app.
            Device.OpenUri(new Uri("https://assets.carpark-app.example/pdf/Villkor.pdf"));
        }
        public void OnTermsAndConditionsAccepted(object sender, EventArgs e)
        {
            // Flips IsToggled and pushes it to the switch; the change raises the switch's Toggled
            // handler, which recomputes the same value and calls switchButtonAvailability again.
            IsToggled = !IsToggled;
            acceptTermsAndConditionSwitch.IsToggled = IsToggled;
            switchButtonAvailability(IsToggled);
        }
        /// <summary>
        /// Marshals to the main thread because it is also called after awaits in confirmDevice.
        /// True gives the StartParkingButton colour and enables the button; false gives grey and
        /// disables it.
        /// </summary>
        void switchButtonAvailability(bool isAvailable)
        {
            if (isAvailable)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.confirmButton.BackgroundColor = Color.StartParkingButton.ToFormsColor();
                    this.confirmButton.IsEnabled = true;

                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.confirmButton.BackgroundColor = Color.LightGray.ToFormsColor();
                    this.confirmButton.IsEnabled = false;
                });
            }
        }
    }
}
