namespace DorneNor.Shared
{
    /// <summary>
    /// The units a long-term offering can be bought in.
    /// </summary>
    public enum LongTermDurationOptions
    {
        DAYS,
        WEEKS,
        THIRTY_DAYS,
        FOUR_MONTHS,
        YEAR
    }
}
