/*
 * Converts between DateTime values and Unix epoch counts in seconds or milliseconds, measures time
 * relative to now, and formats a date for display according to the configured language. The
 * conversions add to or subtract from a fixed epoch value. The millisecond readers clamp negative
 * input and fall back to the current time when the result is out of range. FormatDate picks a
 * culture and a pattern from the language name and from how far the date is from today.
 */
using System;

namespace quameVik.Android
{
/// <summary>
/// 时间日期帮助类
/// </summary>
public static class DateTimeHelper
{
    /// <summary>
    /// Unix时间起始时间
    ///      *The Unix epoch (or Unix time or POSIX time or Unix timestamp) is the number of seconds that have elapsed since January 1, 1970 (midnight UTC/GMT), not counting leap seconds.
    /// </summary>
    public static readonly DateTime Epoch = new DateTime(1970, 1, 1);
 
    public static long CurrentTimeMilliseconds(DateTime dt)
    {
        // Epoch has Kind Unspecified, so dt is converted to UTC first and the difference counts
        // milliseconds since the epoch in UTC. The cast truncates any fraction.
        return (long)(dt.ToUniversalTime() - Epoch).TotalMilliseconds;
    }
    /// <summary>
    /// 获取unix时间值
    /// </summary>
    /// <returns></returns>
    public static long ToUnixEpoch(DateTime dt)
    {
        return (long)(dt.ToUniversalTime() - Epoch).TotalSeconds;
    }
 
    /// <summary>
    /// 从时间戳获取时间
    /// </summary>
    /// <param name="seconds"></param>
    /// <returns></returns>
    public static DateTime FromUnixEpoch(int seconds)
    {
        // Takes whole int seconds only, and the result keeps Kind Unspecified without conversion
        // to local time.
        return Epoch.Add(new TimeSpan(0, 0, seconds));
    }
    public static DateTime FromMilliseconds(double milliseconds)
    {
        try
        {
            // Negative input is clamped to the epoch itself. Values too large for DateTime throw,
            // and the method falls back to DateTime.Now.
            if (milliseconds < 0) { milliseconds = 0; }
            return Epoch.AddMilliseconds(milliseconds);
        }
        catch (Exception)
        {
            return DateTime.Now;
            
        }
    }
    public static DateTime ToLocaltimeFromSeconds(double seconds)
    {		
        // ToLocalTime treats the Unspecified epoch result as UTC, so the seconds are read as UTC
        // and returned in local time.
        return Epoch.AddSeconds(seconds).ToLocalTime();
    }    
	public static DateTime ToLocaltimeFromMilliseconds(double milliseconds)
	{
        try
        {
            if (milliseconds < 0) { milliseconds = 0; }
		    return (Epoch.AddMilliseconds(milliseconds)).ToLocalTime();
        }
        catch (Exception)
        {
            return DateTime.Now;
         }
	}
   
    public static int GetDayWithToDay(DateTime dt)
    { 
        // Whole days from now to dt, rounded up. A dt 1.2 days ahead gives 2, and a dt half a day
        // ago gives Ceiling(-0.5), which is 0. Anything a full day or more in the past becomes -1.
        int day = (int)Math.Ceiling((dt - DateTime.Now).TotalDays);
        if (day < 0)
            day = -1;
        return day;
    }
    public static double GetCostSeconds(DateTime startTime)
    {
        return (DateTime.Now - startTime).TotalSeconds;
    }
    public static string FormatDate(DateTime dtArrive)
    {
        string sArriveTime = string.Empty;
        try
        {
            string cultureName =global::GarroVik.AirConfig.Shares.LanguageName;            
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            // Non-Chinese language names get a fixed culture: Portuguese maps to pt-BR and every
            // other language to en-US. Chinese keeps the current culture.
            if (!cultureName.StartsWith("zh"))
            {
               
                if (cultureName.StartsWith("pt"))
                {
                    culture=  System.Globalization.CultureInfo.CreateSpecificCulture("pt-br"); 
                }
                else
                {
                    culture = System.Globalization.CultureInfo.CreateSpecificCulture("en-us"); 
                }
                
            }
            
                // A date on the same calendar day as now shows only the time, such as 14:05, or
                // 14h05 for Portuguese.
                if (dtArrive.Year == DateTime.Now.Year && dtArrive.Month == DateTime.Now.Month && dtArrive.Day == DateTime.Now.Day)
                {
                    if (cultureName.StartsWith("pt"))
                    {
                        sArriveTime = string.Format("{0}h{1}", dtArrive.ToString("HH") , dtArrive.ToString("mm"));
                    }
                    else
                    {
                        sArriveTime = dtArrive.ToString("HH:mm");
                    }
                }
                else
                {
                    // Earlier days of the current year use the Common_Date resource pattern,
                    // except for Portuguese, which shows the day, "de" and the abbreviated month.
                    if (dtArrive.Year == DateTime.Now.Year)
                    {
                        if (cultureName.StartsWith("zh"))
                        {
                            sArriveTime = dtArrive.ToString(global::GarroVik.ResourcesHelper.GetString("Common_Date"));
                        }
                        else if (cultureName.StartsWith("pt"))
                        {
                            sArriveTime = string.Format("{0} de {1}", dtArrive.ToString("dd"), dtArrive.ToString("MMM", culture));
                        }
                        else
                        {
                            sArriveTime = dtArrive.ToString(global::GarroVik.ResourcesHelper.GetString("Common_Date"), culture);
                        }
                    }
                    else
                    {
                        // Dates in other years use a numeric or month-name pattern, depending on
                        // the language.
                        if (cultureName.StartsWith("zh"))
                        {
                            sArriveTime = dtArrive.ToString("yyyy-MM-dd");
                        }
                        else if (cultureName.StartsWith("pt"))
                        {
                            sArriveTime = dtArrive.ToString("dd/MM/yyyy");
                        }
                        else
                        {
                            sArriveTime = dtArrive.ToString("MMM dd,yyyy", culture);
                        }
                    }
                }
            
        }
        catch (Exception ee)
        {
            // Any failure, such as a null language name or a missing resource, is logged and
            // leaves the result empty.
            quameVik.CoreFoundation.Common.LogException(ee.ToString(), "DateTimeHelper.FormatDate");
        }
        return sArriveTime;
    }
}
}
