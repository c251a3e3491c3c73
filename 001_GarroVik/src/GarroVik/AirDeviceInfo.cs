/*
 * Holds one titled row of device information with a value, a group flag and a divider-line flag,
 * and each new row starts blank and ungrouped.
 */
using System;
using Foundation;
namespace GarroVik
{
    public class AirDeviceInfo : NSObject
    {
        public string Title { set; get; }

        public string Value { set; get; }

        public bool DrawLine { set; get; }

        public string Index { set; get; }

        public bool IsGroup { set; get; }

        public AirDeviceInfo()
        {
            this.Title = "";
            this.Value = "";
            // The current Unix time in milliseconds serves as the index, so rows created in the
            // same millisecond share it.
            this.Index = DateTimeHelper.CurrentUnixMilliseconds.ToString();
            this.IsGroup = false;
            this.DrawLine = false;
        }
    }




}
