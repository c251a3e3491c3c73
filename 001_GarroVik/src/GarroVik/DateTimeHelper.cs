/*
 * Converts between DateTime and Unix seconds or milliseconds counted from Epoch, formats dates,
 * times and durations for display, and checks strings for date or time shapes. Unix values are
 * taken after ToUniversalTime, and the ToLocaltime methods end with ToLocalTime. The two
 * ToLocaltime methods and FromMilliseconds catch range errors and return DateTime.Now instead. The
 * Format methods choose a pattern from the prefix of AirConfig.Share.CurrentUILanguage (zh, pt or
 * anything else), and their long overloads read the timestamp through ToLocaltimeFromMilliseconds.
 */
using System;
using System.Globalization;
using Serilog;
namespace GarroVik {
	public static class DateTimeHelper {
		/// <summary>
		/// Its Kind is Unspecified, and DateTime subtraction ignores Kind, so a UTC value minus
		/// Epoch gives the Unix offset. It must stay declared above _pid, because static fields
		/// initialise in text order and _pid reads it through CurrentUnixMilliseconds.
		/// </summary>
		public static readonly DateTime Epoch = new DateTime (1970, 1, 1);
		/// <summary>
		/// Seeded once with the Unix milliseconds at type initialisation. CurrentPid adds one
		/// before each return, so reads yield seed+1, seed+2 and so on.
		/// </summary>
		static long _pid = CurrentUnixMilliseconds;

		public static long CurrentPid {
			get {
				_pid++;
				return _pid;
			}
		}

		/// <summary>
		/// Measures firstDate minus secondDate, so a later firstDate gives a positive count.
		/// Convert.ToInt32 rounds to nearest with ties to even: 90.5 minutes gives 90, and 91.5
		/// gives 92. The "y" unit divides total days by 365, so 730 days gives 2. Any other unit
		/// letter returns 0, and a count outside int range throws OverflowException.
		/// </summary>
		public static int DateDiff (DateTime firstDate, DateTime secondDate, string diffType)
		{
			TimeSpan timeSpan = firstDate.Subtract (secondDate);
            switch (diffType.ToLower())
            {
                case "m":
                    {
                        return Convert.ToInt32(timeSpan.TotalMinutes);
                    }
                case "s":
                    {
                        return Convert.ToInt32(timeSpan.TotalSeconds);
                    }
                case "y":
                    {
                        return Convert.ToInt32(timeSpan.TotalDays / 365);
                    }
                default:
                    {
                        return 0;
                    }
            }
		}

		/// <summary>
		/// ToUniversalTime treats a Local or Unspecified value as local time, and the cast then
		/// truncates any fraction of a millisecond.
		/// </summary>
		public static long ToUnixMilliseconds (this DateTime dt)
		{
			return (long)(dt.ToUniversalTime () - Epoch).TotalMilliseconds;
		}

		public static long CurrentUnixMilliseconds {
			get {
				return (long)(DateTime.Now.ToUniversalTime () - Epoch).TotalMilliseconds;
			}
		}

		public static long ToUnixSeconds (DateTime dt)
		{
			return (long)(dt.ToUniversalTime () - Epoch).TotalSeconds;
		}

		public static long CurrentUnixSeconds {
			get {
				return (long)(DateTime.Now.ToUniversalTime () - Epoch).TotalSeconds;
			}
		}

		public static double CurrentTotalSeconds (DateTime dt)
		{
			return (DateTime.Now - dt).TotalSeconds;
		}

		/// <summary>
		/// Accepts either seconds or milliseconds. A value whose integer part, in its default string
		/// form, has 13 or more characters is treated as milliseconds: 1700000000000 is milliseconds, 1700000000 is
		/// seconds. Negative input clamps to the epoch, and any overflow falls back to the current
		/// time.
		/// </summary>
		public static DateTime ToLocaltimeFromSeconds (double seconds)
		{
			DateTime val;
            try
            {
                DateTime time = Epoch;
                if (seconds < 0) seconds = 0;
                // Truncation keeps fractional digits out of the length test: 1700000000.5
                // truncates to 1700000000, which has ten characters, so it is read as seconds.
                if (Math.Truncate(seconds).ToString().Length >= 13)
                {
                    val = time.AddMilliseconds(seconds);
                    val = val.ToLocalTime();
                }
                else
                    val = time.AddSeconds(seconds).ToLocalTime();
            }
            catch
            {
                val = DateTime.Now;
            }
			return val;
		}

		/// <summary>
		/// Uses a different test from ToLocaltimeFromSeconds. Only a value whose default string has
		/// exactly 10 characters is read as seconds, so 1700000000 is seconds, while 1700000000000
		/// and 170000000 are milliseconds. Negative input reads as the epoch, and a result outside
		/// DateTime's range falls back to DateTime.Now.
		/// </summary>
		public static DateTime ToLocaltimeFromMilliseconds (double milliseconds)
		{
			DateTime val;
            try
            {
                if (milliseconds < 0)
                    milliseconds = 0;
                DateTime time = Epoch;
                if (milliseconds.ToString().Length == 10)
                {
                    val = time.AddSeconds (milliseconds);
                    val = val.ToLocalTime ();
                }
                else
                    val = time.AddMilliseconds(milliseconds).ToLocalTime();
            }
            catch
            {
                val = DateTime.Now;
            }
			return val;
		}

		/// <summary>
		/// Gives whole seconds from the converted timestamp to now, truncated by the long cast, and
		/// a future timestamp gives a negative number.
		/// </summary>
		public static double ToDifferenceFromMillSeconds (long millSeconds)
		{
			DateTime dt = ToLocaltimeFromMilliseconds (millSeconds);
			return (long)(DateTime.Now - dt).TotalSeconds;
		}

		public static DateTime FromUnixEpoch (int seconds)
		{
			return Epoch.Add (new TimeSpan (0, 0, seconds));
		}

		/// <summary>
		/// Negative input clamps to Epoch. The normal result is not converted to local time, but
		/// the out-of-range fallback is DateTime.Now, which is a local value.
		/// </summary>
		public static DateTime FromMilliseconds (double milliseconds)
		{
            try
            {
                if (milliseconds < 0)
                    milliseconds = 0;
                return Epoch.AddMilliseconds(milliseconds);
            }
            catch
            {
                return DateTime.Now;
            }
		}

		public static DateTime FromSeconds (long seconds)
		{
			return Epoch.AddSeconds (seconds);
		}

		public static DateTime FromString (string dateString)
		{
			return DateTime.Parse (dateString);
		}

		public static DateTime FromBinary (long dateData)
		{
			return DateTime.FromBinary (dateData);
		}

		public static DateTime FromFileTime (long fileTime)
		{
			return DateTime.FromFileTime (fileTime);
		}

		/// <summary>
		/// FromOADate yields an Unspecified value, which ToLocalTime treats as UTC, so the result
		/// is shifted by the local offset.
		/// </summary>
		public static DateTime FromOADate (double date)
		{
			return DateTime.FromOADate (date).ToLocalTime ();
		}

		/// <summary>
		/// Rounds the days from now until dt upward and collapses negatives to -1. A date 1.2 days
		/// ahead gives 2, half a day ago gives 0, and a full day or more ago gives -1.
		/// </summary>
		public static int GetDayWithToDay (DateTime dt)
		{
			int result = (int)Math.Ceiling (dt.Subtract (DateTime.Now)
				.TotalDays);
			if (result < 0)
				result = -1;
			return result;
		}

		public static double GetCostSeconds (DateTime startTime)
		{
			return (DateTime.Now.Subtract (startTime)).TotalSeconds;
		}

		public static string FormatDate (long timestamp)
		{
            return FormatDate(ToLocaltimeFromMilliseconds(timestamp));
		}
        /// <summary>
        /// Of the cultures chosen, only the one for languages starting with neither zh nor pt is
        /// used here: en-us, which gives English month abbreviations in the fallback pattern. The
        /// zh and pt patterns run under the current culture, whose date separator replaces each '/'
        /// in dd/MM/yyyy.
        /// </summary>
        public static string FormatDate(DateTime dtArrive)
		{
            string retStr = string.Empty;
            try
            {
                string lang = AirConfig.Share.CurrentUILanguage;
                CultureInfo culture = CultureInfo.CurrentCulture;
                try
                {
                    if (!lang.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
                    {
                        if (lang.StartsWith("pt_pt", StringComparison.OrdinalIgnoreCase))
                            culture = CultureInfo.CreateSpecificCulture("pt-PT");
                        else if (lang.StartsWith("pt", StringComparison.OrdinalIgnoreCase))
                            culture = CultureInfo.CreateSpecificCulture("pt");
                        else
                            culture = CultureInfo.CreateSpecificCulture("en-us");
                    }
                }
                catch
                {
                    culture = CultureInfo.CurrentCulture;
                }

                if (lang.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
                    retStr = dtArrive.ToString("yyyy-MM-dd");
                else if (lang.StartsWith("pt", StringComparison.OrdinalIgnoreCase))
                    retStr = dtArrive.ToString("dd/MM/yyyy");
                else
                    retStr = dtArrive.ToString("MMM dd, yyyy", culture);
            }
            catch (Exception ex)
            {
                // Any other failure, such as a null CurrentUILanguage making StartsWith throw, is
                // logged, and the empty string is returned.
                Log.Warning(ex, "DateTimeHelper.FormatDate");
            }
            return retStr;
		}

        /// <summary>
        /// Follows FormatDate's language and culture rules with a 24-hour time appended. The pt
        /// pattern escapes h as a literal, so 14:05 prints as 14h05.
        /// </summary>
        public static string FormatDateTime(this DateTime dtArrive)
        {
            string retStr = string.Empty;
            try
            {
                string lang = AirConfig.Share.CurrentUILanguage;
                CultureInfo culture = CultureInfo.CurrentCulture;
                try
                {
                    if (!lang.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
                    {
                        if (lang.StartsWith("pt_pt", StringComparison.OrdinalIgnoreCase))
                            culture = CultureInfo.CreateSpecificCulture("pt-PT");
                        else if (lang.StartsWith("pt", StringComparison.OrdinalIgnoreCase))
                            culture = CultureInfo.CreateSpecificCulture("pt");
                        else
                            culture = CultureInfo.CreateSpecificCulture("en-us");
                    }
                }
                catch
                {
                    culture = CultureInfo.CurrentCulture;
                }

                if (lang.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
                    retStr = dtArrive.ToString("yyyy-MM-dd HH:mm");
                else if (lang.StartsWith("pt", StringComparison.OrdinalIgnoreCase))
                    retStr = dtArrive.ToString("dd/MM/yyyy HH\\hmm");
                else
                    retStr = dtArrive.ToString("MMM dd, yyyy HH:mm", culture);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "DateTimeHelper.FormatDate");
            }
            return retStr;
        }

        public static string FormatTime(long timestamp)
        {
            return FormatTime(ToLocaltimeFromMilliseconds(timestamp));
        }

        /// <summary>
        /// Shows only as much as the date needs: today gives the time alone, another day in the
        /// current year gives a short date, and any other year uses the same patterns as
        /// FormatDate.
        /// </summary>
        public static string FormatTime(this DateTime dtArrive)
        {
            string retStr = string.Empty;
            try
            {
                string lang = AirConfig.Share.CurrentUILanguage;
                CultureInfo culture = CultureInfo.CurrentCulture;
                try
                {
                    if (!lang.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
                    {
                        if (lang.StartsWith("pt_pt", StringComparison.OrdinalIgnoreCase))
                            culture = CultureInfo.CreateSpecificCulture("pt-PT");
                        else if (lang.StartsWith("pt", StringComparison.OrdinalIgnoreCase))
                            culture = CultureInfo.CreateSpecificCulture("pt");
                        else
                            culture = CultureInfo.CreateSpecificCulture("en-us");
                    }
                }
                catch
                {
                    culture = CultureInfo.CurrentCulture;
                }

                if (dtArrive.Year == DateTime.Now.Year && dtArrive.Month == DateTime.Now.Month
                    && dtArrive.Day == DateTime.Now.Day)
                {
                    if (lang.StartsWith("pt", StringComparison.OrdinalIgnoreCase))
                        retStr = dtArrive.ToString("HH\\hmm");
                    else
                        retStr = dtArrive.ToString("HH:mm");
                    return retStr;
                }
                if (dtArrive.Year == DateTime.Now.Year)
                {
                    // The zh and fallback branches both take their pattern from the localized
                    // Common_Date resource, and only the fallback applies the chosen culture. The
                    // pt pattern escapes d, so it prints the day, the word de and the abbreviated
                    // month in the pt or pt-PT culture.
                    if (lang.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
                        retStr = dtArrive.ToString(ResourcesHelper.GetString("Common_Date"));
                    else if (lang.StartsWith("pt", StringComparison.OrdinalIgnoreCase))
                        retStr = dtArrive.ToString("dd \\de MMM", culture);
                    else
                        retStr = dtArrive.ToString(ResourcesHelper.GetString("Common_Date"), culture);
                }
                else
                {
                    if (lang.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
                        retStr = dtArrive.ToString("yyyy-MM-dd");
                    else if (lang.StartsWith("pt", StringComparison.OrdinalIgnoreCase))
                        retStr = dtArrive.ToString("dd/MM/yyyy");
                    else
                        retStr = dtArrive.ToString("MMM dd, yyyy", culture);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "DateTimeHelper.FormatDate");
            }
            return retStr;
        }

        /// <summary>
        /// Splits seconds into hours, minutes and seconds. Minutes and seconds are zero-padded, and
        /// hours appear unpadded only when positive: 3725 gives 1:02:05, 65 gives 01:05 and 36000
        /// gives 10:00:00.
        /// </summary>
        public static string FormatDuration(long timeSeconds)
        {
            string retStr = string.Empty;
            long hourTime = timeSeconds / 3600;
            long otherTime = timeSeconds - hourTime * 3600;
            long minuteTime = otherTime / 60;
            long secondTime = timeSeconds - hourTime * 3600 - minuteTime * 60;
            if (hourTime > 0)
                retStr = hourTime.ToString() + ":";
            retStr += minuteTime.ToString().PadLeft(2, '0') + ":" + secondTime.ToString().PadLeft(2, '0');
            return retStr;
        }

		/// <summary>
		/// Uses DateTime.TryParse with the current culture, so null or unparsable text gives false.
		/// </summary>
		public static bool IsDate (string StrSource)
		{
			bool result = false;
            try
            {
                DateTime dt;
                if (DateTime.TryParse(StrSource, out dt))
                {
                    result = true;
                }
            }
            catch (Exception)
            {
            }
			return result;
		}

		/// <summary>
		/// Matches H:M:S with hours 0 to 23 and minutes and seconds 0 to 59, one or two digits
		/// each: 9:5:7 and 23:59:59 match, but 24:00:00 does not.
		/// </summary>
		public static bool IsTime (string StrSource)
		{
			return System.Text.RegularExpressions.Regex.IsMatch (StrSource, @"^((20|21|22|23|[0-1]?\d):[0-5]?\d:[0-5]?\d)$");
		}

		/// <summary>
		/// Requires exactly yyyy-MM-dd HH:mm:ss with two-digit month, day and time fields, while
		/// zh-CN supplies the calendar and the time separator.
		/// </summary>
		public static bool IsDateTime (string StrSource)
		{
			DateTime dt;
			IFormatProvider ifor = new CultureInfo ("zh-CN", true);
			return DateTime.TryParseExact (StrSource, "yyyy-MM-dd HH:mm:ss", ifor, DateTimeStyles.None, out dt);
		}
	}
}
