namespace DorneNor.Shared
{
    /// <summary>
    /// The app-wide events sent through Utilities.Notify and Utilities.Subscribe; the name is the
    /// MessagingCenter message.
    /// </summary>
    public enum Events
    {
        SmsRecieved
    }
}
