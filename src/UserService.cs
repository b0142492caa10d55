/*
 * Json.NET shapes for customer data read from backend replies. User maps the reply's top-level
 * keys to properties, and FullProfile pairs it with payment info. InvoiceFeeConfiguration stores
 * nothing itself: each property reads and writes Settings, so decoding a reply that contains fees
 * updates app settings directly.
 */
using DorneNor.Shared.Standard;
using Newtonsoft.Json;
using System;

namespace DorneNor.Shared
{
    public class AppCustomerResponse
    {

        public String customerId { get; set; }

        public string userName { get; set; }

        public string personalIdentityNumber { get; set; }

        public InvoiceInfo invoiceInfo { get; set; }

        public string msisdn { get; set; }

        public PaymentInfo paymentInfo { get; set; }

        public bool lockedOut { get; set; }

        public bool isActive { get; set; }

        public InvoiceFeeConfiguration invoiceFeeConfiguration { get; set; }

        public class InvoiceInfo
        {

        }

        /// <summary>
        /// Nested under AppCustomerResponse, so inside that class PaymentInfo means this
        /// string-only type, not the PaymentInfo used by FullProfile.
        /// </summary>
        public class PaymentInfo
        {

            public string preferredPaymentMethod { get; set; }

            public string invoiceDeliveryType { get; set; }

            public string MaskedCardNumber { get; set; }

        }

    }

    public class User
    {
        [JsonProperty("customerId")]
        public string CustomerId { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("personalIdentityNumber")]
        public string PersonalIdentityNumber { get; set; }

        [JsonProperty("emailAddress")]
        public string emailAddress { get; set; }

        [JsonProperty("msisdn")]
        public string Msisdn { get; set; }

        /// <summary>
        /// Mapped from the key lockedOut, unlike the isLockedOut key used by the update reply.
        /// </summary>
        [JsonProperty("lockedOut")]
        public bool LockedOut { get; set; }

        [JsonProperty("isActive")]
        public bool IsActive { get; set; }

        [JsonProperty("customerHasValidPaymentMethod")]
        public bool customerHasValidPaymentMethod { get; set; }

        [JsonProperty("passedCreditCheck")]
        public bool passedCreditCheck { get; set; }
    }

    /// <summary>
    /// Reading JSON such as {"invoiceFeePaper": 29} sets Settings.invoiceFeePaper to 29, and
    /// serializing reports the current Settings values, whichever instance is used.
    /// </summary>
    public class InvoiceFeeConfiguration
    {

        [JsonProperty("invoiceFeePaper")]
        public double invoiceFeePaper
        {
            get { return Settings.invoiceFeePaper; }
            set { Settings.invoiceFeePaper = value; }
        }

        [JsonProperty("invoiceTimeframeInDaysPaper")]
        public long invoiceTimeframeInDaysPaper
        {
            get { return Settings.invoiceTimeframeDaysPaper; }
            set { Settings.invoiceTimeframeDaysPaper = value; }
        }

        [JsonProperty("invoiceFeeElectronic")]
        public double invoiceFeeElectronic
        {
            get { return Settings.invoiceFeeElectronic; }
            set { Settings.invoiceFeeElectronic = value; }
        }

        [JsonProperty("invoiceTimeframeInDaysElectronic")]
        public long invoiceTimeframeInDaysElectronic
        {
            get { return Settings.invoiceTimeframeElectronic; }
            set { Settings.invoiceTimeframeElectronic = value; }
        }

    }

    /// <summary>
    /// Wrapper matching the invoiceFeeConfiguration key, so a whole reply can be read into it to
    /// update the fees.
    /// </summary>
    public class InvoiceFees
    {

        [JsonProperty("invoiceFeeConfiguration")]
        public InvoiceFeeConfiguration InvoiceFeeConfiguration { get; set; }
    }

    /// <summary>
    /// GetFullProfile sets User from a separate decoding of the same reply.
    /// </summary>
    public class FullProfile
    {

        public User User { get; set; }

        [JsonProperty("paymentInfo")]
        public PaymentInfo PaymentInfo { get; set; }
    }
}
