/*
 * Ticket information that holds only its end of validity, as text.
 */
namespace DorneNor.Shared
{
    public class TicketInformation
    {
        public string validUntil { get; set; }
    }
}
