/*
 * Data shapes for a response: an ok flag that defaults to false, a message type, and a nested info
 * text that carries a status, a ticket id and a text.
 */
using DorneNor.Shared.Standard;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public class AuthenticatedMessageInfoResponse
    {
        public bool ok { get; set; } = false;
        public AppResponseInfoText message { get; set; }
        public MessageType messageType { get; set; }
    }
    public class AppResponseInfoText
    {
        public string status { get; set; }
        public string ticketId { get; set; }
        public string infoText { get; set; }
    }
}
