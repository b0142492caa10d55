using System;
using System.Collections.Generic;
using DorneNor.Shared.Standard;

namespace DorneNor.Shared
{
    /// <summary>
    /// What the confirmation popup before a start shows, and the two answers it gives back. For a
    /// parking the caller sets the four texts; for a charge they are read from the chosen outlet
    /// in Settings.
    /// </summary>
    public class StartParkingInfoViewModel : BaseViewModel
    {
        public bool isElectric;

        public string registrationNumber { get; set; }
        public string infoForParkingZone { get; set; }
        public string infoForParkingDuration { get; set; }
        public string PreliminaryPrice { get; set; }

        public event EventHandler OnConfirmClick;
        public event EventHandler OnCloseClick;

        public StartParkingInfoViewModel(bool isElectric = false)
        {
            this.isElectric = isElectric;
        }

        public string Title => isElectric ? Localization.StartCharging : Localization.StartParkingQuestion;

        public string ConfirmButtonText => isElectric ? Localization.StartCharging : Localization.startParking;

        /// <summary>
        /// The label and value of each row, in the order shown.
        /// </summary>
        public List<KeyValuePair<string, string>> Rows
        {
            get
            {
                var rows = new List<KeyValuePair<string, string>>();
                if (isElectric)
                {
                    rows.Add(new KeyValuePair<string, string>(Localization.zone, Settings.EZone + ", " + Settings.EZoneText));
                    rows.Add(new KeyValuePair<string, string>(Localization.Outlet, Settings.EChargerPublicId));
                    rows.Add(new KeyValuePair<string, string>(Localization.Price, Settings.EZonePriceDescription));
                }
                else
                {
                    rows.Add(new KeyValuePair<string, string>(Localization.RegNumber, registrationNumber));
                    rows.Add(new KeyValuePair<string, string>(Localization.zone, infoForParkingZone));
                    rows.Add(new KeyValuePair<string, string>(Localization.ParkingDuration, infoForParkingDuration));
                    rows.Add(new KeyValuePair<string, string>(Localization.EstimatedPrice, PreliminaryPrice + " SEK"));
                }
                return rows;
            }
        }

        public void Confirm()
        {
            OnConfirmClick?.Invoke(this, EventArgs.Empty);
        }

        public void Close()
        {
            OnCloseClick?.Invoke(this, EventArgs.Empty);
        }
    }
}
