/*
 * Shows the figures of a finished parking or charging session on a full page. The constructor
 * builds only the title, an empty grid and the close button; setUpViewValues then fills the grid
 * one label/value row at a time through addRow, so it must be called before the values appear. The
 * close handler pops the page and then notifies the opener through PopupClosed.
 */
using System;
using DorneNor.Shared.Standard;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    /// <summary>
    /// The receipt of a stopped parking or charge, from the stop's ticket or, when there is none (a
    /// parking stopped on its own), from the ongoing-session answer. Closing it pops the page and
    /// raises PopupClosed.
    /// </summary>
    public class ReceiptView : ContentPage
    {
        /// <summary>
        /// Preferred source of the figures; ongoingResponse is only read when this is null.
        /// </summary>
        AppTicketResponse ticket;
        AppOngoingSessionInfoResponse ongoingResponse;
        AppChargerDetails appChargerDetails;

        Grid valuesGrid;
        /// <summary>
        /// Grid row the next addRow call writes to; setUpViewValues resets it to 0 along with
        /// clearing the grid.
        /// </summary>
        int row = 0;
        /// <summary>
        /// Set while the pop is in progress so a second tap on close neither pops another page nor
        /// raises PopupClosed twice.
        /// </summary>
        bool lockButtons = false;

        public event Action PopupClosed;

        public ReceiptView(AppTicketResponse ticket, AppOngoingSessionInfoResponse ongoingResponse, AppChargerDetails appChargerDetails)
        {
            this.ticket = ticket;
            this.ongoingResponse = ongoingResponse;
            this.appChargerDetails = appChargerDetails;

            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = Color.White.ToFormsColor();

            // A non-null appChargerDetails marks the receipt as a charge, which picks the title
            // here and decides which rows setUpViewValues adds.
            var titleLabel = new FixedSizeLabel(18)
            {
                TextColor = Color.Black.ToFormsColor(),
                Text = appChargerDetails != null ? Localization.Charging : Localization.ParkingSessionEnded,
                FontAttributes = FontAttributes.Bold
            };

            valuesGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };

            var closeButton = new ButtonAppCompat(16)
            {
                TextColor = Color.White.ToFormsColor(),
                BackgroundColor = Color.StartParkingButton.ToFormsColor(),
                Text = Localization.close,
                HeightRequest = 40,
                CornerRadius = 20
            };
            closeButton.Clicked += OnCloseClicked;

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = 20,
                    Children = { titleLabel, valuesGrid, closeButton }
                }
            };
        }

        /// <summary>
        /// Clearing the grid and resetting row first makes repeated calls rebuild the rows instead
        /// of appending duplicates.
        /// </summary>
        public void setUpViewValues()
        {
            valuesGrid.Children.Clear();
            row = 0;

            var shown = ticket;
            // Stored registration number, kept unless the ongoing-session answer carries a
            // non-empty one.
            string registrationNumber = Settings.RegistrationNbr;
            if (shown == null && ongoingResponse != null)
            {
                // Copies only the fields this receipt shows, so the fallback ticket has the
                // defaults for everything else, including showServiceFee.
                shown = new AppTicketResponse
                {
                    ticketCode = ongoingResponse.ticketCode,
                    ticketDescription = ongoingResponse.ticketDescription,
                    validFrom = ongoingResponse.validFrom,
                    validUntil = ongoingResponse.validUntil,
                    priceInCents = ongoingResponse.priceInCents,
                    taxInCents = ongoingResponse.taxInCents,
                    mCodeNumber = ongoingResponse.mCodeNumber
                };
                if (!string.IsNullOrEmpty(ongoingResponse.registrationNumber))
                {
                    registrationNumber = ongoingResponse.registrationNumber;
                }
            }
            // With neither a ticket nor an ongoing-session answer the grid stays empty, leaving
            // just the title and close button.
            if (shown == null)
            {
                return;
            }

            addRow(Localization.zone, shown.ticketCode + ", " + shown.ticketDescription);
            // Charging receipts omit the registration row.
            if (appChargerDetails == null)
            {
                addRow(Localization.RegNumber, registrationNumber);
            }
            addRow(Localization.from, formatTime(shown.validFrom));
            addRow(Localization.to, formatTime(shown.validUntil));
            // The energy row is added only for a charge that reports a non-empty kWhConsumed.
            if (appChargerDetails != null && !string.IsNullOrEmpty(appChargerDetails.kWhConsumed))
            {
                addRow("Energi", appChargerDetails.kWhConsumed + " kWh");
            }
            addRow(Localization.Price, formatCents(shown.priceInCents));
            addRow(Localization.whichVAT, formatCents(shown.taxInCents));
            if (shown.showServiceFee)
            {
                addRow(Localization.whichServiceFee, formatCents((long)shown.serviceFeeAmount));
            }
            addRow(Localization.TicketId, shown.mCodeNumber);
        }

        private void addRow(string label, string value)
        {
            valuesGrid.Children.Add(new FixedSizeLabel(15) { TextColor = Color.Black.ToFormsColor(), Text = label }, 0, row);
            valuesGrid.Children.Add(new FixedSizeLabel(15) { TextColor = Color.Black.ToFormsColor(), Text = value }, 1, row);
            row++;
        }

        private static string formatTime(long milliseconds)
        {
            // Zero counts as no time and shows "-"; any other value is read as Unix milliseconds.
            return milliseconds == 0 ? "-" : Utils.parseDateTimeToENCulture(Utils.FromUnixTime(milliseconds));
        }

        private static string formatCents(long cents)
        {
            // Divides in float, so 12345 cents gives 123.45 and prints "123.45 SEK".
            return (cents / 100F).ToString("0.00") + " SEK";
        }

        private async void OnCloseClicked(object sender, EventArgs e)
        {
            if (!lockButtons)
            {
                lockButtons = true;
                await Navigation.PopAsync();
                // Raised only after the pop has finished, so the listener runs with this page
                // already gone.
                PopupClosed?.Invoke();
                lockButtons = false;
            }
        }
    }
}
