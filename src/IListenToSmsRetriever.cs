namespace DorneNor.Shared
{
    /// <summary>
    /// Starts listening for the SMS with the activation code (Android implementation, registered by
    /// MainActivity); the code is handed on as Events.SmsRecieved.
    /// </summary>
    public interface IListenToSmsRetriever
    {
        void ListenToSmsRetriever();
    }
}
