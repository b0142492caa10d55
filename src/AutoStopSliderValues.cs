/*
 * The auto-stop time of a parking session in the start screen's two forms. The slider counts in
 * steps of 30 minutes and step 0 is the shortest session, so step s stands for (s + 1) * 30
 * minutes: 60 minutes is step 1 and 360 minutes step 11. The popup picks whole days, hours and
 * minutes from three lists in which item i stands for i units; the zone maximum decides how many
 * days and hours are offered. Also the texts that show a chosen time, such as "1 dag 2 tim 30 min".
 */
using System;
using System.Collections.Generic;

namespace DorneNor.Shared
{
    public static class AutoStopSliderValues
    {
        private const long StepMinutes = 30;
        private const long MinutesPerHour = 60;
        private const long MinutesPerDay = 24 * MinutesPerHour;

        /// <summary>Most days the popup offers: 86400 minutes, the longest session anywhere.</summary>
        private const int MaxDays = 60;

        /// <summary>Minutes that slider step stands for.</summary>
        public static long getReserveMinutesFromStep(long step)
        {
            return (step + 1) * StepMinutes;
        }

        /// <summary>
        /// The last slider step that does not pass the minutes, so that a zone's longest time is
        /// never exceeded: 110 minutes give step 2 (90 minutes), 30 minutes step 0, 15 minutes
        /// -1 (the slider keeps it at its minimum).
        /// </summary>
        public static long GetNearestStepFromMinutes(long minutes)
        {
            return minutes / StepMinutes - 1;
        }

        public static string getFormatedTextFromSliderStep(long step)
        {
            return getFormatedTextFromMinutes(getReserveMinutesFromStep(step));
        }

        /// <summary>
        /// Days, hours and minutes of the time, leaving out the parts that are 0: 1590 minutes
        /// give "1 dag 2 tim 30 min", 60 give "1 tim", 0 gives "0 min".
        /// </summary>
        public static string getFormatedTextFromMinutes(long minutes)
        {
            long days = minutes / MinutesPerDay;
            long hours = minutes % MinutesPerDay / MinutesPerHour;
            long rest = minutes % MinutesPerHour;

            List<string> parts = new List<string>();
            if (days > 0)
            {
                parts.Add(days + (days == 1 ? " dag" : " dagar"));
            }
            if (hours > 0)
            {
                parts.Add(hours + " tim");
            }
            if (rest > 0 || parts.Count == 0)
            {
                parts.Add(rest + " min");
            }
            return string.Join(" ", parts);
        }

        /// <summary>The popup's whole minutes, not bound to slider steps.</summary>
        public static string getFormatedTextFromPickerMinutes(long minutes)
        {
            return getFormatedTextFromMinutes(minutes);
        }

        /// <summary>
        /// The popup's lists: key and position i, "i dagar" from 0 to 60 days, "i timmar" to 23,
        /// "i minuter" to 59.
        /// </summary>
        public static Dictionary<int, string> autoStopDaysDictionary()
        {
            return unitList(MaxDays + 1, " dag", " dagar");
        }

        public static Dictionary<int, string> autoStopHoursDictionary()
        {
            return unitList(24, " timme", " timmar");
        }

        public static Dictionary<int, string> autoStopMinutesDictionary()
        {
            return unitList(60, " minut", " minuter");
        }

        private static Dictionary<int, string> unitList(int count, string one, string many)
        {
            Dictionary<int, string> list = new Dictionary<int, string>();
            for (int i = 0; i < count; i++)
            {
                list.Add(i, i + (i == 1 ? one : many));
            }
            return list;
        }

        /// <summary>
        /// Whole days within the zone maximum, at most 60: 3000 minutes give 2. The popup takes
        /// that many entries from the day list and appends the full count as its last entry.
        /// </summary>
        public static long daysForMaxReserve(long maxMinutes)
        {
            return Math.Min(maxMinutes / MinutesPerDay, MaxDays);
        }

        /// <summary>
        /// How many entries of the hour list the popup offers: all 24 from one day up, otherwise
        /// the hours from 0 to the maximum's whole hours, so 150 minutes give 3 (0, 1 and 2).
        /// </summary>
        public static long hoursForMaxReserve(long maxMinutes)
        {
            if (maxMinutes >= MinutesPerDay)
            {
                return 24;
            }
            return maxMinutes / MinutesPerHour + 1;
        }
    }
}
