/*
 * Turns a device's call-log response into a CallLog. Convert gets the JSON text through JSonHelper
 * using the device, parses it, reads the paging fields and turns each object in "list" into a
 * CallInfo with an attached PhoneContact. AnalyseContactInfo fills that contact from the entry's
 * "contact" value. Three small getters return typed values, with defaults for missing or mistyped
 * keys. A top-level value that is not an object, or any exception, yields null instead of a
 * CallLog.
 */
namespace GarroVik 
{
    using GarroVik.JsonFramework;
    using Serilog;
    using System;
    using System.Collections.Generic;

    public class CallLog
    {
        private string mstrDeviceID = "";

        public string Identifier
        {
            get { return mstrDeviceID; }
            set { mstrDeviceID = value; }
        }

        /// <summary>
        /// Count, Offset and Pcount are copied from the response's "count", "offset" and "pcount"
        /// numbers, truncated to int, and are 0 when missing.
        /// </summary>
        private int mCount;

        public int Count
        {
            get { return mCount; }
            set { mCount = value; }
        }

        private int mOffset;

        public int Offset
        {
            get { return mOffset; }
            set { mOffset = value; }
        }

        private int mPcount;

        public int Pcount
        {
            get { return mPcount; }
            set { mPcount = value; }
        }

        private CallType mRequestCallType;

        public CallType RequestCallType
        {
            get { return mRequestCallType; }
            set { mRequestCallType = value; }
        }

        List<CallInfo> mCallInfos;

        /// <summary>
        /// Created empty on first read, so Convert can add entries without checking for null.
        /// </summary>
        public List<CallInfo> CallInfos
        {
            get
            {
                if (mCallInfos == null)
                {
                    mCallInfos = new List<CallInfo>();
                }
                return mCallInfos;
            }
            set { mCallInfos = value; }
        }

        /// <summary>
        /// Returns null when the parsed JSON is not an object or when anything throws. Otherwise it
        /// returns a CallLog whose CallInfos follow the order of "list", skipping entries that are
        /// not objects.
        /// </summary>
        public static CallLog Convert(AirDevice dev, string strJson)
        {
            CallLog result = null;

            try
            {
                var jsonContent = JSonHelper.GetJsonContent(strJson, dev);

                IJsonType jo = JsonParser.ParseJson(jsonContent);

                if (jo != null && jo.JsonTypeCode == JsonTypeCode.Object)
                {
                    var joCalllog = jo as JsonObject;

                    result = new CallLog();
                    // GetJsonNumber returns a double, and the int cast truncates toward zero, e.g.
                    // 12.9 becomes 12.
                    result.Count = (int)GetJsonNumber(joCalllog, "count");
                    result.Offset = (int)GetJsonNumber(joCalllog, "offset");
                    result.Pcount = (int)GetJsonNumber(joCalllog, "pcount");
                    result.RequestCallType = (CallType)((int)GetJsonNumber(joCalllog, "type"));

                    // A missing or non-array "list" still yields a CallLog with its paging fields
                    // and no entries.
                    if (joCalllog.ContainsKey("list"))
                    {
                        var jlist = joCalllog["list"];

                        if (jlist.JsonTypeCode == JsonTypeCode.Array)
                        {
                            var ja = jlist as JsonArray;

                            if (ja.Count > 0)
                            {
                                for (var i = 0; i < ja.Count; i++)
                                {
                                    var jsonCallInfo = ja[i];

                                    if (jsonCallInfo.JsonTypeCode == JsonTypeCode.Object)
                                    {
                                        var joCallInfo = jsonCallInfo as JsonObject;

                                        CallInfo ci = new CallInfo();

                                        var phoneNumber = GetJsonString(joCallInfo, "number");
                                        // A number whose ToInt32 result is negative is shown as
                                        // "unknown".
                                        ci.PhoneNumber = phoneNumber.ToInt32() < 0 ? "unknown" : phoneNumber;

                                        ci.CallShowDate = GetJsonString(joCallInfo, "df");
                                        ci.HasPhoto = GetJsonBool(joCallInfo, "has_photo");
                                        ci.Id = GetJsonNumber(joCallInfo, "id").ToString();
                                        ci.Name = GetJsonString(joCallInfo, "name").ToString();
                                        // "date" is read as milliseconds and handed to
                                        // DateTimeHelper for conversion to local time; a missing
                                        // date passes 0.
                                        ci.CallDate = DateTimeHelper.ToLocaltimeFromMilliseconds((long)GetJsonNumber(joCallInfo, "date"));
                                        // "duration" counts seconds: 125 gives 2 minutes 5
                                        // seconds. A missing duration gives zero, replacing the
                                        // MinValue default.
                                        ci.CallTimeSpan = new TimeSpan(0, 0, (int)GetJsonNumber(joCallInfo, "duration"));

                                        ci.CallType = (CallType)((int)GetJsonNumber(joCallInfo, "type"));
                                        // OutCall2 is folded into OutCall, so entries with either
                                        // code share CallType.OutCall.
                                        if (ci.CallType == CallType.OutCall2)
                                        {
                                            ci.CallType = CallType.OutCall;
                                        }
                                        // The contact is attached before parsing, so every
                                        // CallInfo has a non-null PhoneContact even when the entry
                                        // has no "contact".
                                        PhoneContact pc = new PhoneContact();
                                        ci.PhoneContact = pc;
                                        AnalyseContactInfo(joCallInfo, ci, pc);

                                        result.CallInfos.Add(ci);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from a single malformed entry, drops the whole
                // partial result.
                Log.Warning(ex, "CallLog.Convert");
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Parses the text form of the entry's "contact" value as JSON and copies contact_id,
        /// groups, the first org and the phones from its "data" object into ctContact. Empty text
        /// or a non-object "data" leaves the contact as created.
        /// </summary>
        private static void AnalyseContactInfo(JsonObject joCallInfo, CallInfo ciCallInfo, PhoneContact ctContact)
        {
            if (joCallInfo.ContainsKey("contact"))
            {
                var jsonContact = joCallInfo["contact"];
                // An empty contact text returns before parsing, leaving the contact with no fields
                // filled.
                if (jsonContact.ToString().Length == 0)
                {
                    return;
                }
                var joContact = JsonParser.ParseString(jsonContact.ToString());

                IJsonType iContactData = null;
                if (joContact.TryGetValue("data", out iContactData) && iContactData.JsonTypeCode == JsonTypeCode.Object)
                {
                    var jContactData = iContactData as JsonObject;
                    IJsonType iContactType = null;
                    if (jContactData.TryGetValue("contact_id", out iContactType))
                    {
                        // contact_id is stored through ToString whatever JSON type it has.
                        ctContact.Identifier = iContactType.ToString();
                    }
                    IJsonType icGroups = null;
                    if (jContactData.TryGetValue("groups", out icGroups) && icGroups.JsonTypeCode == JsonTypeCode.Array)
                    {
                        var jcGroups = icGroups as JsonArray;
                        for (var i = 0; i < jcGroups.Count; i++)
                        {
                            var jgroup = jcGroups[i];
                            if (jgroup.JsonTypeCode == JsonTypeCode.Object)
                            {
                                var jitemGroup = jgroup as JsonObject;
                                string groupName = GetJsonString(jitemGroup, "group_name");
                                // The group id is truncated to int and is 0 when missing or not a
                                // number; the name is empty in that case.
                                int groupID = (int)GetJsonNumber(jitemGroup, "group_id");

                                if (ctContact.Goups == null)
                                {
                                    ctContact.Goups = new List<KeyValuePair<int, string>>();
                                }
                                ctContact.Goups.Add(new KeyValuePair<int, string>(groupID, groupName));
                            }
                        }
                    }
                    IJsonType iOrg = null;
                    if (jContactData.TryGetValue("org", out iOrg) && iOrg.JsonTypeCode == JsonTypeCode.Array)
                    {
                        var jOrg = iOrg as JsonArray;
                        if (jOrg.Count > 0)
                        {
                            // Only the first "org" element is used.
                            var itemOrg = jOrg[0];
                            if (itemOrg.JsonTypeCode == JsonTypeCode.Object)
                            {
                                var jitemOrg = itemOrg as JsonObject;

                                
                                // These assignments always run, so a missing company, department
                                // or title sets an empty string.
                                ctContact.CompanyName = GetJsonString(jitemOrg, "company");
                                ctContact.Department = GetJsonString(jitemOrg, "department");
                                ctContact.JobTitle = GetJsonString(jitemOrg, "title");
                            }
                        }
                    }
                    IJsonType iPhones = null;
                    if (jContactData.TryGetValue("phones", out iPhones) && iPhones.JsonTypeCode == JsonTypeCode.Array)
                    {
                        var jPhones = iPhones as JsonArray;
                        if (jPhones.Count > 0)
                        {
                            foreach (var itemPhone in jPhones)
                            {
                                if (itemPhone.JsonTypeCode == JsonTypeCode.Object)
                                {
                                    var jitemPhone = itemPhone as JsonObject;

                                    Phone phone = new Phone();
                                    // Each phone object is appended with "data" as Number and
                                    // "label" as Type, each empty when absent.
                                    phone.Number = GetJsonString(jitemPhone, "data");
                                    phone.Type = GetJsonString(jitemPhone, "label");

                                    ctContact.Phones.Add(phone);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the string only when the key exists and holds a JSON string; otherwise it
        /// returns empty, e.g. "name": 5 gives "".
        /// </summary>
        private static string GetJsonString(JsonObject joJson, string strJson)
        {
            if (joJson.ContainsKey(strJson))
            {
                var jvalue = joJson[strJson];
                if (jvalue.JsonTypeCode == JsonTypeCode.String)
                {
                    return (jvalue as JsonString).Value;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns 0 when the key is missing or holds a non-number, e.g. "count": "5" gives 0.
        /// </summary>
        private static double GetJsonNumber(JsonObject joJson, string strJson)
        {
            if (joJson.ContainsKey(strJson))
            {
                var jvalue = joJson[strJson];
                if (jvalue.JsonTypeCode == JsonTypeCode.Number)
                {
                    return (jvalue as JsonNumber).Value;
                }
            }
            return 0d;
        }

        /// <summary>
        /// Returns false unless the key holds a JSON boolean.
        /// </summary>
        private static bool GetJsonBool(JsonObject joJson, string strJson)
        {
            if (joJson.ContainsKey(strJson))
            {
                var jvalue = joJson[strJson];
                if (jvalue.JsonTypeCode == JsonTypeCode.Boolean)
                {
                    return (jvalue as JsonBoolean).Value;
                }
            }
            return false;
        }
    }
}
