/*
 * Extends the ticket request with an order id, a registration number and reserve minutes, which
 * default to null, null and 0.
 */
namespace DorneNor.Shared
{
    public class UpdateStopTimeRequest : AppTicketRequest
    {
        public string orderId { get; set; } = null;
        public string registrationNumber { get; set; } = null;
        public long reserveMinutes { get; set; } = 0;
    }
}
