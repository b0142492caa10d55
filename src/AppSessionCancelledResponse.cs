namespace DorneNor.Shared
{
    /// <summary>
    /// The answer when a session was stopped; infoText is shown to the user.
    /// </summary>
    public class AppSessionCancelledResponse : AppResponse
    {
        public string infoText { get; set; }
    }
}
