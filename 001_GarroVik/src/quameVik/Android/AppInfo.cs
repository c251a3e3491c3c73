/*
 * Holds an app's name, date, size and version. The defaults are empty strings, January 1, 1900 and
 * a size of "0", and the object serializes itself to indented JSON.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace quameVik.Android
{
    public class AppInfo
    {
        public AppInfo()
        {
            Name = string.Empty;
            Date = DateTime.Parse("1900/01/01");
            Size = "0";
            Ver = string.Empty;
        }

        public string Name
        {
            get;
            set;
        }

        public DateTime Date
        {
            get;
            set;
        }

        public string Size
        {
            get;
            set;
        }

        public string Ver
        {
            get;
            set;
        }

        /// <summary>
        /// Writes the keys that AirNotify.ConvertAppInfo reads back. Date is passed through
        /// DateTimeHelper.CurrentTimeMilliseconds and stored as a number rather than a date string.
        /// </summary>
        public override string ToString()
        {
            JObject Jch = new JObject();
            Jch.Add("name", JToken.FromObject(Name));
            Jch.Add("date", JToken.FromObject(DateTimeHelper.CurrentTimeMilliseconds(Date)));
            Jch.Add("size", JToken.FromObject(Size));
            Jch.Add("ver", JToken.FromObject(Ver));
            string strJson = Jch.ToString(Formatting.Indented);
            return strJson;
        }
    }
}
