/*
 * Models one purchased parking or charging ticket, or a vehicle permit, read from JSON, and tells
 * bound views when its values change. Most setters store the new value and raise PropertyChanged
 * only when it differs from the old one. The time setters also announce their derived text
 * property. Times are millisecond counts since the Unix epoch; they are converted to local time
 * and formatted by Utils.parseDateTimeToENCulture. Setting Restriction also sets ValidUntilLabel.
 * Reading LocalizedTitle sets IsKwAvailable, so IsKwAvailable matches the purchase type only after
 * the title has been read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DorneNor.Shared.Standard;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public class PaidParking : INotifyPropertyChanged
    {
        // Extendable permit
        public bool isExtendingPermit;
        /// <summary>
        /// These are the backing fields for the bindable properties below. Each one is read by its
        /// getter and written only through its setter, so the change events stay consistent with
        /// the stored state.
        /// </summary>
        string regNumber, zones, zone, servicePinCode, zoneCode, mCodeNumber, ticketCode, purchaseType,
            validUntilLabel, infoStatus, infoStatusSec, zoneDescription, restriction, merchantCode, merchantDescription;
        /// <summary>
        /// validUntil, validFrom and paymentReservedDate are milliseconds since the Unix epoch.
        /// Zero, the default, formats as the epoch itself in local time.
        /// </summary>
        long ticketPaymentId, validUntil, validFrom, paymentReservedDate;
        float kwConsumed;
        /// <summary>
        /// Price is kept as the string received, so it is displayed without numeric parsing or
        /// rounding.
        /// </summary>
        string price;
        bool extendable, onDuty, openEndDate;

        List<PermitInfo> permitInformations = new List<PermitInfo>();
        List<PermitInfo> ticketInformations = new List<PermitInfo>();
        public event PropertyChangedEventHandler PropertyChanged;
        PermitInfo p = new PermitInfo();
        /// <summary>
        /// Only a true argument writes the field. With the default false the field keeps its own
        /// default of false, so in both cases it ends up equal to the argument.
        /// </summary>
        public PaidParking(bool isPermitExtension = false)
        {
            if (isPermitExtension)
            {
                isExtendingPermit = isPermitExtension;
            }
        }

        [JsonProperty("registrationNumber")]
        public string RegNumber { 
            get => regNumber; 
            set
            {
                var oldValue = regNumber;
                // The inequality check skips the event when the value is unchanged, which avoids
                // needless view refreshes. The same guard is repeated in the setters that follow.
                if (oldValue != value)
                {
                    regNumber = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RegNumber)));
                }
            }        
        }

        [JsonProperty("zones")]
        public string Zones { 
            get => zones; 
            set
            {
                var oldValue = zones;
                if (oldValue != value)
                {
                    zones = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Zones)));
                }
            }        
        }

        /// <summary>
        /// The JSON key zoneDescription is bound to Zone rather than to the ZoneDescription
        /// property further down, which has no JsonProperty attribute.
        /// </summary>
        [JsonProperty("zoneDescription")]
        public string Zone
        {
            get => zone;
            set
            {
                var oldValue = zone;
                if (oldValue != value)
                {
                    zone = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Zone)));
                }
            }
        }

        [JsonProperty("servicePinCode")]
        public string ServicePinCode
        {
            get => servicePinCode;
            set
            {
                var oldValue = servicePinCode;
                if (oldValue != value)
                {
                    servicePinCode = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ServicePinCode)));
                }
            }
        }

        [JsonProperty("zoneCode")]
        public string ZoneCode
        {
            get => zoneCode;
            set
            {
                var oldValue = zoneCode;
                if (oldValue != value)
                {
                    zoneCode = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ZoneCode)));
                }
            }
        }

        [JsonProperty("mCodeNumber")]
        public string MCodeNumber
        {
            get => mCodeNumber;
            set
            {
                var oldValue = mCodeNumber;
                if (oldValue != value)
                {
                    mCodeNumber = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MCodeNumber)));
                }
            }
        }

        [JsonProperty("ticketCode")]
        public string TicketCode
        {
            get => ticketCode;
            set
            {
                var oldValue = ticketCode;
                if (oldValue != value)
                {
                    ticketCode = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TicketCode)));
                }
            }
        }
        /// <summary>
        /// This stays 0 until a paymentId value is assigned, because long defaults to zero.
        /// </summary>
        [JsonProperty("paymentId")]
        public long TicketPaymentId
        {
            get => ticketPaymentId;
            set
            {
                var oldValue = ticketPaymentId;
                if (oldValue != value)
                {
                    ticketPaymentId = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TicketPaymentId)));
                }
            }
        }
        [JsonProperty("purchaseType")]
        public string PurchaseType
        {
            get => purchaseType;
            set
            {
                var oldValue = purchaseType;
                if (oldValue != value)
                {
                    purchaseType = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PurchaseType)));
                }
            }
        }

        /// <summary>
        /// Floats are compared exactly here, so any change in the stored value, however small,
        /// raises the event.
        /// </summary>
        [JsonProperty("kWhConsumed")]
        public float KwConsumed
        {
            get => kwConsumed;
            set
            {
                var oldValue = kwConsumed;
                if (oldValue != value)
                {
                    kwConsumed = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(KwConsumed)));
                }
            }
        }

        public string ValidUntilLabel
        {
            get => validUntilLabel;
            set
            {
                // Only the exact, case-sensitive string IS_PERMIT selects the permit label. Null
                // or any other value gets the parking label. The localized text is stored instead
                // of the argument, and the event fires even when the label does not change.
                if (value == "IS_PERMIT")
                {
                    validUntilLabel = Localization.validUntilLabelPermit;
                }
                else
                {
                    validUntilLabel = Localization.ValidUntilLabelParking;
                }

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValidUntilLabel)));
            }
        }

        public string ValidUntilParsed
        {
            get
            {
                // The epoch DateTime has an unspecified Kind, which ToLocalTime treats as UTC, so
                // validUntil is read as UTC milliseconds. For example, 3600000 becomes one hour
                // past the epoch in UTC and is then shifted by the device's time zone offset
                // before formatting. Values beyond DateTime's range make AddMilliseconds throw.
                DateTime orig = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                orig = orig.AddMilliseconds(validUntil).ToLocalTime();
                return Utils.parseDateTimeToENCulture(orig);
            }
        }

        [JsonProperty("validUntil")]
        public long ValidUntil
        {
            get => validUntil;
            set
            {
                var oldValue = validUntil;
                if (oldValue != value)
                {
                    validUntil = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValidUntil)));
                    // ValidUntilParsed is computed and has no setter, so it is announced here;
                    // otherwise bound views would keep showing the old date text.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValidUntilParsed)));
                }
            }
        }

        public string ValidFromParsed
        {
            get
            {
                DateTime orig = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                // This uses the same UTC-to-local conversion as ValidUntilParsed, applied to
                // validFrom.
                orig = orig.AddMilliseconds(validFrom).ToLocalTime();

                return Utils.parseDateTimeToENCulture(orig);
            }
        }

        public DateTime ValidFromDateTime
        {
            get
            {
                DateTime orig = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                // This returns the local DateTime itself rather than text, so callers can compare
                // or calculate with it. Changes to ValidFrom do not announce this property, so a
                // binding to it will not refresh.
                return orig.AddMilliseconds(validFrom).ToLocalTime();
            }
        }

        [JsonProperty("validFrom")]
        public long ValidFrom
        {
            get => validFrom;
            set
            {
                var oldValue = validFrom;
                if (oldValue != value)
                {
                    validFrom = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValidFrom)));
                    // ValidFromParsed is derived from validFrom, so it is announced together with
                    // ValidFrom.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValidFromParsed)));
                }
            }
        }

        public string PaymentReservedDateParsed
        {
            get
            {
                DateTime orig = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                // This uses the same epoch conversion, reading paymentReservedDate as UTC
                // milliseconds and shifting it to local time.
                orig = orig.AddMilliseconds(paymentReservedDate).ToLocalTime();
                return Utils.parseDateTimeToENCulture(orig);
            }
        }

        [JsonProperty("paymentReservedDate")]
        public long PaymentReservedDate
        {
            get => paymentReservedDate;
            set
            {
                var oldValue = paymentReservedDate;
                if (oldValue != value)
                {
                    paymentReservedDate = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PaymentReservedDate)));
                    // PaymentReservedDateParsed is derived from paymentReservedDate and is
                    // refreshed through this second event.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PaymentReservedDateParsed)));
                }
            }
        }

        [JsonProperty("price")]
        public string Price
        {
            get => price;
            set
            {
                var oldValue = price;
                if (oldValue != value)
                {
                    price = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Price)));
                }
            }
        }

        [JsonProperty("permitInformations")]
        public List<PermitInfo> PermitInformations
        {
            get
            {
                return permitInformations;
            }

            set
            {
                // There is no equality guard, so every assignment raises the event. A null list
                // (no permits) is stored empty, as permitInfo reads Count from it.
                permitInformations = value ?? new List<PermitInfo>();

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PermitInformations)));
            }
        }

        [JsonProperty("ticketInformations")]
        public List<PermitInfo> TicketInformations
        {
            get
            {
                return ticketInformations;
            }

            set
            {
                // Like PermitInformations, this replaces the whole list and always notifies. Later
                // changes to the list's contents raise no event.
                ticketInformations = value;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TicketInformations)));
            }
        }

        public string InfoStatus
        {
            get => infoStatus;
            set
            {
                var oldValue = infoStatus;
                if (oldValue != value)
                {

                    infoStatus = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(InfoStatus)));
                }
            }
        }


        public string InfoStatusSec
        {
            get => infoStatusSec;
            set
            {
                var oldValue = infoStatusSec;
                if (oldValue != value)
                {

                    infoStatusSec = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(InfoStatusSec)));
                }
            }
        }

        public string ZoneDescription
        {
            get => zoneDescription;
            set
            {
                var oldValue = zoneDescription;
                if (oldValue != value)
                {

                    zoneDescription = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ZoneDescription)));
                }
            }
        }

        public string Restriction
        {
            get => restriction;
            set
            {
                var oldValue = restriction;
                if (oldValue != value)
                {

                    restriction = value;
                    // The restriction text is passed on to ValidUntilLabel. A restriction of
                    // IS_PERMIT shows the permit label, and anything else shows the parking label.
                    // The label's event fires before the Restriction event.
                    ValidUntilLabel = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Restriction)));
                }
            }
        }

        public PermitInfo permitInfo
        {
            get 
            {
                // This returns the first permit entry, or null when the list is empty. Replacing
                // PermitInformations does not announce permitInfo, so bindings to it do not
                // refresh on their own.
                if (permitInformations.Count > 0) 
                {
                    return permitInformations[0];
                }

                return null;
            }
        }

        public string MerchantCode
        {
            get => merchantCode;
            set
            {
                var oldValue = merchantCode;
                if (oldValue != value)
                {
                    merchantCode = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MerchantCode)));
                }
            }
        }

        public string MerchantDescription
        {
            get => merchantDescription;
            set
            {
                var oldValue = merchantDescription;
                if (oldValue != value)
                {

                    merchantDescription = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MerchantDescription)));
                }
            }
        }

        [JsonProperty("extendable")]
        public bool Extendable
        {
            get => extendable;
            set
            {
                var oldValue = extendable;
                if (oldValue != value)
                {
                    extendable = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Extendable)));
                }
            }
        }

        [JsonProperty("onDuty")]
        public bool OnDuty
        {
            get => onDuty;
            set
            {
                var oldValue = onDuty;
                if (oldValue != value)
                {
                    onDuty = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OnDuty)));
                }
            }
        }

        [JsonProperty("openEndDate")]
        public bool OpenEndDate
        {
            get => openEndDate;
            set
            {
                var oldValue = openEndDate;
                if (oldValue != value)
                {
                    openEndDate = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OpenEndDate)));
                }
            }
        }

        /// <summary>
        /// This private auto-property holds the state behind the public IsKwAvailable.
        /// </summary>
        bool isKwAvailable { get; set; }

        public bool IsKwAvailable
        {
            get => isKwAvailable;
            set
            {
                // The guard keeps the repeated LocalizedTitle reads from raising events when the
                // flag is already correct.
                var oldValue = isKwAvailable;
                if (oldValue != value)
                {
                    isKwAvailable = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsKwAvailable)));
                }
            }
        }

        public string LocalizedTitle
        {
            get
            {
                // The getter has a side effect: it sets IsKwAvailable, which can raise
                // PropertyChanged while a binding is reading the title. The comparison is
                // case-sensitive, so CHARGING gives the localized charging title and shows kW
                // consumption.
                if (purchaseType != null && this.purchaseType.Equals("CHARGING"))
                {
                    IsKwAvailable = true;
                    return Localization.Charging;
                }
                else if (purchaseType != null && purchaseType.Equals("PARKING"))
                {
                    IsKwAvailable = false;
                    // For PARKING tickets the title is the vehicle's registration number, which
                    // may be null if none was supplied.
                    return regNumber;
                }
                else
                {
                    IsKwAvailable = false;
                    // Any other type, such as a permit type, is shown as received with kW hidden.
                    // When purchaseType is null, the title is null.
                    return purchaseType;
                }
            }
        }
    }
}
