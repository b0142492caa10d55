/*
 * Carries an invoice delivery type under the JSON key invoiceCardType. It raises PropertyChanged
 * on every assignment, including one that repeats the current value.
 */
using DorneNor.Shared.Standard;
using Newtonsoft.Json;
using System.ComponentModel;

namespace DorneNor.Shared
{
    public class InvoiceInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private InvoiceDeliveryType invoiceCardType;

        [JsonProperty("invoiceCardType")]
        public InvoiceDeliveryType InvoiceCardType {
            get { return invoiceCardType; }
            set {
                invoiceCardType = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("InvoiceCardType"));
            }
        }
    }
}
