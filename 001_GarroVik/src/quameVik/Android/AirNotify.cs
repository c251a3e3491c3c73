/*
 * Models a notification received from an Android device and builds it from a parsed JSON object.
 * Convert reads each known key if present, passes the nested app-info JSON string to
 * ConvertAppInfo and the icon string to AirHelper, then ties PID and Identifier to the package id.
 * Objects with neither a title nor content are dropped by returning null. The constructors chain,
 * so the four-argument form also clears AppInfo and the five-argument form adds a data state.
 */
using System;
using quameVik.CoreFoundation;
using AppKit;

namespace quameVik.Android
{
    public class AirNotify : IAirMsg
    {
        private string mPID = "-1";
        private string mPIDSrc = "-1";
        private string mIdentifier = string.Empty;
        private string mFrom = "-1";
        private string mPType = "-1";
        public string ApkID = string.Empty;
        public string Title = string.Empty;
        public AppInfo AppInfo { get; set; }
        public string Content = string.Empty;
        public string Progress = string.Empty;
        /// <summary>
        /// Defaults to the moment of construction; Convert overwrites it only when the JSON carries
        /// a time key.
        /// </summary>
        public DateTime Date = DateTime.Now;
        public string MsgID = string.Empty;
        public bool State = false;
        public NSImage Icon = null;
        public string Identifier
        {
            get { return mIdentifier; }
            set { mIdentifier = value; }
        }

        public string PID
        {
            set { mPID = value; }
            get
            {
                return mPID;
            }
        }

        public string From
        {
            set { mFrom = value; }
        }

        private AirDevice mDevice;
        public AirDevice Device
        {
            set { mDevice = value; }
            get
            {
                return mDevice;
            }
        }

        public string PType
        {
            set { mPType = value; }
            get { return mPType; }
        }

        public bool IsFromMac = false;

        public bool IsFromFileTransfer = false;

        public int DataState = 0;

        /// <summary>
        /// AppInfo stays null until ConvertAppInfo or a constructor supplies one.
        /// </summary>
        public AirNotify()
        {
            AppInfo = null;
        }

        public AirNotify(string apkId, string title, AppInfo appInfo, bool state):this()
        {
            ApkID = apkId;
            Title = title;
            State = state;
            AppInfo = appInfo;
        }

        public AirNotify(string apkId, string title, AppInfo appInfo, bool state, int dataState)
            :this(apkId, title, appInfo, state)
        {
            DataState = dataState;
        }

        /// <summary>
        /// Parses the string as JSON and copies name, date (milliseconds through
        /// DateTimeHelper.FromMilliseconds), size and ver into a fresh AppInfo; keys that are
        /// absent keep AppInfo's defaults. A null or empty string leaves AppInfo unchanged. These
        /// keys match what AppInfo.ToString writes, so its output can be read back here.
        /// </summary>
        public void ConvertAppInfo(string appInfo)
        {
            string sAppInfo = appInfo;
            if (!string.IsNullOrEmpty(sAppInfo))
            {
                AppInfo appInfoObj = new AppInfo();
                JsonObject jochipInfo = JsonParser.ParseJson(sAppInfo) as JsonObject;

                if (jochipInfo.ContainsKey("name"))
                {
                    appInfoObj.Name = (jochipInfo["name"] as JsonString).Value; 
                }
                if (jochipInfo.ContainsKey("date"))
                {
                    appInfoObj.Date = DateTimeHelper.FromMilliseconds((jochipInfo["date"] as JsonNumber).Value); 
                }
                if (jochipInfo.ContainsKey("size"))
                {
                    appInfoObj.Size = (jochipInfo["size"] as JsonString).Value; 
                }
                if (jochipInfo.ContainsKey("ver"))
                {
                    appInfoObj.Ver = (jochipInfo["ver"] as JsonString).Value; 
                }
                AppInfo = appInfoObj;
            }
        }

        /// <summary>
        /// Returns null for a null input, or when both Title and Content come out empty. Unlike
        /// AirSMS.Convert, an exception here is logged but the object built so far is still
        /// returned.
        /// </summary>
        public static AirNotify Convert(JsonObject dict)
        {
            AirNotify asNotifyObj = null;
            try
            {
                if (dict != null)
                {
                    asNotifyObj = new AirNotify();
                    asNotifyObj.PID = AirSMS.CreatePid();

                    if (dict.ContainsKey("apkid"))
                        asNotifyObj.ApkID = (dict["apkid"] as JsonString).Value;
                    if (dict.ContainsKey("id"))
                        asNotifyObj.MsgID = (dict["id"] as JsonString).Value;
                    if (dict.ContainsKey("title"))
                        asNotifyObj.Title = (dict["title"] as JsonString).Value;
                    if (dict.ContainsKey("appinfo"))
                        asNotifyObj.ConvertAppInfo((dict["appinfo"] as JsonString).Value);
                    if (dict.ContainsKey("content"))
                        asNotifyObj.Content = (dict["content"] as JsonString).Value;
                    if (dict.ContainsKey("progress"))
                        asNotifyObj.Progress = (dict["progress"] as JsonString).Value;
                    // The number is truncated to a long before conversion, so fractional
                    // milliseconds are dropped.
                    if (dict.ContainsKey("time"))
                        asNotifyObj.Date = DateTimeHelper.ToLocaltimeFromMilliseconds((long)(dict["time"] as JsonNumber).Value);

                    if (dict.ContainsKey("icon"))
                        asNotifyObj.Icon = AirHelper.ConvertToNSImage((dict["icon"] as JsonString).Value);

                    // Replaces the PID from CreatePid with the package id, so PID and Identifier
                    // both equal ApkID; both are empty when the JSON has no apkid key.
                    asNotifyObj.PID = asNotifyObj.ApkID;
                    asNotifyObj.Identifier = asNotifyObj.PID;

                    if (string.IsNullOrEmpty(asNotifyObj.Title) &&
                        string.IsNullOrEmpty(asNotifyObj.Content))
                    {
                        asNotifyObj = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "AirNotify.Convert");
            }
            return asNotifyObj;
        }
    }
}
