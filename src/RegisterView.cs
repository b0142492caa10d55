/*
 * Builds a phone registration screen that collects a country calling code and a mobile number,
 * then asks the backend to send a verification code. The picker is built by pairing two parallel
 * lists by index, and its selection is parsed back into the pickerSelection prefix. A tap passes
 * the static buttonPressed guard, the raw length check and a persisted three-per-window rate limit
 * before getFormattedPhoneNumber normalizes the number for RequestSender. On success the number is
 * saved in Settings and ConfirmDeviceView is pushed modally. OnAppearing reopens that view when a
 * saved number shows a confirmation is still pending.
 */
using DorneNor.Shared.Standard;
using Newtonsoft.Json;
using Plugin.XamJam.Screen;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    /// <summary>
    /// Registration page; the layout is built once in the constructor, and all request logic runs
    /// from the send button's Clicked handler.
    /// </summary>
    public class RegisterView : BaseView
    {
        ButtonAppCompat registerButton;
        Entry phoneNbrEntry;
        Picker countryCode;
        App app;
        /// <summary>
        /// Static, so the flag is shared by every RegisterView instance. It blocks repeated taps
        /// while a request is in flight, and every failure path in registerDevice clears it again.
        /// On success it stays true while ConfirmDeviceView is shown.
        /// </summary>
        public static bool buttonPressed;
        /// <summary>
        /// Prefix used by getFormattedPhoneNumber. It starts at "46" because the picker's initial
        /// SelectedIndex 0 is "Sweden +46", and setting it in the initializer happens before
        /// SelectedIndexChanged is attached, so the handler never fires for that first selection.
        /// </summary>
        string pickerSelection = "46";
        ConfirmDeviceView confirmDeviceView;
        /// <summary>
        /// Shares a row with the back button and the phone icon; registerDevice starts it only once
        /// validation and rate limiting have passed.
        /// </summary>
        ActivityIndicator activityIndicator = new ActivityIndicator() { HorizontalOptions = LayoutOptions.End, Color = Color.Blue.ToFormsColor() };

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, not just the first, so returning to this page while a
            // confirmation is pending pushes the confirm view again.
            CheckToGoConfirm();
        }

        public RegisterView(App app)
        {
            // Resets the shared static flag so a new page is never left blocked by a tap from an
            // earlier instance.
            buttonPressed = false;
            this.app = app;
            StackLayout mainLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Background.ToFormsColor(),
                Spacing = 20
            };

            StackLayout inputView = new StackLayout
            {
                Padding = new Thickness(20, 50),
                Margin = new Thickness(10, 10),
                BackgroundColor = Color.White.ToFormsColor(),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Added to the header row on every platform, but it gets an image and a click handler
            // only inside the iOS branch below; elsewhere it stays a transparent 50x50 box.
            var backButton = new ButtonAppCompat(24)
            {
                HeightRequest = 50,
                WidthRequest = 50,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                CornerRadius = 20
            };
            //Have no navigation bar in iOS. So we need a button to go back
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                FontAwesomeIcon leftArrow = new FontAwesomeIcon(FontAwesomeIcon.Icon.ArrowCircleLeft)
                {
                    FontSize = 50,
                    TextColor = Color.Black.ToFormsColor()
                };
                // Reuses only the file source of the rendered icon's image, so the button shows
                // the arrow as its image.
                backButton.Image = new FileImageSource() { File = leftArrow.Image.File };
                backButton.Clicked += (sender, e) =>
                {
                    // Not awaited; the handler returns at once while the modal pops.
                    Navigation.PopModalAsync();
                };
            }

            FontAwesomeIcon icon = new FontAwesomeIcon(FontAwesomeIcon.Icon.MobilePhone) { FontSize = 50, TextColor = Color.Black.ToFormsColor(), HorizontalOptions = LayoutOptions.Center };

            Label textLabel = new Label
            {
                Text = Localization.EnterYourMobileNumber,
                FontSize = 24,
                TextColor = Color.Black.ToFormsColor(),
                LineBreakMode = LineBreakMode.WordWrap
            };

            var grid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // One fixed 60-unit row with two equal star columns: the country picker goes in column
            // 0 and the number entry in column 1.
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(60) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            List<string> countryNames = registerCountries();
            List<string> areaCodeNames = registerAreaCodes();
            List<string> pickerNames = new List<string>();

            // Pairs the two lists by position, so registerAreaCodes must list codes in the same
            // order as registerCountries and have at least as many entries. Example: index 0 gives
            // "Sweden +46".
            int counter = 0;
            foreach (var country in countryNames)
            {
                pickerNames.Add(country + " +" + areaCodeNames[counter]);
                counter++;
            }

            countryCode = new Picker
            {
                Title = "Country code",
                ItemsSource = pickerNames,
                IsEnabled = true,
                SelectedIndex = 0,
                FontSize = 18,
            };

            // Takes the text after the last '+' as the prefix. Example: "Sweden +46" splits into
            // "Sweden " and "46", so pickerSelection becomes "46".
            countryCode.SelectedIndexChanged += (object sender, EventArgs args) =>
            {
                // Goes through Items rather than ItemsSource; the index comes straight from the
                // picker's SelectedIndex.
                string picked = countryCode.Items[countryCode.SelectedIndex];
                var split = picked.Split('+');
                pickerSelection = split[split.Length - 1];
            };

            //Seems the iOS version is very sensitive to height options. Therefore we need to specify the entry area in Columns
            phoneNbrEntry = new Entry
            {
                Placeholder = Localization.MobileNumber,
                FontSize = 18,
                BackgroundColor = Color.White.ToFormsColor(),
                TextColor = Color.Black.ToFormsColor(),
                Keyboard = Keyboard.Telephone,
                WidthRequest = CrossScreen.Current.Size.Width / 2 - 20
            };

            // The Grid.Children.Add(view, column, row) overload places the picker at column 0, row
            // 0 and the entry at column 1, row 0.
            grid.Children.Add(countryCode, 0, 0);
            grid.Children.Add(phoneNbrEntry, 1, 0);

            Label textFieldlabel = new Label
            {
                Text = Localization.ActivationCodeWillBeSent,
                TextColor = Color.Black.ToFormsColor(),
                LineBreakMode = LineBreakMode.WordWrap
            };

            registerButton = new ButtonAppCompat(24)
            {
                Text = Localization.Send,
                VerticalOptions = LayoutOptions.End,
                TextColor = Color.White.ToFormsColor(),
                FontSize = 24,
                CornerRadius = 20,
                BackgroundColor = Color.StartParkingButton.ToFormsColor()
            };

            registerButton.Clicked += OnButtonClicked;

            // Header row, centered horizontally: back button, phone icon, then the activity
            // indicator at the end.
            StackLayout activityIndicatorPosition = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.CenterAndExpand };
            activityIndicatorPosition.Children.Add(backButton);
            activityIndicatorPosition.Children.Add(icon);
            activityIndicatorPosition.Children.Add(activityIndicator);
            inputView.Children.Add(activityIndicatorPosition);
            inputView.Children.Add(textLabel);
            inputView.Children.Add(grid);
            inputView.Children.Add(textFieldlabel);
            inputView.Children.Add(registerButton);
            mainLayout.Children.Add(inputView);

            // Logged once when the page is constructed, not on each appearance.
            GoogleAnalyticsServiceConnect.TrackAppPage("Register View");
            Content = mainLayout;
        }

        /// <summary>
        /// The analytics event is sent for every tap, including taps ignored while a request is
        /// already running.
        /// </summary>
        void OnButtonClicked(object sender, EventArgs e)
        {

            GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.RegisterButtonPress, "Register button pressed");
            // Only the first tap starts registerDevice; the flag stays set until a failure path
            // clears it.
            if (!buttonPressed)
            {
                buttonPressed = true;
                registerDevice();
            }
        }

        private void CheckToGoConfirm()
        {
            // A stored last-used number means an earlier request succeeded (registerDevice saves
            // it only then). The confirm view is pushed again unless Settings already flags it as
            // presented. The push is not awaited.
            if (Settings.LastUsedPhoneNumber != "" && !Settings.isConfirmDevicePresented)
            {
                //We are waiting for confirmation
                Navigation.PushModalAsync(new ConfirmDeviceView(app, Settings.LastUsedPhoneNumber));

            }
        }

        //Max 3 retries in 2 minutes.
        //Also, store the time otherwise user can exit the app, reopen the app and retry
        private bool CanSendVerificationCode()
        {
            // Persisted counter plus timestamp. Counts 0, 1 and 2 pass, each increments the
            // counter and restamps the time, so the third send leaves count at 3. At 3, whole
            // minutes since the last stamp are counted, truncated. Example: 1 min 59 s gives 1, so
            // the request is refused. At 2 or more minutes the counter resets to 0 and the request
            // passes.
            var count = Settings.VerificationCodeCounter;
            if (count.CompareTo(3) == -1)
            {
                Settings.VerificationCodeCounter = Settings.VerificationCodeCounter + 1;
                // Stored as a fixed-format string so ParseExact below can read it back with the
                // same pattern across app restarts.
                Settings.VerificationCodeTimestamp = DateTime.Now.ToString("yyyyMMddHHmmssffff");
                return true;
            }
            else
            {
                // ParseExact with a null provider uses the current culture. Truncating via the int
                // cast means only whole minutes count.
                var deltaTime = (int)(DateTime.Now - DateTime.ParseExact(Settings.VerificationCodeTimestamp, "yyyyMMddHHmmssffff", null)).TotalMinutes;
                if (deltaTime.CompareTo(2) == -1)
                {
                    //Less than 2 minutes has passed. To many verification codes
                    return false;
                }
                else
                {
                    //more than 2 minutes have passed since last request. Start over
                    Settings.VerificationCodeTimestamp = DateTime.Now.ToString("yyyyMMddHHmmssffff");
                    // The request that triggers the reset leaves the counter at 0, not 1, so three
                    // more sends are allowed before the time check applies again.
                    Settings.VerificationCodeCounter = 0;
                    return true;
                }

            }
        }

        /// <summary>
        /// Async void because it is started from a UI event handler; every branch that does not
        /// reach ConfirmDeviceView stops the spinner, clears buttonPressed and shows an alert, so
        /// the user can tap again.
        /// </summary>
        private async void registerDevice()
        {
            RequestSender requestSender = new RequestSender();

            //Validate number
            string phoneNbr = phoneNbrEntry.Text;

            // Checks the raw text, spaces and punctuation included, before formatting. The length
            // must be 6 to 15 characters, and Text is null when nothing was typed.
            if (phoneNbr != null && phoneNbr.Length > 5 && phoneNbr.Length < 16)
            {
                // Runs before the network call, so a send counts against the limit even if the
                // request later fails.
                if (CanSendVerificationCode())
                {
                    activityIndicator.IsRunning = true;

                    //Can we Sms right now?
                    AuthenticatedMessageResponse response = await requestSender.getRegisterDeviceResult(getFormattedPhoneNumber(phoneNbr));

                    // ok covers the transport level only; the body's own success flag is checked
                    // after deserialization below.
                    if (response.ok)
                    {
                        //Check if we have a result
                        await Task.Factory.StartNew(() =>
                        {
                            // Deserialization runs on a thread-pool task; a malformed message
                            // faults that task instead of throwing here.
                            RegisterDeviceResult registerresult = JsonConvert.DeserializeObject<RegisterDeviceResult>(response.message);
                            return registerresult;

                        }).ContinueWith(async (t) =>
                        {
                            // IsFaulted is tested before Result, because reading Result on a
                            // faulted task rethrows its exception. The continuation uses
                            // TaskScheduler.FromCurrentSynchronizationContext, so this lambda runs
                            // on the UI context, where the spinner, navigation and alerts can be
                            // touched.
                            if (!t.IsFaulted && t.Result != null && t.Result.success)
                            {
                                GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.RegisterOk, "Register ok");
                                activityIndicator.IsRunning = false;
                                // Saves the number as typed, not the formatted one;
                                // CheckToGoConfirm later passes this same text to
                                // ConfirmDeviceView.
                                Settings.LastUsedPhoneNumber = phoneNbr;

                                //Start listening for SMS for 5 minutes. Handled by native code.
                                CommonServices.ListenToSmsRetriever();
                                //Show modal dialog, so that we cant go back
                                await Navigation.PushModalAsync(new ConfirmDeviceView(app, phoneNbr));
                            }
                            else
                            {
                                // Covers a faulted deserialization, a null result and a result
                                // whose success flag is false; all three show the same connection
                                // error.
                                activityIndicator.IsRunning = false;
                                buttonPressed = false;
                                await DisplayAlert(Localization.errorTitle, Localization.errorCheckCodeInternetConnection, "OK");
                            }
                        }, TaskScheduler.FromCurrentSynchronizationContext());
                    }
                    else
                    {
                        // The request itself was not ok, so the reply is never deserialized.
                        activityIndicator.IsRunning = false;
                        buttonPressed = false;
                        //Show messeag. Unable to send verification
                        await DisplayAlert(Localization.errorTitle, Localization.errorCheckCodeInternetConnection, "OK");
                    }
                }
                else
                {
                    // Reached only when CanSendVerificationCode refused, so the stored counter and
                    // timestamp are left as they were.
                    activityIndicator.IsRunning = false;
                    buttonPressed = false;
                    await DisplayAlert(Localization.errorTitle, Localization.tooManyVerificationCodes, "Ok");
                }
            }
            else
            {
                //Give message about number
                activityIndicator.IsRunning = false;
                // The number failed the raw length check, so nothing is sent and the rate-limit
                // counter is not touched.
                buttonPressed = false;
                await DisplayAlert(Localization.errorTitle, Localization.InvalidMobileNumber, "OK");
            }
        }

        /// <summary>
        /// A leading '+' (after optional whitespace) becomes "00", then every non-digit is dropped.
        /// Example: "+46 70-123 45 67" becomes "0046701234567", and the leading "00" is stripped to
        /// give "46701234567". With pickerSelection "47", "070-123 45 67" becomes "0701234567", the
        /// single "0" is replaced to give "47701234567", and "701234567" just gets the prefix, also
        /// giving "47701234567".
        /// </summary>
        private string getFormattedPhoneNumber(string phoneNumber)
        {
            //A leading plus is the international prefix, as "00"
            phoneNumber = Regex.Replace(phoneNumber, @"^\s*\+", "00");
            //Strip all non numeric chars
            phoneNumber = Regex.Replace(phoneNumber, @"[^0-9]+", "");

            // Add country code to numbers not in International format
            if (phoneNumber.StartsWith("00"))
            {
                //Remove the leading "00"
                phoneNumber = phoneNumber.Substring(2);
            }
            else if (phoneNumber.StartsWith("0"))
            {
                //Remove the leading "0"
                phoneNumber = pickerSelection + phoneNumber.Substring(1);
            }
            else
            {
                // No leading zero, so the digits are treated as a national number and the selected
                // calling code goes in front.
                phoneNumber = pickerSelection + phoneNumber;
            }
            // Empty input returns just the prefix, though registerDevice only calls this after its
            // 6 to 15 character check.
            return phoneNumber;
        }

        /// <summary>
        /// Display names for the picker. The first four entries come before the alphabetical run,
        /// so index 0 ("Sweden") is the default selection.
        /// </summary>
        public List<string> registerCountries()
        {
            List<string> temp = new List<string>();
            temp.Add("Sweden");
            temp.Add("Denmark");
            temp.Add("Norway");
            temp.Add("Finland");
            temp.Add("Afghanistan");
            temp.Add("Albania");
            temp.Add("Algeria");
            temp.Add("Andorra");
            temp.Add("Angola");
            temp.Add("Argentina");
            temp.Add("Armenia");
            temp.Add("Aruba");
            temp.Add("Ascension");
            temp.Add("Australia");
            temp.Add("Austria");
            temp.Add("Azerbaijan");
            temp.Add("Bahrain");
            temp.Add("Bangladesh");
            temp.Add("Belarus");
            temp.Add("Belgium");
            temp.Add("Belize");
            temp.Add("Benin");
            temp.Add("Bhutan");
            temp.Add("Bolivia");
            temp.Add("Bosnia and Herzegovina");
            temp.Add("Botswana");
            temp.Add("Brazil");
            temp.Add("Bulgaria");
            temp.Add("Burkina Faso");
            temp.Add("Burundi");
            temp.Add("Cambodia");
            temp.Add("Cameroon");
            temp.Add("Canada");
            temp.Add("Cape Verde");
            temp.Add("Central African Republic");
            temp.Add("Chad");
            temp.Add("Chatham Island, New Zealand");
            temp.Add("Chile");
            temp.Add("China");
            temp.Add("Colombia");
            temp.Add("Comoros");
            temp.Add("Congo");
            temp.Add("Costa Rica");
            temp.Add("Croatia");
            temp.Add("Cuba");
            temp.Add("Cyprus");
            temp.Add("Czech Republic");
            temp.Add("Djibouti");
            temp.Add("Ecuador");
            temp.Add("Egypt");
            temp.Add("El Salvador");
            temp.Add("Equatorial Guinea");
            temp.Add("Eritrea");
            temp.Add("Estonia");
            temp.Add("eSwatini");
            temp.Add("Ethiopia");
            temp.Add("Fiji");
            temp.Add("France");
            temp.Add("Gambia");
            temp.Add("Georgia");
            temp.Add("Germany");
            temp.Add("Ghana");
            temp.Add("Gibraltar");
            temp.Add("Greece");
            temp.Add("Greenland");
            temp.Add("Haiti");
            temp.Add("Honduras");
            temp.Add("Hong Kong");
            temp.Add("Hungary");
            temp.Add("Iceland");
            temp.Add("India");
            temp.Add("Indonesia");
            temp.Add("Iran");
            temp.Add("Iraq");
            temp.Add("Ireland");
            temp.Add("Israel");
            temp.Add("Italy");
            temp.Add("Ivory Coast");
            temp.Add("Japan");
            temp.Add("Jordan");
            temp.Add("Kenya");
            temp.Add("Korea, South");
            temp.Add("Kosovo");
            temp.Add("Kuwait");
            temp.Add("Kyrgyzstan");
            temp.Add("Laos");
            temp.Add("Latvia");
            temp.Add("Lebanon");
            temp.Add("Liberia");
            temp.Add("Libya");
            temp.Add("Liechtenstein");
            temp.Add("Lithuania");
            temp.Add("Luxembourg");
            temp.Add("Macau");
            temp.Add("Madagascar");
            temp.Add("Malawi");
            temp.Add("Malaysia");
            temp.Add("Maldives");
            temp.Add("Malta");
            temp.Add("Mexico");
            temp.Add("Monaco");
            temp.Add("Mongolia");
            temp.Add("Montenegro");
            temp.Add("Morocco");
            temp.Add("Nepal");
            temp.Add("Netherlands");
            temp.Add("New Zealand");
            temp.Add("Nigeria");
            temp.Add("Macedonia");
            temp.Add("Oman");
            temp.Add("Pakistan");
            temp.Add("Palestine, State of");
            temp.Add("Panama");
            temp.Add("Papua New Guinea");
            temp.Add("Paraguay");
            temp.Add("Peru");
            temp.Add("Philippines");
            temp.Add("Poland");
            temp.Add("Portugal");
            temp.Add("Qatar");
            temp.Add("Romania");
            temp.Add("Russia");
            temp.Add("Samoa");
            temp.Add("San Marino");
            temp.Add("Saudi Arabia");
            temp.Add("Senegal");
            temp.Add("Serbia");
            temp.Add("Seychelles");
            temp.Add("Sierra Leone");
            temp.Add("Singapore");
            temp.Add("Slovakia");
            temp.Add("Slovenia");
            temp.Add("South Africa");
            temp.Add("South Sudan");
            temp.Add("Spain");
            temp.Add("Sri Lanka");
            temp.Add("Sudan");
            temp.Add("Switzerland");
            temp.Add("Syria");
            temp.Add("Taiwan");
            temp.Add("Thailand");
            temp.Add("Togo");
            temp.Add("Tunisia");
            temp.Add("Turkey");
            temp.Add("Turkmenistan");
            temp.Add("Uganda");
            temp.Add("Ukraine");
            temp.Add("United Arab Emirates");
            temp.Add("United Kingdom");
            temp.Add("United States");
            temp.Add("Uruguay");
            temp.Add("Venezuela");
            temp.Add("Vietnam");
            temp.Add("Yemen");
            temp.Add("Zambia");
            temp.Add("Zimbabwe");

            return temp;
        }
        /// <summary>
        /// Calling codes aligned by index with registerCountries; the picker label and
        /// pickerSelection both come from the entry at the same position. Some codes repeat, e.g.
        /// "1" and "64" each appear twice, so the code alone cannot identify the country.
        /// </summary>
        public List<string> registerAreaCodes()
        {
            //Must follow order of countries. This should be implemeted more robustly. But as for now
            List<string> temp = new List<string>();
            // Index 0; it matches the initial pickerSelection value and the picker's SelectedIndex
            // of 0.
            temp.Add("46");
            temp.Add("45");
            temp.Add("47");
            temp.Add("358");
            temp.Add("93");
            temp.Add("355");
            temp.Add("213");
            temp.Add("376");
            temp.Add("244");
            temp.Add("54");
            temp.Add("374");
            temp.Add("297");
            temp.Add("247");
            temp.Add("61");
            temp.Add("43");
            temp.Add("994");
            temp.Add("973");
            temp.Add("880");
            temp.Add("375");
            temp.Add("32");
            temp.Add("501");
            temp.Add("229");
            temp.Add("975");
            temp.Add("591");
            temp.Add("387");
            temp.Add("267");
            temp.Add("55");
            temp.Add("359");
            temp.Add("226");
            temp.Add("257");
            temp.Add("855");
            temp.Add("237");
            temp.Add("1");
            temp.Add("238");
            temp.Add("236");
            temp.Add("235");
            temp.Add("64");
            temp.Add("56");
            temp.Add("86");
            temp.Add("57");
            temp.Add("269");
            temp.Add("242");
            temp.Add("506");
            temp.Add("385");
            temp.Add("53");
            temp.Add("357");
            temp.Add("420");
            temp.Add("253");
            temp.Add("593");
            temp.Add("20");
            temp.Add("503");
            temp.Add("240");
            temp.Add("291");
            temp.Add("372");
            temp.Add("268");
            temp.Add("251");
            temp.Add("679");
            temp.Add("33");
            temp.Add("220");
            temp.Add("995");
            temp.Add("49");
            temp.Add("233");
            temp.Add("350");
            temp.Add("30");
            temp.Add("299");
            temp.Add("509");
            temp.Add("504");
            temp.Add("852");
            temp.Add("36");
            temp.Add("354");
            temp.Add("91");
            temp.Add("62");
            temp.Add("98");
            temp.Add("964");
            temp.Add("353");
            temp.Add("972");
            temp.Add("39");
            temp.Add("225");
            temp.Add("81");
            temp.Add("962");
            temp.Add("254");
            temp.Add("82");
            temp.Add("383");
            temp.Add("965");
            temp.Add("996");
            temp.Add("856");
            temp.Add("371");
            temp.Add("961");
            temp.Add("231");
            temp.Add("218");
            temp.Add("423");
            temp.Add("370");
            temp.Add("352");
            temp.Add("853");
            temp.Add("261");
            temp.Add("265");
            temp.Add("60");
            temp.Add("960");
            temp.Add("356");
            temp.Add("52");
            temp.Add("377");
            temp.Add("976");
            temp.Add("382");
            temp.Add("212");
            temp.Add("977");
            temp.Add("31");
            temp.Add("64");
            temp.Add("234");
            temp.Add("389");
            temp.Add("968");
            temp.Add("92");
            temp.Add("970");
            temp.Add("507");
            temp.Add("675");
            temp.Add("595");
            temp.Add("51");
            temp.Add("63");
            temp.Add("48");
            temp.Add("351");
            temp.Add("974");
            temp.Add("40");
            temp.Add("7");
            temp.Add("685");
            temp.Add("378");
            temp.Add("966");
            temp.Add("221");
            temp.Add("381");
            temp.Add("248");
            temp.Add("232");
            temp.Add("65");
            temp.Add("421");
            temp.Add("386");
            temp.Add("27");
            temp.Add("211");
            temp.Add("34");
            temp.Add("94");
            temp.Add("249");
            temp.Add("41");
            temp.Add("963");
            temp.Add("886");
            temp.Add("66");
            temp.Add("228");
            temp.Add("216");
            temp.Add("90");
            temp.Add("993");
            temp.Add("256");
            temp.Add("380");
            temp.Add("971");
            temp.Add("44");
            temp.Add("1");
            temp.Add("598");
            temp.Add("58");
            temp.Add("84");
            temp.Add("967");
            temp.Add("260");
            temp.Add("263");
            // A new list is returned on each call; the constructor uses it once to build the
            // picker labels.
            return temp;
        }
    }
}
