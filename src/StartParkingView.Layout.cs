/*
 * Builds the start-parking page entirely in code and wires its handlers. A top bar (menu button,
 * logo, spacer and activity indicator) sits above a two-column grid of tap areas for the
 * registration number and the zone. Below that, a scroll view holds the help and address area, the
 * timer, the price and end-time labels, the auto-stop slider row, a hidden change-stop-time panel,
 * and the start and ongoing-ticket buttons. Initial texts and slider positions come from Settings,
 * and sizes shrink on short screens. The constructor ends by calling SetupLeftPanel and then
 * assigning baseContainer as the page content.
 */
using System;
using System.Reactive.Linq;
using System.Timers;
using Xamarin.Forms;
using DorneNor.Shared.Standard;
using DorneNor.Shared.Helpers;


using Plugin.XamJam.Screen;
using Plugin.XamJam.Screen.Abstractions;
using Xamarin.Essentials;
using Akavache;
using System.Reactive;



namespace DorneNor.Shared
{
    public partial class StartParkingView : SideBarPage
    {

        /// <summary>
        /// Creates every control, adds each to its parent layout and subscribes its handlers. The
        /// order of additions within each container sets the on-screen order, top to bottom or left
        /// to right.
        /// </summary>
        public StartParkingView(App app)
        {
            shouldCheckForStartedSession = true;

            // Starts hidden; it is the last child of the top bar.
            activityIndicator = new ActivityIndicator
            {
                Color = Color.StartParkingButton.ToFormsColor(),
                HeightRequest = 50,
                WidthRequest = 50,
                IsVisible = false
            };

            this.app = app;
            // The page draws its own top bar (menuStack) in place of the navigation bar.
            NavigationPage.SetHasNavigationBar(this, false);
            // Both button locks start released, and the shared Settings flag asks for the timer to
            // start.
            lockButtons = false;
            lockMenuButtons = false;
            Settings.shouldStartTimer = true;

            // A horizontal bar with children in this order: menu button, logo, emptyButton and
            // activityIndicator.
            menuStack = new StackLayout { VerticalOptions = LayoutOptions.Start, Orientation = StackOrientation.Horizontal, BackgroundColor = Color.White.ToFormsColor(), HeightRequest = 50, Spacing = 0 };

            menuButton = new ButtonAppCompat(18)
            {
                ImageSource = new FileImageSource
                {
                    File = "slideout_black.png"
                },
                HeightRequest = 50,
                WidthRequest = 50,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
            };
            menuButton.Clicked += OnMenuButtonClicked;

            zalreroLogo = new Image
            {
                Source = new FileImageSource { File = "zalrero_logo.png" },
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            // Has no text, image or handler. At the same 50 width as menuButton, it balances the
            // bar so the logo's CenterAndExpand keeps it near the middle.
            emptyButton = new ButtonAppCompat(18)
            {
                HeightRequest = 50,
                WidthRequest = 50,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
            };

            mainStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Background.ToFormsColor(),
                Spacing = 0,
            };

            // Wraps mainContainer so the lower part of the page can scroll when it is taller than
            // the screen.
            var scrollView = new ScrollView() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };

            mainContainer = new StackLayout
            {
                Margin = new Thickness(10, 0, 10, 10),
                BackgroundColor = Color.White.ToFormsColor(),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
            };

            BoxView boxView = new BoxView()
            {
                Color = Color.Background.ToFormsColor(),
                Margin = new Thickness(30, 10, 30, 0),
                HeightRequest = 1,
            };

            // Two equal star-width columns split the 75-high row between the registration-number
            // area (column 0) and the zone area (column 1).
            registrationNbrAndZoneGrid = new Grid
            {
                HeightRequest = 75,
                MinimumHeightRequest = 75,
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 1,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                }
            };

            cityAndStreetStack = new StackLayout { Padding = 10, VerticalOptions = LayoutOptions.Start };

            helpImage = new IconView()
            {
                HeightRequest = 100,
                Foreground = Color.Black.ToFormsColor(),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };
            // Uses the Swedish arrow image when the UI culture's language is "sv" and the English
            // one for every other language.
            if (Localization.Culture.TwoLetterISOLanguageName == "sv")
            {
                helpImage.Source = new FileImageSource
                {
                    File = "help_regnr_arrow.png"
                };
            }
            else
            {
                helpImage.Source = new FileImageSource
                {
                    File = "help_in_regnr_arrow_eng.png"
                };
            }
            // Hidden at start. Size and FontSize are both 32 here and are lowered together for
            // short screens further down.
            cityAndStreetLabel = new FixedSizeLabel(32)
            {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.DarkGrayButton.ToFormsColor(),
                FontSize = 32,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false,
            };

            // Overlays a red 22x22 count badge on a round list button. The badge's margin of (30,
            // 35) pushes it toward the button's lower right, and its corner radius of 11 (half of
            // 22) makes it a circle. Either control opens ongoingSessionsView.
            ongoingSessionsAbsoluteLayout = new AbsoluteLayout
            {
                HeightRequest = 60,
                WidthRequest = 60,
                IsVisible = false,
                Margin = new Thickness(10, 0, 10, 0),
            };

            // A corner radius of 25 on a 50x50 button renders it as a circle with a 4-wide border.
            ImageButton ongoingSessionsButton = new ImageButton()
            {
                Source = new FileImageSource
                {
                    File = "listUL.png"
                },
                WidthRequest = 50,
                HeightRequest = 50,
                BorderColor = Color.StartParkingButton.ToFormsColor(),
                BorderWidth = 4,
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.White.ToFormsColor(),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = 25,
            };

            // Initial badge text comes from numberOfOngoingSessions with a count of 0.
            ongoingSessionsNumberButton = new Button
            {
                Text = numberOfOngoingSessions(0),
                Font = Font.SystemFontOfSize(16, FontAttributes.Bold),
                WidthRequest = 22,
                HeightRequest = 22,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(30, 35, 0, 0),
                TextColor = Color.White.ToFormsColor(),
                BackgroundColor = Color.Red.ToFormsColor(),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = 11,
            };

            ongoingSessionsAbsoluteLayout.Children.Add(ongoingSessionsButton);
            ongoingSessionsAbsoluteLayout.Children.Add(ongoingSessionsNumberButton);
            ongoingSessionsButton.Clicked += ongoingSessionsView;
            ongoingSessionsNumberButton.Clicked += ongoingSessionsView;

            // Hidden until zone information is available; it sits in the second column next to the
            // sessions button.
            zoneInfoButton = new ButtonAppCompat(16)
            {
                Text = Localization.ZoneInfo,
                Font = Font.SystemFontOfSize(16),
                TextColor = Color.White.ToFormsColor(),
                BackgroundColor = Color.DarkGrayButton.ToFormsColor(),
                CornerRadius = 10,
                HeightRequest = 50,
                WidthRequest = 200,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false,
            };
            zoneInfoButton.Clicked += OnZoneInfoButtonClicked;

            ongoingSessionsGridLayout = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // Fixed widths of 60 (sessions button column) and 200 (zone info button) in a single
            // row 50 high.
            ongoingSessionsGridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            ongoingSessionsGridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = 200 });
            ongoingSessionsGridLayout.RowDefinitions.Add(new RowDefinition { Height = 50 });

            // when zoneInfo button is added:            
            double screenWidth = CrossScreen.Current.Size.Width;
            // Shifts the 200-wide button right toward the horizontal middle of the screen, less
            // 70. A width of 360 gives (360 - 200) / 2 - 70 = 10, and 414 gives 37. Narrow screens
            // can produce a negative margin.
            double zoneInfoMarginAdjust = (screenWidth - 200) / 2 - 70 ;
            // Thickness is a struct, so the margin is copied into a local, changed and assigned
            // back; setting Margin.Left directly would not compile.
            Thickness zoneInfoMargin = zoneInfoButton.Margin;
            zoneInfoMargin.Left = zoneInfoMarginAdjust;
            zoneInfoButton.Margin = zoneInfoMargin;

            ongoingSessionsGridLayout.Children.Add(ongoingSessionsAbsoluteLayout, 0, 0);
            ongoingSessionsGridLayout.Children.Add(zoneInfoButton, 1, 0);


            // Stacked top to bottom: help arrow, address label, then the sessions and zone info
            // row.
            cityAndStreetStack.Children.Add(helpImage);
            cityAndStreetStack.Children.Add(cityAndStreetLabel);
            cityAndStreetStack.Children.Add(ongoingSessionsGridLayout);

            timerStack = new StackLayout { VerticalOptions = LayoutOptions.Center };
            sliderStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };
            changeStopTimeSliderStack = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // Pushed to the bottom of mainContainer by EndAndExpand and kept at least 200 high.
            startButtonStack = new StackLayout { VerticalOptions = LayoutOptions.EndAndExpand, MinimumHeightRequest = 200, Padding = 10 };
            ongoingTicketStack = new StackLayout { VerticalOptions = LayoutOptions.StartAndExpand, MinimumHeightRequest = 200, Padding = new Thickness(10, 0, 10, 10) };
            // Hidden until the user opens the change-stop-time panel. It is nested inside
            // ongoingTicketStack further down.
            changeStopTimeStack = new StackLayout { VerticalOptions = LayoutOptions.StartAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, MinimumHeightRequest = 200, Padding = new Thickness(10, 0, 10, 10), IsVisible = false };

            changeStopTimeButtonsStack = new StackLayout { VerticalOptions = LayoutOptions.StartAndExpand, MinimumHeightRequest = 200, HorizontalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal };

            // The whole 400x200 area is tappable, not only the label button. Its gesture calls the
            // same handler with null sender and args, so OnRegNbrButtonClicked must not depend on
            // them.
            var regNbrTapArea = new StackLayout
            {
                HeightRequest = 200,
                WidthRequest = 400,
                Padding = new Thickness(20, 10, 10, 10),
                Spacing = 10,
                BackgroundColor = Color.Background.ToFormsColor(),
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };

            var regNbrIcon = new Image
            {
                Source = new FileImageSource { File = "icon_car.png" },
                HeightRequest = 35,
                WidthRequest = 35,
                HorizontalOptions = LayoutOptions.Center,
            };

            // Shows "..." until a registration number is stored. Once one exists, it is displayed
            // and the help arrow pointing at it is hidden.
            var registrationNumberString = "...";
            if (Settings.RegistrationNbr.Length > 0)
            {
                registrationNumberString = Settings.RegistrationNbr;
                helpImage.IsVisible = false;
            }

            registrationNbrLabel = new ButtonAppCompat(20, "#eeeeee")
            {
                Text = registrationNumberString,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.Black.ToFormsColor(),
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Background.ToFormsColor(),
                FontSize = 20,
            };
            registrationNbrLabel.Clicked += OnRegNbrButtonClicked;

            // Built the same way as the registration area. Its area tap calls zoneButtonClicked(),
            // while the label button itself uses OnZoneButtonClicked.
            var zoneTapArea = new StackLayout
            {
                HeightRequest = 200,
                WidthRequest = 400,
                Padding = new Thickness(20, 10, 10, 10),
                Spacing = 10,
                BackgroundColor = Color.Background.ToFormsColor(),
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };

            var regNbrZoneIcon = new Image
            {
                Source = new FileImageSource { File = "icon_pmeter_pin.png" },
                HeightRequest = 25,
                WidthRequest = 25,
                HorizontalOptions = LayoutOptions.Center,
            };

            zoneLabel = new ButtonAppCompat(20, "#eeeeee")
            {
                Text = "...",
                TextColor = Color.Black.ToFormsColor(),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Background.ToFormsColor(),
                FontSize = 20,
            };
            zoneLabel.Clicked += OnZoneButtonClicked;

            // Starts at 00:00:00 in the Expressway font at size 60. The short-screen block below
            // sets the same size again.
            timerLabel = new Label
            {
                Text = "00:00:00",
                FontFamily = "Expressway",
                TextColor = Color.DarkGrayButton.ToFormsColor(),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 60,
                HorizontalOptions = LayoutOptions.Center
            };

            timerStopTime = new FixedSizeLabel(18)
            {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.DarkGrayButton.ToFormsColor(),
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 25,
                WidthRequest = 250,
                IsVisible = false,
            };

            priceInfoText = new FixedSizeLabel(18)
            {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.DarkGrayButton.ToFormsColor(),
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 0, 20, 0)
            };

            endTimeInfoText = new FixedSizeLabel(18)
            {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.DarkGrayButton.ToFormsColor(),
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };

            menuStack.Children.Add(menuButton);
            menuStack.Children.Add(zalreroLogo);
            menuStack.Children.Add(emptyButton);
            menuStack.Children.Add(activityIndicator);

            regNbrTapArea.Children.Add(regNbrIcon);
            regNbrTapArea.Children.Add(registrationNbrLabel);
            var regNbrTapGesture = new TapGestureRecognizer
            {
                Command = new Command(() => OnRegNbrButtonClicked(null, null))
            };
            regNbrTapArea.GestureRecognizers.Add(regNbrTapGesture);

            zoneTapArea.Children.Add(regNbrZoneIcon);
            zoneTapArea.Children.Add(zoneLabel);
            var zoneTapGesture = new TapGestureRecognizer
            {
                Command = new Command(() => zoneButtonClicked())
            };
            zoneTapArea.GestureRecognizers.Add(zoneTapGesture);

            registrationNbrAndZoneGrid.Children.Add(regNbrTapArea, 0, 1);
            registrationNbrAndZoneGrid.Children.Add(zoneTapArea, 1, 1);

            // Runs after timerLabel and the three timer info labels exist, but before
            // reserveTimeInfo, the sliders and the timerStack children are created.
            setupTimerStacks();

            // Formats the stored selected minutes with the picker formatter. When the zone maximum
            // is lower, the block below replaces this text with the maximum.
            reserveTimeInfo = new FixedSizeLabel(18)
            {
                TextColor = Color.Black.ToFormsColor(),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                Text = AutoStopSliderValues.getFormatedTextFromPickerMinutes(Settings.ZoneSelectedMinutes),
                HeightRequest = 25,
                WidthRequest = 250
            };

            // Top to bottom: end time, price, stop time, then the reserved-time text.
            timerStack.Children.Add(endTimeInfoText);
            timerStack.Children.Add(priceInfoText);
            timerStack.Children.Add(timerStopTime);
            timerStack.Children.Add(reserveTimeInfo);

            // Shown in place of the slider when the zone has no positive maximum time.
            fixedTimeLabel = new FixedSizeLabel(18)
            {
                TextColor = Color.Black.ToFormsColor(),
                HorizontalOptions = LayoutOptions.Center,
                Text = Localization.CannotChangeTime,
                Padding = 10
            };

            // A positive ZoneMaxMinutes gives an adjustable slider over 0 to 1, positioned by
            // getValueForAutoStopSlider. If the stored selection exceeds the maximum, the label
            // shows the maximum instead; with a maximum of 120 and a selection of 180, it shows
            // the text for 120 minutes. Both branches set the slider value the same way.
            if (Settings.ZoneMaxMinutes > 0)
            {
                autoStopParkingSlider = new Slider
                {
                    Maximum = 1,
                    MinimumTrackColor = Color.StartParkingButton.ToFormsColor(),
                    MaximumTrackColor = Color.Gray.ToFormsColor(),
                };
                if (Settings.ZoneMaxMinutes < Settings.ZoneSelectedMinutes)
                {
                    autoStopParkingSlider.Value = getValueForAutoStopSlider();
                    reserveTimeInfo.Text = AutoStopSliderValues.getFormatedTextFromMinutes(Settings.ZoneMaxMinutes);
                }
                else
                {
                    autoStopParkingSlider.Value = getValueForAutoStopSlider();
                }
                
                // Subscribed after Value is assigned, so the initial positioning does not fire
                // OnReserveTimeSliderValueChanged.
                autoStopParkingSlider.ValueChanged += OnReserveTimeSliderValueChanged;

                sliderStack.Children.Add(autoStopParkingSlider);
            }
            else
            {
                // A slider is still created but not added to the layout, so later code such as the
                // width assignment can use autoStopParkingSlider without a null check.
                autoStopParkingSlider = new Slider { Maximum = 1 };
                sliderStack.Children.Add(fixedTimeLabel);
            }

            autoStopParkingButton = new ButtonAppCompat(16)
            {
                BackgroundColor = Color.StartParkingButton.ToFormsColor(),
                Padding = new Thickness(0, 0, 0, 0),
                CornerRadius = 5,
                WidthRequest = 30,
                HeightRequest = 25,
                ImageSource = new FileImageSource { File = "clock.png" }
            };
            autoStopParkingButton.Clicked += OnAutoStopParkingButtonClicked;
            // The clock button always follows either the slider or the fixed-time label in the
            // same row.
            sliderStack.Children.Add(autoStopParkingButton);

            timerChangeStopTime = new FixedSizeLabel(18)
            {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.DarkGrayButton.ToFormsColor(),
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 25,
                WidthRequest = 250,
                IsVisible = false,
            };

            priceInfoChangeStopTimeText = new FixedSizeLabel(18)
            {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.DarkGrayButton.ToFormsColor(),
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 250
            };

            endTimeInfoChangeStopTimeText = new FixedSizeLabel(18)
            {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.DarkGrayButton.ToFormsColor(),
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };

            // Mirrors reserveTimeInfo but uses the temporary selection, ZoneSelectedMinutesTemp,
            // for the change-stop-time panel.
            reserveChangeStopTimeInfo = new FixedSizeLabel(18)
            {
                TextColor = Color.Black.ToFormsColor(),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                Text = AutoStopSliderValues.getFormatedTextFromPickerMinutes(Settings.ZoneSelectedMinutesTemp),
                HeightRequest = 25,
                WidthRequest = 250
            };

            // Is on but disable so user cant move it
            changeStopTimeSliderDisabled = new Slider
            {
                Maximum = 1,
                MinimumTrackColor = Color.StartParkingButton.ToFormsColor(),
                MaximumTrackColor = Color.Gray.ToFormsColor(),
                Margin = new Thickness(0, 5, 0, 15),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ThumbImageSource = ImageSource.FromFile("transparent_image.png"),
                IsEnabled = false,
            };

            disabledSlider = new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Gray.ToFormsColor()
            };

            changeStopTimeSlider = new Slider
            {
                Maximum = 1,
                MinimumTrackColor = Color.StartParkingButton.ToFormsColor(),
                MaximumTrackColor = Color.Gray.ToFormsColor(),
                Margin = new Thickness(80, 5, 0, 15),
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // Both sliders share cell (0, 0). The disabled, thumbless slider spans the full width
            // underneath, while the active one starts 80 units in from the left. The active slider
            // is added second, so it is drawn on top and receives touches.
            changeStopTimeSliderStack.Children.Add(changeStopTimeSliderDisabled, 0, 0);
            changeStopTimeSliderStack.Children.Add(changeStopTimeSlider, 0, 0);

            // Same clamping as the auto-stop slider, based on the temporary selection. The handler
            // is attached only after the initial Value is set.
            if (Settings.ZoneMaxMinutes < Settings.ZoneSelectedMinutesTemp)
            {
                changeStopTimeSlider.Value = getValueForAutoStopSliderTemp();
                reserveChangeStopTimeInfo.Text = AutoStopSliderValues.getFormatedTextFromMinutes(Settings.ZoneMaxMinutes);
            }
            else
            {
                changeStopTimeSlider.Value = getValueForAutoStopSliderTemp();
            }
            changeStopTimeSlider.ValueChanged += OnChangeStopTimeSliderValueChanged;

            // Visibility is set from Settings.AllowUpdateStopTime further down.
            changeStopTimeButton = new ButtonAppCompat(18)
            {   
                TextColor = Color.Black.ToFormsColor(),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Text = Localization.ChangeStopTime + " >",
                BackgroundColor = Color.White.ToFormsColor(),
                Margin = new Thickness(0,0,0,10),

                IsVisible = false,
            };
            changeStopTimeButton.Clicked += OnChangeStopTimeClicked;

            changeStopTimeButtonSave = new ButtonAppCompat(18)
            {
                TextColor = Color.White.ToFormsColor(),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Text = Localization.Save,
                BackgroundColor = Color.StartParkingButton.ToFormsColor(),
                Padding = new Thickness(5,5,5,5),
                CornerRadius = 10,
            };
            changeStopTimeButtonSave.Clicked += OnChangeStopTimeSaveClicked;

            changeStopTimeButtonCancel = new ButtonAppCompat(18)
            {
                TextColor = Color.StartParkingButton.ToFormsColor(),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Text = Localization.ClosePopup,
                BackgroundColor = Color.White.ToFormsColor(),
                Padding = new Thickness(5,5,5,5),
                CornerRadius = 10,
            };
            changeStopTimeButtonCancel.Clicked += OnChangeStopTimeCancelClicked;

            changeStopTimeButtonsStack.Children.Add(changeStopTimeButtonSave);
            changeStopTimeButtonsStack.Children.Add(changeStopTimeButtonCancel);

            // Panel contents from top to bottom: end time, price, stop time, reserved time, the
            // overlaid sliders, then the Save and Cancel row.
            changeStopTimeStack.Children.Add(endTimeInfoChangeStopTimeText);
            changeStopTimeStack.Children.Add(priceInfoChangeStopTimeText);
            changeStopTimeStack.Children.Add(timerChangeStopTime);
            changeStopTimeStack.Children.Add(reserveChangeStopTimeInfo);
            changeStopTimeStack.Children.Add(changeStopTimeSliderStack);
            changeStopTimeStack.Children.Add(changeStopTimeButtonsStack);
            ongoingTicketStack.Children.Add(changeStopTimeStack);

            // The main call to action, 90 high; the short-screen block lowers it to 70.
            startButton = new ButtonAppCompat(32)
            {
                Text = Localization.startParking,
                Font = Font.SystemFontOfSize(32),
                WidthRequest = 300,
                HeightRequest = 90,
                TextColor = Color.White.ToFormsColor(),
                BackgroundColor = Color.StartParkingButton.ToFormsColor(),
                VerticalOptions = LayoutOptions.End,
                CornerRadius = 20,
            };
            startButton.Clicked += startButtonClicked;

            startButtonStack.Children.Add(startButton);

            // Hidden at start. It shares ongoingTicketStack with the change-stop-time panel and
            // the change button.
            ongoingTicketButton = new ButtonAppCompat(20)
            {
                Text = Localization.ActiveTicket,
                Font = Font.SystemFontOfSize(20),
                WidthRequest = 300,
                HeightRequest = 50,
                TextColor = Color.White.ToFormsColor(),
                BackgroundColor = Color.StartParkingButton.ToFormsColor(),
                VerticalOptions = LayoutOptions.End,
                IsVisible = false,
                CornerRadius = 20,
            };
            ongoingTicketButton.Clicked += ongoingTicketButtonClicked;

            if (Settings.AllowUpdateStopTime)
            {
                changeStopTimeButton.IsVisible = true;
            }
            else
            {
                changeStopTimeButton.IsVisible = false;
            }

            // Placed after the panel, so the change button and ongoing-ticket button appear below
            // it.
            ongoingTicketStack.Children.Add(changeStopTimeButton);  
            ongoingTicketStack.Children.Add(ongoingTicketButton);

            // Centred group holding the address area, a divider line, the timer, the info labels
            // and the slider row.
            StackLayout baseStackInMainContainer = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            baseStackInMainContainer.Children.Add(cityAndStreetStack);
            baseStackInMainContainer.Children.Add(boxView);
            baseStackInMainContainer.Children.Add(timerLabel);
            baseStackInMainContainer.Children.Add(timerStack);
            baseStackInMainContainer.Children.Add(sliderStack);

            // mainContainer orders the centred group, the ongoing-ticket area, then the start
            // button area, all inside the scroll view.
            mainContainer.Children.Add(baseStackInMainContainer);
            mainContainer.Children.Add(ongoingTicketStack);
            mainContainer.Children.Add(startButtonStack);

            scrollView.Content = mainContainer;
            // Top to bottom: menu bar, registration and zone grid, then the scrolling content.
            mainStack.Children.Add(menuStack);
            mainStack.Children.Add(registrationNbrAndZoneGrid);
            mainStack.Children.Add(scrollView);

            ScreenSize size = CrossScreen.Current.Size;

            // Both height checks can apply. A height of 500 shrinks the buttons, the help image,
            // the padding and the label fonts to 18, and also gives the address label size 28 with
            // character wrapping. A height of 620 gives only size 28 without wrapping, and 700
            // changes nothing. Size and FontSize are set together on the custom controls so they
            // stay in step.
            if (CrossScreen.Current.Size.Height < 550)
            {
                ongoingTicketButton.HeightRequest = 45;
                startButton.HeightRequest = 70;
                helpImage.HeightRequest = 80;
                timerStack.Padding = 0;
                sliderStack.Padding = 0;
                cityAndStreetStack.Spacing = 0;
                cityAndStreetStack.Padding = 0;
                registrationNbrLabel.Size = 18;
                registrationNbrLabel.FontSize = 18;
                zoneLabel.Size = 18;
                zoneLabel.FontSize = 18;
                timerLabel.FontSize = 60;
            }
            if (size.Height < 600)
            {
                cityAndStreetLabel.FontSize = 28;
                cityAndStreetLabel.Size = 28;
                cityAndStreetLabel.LineBreakMode = LineBreakMode.CharacterWrap;
            }
            else if (size.Height <= 640)
            {
                cityAndStreetLabel.FontSize = 28;
                cityAndStreetLabel.Size = 28;
            }

            // Leaves 80 units beside the slider for the clock button and spacing. It also applies
            // to the slider created without being added to the layout.
            autoStopParkingSlider.WidthRequest = CrossScreen.Current.Size.Width - 80;

            // SetupLeftPanel runs before Content is assigned from baseContainer.
            SetupLeftPanel();

            this.Content = baseContainer;
            // Reports a view of this page to the analytics tracker when the page is constructed.
            GoogleAnalyticsServiceConnect.TrackAppPage("Start Parking View");
        }
    }
}
