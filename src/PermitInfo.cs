/*
 * Holds one permit record deserialized from server JSON by Newtonsoft.Json, with each JSON key
 * mapped through its JsonProperty attribute. The setters of the stored values raise
 * PropertyChanged only when the value really changes, so bound views refresh once per change. The
 * boolean flags are not stored: each read recomputes them from Status, ValidUntil, NextCharge and
 * the connected ticket fields, so they follow the latest deserialized values. Most flags call
 * Status.Equals, so Status must be set before any flag is read, or a NullReferenceException
 * follows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

/// <summary>
/// Model for response from API
/// </summary>
namespace DorneNor.Shared
{
    public class PermitInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonProperty("companyDivisionCode")]
        public string CompanyDivisionCode { get; set; }
        [JsonProperty("companyDescription")]
        public string CompanyDescription { get; set; }
        [JsonProperty("nextCharge")]
        public string NextCharge { get; set; }
        [JsonProperty("registrationNumber")]
        public string RegistrationNumber { get; set; }
        private string validUntil;
        [JsonProperty("validUntil")]
        public string ValidUntil
        {
            get { return validUntil; }
            set
            {
                // Strings compare by value here, so assigning an equal string raises no event.
                if (validUntil != value)
                {
                    validUntil = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValidUntil"));
                }
            }
        }

        private string status;
        [JsonProperty("status")]
        public string Status
        {
            get { return status; }
            set
            {
                if (status != value)
                {
                    status = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Status"));
                }
            }
        }

        private string zoneDescription;
        [JsonProperty("zoneDescription")]
        public string ZoneDescription
        {
            get { return zoneDescription; }
            set
            {
                if (zoneDescription != value)
                {
                    zoneDescription = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ZoneDescription"));
                }
            }
        }
        /// <summary>
        /// Wraps the permit id because the JSON carries it as an object holding a uuid field, not
        /// as a plain string.
        /// </summary>
        public class PermitUUID
        {
            [JsonProperty]
            public string uuid;
        }

        private PermitUUID permitId;
        [JsonProperty("permitId")]
        public PermitUUID PermitId
        {
            get { return permitId; }
            set
            {
                // PermitUUID does not override equality, so this compares references: a newly
                // deserialized object with the same uuid still counts as a change.
                if (permitId != value)
                {
                    permitId = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PermitId"));
                }
            }
        }
        private string orderCode;
        [JsonProperty("orderCode")]
        public string OrderCode
        {
            get { return orderCode; }
            set
            {
                if (orderCode != value)
                {
                    orderCode = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OrderCode"));
                }
            }
        }

        /// <summary>
        /// Starts as an empty list, so callers can iterate without a null check when the JSON omits
        /// appOfferings. The setter compares references, so assigning a different list with the
        /// same items still raises the event.
        /// </summary>
        private List<AppOffering> appOfferings = new List<AppOffering>();
        [JsonProperty("appOfferings")]
        public List<AppOffering> AppOfferings
        {
            get { return appOfferings; }
            set
            {
                if (appOfferings != value)
                {
                    appOfferings = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AppOfferings"));
                }
            }
        }

        public String subscriptionId { get; set; }
        /// <summary>
        /// Defaults to DateTime.MinValue, which the parking flags treat as having no connected
        /// ticket.
        /// </summary>
        public DateTime connectedTicketValidUntil { get; set; }

        public bool HasActiveSubscription
        {
            get
            {
                // Any non-empty NextCharge counts as a subscription, while null or an empty string
                // gives false.
                return NextCharge != null && NextCharge.Length > 0;
            }
        }

        private bool hasValidParking;
        public bool HasValidParking
        {
            get
            {
                // True only when there is no connected ticket and the status is PAID.
                // HasActiveParking needs the opposite ticket state, so the two are never both
                // true.
                return this.connectedTicketValidUntil == DateTime.MinValue && this.Status.Equals("PAID");
            }
            set
            {
                this.hasValidParking = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasValidParking"));
            }
        }

        private bool hasActiveParking;
        public bool HasActiveParking
        {
            get
            {
                // Needs a connected ticket, no subscription id and the status PAID. For example, a
                // ticket valid until tomorrow with subscriptionId null and Status PAID gives true,
                // but the same ticket with any subscriptionId set gives false.
                return connectedTicketValidUntil != DateTime.MinValue && subscriptionId == null && Status.Equals("PAID");
            }
            set
            {
                this.hasActiveParking = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasActiveParking"));
            }
        }

        public bool HasPaidPermitActive
        {
            get
            {
                return Status.Equals("PAID_PARKING");
            }
        }

        private bool hasPaidPermitAboutToExpire;
        public bool HasPaidPermitAboutToExpire
        {
            get
            {
                // The null check runs before parsing, so a PAID permit without ValidUntil gives
                // false instead of throwing.
                return Status.Equals("PAID") && this.ValidUntil != null && dateWithin30Days(ValidUntil);
            }
            set
            {
                this.hasPaidPermitAboutToExpire = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasPaidPermitAboutToExpire"));
            }
        }
        private bool hasPaidPermitReallyExpired;
        public bool HasPaidPermitReallyExpired
        {
            get
            {
                // An approved renewal of a permit whose end date has already passed.
                return Status.Equals("APPROVED") && ValidUntil != null && dateStillValid(ValidUntil);
            }
            set
            {
                this.hasPaidPermitReallyExpired = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasPaidPermitReallyExpired"));
            }
        }

        public bool IsPermitPaid
        {
            get
            {
                return Status.Equals("APPROVED") && ValidUntil == null;
            }
        }

        public bool HasPermitManualAppText
        {
            get
            {
                return this.Status.Equals("AUTO_DENIED");
            }
        }

        public bool IsPermitWaitingForManualHandling
        {
            get
            {
                return this.Status.Equals("PENDING");
            }
        }

        public bool IsPermitManuallyDenied
        {
            get
            {
                return this.Status.Equals("MANUALLY_DENIED");
            }
        }

        public bool IsPermitBlocked
        {
            get
            {
                return this.Status.Equals("BLOCKED");
            }
        }

        private Boolean dateWithin30Days(String date)
        {
            // Uses local time. Any date before now plus 30 days counts, including one already
            // past: today plus 10 days or yesterday gives true, and today plus 45 days gives
            // false.
            DateTime dateIn30Days = DateTime.Now.AddDays(30);
            // DateTime.Parse follows the current culture and throws FormatException on text it
            // cannot read, and that exception would surface from the HasPaidPermitAboutToExpire
            // getter.
            if (DateTime.Parse(date) < dateIn30Days)


                return true;
            else


                return false;
        }

        private Boolean dateStillValid(String date)
        {
            if (DateTime.Parse(date) < DateTime.Now)
                return true;
            return false;
        }
    }
}
