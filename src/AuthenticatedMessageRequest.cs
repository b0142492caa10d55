/*
 * Envelope that PostHTTP.PostAsync sends: a message with its type, target service, client id,
 * request id and a hash. AuthenticationServiceImpl.createHash uses only its message and clientId.
 * The synchronous flag defaults to false.
 */
namespace DorneNor.Shared
{
    public class AuthenticatedMessageRequest
    {
        private bool synchronous_ = false;

        public string hash { get; set; }
        public string clientId { get; set; }
        public MessageService messageService { get; set; }
        public MessageType messageType { get; set; }

        public string message { get; set; }

        public string requestId { get; set; }
        public bool synchronous
        {
            get
            {
                return synchronous_;
            }

            set
            {
                synchronous_ = value;
            }
        }
    }
}
