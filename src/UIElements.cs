/*
 * Builds the parts of an ongoing-session card in code. The first part is a coloured header with
 * the zone code, the zone name and a Show button. The second is a white body with the registration
 * number, the estimated price and the start and end times. The third is a bottom strip holding a
 * stop button. Each builder takes the same session object, and its taps go back out through
 * SessionDetailsDelegateEvent or StopSessionDelegateEvent with that session. Widths come from the
 * screen size, which is read once when the object is created. The body and bottom grids have
 * negative top margins (-12 and -15), so each overlaps whatever is stacked above it.
 */
using System;
using Xamarin.Forms;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using Xamarin.Essentials;
using Plugin.XamJam.Screen;
using System.Reactive;

namespace DorneNor.Shared
{
    public class UIElements
    {
        //Events
        public event UIElementsDelegate StopSessionDelegateEvent;
        public event UIElementsDelegate SessionDetailsDelegateEvent;
        /// <summary>
        /// Handlers receive the session the card was built for, not the sender or event args.
        /// </summary>
        public delegate void UIElementsDelegate(OngoingSessionInfoForAllSessions sessionInfo);

        //Properties
        private int labelFontSize = 14;

        /// <summary>
        /// The screen size is captured once per instance, so a rotation or resize after
        /// construction does not change the widths of cards built later.
        /// </summary>
        private double screenWidth = CrossScreen.Current.Size.Width;
        private double screenHeight = CrossScreen.Current.Size.Height;

        public UIElements()
        {

        }

        /// <summary>
        /// The AbsoluteLayout puts the rounded BoxView and the grid at the same origin, so the
        /// labels and button sit on top of the coloured box. The box is 20 narrower than the screen
        /// and the grid is 40 narrower, so a screen 360 wide gives 340 and 320.
        /// </summary>
        public AbsoluteLayout headerView(OngoingSessionInfoForAllSessions sessionInfo)
        {

            AbsoluteLayout headerView = new AbsoluteLayout
            {
                HeightRequest = 60,
                BackgroundColor = Xamarin.Forms.Color.Transparent
            };

            BoxView boxView = new BoxView
            {
                BackgroundColor = Color.StartParkingButton.ToFormsColor(),
                WidthRequest = screenWidth - 20,
                HeightRequest = 60,
                CornerRadius = 10
            };

            Grid headerGrid = new Grid
            {
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                Padding = 10
            };

            Label zoneLabel = new Label
            {
                Text = sessionInfo.zoneCode,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                TextColor = Color.White.ToFormsColor(),
                FontSize = labelFontSize
            };

            Label zoneName = new Label
            {
                Text = sessionInfo.zoneName,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                TextColor = Color.White.ToFormsColor(),
                FontSize = labelFontSize
            };

            // The zone code goes in row 0 and the zone name in row 1, both in column 0.
            headerGrid.Children.Add(zoneLabel, 0, 0);
            headerGrid.Children.Add(zoneName, 0, 1);

            Button showButton = new Button
            {
                
                FontSize = labelFontSize,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                TextColor = Color.White.ToFormsColor(),
                BorderColor = Color.White.ToFormsColor(),
                BorderWidth = 2,
                CornerRadius = 5,
                HeightRequest = 40,
                WidthRequest = 80,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Text = Standard.Localization.Show
            };

            // The lambda captures this card's sessionInfo, so each header reports its own session
            // even when many cards are built from one UIElements instance.
            showButton.Clicked += (s, e) =>
            {
                this.SessionDetailsDelegateEvent(sessionInfo);
            };

            Grid grid = new Grid
            {
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                WidthRequest = screenWidth - 40,
                HeightRequest = 60
            };

            grid.Children.Add(headerGrid, 0, 0);
            // The text block sits in column 0 and the Show button in column 1, where End alignment
            // pushes it to the right edge.
            grid.Children.Add(showButton, 1, 0);

            headerView.Children.Add(boxView);
            headerView.Children.Add(grid);

            return headerView;
        }

        public Grid cardContent(OngoingSessionInfoForAllSessions sessionInfo)
        {
            // Two rows 50 high fill the 100 height, and the -12 top margin pulls the body up under
            // the header's rounded bottom.
            Grid cardContent = new Grid
            {
                BackgroundColor = Xamarin.Forms.Color.White,
                HeightRequest = 100,
                Margin = new Thickness(0, -12, 0, 0),
                Padding = new Thickness(10, 0, 10, 0)
            };

            cardContent.RowDefinitions.Add(new RowDefinition()
            {
                Height = 50
            });

            cardContent.RowDefinitions.Add(new RowDefinition()
            {
                Height = 50
            });

            cardContent.ColumnDefinitions.Add(new ColumnDefinition());
            cardContent.ColumnDefinitions.Add(new ColumnDefinition());

            TapGestureRecognizer recognizer = new TapGestureRecognizer();
            // The whole body is tappable and raises the same details event as the header's Show
            // button.
            recognizer.Tapped += (s, e) =>
            {
                this.SessionDetailsDelegateEvent(sessionInfo);
            };

            cardContent.GestureRecognizers.Add(recognizer);

            StackLayout headerGridFirstContents = new StackLayout
            {
                BackgroundColor = Xamarin.Forms.Color.White,
                HeightRequest = 50,
                WidthRequest = 170,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };

            // The top padding of 12 lowers the car glyph so that it lines up with the registration
            // number label beside it.
            FontAwesomeIcon icon = new FontAwesomeIcon(FontAwesomeIcon.Icon.Car)
            {
                FontSize = 25,
                HeightRequest = 50,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                TextColor = Color.Gray.ToFormsColor(),
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 12, 0, 0)
            };

            Label registrationNumberLabel = new Label
            {
                Text = sessionInfo.registrationNumber,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                TextColor = Color.Gray.ToFormsColor(),
                Margin = new Thickness(10, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                FontSize = labelFontSize
            };

            headerGridFirstContents.Children.Add(icon);
            headerGridFirstContents.Children.Add(registrationNumberLabel);

            Label priceLabel = new Label
            {
                Text = this.priceValue(sessionInfo.price),
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                TextColor = Color.Gray.ToFormsColor(),
                VerticalOptions = LayoutOptions.Center,
                FontSize = labelFontSize
            };

            // The text is the localized caption, a line break, then the start time from
            // dateFromMilliseconds; WordWrap keeps both lines visible in the narrow column.
            Label topValidFromLabel = new Label
            {
                Text = Standard.Localization.validFromLabel + "\n" + this.dateFromMilliseconds(sessionInfo.startDate),
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                TextColor = Color.Gray.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = labelFontSize
            };

            Label topValidUntilLabel = new Label
            {
                Text = Standard.Localization.validUntilLabel + "\n" + this.dateFromMilliseconds(sessionInfo.endDate),
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                TextColor = Color.Gray.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = labelFontSize
            };

            // The registration stack goes to row 0, column 0 (the default of the one-argument
            // Add), and valid-from to column 1, row 0. The span form takes left, right, top and
            // bottom, so (0,1,1,2) is column 0, row 1 and (1,2,1,2) is column 1, row 1.
            cardContent.Children.Add(headerGridFirstContents);
            cardContent.Children.Add(topValidFromLabel, 1, 0);
            cardContent.Children.Add(priceLabel, 0, 1, 1, 2);
            cardContent.Children.Add(topValidUntilLabel, 1, 2, 1, 2);

            return cardContent;
        }

        public Grid bottomGrid(OngoingSessionInfoForAllSessions sessionInfo)
        {

            Grid grid = new Grid
            {
                BackgroundColor = Xamarin.Forms.Color.Transparent
            };

            // The transparent 1-high row above the 49-high button row adds up to a 50-high strip;
            // the -15 margin set below lifts it onto the body.
            grid.RowDefinitions.Add(new RowDefinition()
            {
                Height = 1
            });

            grid.RowDefinitions.Add(new RowDefinition()
            {
                Height = 49
            });

            grid.Margin = new Thickness(0, -15, 0, 0);

            BoxView boxView = new BoxView
            {
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                WidthRequest = screenWidth - 20,
                HeightRequest = 1
            };

            Button stopButton = new Button
            {
                Text = Standard.Localization.StopParking,
                WidthRequest = screenWidth - 20,
                HeightRequest = 50,
                TextColor = Xamarin.Forms.Color.White,
                BackgroundColor = Color.StopParkingButton.ToFormsColor()
            };

            // Stopping reports the session captured when this strip was built, matching the header
            // and body built from the same sessionInfo.
            stopButton.Clicked += (sender, ea) =>
            {
                this.StopSessionDelegateEvent(sessionInfo);
            };

            grid.Children.Add(boxView, 0, 0);
            grid.Children.Add(stopButton, 0, 1);

            return grid;
        }

        //Methods
        public string priceValue(decimal price)
        {
            // The price is given two decimals and a SEK suffix after the localized caption, so
            // 12.5 gives " 12.50 SEK". No format provider is passed, so the decimal separator
            // follows the current culture.
            string value = Standard.Localization.EstimatedPrice + string.Format(" {0:0.00} SEK", price);
            return value;
        }

        public string dateFromMilliseconds(long milliseconds)
        {
            // The value is converted through Utils.FromUnixTime and then formatted by
            // Utils.parseDateTimeToENCulture; the card passes startDate and endDate here.
            String date = Utils.parseDateTimeToENCulture(Utils.FromUnixTime(milliseconds));
            return date;
        }

        public double MillisecondsTimeStamp(DateTime TheDate)
        {
            // Only the tick counts are subtracted, so the Unspecified kind of this epoch value
            // does not matter.
            DateTime dt1970 = new DateTime(1970, 1, 1);
            // ToUniversalTime treats a date of Unspecified kind as local time, so such input is
            // shifted by the device's offset before the subtraction.
            DateTime t = TheDate.ToUniversalTime();
            TimeSpan span = new TimeSpan(t.Ticks - dt1970.Ticks);
            // The result is fractional milliseconds since the epoch, so a time one second after it
            // gives 1000.
            double time = span.TotalMilliseconds;
            return time;
        }
    }
}
