/*
 * Request to move a ticket from an old registration number to a new one, and a response carrying a
 * status string.
 */
namespace DorneNor.Shared
{
    class AppChangeRegistrationNumberOnTicketRequest : AppRequest
    {
        public string oldRegistrationNumber { get; set; }
        public string newRegistrationNumber { get; set; }
        public string zone { get; set; }
        public string mCodeNumber { get; set; }
    }
    public class AppChangeRegistrationNumberOnTicketResponse : AppResponse
    {
        public string Status { get; set; }
    }
}
