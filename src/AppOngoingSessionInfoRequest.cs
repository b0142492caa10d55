namespace DorneNor.Shared
{
    /// <summary>
    /// Asks for the ongoing session of a registration number (or of every one when none is given).
    /// </summary>
    public class AppOngoingSessionInfoRequest : AppRequest
    {
        public string registrationNumber { get; set; }
        public bool includeChargingSessions { get; set; }
    }
}
