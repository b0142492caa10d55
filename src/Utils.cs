/*
 * Date helpers: Unix milliseconds to local time, a century prefix for a personal number, and fixed
 * yyyy-MM-dd HH:mm or HH:mm text.
 */
using System;

namespace DorneNor.Shared
{
    class Utils
    {
        public static DateTime FromUnixTime(long unixTime)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The value counts milliseconds, not seconds: 1000 gives one second past the epoch.
            // The result is then converted to the device's local zone.
            return epoch.AddMilliseconds(unixTime).ToLocalTime();
        }

        // A ten-digit personal number gets the century of the birth: the latest that is not in the future.
        public static string PersonalNumberWithCentury(string tenDigits)
        {
            // Only years are compared. A prefix of 85 gives 2085, and while that exceeds today's
            // year the result is 19 followed by the ten digits. A non-numeric prefix makes
            // int.Parse throw.
            return (2000 + int.Parse(tenDigits.Substring(0, 2)) > DateTime.Today.Year ? "19" : "20") + tenDigits;
        }

        public static string parseDateTimeToENCulture(DateTime initialDateTime)
        {
            try
            {
                // The en culture fixes the time separator. If formatting throws, the fallback logs
                // to the console and formats with the current culture.
                var culture = new System.Globalization.CultureInfo("en");
                string dateString = initialDateTime.ToString(@"yyyy-MM-dd HH:mm", culture);
                return dateString;
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception: " + e.Message);
                return String.Format("{0:yyyy-MM-dd HH:mm}", initialDateTime);
            }

        }

        public static string parseDateTimeHoursMinutesENCulture(DateTime initialDateTime)
        {
            try
            {
                var culture = new System.Globalization.CultureInfo("en");
                string dateString = initialDateTime.ToString(@"HH:mm", culture);
                return dateString;
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception: " + e.Message);
                return String.Format("{0:HH:mm}", initialDateTime);
            }

        }
    } // class
}
