namespace DorneNor.Shared
{
    /// <summary>
    /// One row of the long-term duration chooser: a time unit (DAYS, WEEKS, THIRTY_DAYS,
    /// FOUR_MONTHS or YEAR) with its label, its length in minutes and how many of it are chosen.
    /// LongTimeAddNewViewModel changes the count and the button states and then refreshes the
    /// list, so the row itself raises no change notifications.
    /// </summary>
    public class TimerModel
    {
        public string UnitLabelText { get; set; } = "";

        public string TimeUnit { get; set; } = "";

        public long UnitTime { get; set; }

        /// <summary>Minutes chosen in total when the row was built.</summary>
        public long TotalAddedMinutes { get; set; }

        public int SelectedUnit { get; set; }

        /// <summary>Nothing is chosen at first, so only the plus button starts enabled.</summary>
        public bool PlusBtnEnable { get; set; } = true;

        public bool MinusBtnEnable { get; set; } = false;
    }
}
