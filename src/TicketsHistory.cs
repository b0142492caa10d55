/*
 * Holds the user's permits and purchased tickets as two lists of PaidParking, filled from JSON,
 * along with a user id, an error message and a merchant code. Replacing either list raises
 * PropertyChanged, but adding to or removing from a list does not.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using Plugin.Settings;

namespace DorneNor.Shared
{
    public class TicketsHistory : INotifyPropertyChanged
    {
        private List<PaidParking> registrationNumberPermitInformations = new List<PaidParking>();
        private List<PaidParking> purchasedTickets = new List<PaidParking>();
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonProperty("registrationNumberPermitInformations")]
        public List<PaidParking> RegistrationNumberPermitInformations
        {
            get { return registrationNumberPermitInformations; }
            set
            {
                // The setter always raises PropertyChanged, even when the same list is assigned
                // again. It also accepts null, which the getter then returns.
                registrationNumberPermitInformations = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RegistrationNumberPermitInformations)));
            }
        }

        [JsonProperty("purchasedTickets")]
        public List<PaidParking> PurchasedTickets
        {
            get { return purchasedTickets; }
            set
            {
                purchasedTickets = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PurchasedTickets)));
            }
        }
        public string userId { get; set; }
        public string errorMessage { get; set; }
        public string merchantCode { get; set; }
    }
}
