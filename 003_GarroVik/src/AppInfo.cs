/*
 * Holds an app's name, date, size, version and icon hash, and ToString renders them as indented
 * JSON under short keys, with the date as Unix milliseconds.
 */
using System;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    public class AppInfo
    {
        public string Name { get; set; }
        public DateTime Date { get; set; }
        public string Size { get; set; }
        public string Ver { get; set; }
        public string IconMd5 { get; set; }

        public AppInfo()
        {
            Name = "";
            // DateTime.Parse reads this text with the current culture, giving a start-of-epoch
            // default date instead of DateTime.MinValue.
            Date = DateTime.Parse("1970/01/01");
            Size = "0";
            Ver = "";
            IconMd5 = "";
        }

        public override string ToString()
        {
            var jsonObj = new JObject();
            jsonObj.Add("nm", JToken.FromObject(Name));
            jsonObj.Add("dt", JToken.FromObject(DateTimeHelper.ToUnixMilliseconds(Date)));
            jsonObj.Add("sz", JToken.FromObject(Size));
            jsonObj.Add("vn", JToken.FromObject(Ver));
            jsonObj.Add("mc", JToken.FromObject(IconMd5));
            return jsonObj.ToString(Newtonsoft.Json.Formatting.Indented);
        }
    }
}
