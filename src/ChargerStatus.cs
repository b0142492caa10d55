namespace DorneNor.Shared
{
    /// <summary>
    /// The state of a charging outlet, parsed from AppChargerDetails.status. UNKNOWN comes first so
    /// that a status that does not parse reads as unknown.
    /// </summary>
    public enum ChargerStatus
    {
        UNKNOWN,
        AVAILABLE,
        PREPARING,
        UNAVAILABLE
    }
}
