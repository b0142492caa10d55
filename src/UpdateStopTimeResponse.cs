/*
 * Extends the ticket response with a status, price and tax in cents, a validUntil value and
 * service fee amounts.
 */
namespace DorneNor.Shared
{
    public class UpdateStopTimeResponse : AppTicketResponse
    {
        public string status;
        public long priceInCents;
        public long taxInCents;
        public long validUntil;
        public int serviceFeeAmount;
        public int serviceFeeVatAmount;

    }
}
