/*
 * Reports the seconds elapsed since local midnight today by subtracting a midnight DateTime built
 * from today's date from the current time; at 06:30:00 it returns 23400.
 */
using System;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// 提供对日期时间的支持
    /// </summary>
    public static class DateAndTime
    {
        /// <summary>
        /// 获取自0点开始经历的秒数
        /// </summary>
        /// <value>The timer.</value>
        public static Double Timer
        {
            get
            {
                var midnight = new System.DateTime(System.DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                return (System.DateTime.Now - midnight).TotalSeconds;
            }
        }
    }
}
