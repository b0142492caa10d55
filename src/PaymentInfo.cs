/*
 * Holds a user's payment settings as a model that maps to JSON and notifies bindings, raising
 * PropertyChanged when most properties change value. The preferredPaymentMethod text sets the
 * typed Method: assigning the text maps it to a PaymentMethod value. The Method change event fires
 * before the event for the text. Card and Invoice start as empty instances, so reads need no null
 * check unless a caller assigns null. The masked card number falls back to localized text when it
 * has no value.
 */
using DorneNor.Shared.Standard;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace DorneNor.Shared
{
    public class PaymentInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private PaymentMethod method;
        private string preferredPaymentMethod;
        private string maskedCardNumber;
        private PaymentCard card = new PaymentCard();
        private InvoiceInfo invoice = new InvoiceInfo();
        private InvoiceDeliveryType invoiceCardType;
        private string url;
        private bool cardRemoved;

        public PaymentMethod Method {
            get { return method; }
            set {
                // Guarding on inequality means setting the same method again raises no event.
                if (method != value) {
                    method = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Method"));
                }
            }
        }

        [JsonProperty("preferredPaymentMethod")]
        public string PreferredPaymentMethod {
            get { return preferredPaymentMethod; }
            set {
                if (preferredPaymentMethod != value) {
                    preferredPaymentMethod = value;
                    // Matching is exact and case-sensitive. "Invoice" and "Undefined" give
                    // PREFER_INVOICE, "Card" and "CARD" give PREFER_CARD, and "card" reaches the
                    // throw.
                    if (PreferredPaymentMethod == PAYMENT_METHOD_INVOICE) {
                        Method = PaymentMethod.PREFER_INVOICE;
                    } else if (PreferredPaymentMethod == PAYMENT_METHOD_CARD ||
                               preferredPaymentMethod == PAYMENT_METHOD_CARD_CAPITAL ) {
                        Method = PaymentMethod.PREFER_CARD;
                    } else if (PreferredPaymentMethod == "Undefined") {
                        Method = PaymentMethod.PREFER_INVOICE;
                    } else {
                        // When this throws, the field already holds the rejected text, Method
                        // keeps its earlier value, and no PropertyChanged is raised.
                        throw new Exception("Payment method '" + PreferredPaymentMethod + "' not supported");
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PreferredPaymentMethod"));
                }
            }
        }
        private static string PAYMENT_METHOD_CARD = "Card";
        private static string PAYMENT_METHOD_INVOICE = "Invoice";
        private static string PAYMENT_METHOD_CARD_CAPITAL = "CARD";

        [JsonProperty("maskedCardNumber")]
        public string MaskedCardNumber {
            get {
                // Null and empty both yield Localization.NoCardAdded, so the getter never returns
                // null. Json.NET serialization reads the getter, so it writes that text instead of
                // an empty value.
                if (!string.IsNullOrEmpty(maskedCardNumber)) {
                    return maskedCardNumber;
                } else {
                    return Localization.NoCardAdded;
                }
            }
            set {
                if (maskedCardNumber != value) {
                    maskedCardNumber = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MaskedCardNumber"));
                }
            }
        }

        public PaymentCard Card {
            get { return card; }
            set {
                // This compares references, so changing fields inside the same card instance
                // raises nothing here.
                if (card != value) {
                    card = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Card"));
                }
            }
        }

        public InvoiceInfo Invoice {
            get { return invoice; }
            set {
                if (invoice != value) {
                    invoice = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Invoice"));
                }
            }
        }

        [JsonProperty("invoiceDeliveryType")]
        public InvoiceDeliveryType InvoiceCardType {
            get { return invoiceCardType; }
            set {
                // With no equality check, every assignment raises InvoiceCardType, even when the
                // value is unchanged. The JSON key is invoiceDeliveryType, unlike InvoiceInfo's
                // key.
                invoiceCardType = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("InvoiceCardType"));
            }
        }

        [JsonProperty("url")]
        public string Url {
            get { return url; }
            set {
                if (url != value) {
                    url = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Url"));
                }
            }
        }

        [JsonProperty("cardRemoved")]
        public bool CardRemoved {
            get { return cardRemoved; }
            set {
                if (cardRemoved != value) {
                    cardRemoved = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CardRemoved"));
                }
            }
        }
    }
}
