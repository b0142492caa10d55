/*
 * Result of starting a session. The constructor always sets the result code and info text; price,
 * tax, validity window, service fee and stop-time fields keep their defaults unless assigned
 * afterwards. Price and tax are whole cents, while the service-fee amounts are doubles.
 */
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public class StartSessionResult
    {
        public InternalResultCode resultCode { get; set; }
        public string deliveryReportId { get; set; }
        public string infoText { get; set; }
        public long priceInCents { get; set; }
        public long taxInCents { get; set; }
        public long validFrom { get; set; }
        public long validUntil { get; set; }
        public string mCodeNumber { get; set; }
		public bool showServiceFee { get; set; }
		public double serviceFeeAmount { get; set; }
		public double serviceFeeVatAmount { get; set; }
        public bool allowUpdateStopTime { get; set; }


        /// <summary>
        /// The other properties keep their defaults: 0, null or false.
        /// </summary>
        public StartSessionResult(InternalResultCode resultCode, string infoText)
        {
            this.resultCode = resultCode;
            this.infoText = infoText;
        }
    }
}
