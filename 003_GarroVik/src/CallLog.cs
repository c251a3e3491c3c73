/*
 * Turns a device's JSON reply into a CallLog. Convert passes the raw text through
 * JSonHelper.GetJsonContent for the device, parses it, and reads the paging fields. It then builds
 * one CallInfo per object in "data", and each CallInfo gets a PhoneContact that SetPhoneContact
 * fills from the nested "company_info" JSON. The three GetJsonObject*Value helpers make every read
 * tolerant: a missing key or the wrong JSON type yields an empty string, 0 or false. Any exception
 * is logged and discards the whole result, so callers get either a CallLog or null.
 */
using System;
using System.Collections.Generic;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// 通话记录的模型
    /// </summary>
    public class CallLog
    {
        public CallLog()
        {
            this.Identifier = "";
        }


        /// <summary>
        /// 用于区分data的标识符
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// 每次查询的数量
        /// </summary>
        public int Count { get; set; }

        public int Offset { get; set; }


        /// <summary>
        /// 全部的通话记录数量，如果查询“全部未接来电”只能为从call db里面获取的数量
        /// </summary>
        public int Pcount { get; set; }


        /// <summary>
        /// 请求的类型
        /// </summary>
        public CallType RequestCallType { get; set; }


        /// <summary>
        /// 通话记录集合
        /// </summary>
        public List<CallInfo> CallInfos
        {
            get
            {
                // Lazily creates the list so Convert can Add to CallInfos without a null check.
                // Assigning null through the setter just makes the next read create a fresh empty
                // list.
                if (this.m_CallInfos == null)
                {
                    this.m_CallInfos = new List<CallInfo>();
                }
                return m_CallInfos;
            }
            set { this.m_CallInfos = value; }
        }


        /// <summary>
        /// 转换
        /// </summary>
        public static CallLog Convert(AirDevice dev, string strJson)
        {
            // Stays null unless the parsed root is a JSON object, so a reply that parses to an
            // array or scalar also returns null, without logging.
            CallLog callLog = null;
            try
            {
                var json = JsonParser.ParseJson(JSonHelper.GetJsonContent(strJson, dev));
                if (json != null && json.JsonTypeCode == JsonTypeCode.Object)
                {
                    JsonObject jsonObj = json as JsonObject;
                    callLog = new CallLog();

                    // Numbers arrive as double and the int cast truncates them, e.g. 20.7 becomes
                    // 20. Absent keys give 0.
                    callLog.Count = (int)GetJsonObjectNumberValue(jsonObj, "count");
                    callLog.Offset = (int)GetJsonObjectNumberValue(jsonObj, "offset");
                    callLog.Pcount = (int)GetJsonObjectNumberValue(jsonObj, "pcount");

                    // The value is cast through int to CallType, so any integer is accepted even
                    // when CallType has no member with that value.
                    callLog.RequestCallType = (CallType)(int)GetJsonObjectNumberValue(jsonObj, "type");



                    if (jsonObj.ContainsKey("data"))
                    {
                        var json_data = jsonObj["data"];
                        // A "data" value that is missing, is not an array, or is an empty array
                        // still returns the log, with CallInfos empty.
                        if (json_data.JsonTypeCode == JsonTypeCode.Array)
                        {
                            JsonArray json_items = json_data as JsonArray;
                            if (json_items.Count > 0)
                            {
                                for (int i = 0; i < json_items.Count; i++)
                                {
                                    var json_item = json_items[i];
                                    // Non-object entries are skipped, so CallInfos can hold fewer
                                    // items than the array.
                                    if (json_item.JsonTypeCode == JsonTypeCode.Object)
                                    {
                                        JsonObject json_listItem = json_item as JsonObject;

                                        //解析CallInfo数据
                                        CallInfo callInfo = new CallInfo();

                                        var number = GetJsonObjectStringValue(json_listItem, "number");
                                        // A number that ToInt32 maps to a negative value is
                                        // replaced by LocalizeHelper.KeyName.hidden_number.
                                        // Otherwise the raw string is kept.
                                        callInfo.PhoneNumber = number.ToInt32() < 0 ? LocalizeHelper.KeyName.hidden_number : number;
                                        callInfo.CallShowDate = GetJsonObjectStringValue(json_listItem, "date");
                                        callInfo.HasPhoto = GetJsonObjectBoolValue(json_listItem, "photo");
                                        // The numeric id is stored as the double's string form,
                                        // e.g. 42 becomes "42". A missing id becomes "0", and
                                        // because CallInfo equality compares only Id, all such
                                        // entries compare equal.
                                        callInfo.Id = GetJsonObjectNumberValue(json_listItem, "id").ToString();
                                        callInfo.Name = GetJsonObjectStringValue(json_listItem, "name").ToString();
                                        // "datetime" is read as milliseconds, truncated from
                                        // double to long, then converted by
                                        // DateTimeHelper.ToLocaltimeFromMilliseconds.
                                        callInfo.CallDate = DateTimeHelper.ToLocaltimeFromMilliseconds((long)GetJsonObjectNumberValue(json_listItem, "datetime"));
                                        // "duration" is whole seconds, e.g. 125 gives 2 minutes 5
                                        // seconds. A missing value gives a zero span, not the
                                        // TimeSpan.MinValue set by the CallInfo constructor.
                                        callInfo.CallTimeSpan = new TimeSpan(0, 0, (int)GetJsonObjectNumberValue(json_listItem, "duration"));
                                        callInfo.CallType = (CallType)(int)GetJsonObjectNumberValue(json_listItem, "type");
                                        // OutCall2 is folded into OutCall, so code that compares
                                        // against OutCall also matches these entries.
                                        if (callInfo.CallType == CallType.OutCall2)
                                        {
                                            callInfo.CallType = CallType.OutCall;
                                        }
                                        //解析PhoneContact数据
                                        PhoneContact phoneContact = new PhoneContact();
                                        // The contact is attached before it is filled. Even when
                                        // "company_info" is absent or empty, the CallInfo carries
                                        // a default PhoneContact.
                                        callInfo.PhoneContact = phoneContact;
                                        SetPhoneContact(json_listItem, callInfo, phoneContact);


                                        callLog.CallInfos.Add(callInfo);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from parsing or converting discards the items already built, and
                // the method returns null.
                Log.Warning(ex, "Invalid Json of Contact:");
                callLog = null;
            }
            return callLog;
        }


        /// <summary>
        /// 设置PhoneContact
        /// </summary>
        private static void SetPhoneContact(JsonObject json, CallInfo callInfo, PhoneContact contact)
        {
            if (json.ContainsKey("company_info"))
            {
                var company_infojson = json["company_info"];
                // The field's ToString text is parsed again as its own JSON object. An empty text
                // returns here and leaves the contact at its defaults.
                string company_info = company_infojson.ToString();
                if (company_info.Length == 0)
                {
                    return;
                }
                JsonObject js = JsonParser.ParseString(company_infojson.ToString());
                IJsonType js_data = null;
                if (js.TryGetValue("data", out js_data))
                {
                    if (js_data.JsonTypeCode == JsonTypeCode.Object)
                    {
                        JsonObject jsd = js_data as JsonObject;

                        IJsonType js_identifier=null;
                        if (jsd.TryGetValue("identifier", out js_identifier))
                        {
                            contact.Identifier = js_identifier.ToString();
                        }

                        IJsonType js_gdata=null;
                        // Each group object supplies "v" as the int id and "k" as the name, and is
                        // appended to Goups in array order. Non-object entries are skipped.
                        if (jsd.TryGetValue("group", out js_gdata))
                        {
                            if (js_gdata.JsonTypeCode == JsonTypeCode.Array)
                            {
                                JsonArray jsg = js_gdata as JsonArray;

                                for (int gi = 0; gi < jsg.Count; gi++)
                                {
                                    IJsonType jsilg = jsg[gi];
                                    if (jsilg.JsonTypeCode == JsonTypeCode.Object)
                                    {
                                        JsonObject jsin = jsilg as JsonObject;

                                        string gName = GetJsonObjectStringValue(jsin, "k");
                                        int gId = (int)GetJsonObjectNumberValue(jsin, "v");

                                        if (contact.Goups == null)
                                        {
                                            contact.Goups = new List<KeyValuePair<int, string>>();
                                        }

                                        contact.Goups.Add(new KeyValuePair<int, string>(gId, gName));
                                    }
                                }
                            }
                        }


                        IJsonType js_odata=null;
                        if (jsd.TryGetValue("organization", out js_odata))
                        {
                            if (js_odata.JsonTypeCode == JsonTypeCode.Array)
                            {
                                JsonArray jso = js_odata as JsonArray;
                                // Only the first organization entry is read and later ones are
                                // ignored. Missing fields become empty strings.
                                if (jso.Count > 0)
                                {
                                    IJsonType jsio = jso[0];
                                    if (jsio.JsonTypeCode == JsonTypeCode.Object)
                                    {
                                        JsonObject jsido = jsio as JsonObject;

                                        contact.CompanyName = GetJsonObjectStringValue(jsido, "company");
                                        contact.Department = GetJsonObjectStringValue(jsido, "dept");
                                        contact.JobTitle = GetJsonObjectStringValue(jsido, "job_title");
                                    }
                                }
                            }
                        }


                        IJsonType jsp=null;
                        if (jsd.TryGetValue("phone", out jsp))
                        {
                            if (jsp.JsonTypeCode == JsonTypeCode.Array)
                            {
                                JsonArray jsp2 = jsp as JsonArray;

                                if (jsp2.Count > 0)
                                {
                                    // Each phone object is appended to whatever Phones already
                                    // holds, with "data" as the number and "type" as the type. An
                                    // empty "data" later reads back through Phone.Number as
                                    // hidden_number.
                                    foreach (IJsonType jspIs in jsp2)
                                    {
                                        if (jspIs.JsonTypeCode == JsonTypeCode.Object)
                                        {
                                            JsonObject jspIso = jspIs as JsonObject;

                                            Phone ph = new Phone();
                                            ph.Number = GetJsonObjectStringValue(jspIso, "data");
                                            ph.Type = GetJsonObjectStringValue(jspIso, "type");

                                            contact.Phones.Add(ph);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }





        /// <summary>
        /// Returns the value only when the key exists and holds a JSON string. Numbers, booleans
        /// and missing keys give string.Empty.
        /// </summary>
        private static string GetJsonObjectStringValue(JsonObject root, string key)
        {
            if (root.ContainsKey(key))
            {
                var jsonDataObj = root[key];
                if (jsonDataObj.JsonTypeCode == JsonTypeCode.String)
                {
                    return (jsonDataObj as JsonString).Value;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Get JsonObject.Number
        /// </summary>
        private static double GetJsonObjectNumberValue(JsonObject root, string key)
        {
            // A numeric string such as "5" is not a JSON number, so it gives 0.0, the same as a
            // missing key.
            if (root.ContainsKey(key))
            {
                IJsonType jsonData = root[key];
                if (jsonData.JsonTypeCode == JsonTypeCode.Number)
                {
                    return (jsonData as JsonNumber).Value;
                }
            }
            return 0.0d;
        }


        private static bool GetJsonObjectBoolValue(JsonObject root, string key)
        {
            // Only a JSON boolean counts. A missing key, or a value such as 1 or "true" stored as
            // a string, gives false.
            if (root.ContainsKey(key))
            {
                IJsonType jsonData = root[key];
                if (jsonData.JsonTypeCode == JsonTypeCode.Boolean)
                {
                    return (jsonData as JsonBoolean).Value;
                }
            }
            return false;
        }



        #region 字段

        private List<CallInfo> m_CallInfos;

        #endregion
    }
}
