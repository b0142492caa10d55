/*
 * Request reporting whether a ticket arrived, keyed by a delivery report id.
 */
using DorneNor.Shared;
using System;

namespace DorneNor.Shared
{
    class AppDeliveryReport : AppRequest
    {

        public Boolean ticketReceived { get; set; }
        public string deliveryReportId { get; set; }
    }

}
