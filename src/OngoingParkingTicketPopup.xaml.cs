/*
 * Shows a read-only summary of one active parking ticket in a popup, built entirely in code rather
 * than through XAML bindings. The constructor copies each string from the view model into a label
 * once, so later changes to the view model don't show up here. Caption/value pairs go into a
 * two-column grid, placed by a running row counter. The service fee pair is added only when that
 * value is not null, and a close button removes the topmost popup.
 */
using System.Linq;
using DorneNor.Shared.Standard;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorneNor.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OngoingParkingTicketPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Used only to read values while the constructor builds the layout; no BindingContext is
        /// set from it.
        /// </summary>
        private OngoingParkingTicketViewModel Model;

        /// <summary>
        /// Constructor
        /// </summary>
        public OngoingParkingTicketPopup(OngoingParkingTicketViewModel model)
        {
            this.Model = model;

            // Outer white card, centred both ways with a 20 margin and 10 padding; it ends up
            // holding contentStack and becomes the popup's Content.
            var frameStack = new StackLayout
            {
                Margin = 20,
                Padding = 10,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor(),
            };

            // Bold heading shown above the grid.
            var titleLabel = new FixedSizeLabel { TextColor = Color.Black.ToFormsColor(), Text = Localization.ActiveTicket, FontAttributes = FontAttributes.Bold };

            // Grid of caption/value pairs: captions go in column 0, values in column 1.
            var parkingStack = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Ten fixed rows of 30 units each; this matches the ten pairs laid out when the
            // service fee pair is left out.
            parkingStack.RowDefinitions.Add(new RowDefinition() { Height = 30 });
            parkingStack.RowDefinitions.Add(new RowDefinition() { Height = 30 });
            parkingStack.RowDefinitions.Add(new RowDefinition() { Height = 30 });
            parkingStack.RowDefinitions.Add(new RowDefinition() { Height = 30 });
            parkingStack.RowDefinitions.Add(new RowDefinition() { Height = 30 });
            parkingStack.RowDefinitions.Add(new RowDefinition() { Height = 30 });
            parkingStack.RowDefinitions.Add(new RowDefinition() { Height = 30 });
            parkingStack.RowDefinitions.Add(new RowDefinition() { Height = 30 });
            parkingStack.RowDefinitions.Add(new RowDefinition() { Height = 30 });
            parkingStack.RowDefinitions.Add(new RowDefinition() { Height = 30 });
            // Both columns take one star, so caption and value each get half the grid's width.
            parkingStack.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            parkingStack.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            // Every caption and value label is one line at font size 15 with tail truncation. A
            // long provider name or value is cut with an ellipsis instead of wrapping past its
            // 30-unit row.
            var parkingProviderLabel = new FixedSizeLabel { TextColor = Color.Black.ToFormsColor(), Text = Localization.parkingProvider, LineBreakMode = LineBreakMode.TailTruncation, MaxLines = 1, FontSize = 15 };
            // The value is read once here as a plain string, so the label won't follow later
            // changes to the view model property.
            var parkingProviderValueLabel = new FixedSizeLabel { TextColor = Color.Black.ToFormsColor(), Text = Model.zoneCompanyDescription, LineBreakMode = LineBreakMode.TailTruncation, MaxLines = 1, FontSize = 15 };

            var logoImage = new Image
            {
                Source = "https://via.tt.se/data/images/00659/7355896a-a609-4946-98df-3ced2794f49a-w_300_h_100.png",
                HorizontalOptions = LayoutOptions.Start,
            };

            var fromLabel = new FixedSizeLabel { TextColor = Color.Black.ToFormsColor(), Text = Localization.from, LineBreakMode = LineBreakMode.TailTruncation, MaxLines = 1, FontSize = 15 };
            // Start and stop times are shown exactly as the view model formatted them; no date
            // handling happens in this popup.
            var fromValueLabel = new FixedSizeLabel { TextColor = Color.Black.ToFormsColor(), Text = Model.ticketStartTime, LineBreakMode = LineBreakMode.TailTruncation, MaxLines = 1, FontSize = 15 };

            var toLabel = new FixedSizeLabel { TextColor = Color.Black.ToFormsColor(), Text = Localization.to, LineBreakMode = LineBreakMode.TailTruncation, MaxLines = 1, FontSize = 15 };
            var toValueLabel = new FixedSizeLabel { TextColor = Color.Black.ToFormsColor(), Text = Model.ticketStopTime, LineBreakMode = LineBreakMode.TailTruncation, MaxLines = 1, FontSize = 15 };
            
            var durationLabel = new FixedSizeLabel { TextColor = Color.Black.ToFormsColor(), Text = Localization.ParkingDuration, LineBreakMode = LineBreakMode.TailTruncation, MaxLines = 1, FontSize = 15 };
            var durationValueLabel = new FixedSizeLabel { TextColor = Color.Black.ToFormsColor(), Text = Model.parkingTicketDuration, LineBreakMode = LineBreakMode.TailTruncation, MaxLines = 1, FontSize = 15 };
            
            var zoneLabel = new FixedSizeLabel { TextColor = Color.Black.ToFormsColor(), Text = Localization.zone, LineBreakMode = LineBreakMode.TailTruncation, MaxLines = 1, FontSize = 15 };
            var zoneValueLabel = new FixedSizeLabel { TextColor = Color.Black.ToFormsColor(), Text = Model.ticketZoneNumber, LineBreakMode = LineBreakMode.TailTruncation, MaxLines = 1, FontSize = 15 };
            
            var priceLabel = new FixedSizeLabel { TextColor = Color.Black.ToFormsColor(), Text = Localization.Price, LineBreakMode = LineBreakMode.TailTruncation, MaxLines = 1, FontSize = 15 };
            // Price, VAT and service fee are separate strings from the view model; this popup does
            // no arithmetic on them.
            var priceValueLabel = new FixedSizeLabel { TextColor = Color.Black.ToFormsColor(), Text = Model.parkingPrice, LineBreakMode = LineBreakMode.TailTruncation, MaxLines = 1, FontSize = 15 };
            
            var priceVatLabel = new FixedSizeLabel { TextColor = Color.Black.ToFormsColor(), Text = Localization.whichVAT, LineBreakMode = LineBreakMode.TailTruncation, MaxLines = 1, FontSize = 15 };
            var priceVatValueLabel = new FixedSizeLabel { TextColor = Color.Black.ToFormsColor(), Text = Model.parkingPriceVat, LineBreakMode = LineBreakMode.TailTruncation, MaxLines = 1, FontSize = 15 };
            
            var priceServiceFeeLabel = new FixedSizeLabel { TextColor = Color.Black.ToFormsColor(), Text = Localization.whichServiceFee, LineBreakMode = LineBreakMode.TailTruncation, MaxLines = 1, FontSize = 15 };
            var priceServiceFeeValueLabel = new FixedSizeLabel { TextColor = Color.Black.ToFormsColor(), Text = Model.parkingPriceServiceFee, LineBreakMode = LineBreakMode.TailTruncation, MaxLines = 1, FontSize = 15 };
            
            var parkingTicketIdLabel = new FixedSizeLabel { TextColor = Color.Black.ToFormsColor(), Text = Localization.TicketId, LineBreakMode = LineBreakMode.TailTruncation, MaxLines = 1, FontSize = 15 };
            var parkingTicketIdValueLabel = new FixedSizeLabel { TextColor = Color.Black.ToFormsColor(), Text = Model.parkingTicketId, LineBreakMode = LineBreakMode.TailTruncation, MaxLines = 1, FontSize = 15 };
            
            // A colon is appended to the account caption here, while the other captions are used
            // as the localized text gives them.
            var parkingTicketCompanyLabel = new FixedSizeLabel { TextColor = Color.Black.ToFormsColor(), Text = Localization.AccountText + ":", LineBreakMode = LineBreakMode.TailTruncation, MaxLines = 1, FontSize = 15 };
            var parkingTicketCompanyValueLabel = new FixedSizeLabel { TextColor = Color.Black.ToFormsColor(), Text = Model.parkingTicketCompany, LineBreakMode = LineBreakMode.TailTruncation, MaxLines = 1, FontSize = 15 };
            
            var registrationNumberLabel = new FixedSizeLabel { TextColor = Color.Black.ToFormsColor(), Text = Localization.RegNumber, LineBreakMode = LineBreakMode.TailTruncation, MaxLines = 1, FontSize = 15 };
            var registrationNumberValueLabel = new FixedSizeLabel { TextColor = Color.Black.ToFormsColor(), Text = Model.registrationNumber, LineBreakMode = LineBreakMode.TailTruncation, MaxLines = 1, FontSize = 15 };

            // Each pair is added at the current row and the counter then moves on, so an optional
            // pair pushes every later pair down by one row.
            int row = 0;

            // The provider pair always takes row 0, followed by from, to, duration, zone, price
            // and VAT in rows 1 to 6.
            parkingStack.Children.Add(parkingProviderLabel, 0, row);
            parkingStack.Children.Add(parkingProviderValueLabel, 1, row);
            row++;

            parkingStack.Children.Add(fromLabel, 0, row);
            parkingStack.Children.Add(fromValueLabel, 1, row);
            row++;

            parkingStack.Children.Add(toLabel, 0, row);
            parkingStack.Children.Add(toValueLabel, 1, row);
            row++;

            parkingStack.Children.Add(durationLabel, 0, row);
            parkingStack.Children.Add(durationValueLabel, 1, row);
            row++;

            parkingStack.Children.Add(zoneLabel, 0, row);
            parkingStack.Children.Add(zoneValueLabel, 1, row);
            row++;

            parkingStack.Children.Add(priceLabel, 0, row);
            parkingStack.Children.Add(priceValueLabel, 1, row);
            row++;

            parkingStack.Children.Add(priceVatLabel, 0, row);
            parkingStack.Children.Add(priceVatValueLabel, 1, row);
            row++;

            // The view model starts serviceFee as an empty string, so this pair appears unless a
            // caller set the property to null. When it appears, ticket id, account and
            // registration each move down a row; for example, registration goes from row 9 to row
            // 10.
            if (model.parkingPriceServiceFee != null)
            {
                parkingStack.Children.Add(priceServiceFeeLabel, 0, row);
                parkingStack.Children.Add(priceServiceFeeValueLabel, 1, row);
                row++;
            }

            // Ticket id follows VAT, or the service fee when that pair is present.
            parkingStack.Children.Add(parkingTicketIdLabel, 0, row);
            parkingStack.Children.Add(parkingTicketIdValueLabel, 1, row);
            row++;

            parkingStack.Children.Add(parkingTicketCompanyLabel, 0, row);
            parkingStack.Children.Add(parkingTicketCompanyValueLabel, 1, row);
            row++;

            // Last pair; the counter isn't advanced after it because nothing follows.
            parkingStack.Children.Add(registrationNumberLabel, 0, row);
            parkingStack.Children.Add(registrationNumberValueLabel, 1, row);

            // A corner radius of 20 on a 40-high button gives fully rounded ends; the top margin
            // of 10 separates it from the grid.
            var closeButton = new ButtonAppCompat
            {
                TextColor = Color.White.ToFormsColor(),
                BackgroundColor = Color.StartParkingButton.ToFormsColor(),
                Text = Localization.close,
                HeightRequest = 40,
                WidthRequest = 110,
                CornerRadius = 20,
                Margin = new Thickness(0, 10, 0, 0),
            };

            // Pops the topmost popup from the shared popup stack, with animation. That is this
            // popup as long as nothing else was pushed above it.
            closeButton.Clicked += (s, e) =>
            {
                PopupNavigation.Instance.PopAsync(true);
            };

            // Horizontal padding of 10 on each side keeps the grid and button off the card's
            // edges.
            var contentStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(10, 0, 10, 0)
            };

            // Vertical order on screen: title, then the grid, then the close button.
            contentStack.Children.Add(titleLabel);
            contentStack.Children.Add(parkingStack);
            contentStack.Children.Add(closeButton);
            
            frameStack.HeightRequest = contentStack.Height;
            frameStack.Children.Add(contentStack);
            // Content is assigned last, once the whole tree has been built.
            Content = frameStack;
           
        }
    }
}
