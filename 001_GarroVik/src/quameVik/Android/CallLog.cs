/*
 * Decodes a phone's call-log reply into a CallLog, and also provides small containers for
 * operation results and history pages. CallLog.Convert takes the "content" string, Base64-decodes
 * it to UTF-8 text, URL-decodes that, parses it as JSON, reads the paging fields and builds a
 * CallInfo for each object in "list". Each CallInfo gets a fresh PhoneContact, which
 * AnalyseContactInfo fills from the entry's nested "contact" JSON. Field lookups go through
 * GetJsonString, GetJsonNumber and GetJsonBool, which return an empty string, 0 or false when a
 * key is missing or holds another type. Any exception is logged and Convert returns null.
 */
using System;
using System.Collections.Generic;
using quameVik.CoreFoundation;
using System.Text;
using System.Web;

namespace quameVik.Android
{
    /// <summary>
    /// Carries the outcome of an operation: a numeric code, a write-only message and an untyped
    /// result. A new instance starts with code 0, an empty message and a null result.
    /// </summary>
    public class ExecutionResult
    {
        public long ErrorCode
        {
            get;
            set;
        }

        private string mb;
        public string ErrorMsg
        {
            set { mb = value; }
        }


        public object ResultValue
        {
            get;
            set;
        }

        public ExecutionResult()
        {
            this.ErrorCode = 0;
            this.ErrorMsg = string.Empty;
            this.ResultValue = null;
        }
    }

    /// <summary>
    /// 从手机端中返回的列表
    /// </summary>
    public class CallLog
    {
    	private int mCount;

		public int Count {
			get { return mCount; }
			set { mCount = value; }
		}
		private int mOffset;

		private int mPcount;//最大个数

		private CallType mRequestCallType;//请求类型


		private List<CallInfo> mCallInfos = new List<CallInfo>();//数据

        public int Offset { set { mOffset = value; } }

		string mstrDeviceID = string.Empty;

		public string Identifier { set { mstrDeviceID = value; } }

		public int Pcount { set { mPcount = value; } }

		public CallType RequestCallType { set { mRequestCallType = value; } }
		public List<CallInfo> CallInfos { get { return mCallInfos; } }

		//从JSON中转换
        public static CallLog Convert(AirDevice dev, JsonObject dict)
        {
            // Stays null unless content is a non-empty string that decodes to a JSON object;
            // missing or wrongly typed inner fields do not prevent construction.
            CallLog value = null;
            try
            {
                if (dict != null)
                {
                    if (dict.ContainsKey("content"))
                    {
                        IJsonType c = dict["content"];
                        if (c.JsonTypeCode == JsonTypeCode.String)
                        {
                            JsonString jsoncontent = c as JsonString;
                            if (!string.IsNullOrEmpty(jsoncontent.Value))
                            {
                                // Order matters because the payload is Base64 on the outside and
                                // URL-encoded inside, so Base64 decoding must come before
                                // UrlDecode. Malformed Base64 throws a FormatException, which the
                                // catch turns into a null result.
                                string strJson = Encoding.UTF8.GetString(System.Convert.FromBase64String(jsoncontent.Value));
                                strJson = HttpUtility.UrlDecode(strJson);
                                IJsonType content = JsonParser.ParseJson(strJson);
                                if (content != null && content.JsonTypeCode == JsonTypeCode.Object)
                                {
                                    JsonObject joContent = content as JsonObject;
                                    value = new CallLog();
                                    // Absent or non-numeric paging fields become 0 through
                                    // GetJsonNumber, so a missing "type" yields the CallType whose
                                    // value is 0.
                                    value.Count = (int)GetJsonNumber(joContent, "count"); ;
                                    value.Offset = (int)GetJsonNumber(joContent, "offset"); ;
                                    value.Pcount = (int)GetJsonNumber(joContent, "pcount"); ;
                                    value.RequestCallType = (CallType)((int)GetJsonNumber(joContent, "type"));

                                    IJsonType entries = null;
                                    if (joContent.ContainsKey("list"))
                                    {
                                        entries = joContent["list"];
                                    }
                                    if (entries != null)
                                    {
                                        if (entries.JsonTypeCode == JsonTypeCode.Array)
                                        {
                                            JsonArray jaEntries = entries as JsonArray;
                                            if (jaEntries.Count > 0)
                                            {
                                                for (int i = 0; i < jaEntries.Count; i++)
                                                {
                                                    IJsonType item = jaEntries[i];
                                                    if (item.JsonTypeCode == JsonTypeCode.Object)
                                                    {
                                                        JsonObject joItem = item as JsonObject;
                                                        CallInfo ciItem = new CallInfo();
                                                        
                                                        string number = GetJsonString(joItem, "number");
														// A missing number yields an empty string, and "-1"
														// becomes "unknown".
														ciItem.PhoneNumber = number == "-1" ? "unknown" : number;
                                                        ciItem.CallShowDate = GetJsonString(joItem, "df");
                                                        ciItem.HasPhoto = GetJsonBool(joItem, "has_photo");
                                                        // The id is read as a double and printed with
                                                        // default formatting, so 42 becomes "42" and a
                                                        // missing id becomes "0".
                                                        ciItem.Id = GetJsonNumber(joItem, "id").ToString();
														ciItem.Name=(GetJsonString(joItem, "name")).ToString();
														
                                                        // "date" is taken as milliseconds, cast to long
                                                        // (which drops any fraction) and passed to
                                                        // DateTimeHelper.ToLocaltimeFromMilliseconds.
                                                        ciItem.CallDate = DateTimeHelper.ToLocaltimeFromMilliseconds((long)GetJsonNumber(joItem, "date"));
														// Duration is in whole seconds, so 125 gives a
														// TimeSpan of 2 minutes 5 seconds; the int cast
														// truncates any fraction.
														ciItem.CallTimeSpan = new TimeSpan(0, 0, (int)GetJsonNumber(joItem, "duration"));
														ciItem.CallType = (CallType)((int)GetJsonNumber(joItem, "type"));
														
														// Every CallInfo built here gets its own
														// PhoneContact, even when the entry has no "contact"
														// data, so PhoneContact is never null on these
														// items.
														PhoneContact ctContact=new PhoneContact();
														ciItem.PhoneContact=ctContact;
														
														AnalyseContactInfo(joItem,ciItem,ctContact);

                                                        value.mCallInfos.Add(ciItem);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "CallLog.Convert");
                // A failure in any step, including a single list entry, discards the whole log
                // rather than returning the entries parsed so far.
                value = null;
            }
            return value;
        }
        
        /// <summary>
        /// Fills ctContact from the entry's "contact" value, whose string form is parsed again as
        /// JSON. Only its "data" object is read, for contact_id, groups, the first org entry and
        /// phones.
        /// </summary>
        private static void AnalyseContactInfo(JsonObject joCallInfo,CallInfo ciCallInfo,PhoneContact ctContact)
        {
			if (joCallInfo.ContainsKey("contact"))
			{
				var content = joCallInfo["contact"];
				// An empty string form means there are no contact details, and the contact stays
				// as created.
				if (content.ToString().Length == 0) return;
				var joContact = JsonParser.ParseString(content.ToString());
				IJsonType data = null;
				if (joContact.TryGetValue("data", out data) && data.JsonTypeCode == JsonTypeCode.Object)
				{
					JsonObject joData = data as JsonObject;
					IJsonType identifier = null;
					if (joData.TryGetValue("contact_id", out identifier))
					{
						// contact_id is stored in its string form whatever its JSON type.
						ctContact.Identifier = identifier.ToString();
					}

					IJsonType idType = null;
					if (joData.TryGetValue("groups", out idType))
					{
						if (idType.JsonTypeCode == JsonTypeCode.Array)
						{
							JsonArray jaId = idType as JsonArray;
							for (int j = 0; j < jaId.Count; j++)
							{
								IJsonType jtId = jaId[j];
								if (jtId.JsonTypeCode == JsonTypeCode.Object)
								{
									JsonObject joGroupItem = jtId as JsonObject;
									IJsonType typeGroupName = null;
									// A missing group_name gives an empty string and a missing
									// group_id gives 0; for example, {"group_id":3} records (3,
									// "").
									var gName = GetJsonString(joGroupItem, "group_name");//获得组名

									var gId = (int)GetJsonNumber(joGroupItem, "group_id");//获得组ID

									if (ctContact.Goups == null)
									{
										ctContact.Goups = new List<KeyValuePair<int, string>>();
									}
									ctContact.Goups.Add(new KeyValuePair<int, string>(gId, gName));
								}
							}
						}
					}

					IJsonType orgType = null;
					if (joData.TryGetValue("org", out orgType))
					{
						if (orgType.JsonTypeCode == JsonTypeCode.Array)
						{
							JsonArray jaOrgType = orgType as JsonArray;
							if (jaOrgType.Count > 0)
							{
								// Only the first org object is read; an absent company, department
								// or title sets that field to an empty string.
								IJsonType orgItem = jaOrgType[0];
								if (orgItem.JsonTypeCode == JsonTypeCode.Object)
								{
									JsonObject joOrgItem = orgItem as JsonObject;
									ctContact.CompanyName = GetJsonString(joOrgItem, "company");
									ctContact.Department = GetJsonString(joOrgItem, "department");
									ctContact.JobTitle = GetJsonString(joOrgItem, "title");
								}
							}
						}
					}

					IJsonType phoneType = null;
					if (joData.TryGetValue("phones", out phoneType))
					{
						if (phoneType.JsonTypeCode == JsonTypeCode.Array)
						{
							JsonArray jaPhoneType = phoneType as JsonArray;
							if (jaPhoneType.Count > 0)
							{
								foreach (IJsonType item1 in jaPhoneType)
								{
									if (item1.JsonTypeCode == JsonTypeCode.Object)
									{
										JsonObject joPhoneItem = item1 as JsonObject;
										Phone ph=new Phone();
										// The number comes from "data" and the label goes into
										// Type; absent keys give empty strings.
										ph.Number=GetJsonString(joPhoneItem, "data");
										ph.Type=GetJsonString(joPhoneItem, "label");
										ctContact.Phones.Add(ph);
									}
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Returns the value only when the key exists and holds a JSON string; for example,
		/// {"name":5} gives an empty string, not "5".
		/// </summary>
		private static string GetJsonString(JsonObject joJson, string strJson)
		{
			if (joJson.ContainsKey(strJson))
			{
				var value = joJson[strJson];
				if (value.JsonTypeCode == JsonTypeCode.String)
				{
					var t = value as JsonString;
					return t.Value;
				}
			}
			return string.Empty;
		}
		/// <summary>
		/// Returns 0 when the key is missing or holds another type; for example, {"count":"5"}
		/// gives 0.
		/// </summary>
		private static double GetJsonNumber(JsonObject joJson, string strJson)
		{
			if (joJson.ContainsKey(strJson))
			{
				var value = joJson[strJson];
				if (value.JsonTypeCode == JsonTypeCode.Number)
				{
					var t = value as JsonNumber;
					return t.Value;
				}
			}
			return 0;
		}
		/// <summary>
		/// Returns true only for a JSON boolean true; a missing key, the string "true" or a number
		/// all give false.
		/// </summary>
		private static bool GetJsonBool(JsonObject joJson, string strJson)
		{
			if (joJson.ContainsKey(strJson))
			{
				var value = joJson[strJson];
				if (value.JsonTypeCode == JsonTypeCode.Boolean)
				{
					var t = value as JsonBoolean;
					return t.Value;
				}
			}
			return false;
		}
    }

    /// <summary>
    /// 封装请求历史记录的Item的类
    /// </summary>
    public class CallHistory<T>
    {
    	private string md;

        public int Count
        {
            get;
            set;
        }

        public string DeviceID
        {
            set { md = value; }
        }

        public List<T> Items
        {
            get;
            set;
        }

        public bool IsLoading
        {
            get;
            set;
        }

        public CallHistory(string deviceId, int count)
            : this(deviceId)
        {
            this.Count = count;
        }

        public CallHistory(string deviceId)
            : this()
        {
            this.DeviceID = deviceId;
        }

        /// <summary>
        /// Base constructor that the other two chain into: it sets an empty device id, Count 0 and
        /// an empty Items list first, and the chained constructor bodies then overwrite those
        /// values. For example, new CallHistory&lt;T&gt;("a", 3) ends with DeviceID "a", Count 3
        /// and no items.
        /// </summary>
        public CallHistory()
        {
            this.DeviceID = string.Empty;
            this.Count = 0;
            this.Items = new List<T>();
        }
    }
}
