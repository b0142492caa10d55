/*
 * Ticket request payload that extends AppRequest with order, vehicle, payment, charging, position
 * and duty fields. Its session value stays Session.NO until it is set to START or STOP.
 */
using System;

namespace DorneNor.Shared
{
    public class AppTicketRequest : AppRequest
    {
        /// <summary>
        /// This initializer makes NO the default. START is the enum's zero value, so without the
        /// initializer a request that never sets session would report START.
        /// </summary>
        private Session _session = Session.NO;

        public String companyDivisionCode { get; set; }
        public String orderCode { get; set; }
        public String orderChannelName { get; set; }
        public String registrationNumber { get; set; }
        public Session session
        {
            get
            {
                return _session;
            }

            set
            {
                _session = value;
            }
        }
        public String companyAccountId { get; set; }
        public long reserveMinutes { get; set; }
        public bool startPaymentSubscription { get; set; }

        public String residentialParkingPermitId { get; set; }
        public String parkingTime { get; set; }

        public String chargeSessionId { get; set; }

        public double latitude { get; set; }
        public double longitude { get; set; }

        public String note { get; set; }
        public String fcmToken { get; set; }

        public bool onDuty { get; set; }

        /// <summary>
        /// Declaration order gives START = 0, STOP = 1 and NO = 2.
        /// </summary>
        public enum Session
        {
            START,
            STOP,
            NO
        }

        public AppTicketRequest() { }

    }
}
