/*
 * Reply envelope. PostHTTP deserializes server replies into it and also builds failed replies
 * itself, with ok set to false and an error message type.
 */
using System;
namespace DorneNor.Shared
{
    public class AuthenticatedMessageResponse
    {
        public bool ok { get; set; }
        public String message { get; set; }
        public MessageType messageType { get; set; }

        public AuthenticatedMessageResponse(bool ok, String message, MessageType messageType)
        {
            this.ok = ok;
            this.message = message;
            this.messageType = messageType;
        }
    }
}
