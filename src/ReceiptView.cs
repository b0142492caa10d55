using System;
using DorneNor.Shared.Standard;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    /// <summary>
    /// The receipt of a stopped parking or charge: zone, registration number, start and stop
    /// times, price with VAT and service fee, the energy of a charge and the ticket id. The values
    /// come from the stop's ticket, or, when there is none (a parking stopped on its own), from the
    /// session that the ongoing-session answer reports. Closing it pops the page and raises
    /// PopupClosed.
    /// </summary>
    public class ReceiptView : ContentPage
    {
        AppTicketResponse ticket;
        AppOngoingSessionInfoResponse ongoingResponse;
        AppChargerDetails appChargerDetails;

        Grid valuesGrid;
        int row = 0;
        bool lockButtons = false;

        public event Action PopupClosed;

        public ReceiptView(AppTicketResponse ticket, AppOngoingSessionInfoResponse ongoingResponse, AppChargerDetails appChargerDetails)
        {
            this.ticket = ticket;
            this.ongoingResponse = ongoingResponse;
            this.appChargerDetails = appChargerDetails;

            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = Color.White.ToFormsColor();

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

        public void setUpViewValues()
        {
            valuesGrid.Children.Clear();
            row = 0;

            string ticketCode, ticketDescription, registrationNumber, ticketId;
            long validFrom, validUntil, priceInCents, taxInCents;
            if (ticket != null)
            {
                ticketCode = ticket.ticketCode;
                ticketDescription = ticket.ticketDescription;
                validFrom = ticket.validFrom;
                validUntil = ticket.validUntil;
                priceInCents = ticket.priceInCents;
                taxInCents = ticket.taxInCents;
                ticketId = ticket.mCodeNumber;
                registrationNumber = Settings.RegistrationNbr;
            }
            else if (ongoingResponse != null)
            {
                ticketCode = ongoingResponse.ticketCode;
                ticketDescription = ongoingResponse.ticketDescription;
                validFrom = ongoingResponse.validFrom;
                validUntil = ongoingResponse.validUntil;
                priceInCents = ongoingResponse.priceInCents;
                taxInCents = ongoingResponse.taxInCents;
                ticketId = ongoingResponse.mCodeNumber;
                registrationNumber = string.IsNullOrEmpty(ongoingResponse.registrationNumber) ? Settings.RegistrationNbr : ongoingResponse.registrationNumber;
            }
            else
            {
                return;
            }

            addRow(Localization.zone, ticketCode + ", " + ticketDescription);
            if (appChargerDetails == null)
            {
                addRow(Localization.RegNumber, registrationNumber);
            }
            addRow(Localization.from, formatTime(validFrom));
            addRow(Localization.to, formatTime(validUntil));
            if (appChargerDetails != null && !string.IsNullOrEmpty(appChargerDetails.kWhConsumed))
            {
                addRow("Energi", appChargerDetails.kWhConsumed + " kWh");
            }
            addRow(Localization.Price, formatCents(priceInCents));
            addRow(Localization.whichVAT, formatCents(taxInCents));
            if (ticket != null && ticket.showServiceFee)
            {
                addRow(Localization.whichServiceFee, formatCents((long)ticket.serviceFeeAmount));
            }
            addRow(Localization.TicketId, ticketId);
        }

        private void addRow(string label, string value)
        {
            valuesGrid.Children.Add(new FixedSizeLabel(15) { TextColor = Color.Black.ToFormsColor(), Text = label }, 0, row);
            valuesGrid.Children.Add(new FixedSizeLabel(15) { TextColor = Color.Black.ToFormsColor(), Text = value }, 1, row);
            row++;
        }

        private static string formatTime(long milliseconds)
        {
            return milliseconds == 0 ? "-" : Utils.parseDateTimeToENCulture(Utils.FromUnixTime(milliseconds));
        }

        private static string formatCents(long cents)
        {
            return (cents / 100F).ToString("0.00") + " SEK";
        }

        private async void OnCloseClicked(object sender, EventArgs e)
        {
            if (!lockButtons)
            {
                lockButtons = true;
                await Navigation.PopAsync();
                PopupClosed?.Invoke();
                lockButtons = false;
            }
        }
    }
}
