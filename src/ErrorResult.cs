/*
 * Error payload with a message type, info text and an error string.
 */
namespace DorneNor.Shared
{
    class ErrorResult
    {
        public string messageType { get; set; }
        public string infoText { get; set; }
        public string error { get; set; }
    }
}
