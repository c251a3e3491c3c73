using System;

namespace GarroVik
{
    /// <summary>
    /// DateTimeHelper's conversions and formats, called on the date itself.
    /// </summary>
    public static class DateTime_Extensions
    {
        /// <summary>
        /// Milliseconds since the Unix epoch.
        /// </summary>
        public static long ToTimeStamp(this DateTime dt) { return DateTimeHelper.ToUnixMilliseconds(dt); }

        public static int GetDayWithToDay(this DateTime dt) { return DateTimeHelper.GetDayWithToDay(dt); }

        public static double GetCostSeconds(this DateTime startTime) { return DateTimeHelper.GetCostSeconds(startTime); }

        /// <summary>
        /// The time of a Unix timestamp in milliseconds.
        /// </summary>
        public static DateTime FromMilliseconds(this long milliseconds) { return DateTimeHelper.FromMilliseconds(milliseconds); }
    }
}
