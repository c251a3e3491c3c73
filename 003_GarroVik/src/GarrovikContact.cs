/*
 * Keeps one contact store per phone, keyed by device ID, and fills it with the phone's address
 * book, either from the phone or from a local JSON cache file. A load runs on a worker thread.
 * LoadThread compares the phone's contact modify timestamp with the stored one and fetches fresh
 * data when needed: one call on LAN, otherwise an ID list followed by paged id-range queries and a
 * group query. It writes the result to the cache and falls back to that cache when the fetch
 * fails. Parse turns the combined list/items/groups object into Contact and ContactGroup objects
 * and rebuilds the phone-number index that GetContactByPhoneNumber searches. The outcome reaches
 * callers as an AirEventArgs through the optional callback and OnLoadComplete, while static
 * helpers group contacts by pinyin initial and strip phone-number prefixes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using GarroVik;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SeldeVia;
using System.Runtime.InteropServices;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// Instances come only from the static Instance factory, because the constructor is private;
    /// each one holds the parsed contacts, groups and lookup tables of a single device.
    /// </summary>
    public class GarrovikContact
    {
        #region 字段

        /// <summary>
        /// Registry shared across the process, mapping device ID to that device's store; Instance
        /// adds to it, RemoveInstance and Dispose take entries out.
        /// </summary>
        private static Dictionary<string, GarrovikContact> m_Instances = new Dictionary<string, GarrovikContact>();
        private AirDevice m_Device;
        private AirSocket m_Socket;
        /// <summary>
        /// Passed to ContactComparer when Parse sorts m_Contacts; ConvertToPinYin ignores it and
        /// reads its order from AirConfig instead.
        /// </summary>
        private SortMode m_SortMode = SortMode.LastName;
        private List<ContactGroup> m_Groups = new List<ContactGroup>();
        private List<Contact> m_Contacts = new List<Contact>();

        private List<string> m_CustomLabels = new List<string>();

        /// <summary>
        /// Parse empties this together with the other collections at the start of every successful
        /// parse.
        /// </summary>
        private Dictionary<LabelType, string> m_SystemLables = new Dictionary<LabelType, string>();

        /// <summary>
        /// Maps a raw contact ID to its Contact, compared case-insensitively. Parse replaces it
        /// wholesale with the dictionary built from the "list" array, and GetContactByPhoneNumber
        /// resolves phone matches through it.
        /// </summary>
        private Dictionary<string, Contact> m_ContactsDict = new Dictionary<string, Contact>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Maps a normalized phone number to the raw contact ID that owns it. ParseData clears and
        /// refills it; when several contacts share a number, the last row parsed wins.
        /// StringDictionary compares keys case-insensitively.
        /// </summary>
        private StringDictionary m_PhoneNumberDict = new StringDictionary();

        #endregion 字段

        /// <summary>
        /// Raised at the end of every LoadThread run, success or not, after the per-call callback
        /// has run.
        /// </summary>
        public event EventHandler<AirEventArgs> OnLoadComplete;


        /// <summary>
        /// Holds the message type of the most recent LoadThread outcome, so it can be read after
        /// the events have fired.
        /// </summary>
        private AirMsgType m_LastResultCode;

        public AirMsgType LastResultCode
        {
            get { return m_LastResultCode; }
            set { m_LastResultCode = value; }
        }


        /// <summary>
        /// Set for the whole run of LoadThread; LoadFromDevice refuses to start another load while
        /// it is true.
        /// </summary>
        private bool m_IsBusy;
        public bool IsBusy
        {
            get { return m_IsBusy; }
        }


        /// <summary>
        /// 按照拼音对组进行排序
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public static List<Contact> ConvertToPinYin(List<Contact> items, bool addGroupItem = true)
        {
            // Mutates the passed contacts: it rewrites Name, PinYin, GroupKey and the first/last
            // flags. It returns a new list ordered by group header and then by member. Items
            // already flagged IsGroup are not re-keyed but still take part in grouping.
            List<Contact> newList = new List<Contact>();
            try
            {
                foreach (var p in items)
                {
                    if (!p.IsGroup)
                    {
                        p.Name = tbCommon.GetContactName(p).Trim();
                        // PinYin holds the full pinyin and the initials, joined by a comma; only
                        // the first character is used below to pick the group.
                        p.PinYin = PinYinClass.MakePinYin(p.Name, PinYinOptions.KeepExceptAsciiChar) + "," + PinYinClass.MakePinYin(p.Name, PinYinOptions.FirstCharacterOnly);
                        if (!p.PinYin.IsEmpty())
                        {
                            p.PinYin = p.PinYin.Replace("?", "");
                        }

                        if (p.PinYin.IsEmpty())
                        {
                            p.GroupKey = "#";
                        }
                        else
                        {
                            // The group key is the first pinyin character when it is an ASCII
                            // letter (codes 65–90 or 97–122), otherwise "#". For example,
                            // "Zhang..." gives "Z", a name starting with "3" gives "#", and an
                            // empty name gives a PinYin starting with "," and therefore "#".
                            int t = p.PinYin.ToCharArray()[0];
                            if ((t >= 65 && t <= 90) || (t >= 97 && t <= 122))
                            {
                                p.GroupKey = p.PinYin.Substring(0, 1);
                            }
                            else
                            {
                                p.GroupKey = "#";
                            }
                        }
                    }
                }

                // Builds one synthetic header Contact for each distinct GroupKey found in the
                // input.
                var g = items.GroupBy(p => p.GroupKey).Select(x => new { Key = x.Key });
                List<Contact> groupKeys = new List<Contact>();
                foreach (var p in g)
                {
                    Contact m = new Contact();
                    m.GroupCode = 0;
                    m.GroupKey = p.Key;
                    m.IsGroup = true;
                    if (p.Key == "#")
                    {
                        m.GroupCode = 0;
                    }
                    else
                    {
                        // GroupCode is the character code of the key, so "A" is 65 and "a" is 97,
                        // while "#" keeps 0. As a result "#" sorts first and lowercase keys sort
                        // after every uppercase key.
                        m.GroupCode = m.GroupKey.ToCharArray()[0];
                    }
                    groupKeys.Add(m);
                }
                // Orders the headers by ascending GroupCode; headers with equal codes compare as
                // equal.
                groupKeys.Sort(delegate (Contact x, Contact y)
                {
                    if (x.GroupCode > y.GroupCode)
                    {
                        return 1;
                    }
                    if (x.GroupCode == y.GroupCode)
                    {
                        return 0;
                    }

                    return -1;
                });

                var keyArr = groupKeys.ToArray();
                // 0 sorts by FirstName then LastName, 1 by LastName then FirstName, and 2 by
                // NameItem.DisplayName. Any other value leaves namelist null, so the returned list
                // comes out empty.
                var sortMode = AirConfig.Shares.ContactSortOrder;
                for (int i = 0; i < keyArr.Length; i++)
                {
                    Contact[] namelist = null;
                    // Only members of the current group qualify. Contacts with no name (modes 0
                    // and 1) or no display name (mode 2), and also no email and no phone number,
                    // are left out of the result.
                    if (sortMode == 0)
                        namelist = items.Where(a => a.GroupKey == keyArr[i].GroupKey && !a.IsGroup && (!a.IsEmptyName || a.Emails.Count > 0 || a.HavePhoneNumber))
                    .OrderBy(p => p.FirstName)
                    .ThenBy(p => p.LastName)
                    .ToArray();
                    else if (sortMode == 1)
                        namelist = items.Where(a => a.GroupKey == keyArr[i].GroupKey && !a.IsGroup && (!a.IsEmptyName || a.Emails.Count > 0 || a.HavePhoneNumber))
                    .OrderBy(p => p.LastName)
                    .ThenBy(p => p.FirstName)
                    .ToArray();
                    else if (sortMode == 2)
                        namelist = items.Where(a => a.GroupKey == keyArr[i].GroupKey && !a.IsGroup && (a.NameItem.DisplayName.IsNotEmpty() || a.Emails.Count > 0 || a.HavePhoneNumber))
                    .OrderBy(p => p.NameItem.DisplayName)
                    .ToArray();

                    // A header is emitted only when its group still has members after filtering.
                    // With addGroupItem false, the result is a flat member list with no headers.
                    if (namelist != null && namelist.Length > 0)
                    {
                        if (addGroupItem)
                        {
                            newList.Add(keyArr[i]);
                        }
                        newList.AddRange(namelist);

                        // Marks the first and last member of each group; a group of one gets both
                        // flags set to true.
                        for (var k = 0; k < namelist.Length; k++)
                        {
                            namelist[k].IsFirstGroupItem = false;
                            namelist[k].IsLastGroupItem = false;

                            if (k == 0)
                            {
                                namelist[k].IsFirstGroupItem = true;
                            }
                            if (k == namelist.Length - 1)
                            {
                                namelist[k].IsLastGroupItem = true;
                            }
                        }
                    }

                    namelist = null;
                }

                //联系人排序完成
            }
            catch (Exception ex)
            {
                // On any exception the original list is returned as is, though contacts already
                // processed keep their rewritten Name, PinYin and GroupKey.
                newList = items;
                Log.Warning(ex, "Contact.Convert To PinYin Exception:", null);
            }


            return newList;

        }


        /// <summary>
        /// Returns null for a null device. Otherwise it returns the cached store for the device's
        /// ID, creating it on first use.
        /// </summary>
        public static GarrovikContact Instance(AirDevice dev, AirSocket socket)
        {
            if (dev == null)
            {
                return null;
            }

            try
            {
                if (!m_Instances.ContainsKey(dev.DeviceID))
                {
                    m_Instances[dev.DeviceID] = new GarrovikContact(dev, socket);
                }

                // The stored device object is replaced on every call, but the socket given at
                // creation is kept. A later call with a different socket therefore does not change
                // m_Socket.
                m_Instances[dev.DeviceID].m_Device = dev;
            }
            catch (Exception e)
            {
                Log.Warning(e, "Contact.Instance Exception:", null);
            }

            return m_Instances[dev.DeviceID];
        }


        /// <summary>
        /// Drops this device's store from the registry; a later Instance call builds a new, empty
        /// one.
        /// </summary>
        public static void RemoveInstance(string deviceId)
        {
            if (m_Instances.ContainsKey(deviceId))
            {
                m_Instances.Remove(deviceId);
            }
        }


        /// <summary>
        /// Called only from Instance.
        /// </summary>
        private GarrovikContact(AirDevice dev, AirSocket socket)
        {
            m_Device = dev;
            m_Socket = socket;
        }


        /// <summary>
        /// 关联设备信息
        /// </summary>
        public AirDevice Device
        {
            get { return m_Device; }
        }


        /// <summary>
        /// 联系人组
        /// </summary>
        public List<ContactGroup> Groups
        {
            get { return m_Groups; }
            set { m_Groups = value; }
        }


        /// <summary>
        /// Empties only the contact list; groups, labels and both lookup dictionaries keep their
        /// contents.
        /// </summary>
        public void Clear()
        {
            if (m_Contacts != null && m_Contacts.Count > 0)
            {
                m_Contacts.Clear();
            }
        }


        /// <summary>
        /// Clears the shared registry, so the stores of every device are dropped, not only this
        /// one.
        /// </summary>
        public void Dispose()
        {
            if (m_Instances != null)
                m_Instances.Clear();
        }



        /// <summary>
        /// 联系人集合
        /// </summary>
        public List<Contact> Contacts
        {
            // Recreates the list lazily if it was set to null, so callers always get a non-null
            // list.
            get
            {
                if (m_Contacts == null)
                {
                    m_Contacts = new List<Contact>();
                }

                return m_Contacts;
            }
            set { m_Contacts = value; }
        }


        /// <summary>
        /// 排序方式
        /// </summary>
        public SortMode SortMode
        {
            get { return m_SortMode; }
            set { m_SortMode = value; }
        }


        /// <summary>
        /// 系统自定义的标签
        /// </summary>
        public Dictionary<LabelType, string> SystemLabels
        {
            get { return m_SystemLables; }
            set { m_SystemLables = value; }
        }


        /// <summary>
        /// 自定义制定的标签
        /// </summary>
        public List<string> CustomLabels
        {
            get { return m_CustomLabels; }
            set { m_CustomLabels = value; }
        }


        /// <summary>
        /// 通过ID索引联系人
        /// </summary>
        /// <param name="identifier">联系人索引ID</param>
        /// <returns>联系人</returns>
        public Contact GetContact(string identifier)
        {
            // Linear search using case-sensitive string equality; returns the first match, or null
            // when none is found.
            Contact contact = null;
            foreach (var item in m_Contacts)
            {
                if (item.Identifier == identifier)
                {
                    contact = item;
                    break;
                }
            }
            return contact;
        }
        /// <summary>
        /// 通过索引值获取组
        /// </summary>
        /// <param name="key">组Key</param>
        /// <returns>组</returns>
        public ContactGroup GetGroup(string key)
        {
            return null;
        }
        /// <summary>
        /// 通过名称获取组
        /// </summary>
        /// <param name="name">组名</param>
        /// <returns>组</returns>
        public ContactGroup GetGroupByName(string name)
        {
            return null;
        }


        private void DeleteContactImage(string deviceid)
        {
            try
            {
                // Deletes the cached pictures of this device, that is, files in the contact image
                // folder whose names start with "<deviceid>_", compared ignoring case. Any
                // exception ends the loop and is logged at debug level.
                var picArr = Directory.GetFiles(Folder.ContactImageCacheFolder);
                if (picArr.Length > 0)
                {
                    for (int i = 0; i < picArr.Length; i++)
                    {
                        if (Path.GetFileName(picArr[i]).StartsWith(deviceid + "_", StringComparison.OrdinalIgnoreCase))
                        {
                            picArr[i].DeleteFile();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Debug("删除临时图片文件异常:", ex);
            }
        }


        /// <summary>
        /// 从手机端加载所有联系人信息
        /// </summary>
        /// <returns>是否成功</returns>
        public bool LoadFromDevice(bool refresh, EventHandler<AirEventArgs> callBack = null)
        {
            // Returns false in every path. The load result is delivered only through callBack and
            // OnLoadComplete, after LoadThread has finished on the worker thread.
            bool ret = false;
            if (m_IsBusy)
            {
                return ret;
            }

            //开启线程获取现
            try
            {
                // The thread name includes the device ID, so loads for different devices are
                // registered under different names.
                ThreadManager.Shares.Start("LoadContact_Thread" + m_Device.DeviceID, delegate
                {
                    LoadThread(refresh, callBack);
                }, null);
            }
            catch (Exception e)
            {
                Log.Warning(e, "Contact.LoadFromDevice Exception:", null);
            }

            return ret;
        }


        public bool LoadLocal()
        {
            // Returns false when the cache file is missing or empty, otherwise whatever Parse
            // returns. Exceptions from file access are not caught here.
            bool ret = false;
            //如果联系人已被缓存，则读取缓存
            if (File.Exists(Path.Combine(Folder.ContactFolder, m_Device.DeviceID)))
            {
                // The file has just been checked to exist, so OpenOrCreate only opens it here.
                using (Stream stream = new FileStream(Path.Combine(Folder.ContactFolder, m_Device.DeviceID), FileMode.OpenOrCreate))
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    bool success = false;
                    string strBody = reader.ReadToEnd();
                    if (strBody.IsNotEmpty())
                        ret = Parse(strBody, ref success);
                }
            }
            return ret;
        }


        public void LoadThread(bool refresh, EventHandler<AirEventArgs> callBack = null)
        {
            // returnCode stays 0 unless an exception occurs, and only then becomes -1.
            // returnCode_phone carries the phone-side status that decides the event type.
            int returnCode = 0;
            int returnCode_phone = 0;
            string error = "";
            bool ret_phone = false;
            bool Have_Phone = false;
            bool isFirst = false;
            // Set before the try and cleared after it, so it is reset even when loading throws.
            m_IsBusy = true;
            try
            {
                var cacheFile = Path.Combine(Folder.ContactFolder, m_Device.DeviceID);

                //如果联系人本地文件不存在，则强制去手机端获取
                isFirst = !File.Exists(cacheFile) || refresh;

                //从手机端读取联系人列表，如果成功读取，则保存在本地
                if (!isFirst)
                {
                    // Only consulted when a cache already exists and no refresh was asked for. A
                    // result of 1 means the phone has newer data and forces a fetch; -100 means
                    // unchanged, so only the cache is read.
                    returnCode_phone = GetModifyTimeFromPhone(m_Device);
                    Have_Phone = returnCode_phone == 1;
                    isFirst = Have_Phone;
                }

                // -900 skips both the phone and the cache, so nothing is loaded and the event
                // reports that remote access is off.
                if (returnCode_phone != -900)
                {

                    if (isFirst)
                    {
                        // LoadPhoneData returns 1 on success, -1000 when parsing gave no contacts,
                        // and otherwise the phone's error code or 0.
                        returnCode_phone = LoadPhoneData();
                        ret_phone = returnCode_phone == 1;
                    }

                    // Falls back to the cache whenever no fresh data was parsed. This covers the
                    // unchanged case (-100) as well as failed fetches.
                    if (!ret_phone && File.Exists(cacheFile))
                    {
                        ret_phone = LoadLocal();
                    }

                    // Cached pictures are deleted after any successful load in a fetch round,
                    // including one where the fetch failed and the cache was read instead.
                    if (isFirst & ret_phone)
                        DeleteContactImage(m_Device.DeviceID);


                    // The stored timestamp is reset to "0" when the phone reported a change but
                    // the fresh fetch failed, even if the cache loaded. GetModifyTimeFromPhone had
                    // already saved the new time, and without this reset the next run would treat
                    // the phone as unchanged.
                    if (Have_Phone && returnCode_phone != 1 && returnCode_phone != -1000)
                    {
                        AirConfig.Shares.SetLatestContactTime(m_Device.DeviceID, "0");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "Contact.LoadThread Exception:", null);
                returnCode = -1;
                error = e.ToString();
            }



            // Cleared before the callbacks run, so a handler can start a new load right away.
            m_IsBusy = false;

            AirEventArgs args = new AirEventArgs(returnCode, error);
            args.Device = m_Device;

            // Special codes are checked before success. For example, -1000 reports
            // LoadContactIsEmpty even though the cache written by LoadPhoneData may have loaded
            // afterwards. The unchanged code -100 maps through ret_phone to success or failure.
            if (returnCode_phone == -800)
            {
                args.Type = AirMsgType.LoadContactNoPermission;
            }
            else if (returnCode_phone == -900)
            {
                args.Type = AirMsgType.LoadContactNoRemoteAccess;
            }
            else if (returnCode_phone == -1000)
            {
                args.Type = AirMsgType.LoadContactIsEmpty;
            }
            else if (ret_phone)
            {
                args.Type = AirMsgType.LoadContactSuccess;
            }
            else
            {
                args.Type = AirMsgType.LoadContactFail;
            }

            LastResultCode = args.Type;

            if (callBack != null)
            {
                callBack(this, args);
            }
            if (OnLoadComplete != null)
            {
                OnLoadComplete(this, args);
            }
        }


        /// <summary>
        /// 手机端最新的联系人更新信息
        /// </summary>
        /// <param name="dev"></param>
        /// <returns>返回1则需要刷新，返回-100则手机端联系人无更新，其他为手机端返回的错误码（-900 则是远程控制未开启状态）</returns>
        private int GetModifyTimeFromPhone(AirDevice dev)
        {
            // Returns 0 when an exception occurs. LoadThread then treats the phone as unchanged
            // and reads the cache.
            int ret = 0;

            try
            {
                long contactsModifyTime = 0;

                ExecuteResult result = m_Socket.GetDataFromPhone(dev, "/contact/modify", true);
                if (result.Code == ResultCode.Success)
                {
                    string body = JSonHelper.GetJsonContent(result.ToString(), dev);

                    if (!string.IsNullOrEmpty(body))
                    {
                        JsonObject json = JsonParser.ParseString(body);
                        if (json != null && json.ContainsKey("timestamp"))
                        {
                            var item = json["timestamp"] as JsonNumber;
                            if (item != null)
                            {
                                contactsModifyTime = (long)item.Value;
                            }
                        }
                    }

                    bool refresh;

                    long currTime = AirConfig.Shares.GetLatestContactTime(dev.DeviceID);

                    // A missing or non-positive timestamp always forces a refresh. For example,
                    // with 1000 stored, a phone value of 1200 gives 1 and 900 gives -100.
                    refresh = (contactsModifyTime <= 0) || (contactsModifyTime > currTime);

                    // Any positive phone value is stored, even an older one. In the example, 900
                    // replaces 1000, so a later 950 would trigger a refresh.
                    if (contactsModifyTime > 0)
                    {
                        AirConfig.Shares.SetLatestContactTime(dev.DeviceID, contactsModifyTime.ToString());
                    }


                    if (refresh)
                        ret = 1;
                    else
                        ret = -100;
                }
                else
                {
                    // Passes the transport's result code through unchanged, which is how -800 and
                    // -900 reach LoadThread.
                    ret = result.Code;
                    Log.Debug("联系人:获取手机端更新信息出错:", result.Message);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "Contact.GetModifyTimeFromPhone Exception:", null);
            }

            return ret;
        }


        private string CreateParameterJson(string actionName, bool isSupportLocalQuery, string dataType, string selection, string selectionArgs, string columns, int token)
        {
            // The inner request is serialized as a string inside an outer object holding requestId
            // "0" and the token. The outer JSON is then URL-encoded, turned into UTF-8 bytes and
            // Base64-encoded, and the result is wrapped as {"orignParams": "..."}. An action
            // without a leading slash gets one, so "query" becomes "/query".
            JObject outer = new JObject();
            JObject jsonObj = new JObject();
            jsonObj.Add("action", JToken.FromObject((actionName.StartsWith("/") ? actionName : "/" + actionName)));
            jsonObj.Add("isSupportLocalQuery", isSupportLocalQuery);
            jsonObj.Add("dataType", JToken.FromObject(dataType));
            if (!string.IsNullOrEmpty(selection))
            {
                jsonObj.Add("selection", JToken.FromObject(selection));
            }
            if (!string.IsNullOrEmpty(selectionArgs))
            {
                jsonObj.Add("selectionArgs", JToken.FromObject(selectionArgs));
            }
            jsonObj.Add("columns", JToken.FromObject(columns));
            // Empty selection and selectionArgs are left out of the request; columns is always
            // written, even when empty.
            outer.Add("requestId", "0");
            outer.Add("request", jsonObj.ToString(Newtonsoft.Json.Formatting.None));
            outer.Add("token", token);

            JObject ret = new JObject();
            // The order matters: URL-encoding comes before Base64, so the receiver must
            // Base64-decode first and then URL-decode.
            ret.Add("orignParams", Convert.ToBase64String(Encoding.UTF8.GetBytes(WebHelper.Share.UrlEncode(outer.ToString(Newtonsoft.Json.Formatting.None)))));
            return ret.ToString(Newtonsoft.Json.Formatting.None);
        }


        private string CreateRequestJson(string actionName, bool isSupportLocalQuery, string dataType, string selection, string selectionArgs, string columns, int token)
        {
            // Builds the same request shape as CreateParameterJson but returns the outer JSON as
            // is, with no URL or Base64 encoding and no orignParams wrapper.
            JObject outer = new JObject();
            JObject jsonObj = new JObject();
            jsonObj.Add("action", JToken.FromObject((actionName.StartsWith("/", StringComparison.OrdinalIgnoreCase) ? actionName : "/" + actionName)));
            jsonObj.Add("isSupportLocalQuery", isSupportLocalQuery);
            jsonObj.Add("dataType", JToken.FromObject(dataType));
            if (!string.IsNullOrEmpty(selection))
            {
                jsonObj.Add("selection", JToken.FromObject(selection));
            }
            if (!string.IsNullOrEmpty(selectionArgs))
            {
                jsonObj.Add("selectionArgs", JToken.FromObject(selectionArgs));
            }
            jsonObj.Add("columns", JToken.FromObject(columns));
            outer.Add("requestId", "0");
            outer.Add("request", jsonObj.ToString(Newtonsoft.Json.Formatting.None));
            outer.Add("token", token);

            return outer.ToString(Newtonsoft.Json.Formatting.None);
        }


        private ExecuteResult GetContactDataFromPhone(AirDevice dev)
        {
            JArray jResult = null;
            ExecuteResult ret = ExecuteResult.Empty;

            string p = "";
            string queryParam = "";
            string requestFormValue = "";

            // First remote step: asks for the contact ID list. The returned rows must carry "_id",
            // because GetContactDataPageFromPhone reads it.
            p = CreateParameterJson("query", false, "com.sprd.android.cursor.contacts", "", "", "", 1);
            // The same encoded parameters are sent twice, once in the query string with
            // isBase64Encode=true and once as a form value.
            queryParam = string.Format("orignParams={0}&isBase64Encode=true", p);
            requestFormValue = string.Format("data={{\"orignParams\":\"{0}\"}}", p);

            //Contact.data.query
            ret = m_Socket.GetDataFromPhone(dev, "/?action=data.query&" + queryParam, jsonParam: requestFormValue);
            if (ret.Code == ResultCode.Success)
            {
                string strBody = JSonHelper.GetJsonContent(ret.ToString(), dev);

                // Returns null, not an ExecuteResult, when the call succeeds but carries no JSON
                // content.
                if (LocalizationExtensions.IsEmpty(strBody))
                {
                    strBody = JSonHelper.GetJsonError(ret.ToString(), dev);
                    Log.Warning("分页处理异常，原因：{0}", strBody);
                    return null;
                }
                else
                {
                    jResult = strBody.ToJArray();
                }
            }

            // Value is null when the call failed, which makes GetPhoneData skip the paging step.
            ret.Value = jResult;

            return ret;
        }


        private string GetContactDataPageFromPhone(AirDevice dev, JArray jResult)
        {
            string strResult = "";
            try
            {
                string jsonData = "";
                string strJson = "";
                string message = "";
                string p = "";
                string queryParam = "";
                string requestFormValue = "";

                // Splits the ID list into pages and fetches the data rows of each page by _id
                // range. It then adds the groups and returns one JSON object with "list", "items"
                // and "groups", the shape Parse requires. It returns an empty string when the list
                // is empty, when any page fails, or when an exception occurs.
                int iCount = jResult.Count;
                ExecuteResult result = ExecuteResult.Empty;

                int pageSize = AirConfig.Shares.GetContactPageCount();

                // The page count is the ceiling of rows divided by page size. For example, 250
                // rows at 100 per page give 3 pages: rows 0–99, 100–199 and 200–249, with the last
                // end clamped to 249. A page size of 0 throws and is logged, and an empty string
                // is returned.
                int pageCount = iCount / pageSize + (iCount % pageSize > 0 ? 1 : 0);
                int start = 0, end = 0;

                for (int i = 0; i < pageCount; i++)
                {
                    start = i * pageSize;
                    end = start + pageSize - 1;
                    if (end >= iCount)
                        end = iCount - 1;

                    // Row positions are swapped for the _id values at those positions. The id
                    // range matches the page's rows only when the list is sorted by ascending _id.
                    start = jResult[start]["_id"].Value<int>();
                    end = jResult[end]["_id"].Value<int>();

                    // The phone is asked for the columns listed here; ParseData and the item
                    // parsers read their fields from these rows.
                    p = CreateParameterJson("query", false, "com.android.contacts", "_id >= ? and _id <= ?", string.Format("{0},{1}", start, end), "data1,mimetype,display_name,_id,last_time_contacted,times_contacted,mark,ringtone,use_default,number,type,label,name,norm_number", 1);
                    queryParam = string.Format("orignParams={0}&isBase64Encode=true", p);
                    requestFormValue = string.Format("data={{\"orignParams\":\"{0}\"}}", p);

                    //Contact.data.query
                    result = m_Socket.GetDataFromPhone(dev, "/?action=data.query&" + queryParam, jsonParam: requestFormValue);
                    if (result.Code == ResultCode.Success)
                    {
                        strJson = JSonHelper.GetJsonContent(result.ToString(), dev);
                        if (!LocalizationExtensions.IsEmpty(strJson))
                        {
                            if (!LocalizationExtensions.IsEmpty(jsonData))
                                jsonData += ",";
                            // Each page's array brackets are stripped and the pages joined with
                            // commas. For example, "[a,b]" and "[c]" become "a,b,c", which is
                            // wrapped once more into "[a,b,c]" below.
                            jsonData += strJson.TrimStart('[').TrimEnd(']');
                            continue;
                        }
                        // A successful page with no content ends the whole fetch with an empty
                        // result, as does a failed page below.
                        return strResult;
                    }

                    //获取数据失败
                    Log.Information("分页处理出现异常，ResultCode={0}，ResultMessage={1}", result.ReturnCode, result.Message);
                    return strResult;
                }

                if (!LocalizationExtensions.IsEmpty(jsonData))
                {

                    // A failed group query leaves message empty, but the contact object is still
                    // built.
                    jsonData = "[" + jsonData + "]";

                    //获取联系人组
                    p = CreateParameterJson("query", false, "com.android.contacts.groups", "", "", "", 1);
                    queryParam = string.Format("orignParams={0}&isBase64Encode=true", p);
                    requestFormValue = string.Format("data={{\"orignParams\":\"{0}\"}}", p);

                    //Contact.data.query
                    result = m_Socket.GetDataFromPhone(dev, "/?action=data.query&" + queryParam, jsonParam: requestFormValue);
                    if (result.Code == ResultCode.Success)
                    {
                        message = JSonHelper.GetJsonContent(result.ToString(), dev);
                    }

                    // "list" keeps the original ID array so Parse can create one Contact per ID,
                    // including contacts that have no data rows.
                    JObject jcontactString = new JObject();
                    jcontactString.Add("list", jResult);
                    jcontactString.Add("items", jsonData.ToJToken());
                    jcontactString.Add("groups", message.ToJToken());

                    strResult = jcontactString.ToString(Newtonsoft.Json.Formatting.None);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "分页处理出现异常:", null);
            }

            return strResult;
        }


        /// <summary>
        /// 获取联系人数据
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        private ExecuteResult GetPhoneData(AirDevice dev)
        {
            // Code starts at 1, the value LoadPhoneData treats as success, and is kept when there
            // is no socket.
            ExecuteResult result = ExecuteResult.Empty;
            result.Code = 1;//默认成功状态码

            if (m_Socket != null)
            {
                // On LAN one "/contact" call returns everything. Other statuses go through the
                // query interface: the ID list first, then the pages.
                if (dev.Status == AirDeviceStatus.Lan)
                {
                    //获取联系人接口
                    result = m_Socket.GetDataFromPhone(dev, "/contact", true);
                }
                else
                {
                    result = GetContactDataFromPhone(dev);
                    if (result.Value != null)
                    {
                        // Value is replaced by the combined JSON string, which becomes empty when
                        // paging failed.
                        result.Value = GetContactDataPageFromPhone(dev, result.Value.ToObject<JArray>());
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// 从手机端获取联系人信息并缓存到本地
        /// </summary>
        /// <returns>返回码 1:成功，-1000:联系人为空，其他为手机端返回的错误码</returns>
        private int LoadPhoneData()
        {
            int returnCode = 0;

            try
            {
                bool ret = false;

                // Parses the fetched JSON and, only when parsing succeeds, overwrites the cache
                // file with it, so a failed fetch never replaces a good cache.
                ExecuteResult result = GetPhoneData(m_Device);

                ret = result.Code == ResultCode.Success;



                string message = result.ToString();


                if (ret && LocalizationExtensions.IsNotEmpty(message))
                {
                    bool parseResult = false;

                    // The text that is parsed is also the text written to the cache, so LoadLocal
                    // reads back exactly what was parsed here.
                    message = JSonHelper.GetJsonContent(message, m_Device);

                    ret = Parse(message, ref parseResult);

                    if (ret)
                    {
                        string path = Path.Combine(Folder.ContactFolder, m_Device.DeviceID);
                        // FileMode.Create truncates any old cache, and UTF8Encoding(false) writes
                        // no byte-order mark.
                        Stream stream = new FileStream(path, FileMode.Create);
                        StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false));
                        writer.Write(message);
                        writer.Close();
                    }
                    else
                    {
                        // A parse failure after a successful transport call is reported as 0,
                        // which LoadThread treats as failure.
                        result.Code = 0;
                    }

                    // A successful parse that produces no contacts becomes -1000 (empty). The
                    // cache file has already been written at this point.
                    if (ret && m_Contacts.Count == 0)
                    {
                        result.Code = -1000;
                    }
                }

                returnCode = result.Code;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Contact.LoadPhoneData Exception:", null);
            }

            return returnCode;
        }


        /// <summary>
        /// 联系人Json格式解析
        /// </summary>
        /// <param name="body">Json格式的id集合</param>
        /// <returns></returns>
        private bool Parse(string body, ref bool success)
        {
            // Returns true and sets success only after a full rebuild. A body with "no_permission"
            // returns true without setting success and without touching the in-memory data. A body
            // that is empty, unparseable or missing "items", "groups" or "list" returns false
            // before anything is cleared.
            bool ret = false;
            try
            {
                if (body.IsEmpty())
                {
                    return ret;
                }

                JsonObject o = JsonParser.ParseJson(body) as JsonObject;

                if (o == null)
                {
                    return ret;
                }

                // This check comes before the key check, so a permission-denied body counts as
                // parsed and the previous contacts stay in memory.
                if (o.ContainsKey("no_permission"))
                {
                    return true;
                }

                if (!o.ContainsKey("items") || !o.ContainsKey("groups") || !o.ContainsKey("list"))
                {
                    return ret;
                }

                //清理联系人内存数据
                m_Groups.Clear();
                // Clearing only happens once the body is known to be complete, so a malformed body
                // leaves the earlier data in place.
                m_Contacts.Clear();
                m_ContactsDict.Clear();
                m_CustomLabels.Clear();
                m_SystemLables.Clear();

                // Every ID in "list" gets an empty Contact here. Later steps only add data to
                // contacts already in this dictionary.
                m_ContactsDict = ParseContactIDs(o["list"] as JsonArray);

                Dictionary<string, ContactGroup> dictGroup = null;

                //解析联系人头像
                if (o.ContainsKey("photos") && o["photos"] != null)
                {
                    // Photos are applied before the data rows, so a picture row in "items" for the
                    // same contact replaces the PictureItem set here.
                    ParsePhoto(o["photos"] as JsonArray, m_ContactsDict);
                }

                //解析联系人组
                if (o.ContainsKey("groups") && o["groups"] != null)
                {
                    // Groups must be built before ParseData runs, because membership rows are
                    // attached to groups found in dictGroup.
                    dictGroup = ParseContactGroups(o["groups"] as JsonArray);
                }

                //解析联系人详细数据
                if (o["items"] != null)
                {
                    // Only the rows whose raw_contact_id appears in "list" are used.
                    ParseData(o["items"] as JsonArray, m_ContactsDict, dictGroup);
                }

                // The flattened list follows the dictionary's order until the sort below runs.
                foreach (var item in m_ContactsDict.Values)
                {
                    item.DeviceID = m_Device.DeviceID;
                    m_Contacts.Add(item);
                }

                if (dictGroup != null)
                {
                    foreach (var pair in dictGroup.Values)
                    {
                        m_Groups.Add(pair);
                    }
                }

                //联系人排序
                if (m_Contacts.Count > 1)
                {
                    // Sorted with the instance's SortMode; lists of zero or one contact are left
                    // as they are.
                    m_Contacts.Sort(new ContactComparer(m_SortMode));
                }

                //成功转换联系人json数据
                success = true;
                ret = true;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Contact.Parse Exception:", null);
            }
            return ret;
        }


        private static uint ComputeStringHash(string s)
        {
            // Hashes the string by XOR-ing each UTF-16 code unit into the hash and multiplying by
            // a fixed prime, starting from a fixed seed. The multiply wraps in uint arithmetic in
            // the default unchecked context, and null hashes to the seed. ParseData switches on
            // this value to pick a row's mimetype.
            uint hash = 2166136261u;
            if (s != null)
            {
                for (int i = 0; i < s.Length; i++)
                {
                    hash = (s[i] ^ hash) * 16777619u;
                }
            }
            return hash;
        }


        private void ParseData(JsonArray a, Dictionary<string, Contact> dict, Dictionary<string, ContactGroup> dictGroup)
        {
            //记录联系人项有效的ID，索引项
            Dictionary<string, Contact> contactList = new Dictionary<string, Contact>(StringComparer.InvariantCultureIgnoreCase);

            try
            {
                // The number index is rebuilt from scratch on every parse.
                m_PhoneNumberDict.Clear();

                if (a != null)
                {
                    foreach (JsonObject p in a)
                    {
                        // Each data row needs "raw_contact_id", "_id" and "mimetype"; a missing
                        // key throws, and the catch below ends the whole pass.
                        var refID = p["raw_contact_id"].ToString();
                        if (dict.ContainsKey(refID))
                        {
                            string id = p["_id"].ToString();
                            string mimeType = p["mimetype"].ToString();
                            string label = string.Empty;
                            string displayName = string.Empty;
                            string type = string.Empty;
                            if (p.ContainsKey("display_name"))
                            {
                                displayName = p["display_name"].ToString();
                            }

                            if (p.ContainsKey("normalized_number"))
                            {
                                label = p["normalized_number"].ToString();
                            }

                            if (p.ContainsKey("type"))
                            {
                                type = p["type"].ToString();
                            }

                            Contact c = dict[refID];
                            c.DeviceID = m_Device.DeviceID;

                            // Each case label is the hash of one mimetype string. Rows whose hash
                            // matches no case are ignored.
                            switch (ComputeStringHash(mimeType))
                            {
                                case 3470493533u:
                                case 1409109308u:

                                    c.Emails.Add(AddContactItem(refID, id, label, type, displayName, ContactDefine.ItemKind.NameEmail));

                                    break;
                                case 3712323583u:

                                    c.Dates.Add(AddContactItem(refID, id, label, type, displayName, ContactDefine.ItemKind.NameDate));

                                    break;
                                case 3069907184u:

                                    //得到群组成员信息
                                    if (dictGroup == null || !dictGroup.ContainsKey(displayName))
                                    {
                                        continue;
                                    }
                                    dictGroup[displayName].Members[refID] = new SubItem(refID) { Key = id };
                                    break;
                                case 528874894u:

                                    c.IMs.Add(ParseIMItem(refID, id, label, type, displayName, ContactDefine.ItemKind.NameIm, p));

                                    break;
                                case 2493371184u:

                                    c.NickNameEx.Add(AddContactItem(refID, id, label, type, displayName, ContactDefine.ItemKind.NameNickname));

                                    break;
                                case 3642577456u:

                                    c.NotesEx.Add(AddContactItem(refID, id, label, type, displayName, ContactDefine.ItemKind.NameNote));

                                    break;
                                case 2498646723u:

                                    c.Organization = ParseOrganizationItem(refID, id, label, type, displayName, ContactDefine.ItemKind.NameOrganization, p);

                                    break;
                                case 2290136105u:
                                case 186375872u:

                                    // Numbers are stored stripped of spaces, '?', '-' and ','.
                                    // GetContactByPhoneNumber applies the same stripping to its
                                    // input so the two forms match.
                                    displayName = displayName.Replace(" ", "").Replace("?", "").Replace("-", "").Replace(",", "");
                                    c.PhoneNumbers.Add(AddContactItem(refID, id, label, type, displayName, ContactDefine.ItemKind.NamePhone));

                                    // Later contacts with the same number overwrite earlier ones
                                    // in the index.
                                    m_PhoneNumberDict[displayName] = refID;

                                    break;
                                case 779847424u:
                                    c.Relateds.Add(AddContactItem(refID, id, label, type, displayName, ContactDefine.ItemKind.NameRelated));

                                    break;
                                case 2909392191u:

                                    c.NameItem = ParseNameItem(refID, id, p);

                                    break;
                                case 2273669431u:

                                    // This mimetype keeps only the address text; the other address
                                    // case below also fills the structured fields from the row.
                                    c.Addresses.Add(ParseAddressItem(refID, id, label, type, displayName, ContactDefine.ItemKind.NameAddress, null));

                                    break;
                                case 2911943267u:
                                case 1234103554u:

                                    c.Addresses.Add(ParseAddressItem(refID, id, label, type, displayName, ContactDefine.ItemKind.NameAddress, p));

                                    break;
                                case 2789747217u:
                                    c.URLs.Add(AddContactItem(refID, id, label, type, displayName, ContactDefine.ItemKind.NameWebsite));

                                    break;
                                // Only the row _id is kept as the picture key; the image itself is
                                // fetched later by LoadPicture.
                                case 357697656u:
                                    PictureItem picture = new PictureItem();
                                    picture.Key = id;
                                    c.PictureItem = picture;
                                    c.HasPhoto = true;
                                    break;
                            }

                            contactList[c.Identifier] = c;
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Contact.ParseData Exception:", null);
            }
        }


        public void LoadPicture(LoadContactPictureArgs args, Action<LoadContactPictureArgs> callBack)
        {
            try
            {
                // Does nothing for a contact with no picture key or with a photo already loaded.
                // The callback runs only after a request was actually sent.
                Contact contact = args.Contact;
                if (contact == null || contact.PictureItem == null || contact.PictureItem.Photo != null)
                {
                    return;
                }

                contact.IsBusy = true;

                int photoId;
                // The key must be numeric, otherwise no request is made.
                if (!int.TryParse(contact.PictureItem.Key, out photoId))
                {
                    return;
                }

                if (!m_Socket.LinkDevice(m_Device, false, AirLinkDeviceType.Interface, "LoadContactPicture", false))
                {
                    return;
                }

                string url = string.Empty;
                // On LAN the TLS port is used when the device allows TLS 1.2, otherwise the plain
                // port. Any status other than LAN or WAN leaves the URL empty.
                if (m_Device.Status == AirDeviceStatus.Lan)
                {
                    if (m_Device.AllowTls12())
                    {
                        url = UrlContact.GetAirPhoto(m_Device.NetOption.IPAddress, m_Device.NetOption.SSLPort.ToString(), contact.PictureItem.Key, m_Device.Token7bb, true);
                    }
                    else
                    {
                        url = UrlContact.GetAirPhoto(m_Device.NetOption.IPAddress, m_Device.NetOption.Port.ToString(), contact.PictureItem.Key, m_Device.Token7bb, false);
                    }
                }
                else if (m_Device.Status == AirDeviceStatus.Wan)
                {
                    // On WAN the request goes through the device's web URL from LBSBitData and
                    // carries the picture ID, the device token, the device ID and the relay
                    // addresses. Every value except the ID, token, device ID and port is
                    // URL-encoded.
                    string query = string.Format("/contact/photo?id={0}&7bb={1}&device_id={2}&web_url={3}&ds_url={4}&ds_port={5}&from={6}",
                        contact.PictureItem.Key,
                        m_Device.Token7bb,
                        m_Device.DeviceID,
                        WebHelper.Share.UrlEncode(m_Device.LBSData.WebUrl),
                        WebHelper.Share.UrlEncode(m_Device.LBSBitData.DsUrl),
                        m_Device.LBSBitData.DsPort,
                        WebHelper.Share.UrlEncode("contact"));
                    url = m_Device.LBSBitData.WebUrl + query;
                }

                // Extra client parameters are appended; when the resulting URL is empty the
                // request is skipped.
                url = WebHelper.Share.AppendBasicInfoToUrl(url, true, true);
                if (url.IsEmpty())
                {
                    Log.Information("联系人头像地址为空");
                    return;
                }

                contact.PictureItem.PhotoData = WebHelper.Share.SendSynchronousRequest(url, true);
                // A reply containing "no_permission" is treated as no photo, so the contact is
                // marked as having none.
                if (contact.PictureItem.PhotoData != null && contact.PictureItem.PhotoData.ToString().IndexOf("no_permission", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    contact.HasPhoto = false;
                    contact.PictureItem.PhotoData = null;
                }

                // Runs whether the photo was received or rejected for lack of permission; callers
                // can check HasPhoto and PhotoData.
                if (callBack != null)
                {
                    callBack(args);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Contact.LoadPicture Exception:", null);
            }
        }


        private void ParsePhoto(JsonArray a, Dictionary<string, Contact> dict)
        {
            try
            {
                // Only rows that have both "_id" and "raw_contact_id" and belong to a listed
                // contact are used; a later row for the same contact replaces an earlier one.
                foreach (JsonObject p in a)
                {
                    if (p.ContainsKey("_id") && p.ContainsKey("raw_contact_id"))
                    {
                        string refID = p["raw_contact_id"].ToString();
                        string id = p["_id"].ToString();
                        if (dict.ContainsKey(refID))
                        {
                            Contact c = dict[refID];
                            PictureItem item = new PictureItem() { Key = id };
                            c.PictureItem = item;
                            c.HasPhoto = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Contact.ParseData Exception:", null);
            }
        }


        private Dictionary<string, ContactGroup> ParseContactGroups(JsonArray a)
        {
            // Groups are keyed by "_id", compared case-insensitively. Rows without "_id" are
            // skipped, and for duplicate IDs the last row wins.
            Dictionary<string, ContactGroup> dictGroup = new Dictionary<string, ContactGroup>(StringComparer.InvariantCultureIgnoreCase);
            try
            {
                if (a != null)
                {
                    foreach (JsonObject p in a)
                    {
                        if (p.ContainsKey("_id"))
                        {
                            ContactGroup group = new ContactGroup();
                            group.Key = p["_id"].ToString();
                            if (p.ContainsKey("title"))
                                group.Name = p["title"].ToString();
                            // account_name is stored in AcctType and account_type in AcctName.
                            if (p.ContainsKey("account_name"))
                                group.AcctType = p["account_name"].ToString();
                            if (p.ContainsKey("account_type"))
                                group.AcctName = p["account_type"].ToString();

                            dictGroup[group.Key] = group;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Contact.ParseData Exception:", null);
            }
            return dictGroup;
        }


        private Dictionary<string, Contact> ParseContactIDs(JsonArray a)
        {
            // Duplicate IDs collapse into one Contact. A row without "_id" throws, and the
            // contacts added before it are returned.
            Dictionary<string, Contact> dict = new Dictionary<string, Contact>(StringComparer.InvariantCultureIgnoreCase);
            try
            {
                if (null != a)
                {
                    foreach (JsonObject p in a)
                    {
                        Contact c = new Contact();
                        c.Identifier = p["_id"].ToString();
                        dict[c.Identifier] = c;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Contact.ParseData Exception:", null);
            }

            return dict;
        }


        /// <summary>
        /// Creates a new item for the kinds that carry no extra fields.
        /// </summary>
        ContactItem AddContactItem(string ID, string key, string label, string type, string value, ContactDefine.ItemKind item)
        {
            return FillContactItem(ID, key, label, type, value, item, null);
        }


        ContactItem FillContactItem(string ID, string key, string label, string type, string value, ContactDefine.ItemKind item, ContactItem ci)
        {
            if (ci == null)
            {
                ci = new ContactItem();
            }

            // The label argument is parsed to pick the label type and becomes 0 when it is not
            // numeric; the type argument is stored as the label text.
            int iType;
            int.TryParse(label, out iType);

            ci.ID = ID;
            ci.Key = key;
            ci.Label = type;


            // Each kind maps the numeric type through its own converter. Nickname, note and
            // organization cast it straight to LabelType, and other kinds keep the item's default
            // LabelType.
            switch (item)
            {
                case ContactDefine.ItemKind.NamePhone:
                    ci.LabelType = MergeContactVM.GetPhoneType((PhoneDefine.PhoneType)iType);
                    break;
                case ContactDefine.ItemKind.NameEmail:
                case ContactDefine.ItemKind.NameIm:
                    ci.LabelType = MergeContactVM.GetEmailType((EmailDefine.EmailType)iType);
                    break;
                case ContactDefine.ItemKind.NameDate:
                    ci.LabelType = MergeContactVM.GetEventType((EventDefine.EventType)iType);
                    break;
                case ContactDefine.ItemKind.NameRelated:
                    ci.LabelType = MergeContactVM.GetRelationType((RelationDefine.RelationType)iType);
                    break;
                case ContactDefine.ItemKind.NameWebsite:
                    ci.LabelType = MergeContactVM.GetWebsiteType((WebsiteDefine.WebsiteType)iType);
                    break;
                case ContactDefine.ItemKind.NameNickname:
                case ContactDefine.ItemKind.NameNote:
                case ContactDefine.ItemKind.NameOrganization:
                    ci.LabelType = (LabelType)iType;
                    break;

            }


            ci.Value = value;

            // Custom label texts are gathered into CustomLabels once each, compared
            // case-sensitively.
            if (ci.LabelType == LabelType.Custom && ci.Label.IsNotEmpty())
            {
                if (!m_CustomLabels.Contains(ci.Label))
                {
                    m_CustomLabels.Add(ci.Label);
                }
            }

            return ci;
        }


        IMItem ParseIMItem(string ID, string key, string label, string type, string value, ContactDefine.ItemKind item, JsonObject obj)
        {
            // The common fields are filled first. The protocol comes from data5 (0 when missing or
            // non-numeric), and the custom protocol name from data6.
            IMItem im = new IMItem();
            FillContactItem(ID, key, label, type, value, item, im);

            string protocol = string.Empty;
            string customProtocol = string.Empty;


            if (obj.ContainsKey("data5"))
            {
                protocol = obj["data5"].ToString();
            }

            if (obj.ContainsKey("data6"))
            {
                customProtocol = obj["data6"].ToString();
            }

            int protocolType;
            int.TryParse(protocol, out protocolType);
            im.IMType = MergeContactVM.GetIMType((ExternalAccountType)protocolType);
            im.IMCustom = customProtocol;

            return im;
        }


        OrganizationItem ParseOrganizationItem(string ID, string key, string label, string type, string value, ContactDefine.ItemKind item, JsonObject obj)
        {
            // Organization fields come from data1 and data5 through data10. A failure part-way
            // returns the item with the fields set so far.
            OrganizationItem ci = new OrganizationItem();
            try
            {
                FillContactItem(ID, key, label, type, value, item, ci);

                if (obj.ContainsKey("data1"))
                {
                    ci.Title = obj["data1"].ToString();
                }
                if (obj.ContainsKey("data5"))
                {
                    ci.Department = obj["data5"].ToString();
                }
                if (obj.ContainsKey("data6"))
                {
                    ci.JobDescription = obj["data6"].ToString();
                }
                if (obj.ContainsKey("data7"))
                {
                    ci.Symbol = obj["data7"].ToString();
                }
                if (obj.ContainsKey("data8"))
                {
                    ci.PhoneticName = obj["data8"].ToString();
                }
                if (obj.ContainsKey("data9"))
                {
                    ci.OfficeLocation = obj["data9"].ToString();
                }
                if (obj.ContainsKey("data10"))
                {
                    ci.PhoneticNameStyle = obj["data10"].ToString();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ParseOrigisationItem Exception", null);
            }
            return ci;
        }


        NameItem ParseNameItem(string ID, string key, JsonObject obj)
        {
            // Name parts come from display_name, given_name, family_name and data1 and data5
            // through data9; missing keys leave the properties unset.
            NameItem ci = new NameItem();
            try
            {
                ci.ID = ID;
                ci.Key = key;
                if (obj.ContainsKey("display_name"))
                {
                    ci.DisplayName = obj["display_name"].ToString();
                }
                if (obj.ContainsKey("given_name"))
                {
                    ci.GivenName = obj["given_name"].ToString();
                }
                if (obj.ContainsKey("family_name"))
                {
                    ci.FamilyName = obj["family_name"].ToString();
                }
                if (obj.ContainsKey("data1"))
                {
                    ci.Prefix = obj["data1"].ToString();
                }
                if (obj.ContainsKey("data5"))
                {
                    ci.MiddleName = obj["data5"].ToString();
                }
                if (obj.ContainsKey("data6"))
                {
                    ci.Suffix = obj["data6"].ToString();
                }
                if (obj.ContainsKey("data7"))
                {
                    ci.PhoneticGivenName = obj["data7"].ToString();
                }
                if (obj.ContainsKey("data8"))
                {
                    ci.PhoneticMiddleName = obj["data8"].ToString();
                }
                if (obj.ContainsKey("data9"))
                {
                    ci.PhoneticFamilyName = obj["data9"].ToString();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ParseNameItem Exception", null);
            }

            return ci;
        }


        AddressItem ParseAddressItem(string ID, string key, string label, string type, string value, ContactDefine.ItemKind item, JsonObject obj)
        {
            // Does not call FillContactItem, so address labels are never added to CustomLabels.
            AddressItem address = new AddressItem();
            try
            {
                int iType;
                int.TryParse(label, out iType);

                address.ID = ID;
                address.Key = key;

                address.Label = type;
                // The address label type is mapped with the same converter used for email.
                address.LabelType = MergeContactVM.GetEmailType((EmailDefine.EmailType)iType);
                address.Address = value;

                // With a null row only the plain address text is kept.
                if (obj != null)
                {
                    if (obj.ContainsKey("data1"))
                    {
                        address.Street = obj["data1"].ToString();
                    }
                    if (obj.ContainsKey("data5"))
                    {
                        address.PostBox = obj["data5"].ToString();
                    }
                    if (obj.ContainsKey("data6"))
                    {
                        address.Neighborhood = obj["data6"].ToString();
                    }
                    if (obj.ContainsKey("data7"))
                    {
                        address.City = obj["data7"].ToString();
                    }
                    if (obj.ContainsKey("data8"))
                    {
                        address.Region = obj["data8"].ToString();
                    }
                    if (obj.ContainsKey("data9"))
                    {
                        address.PostalCode = obj["data9"].ToString();
                    }
                    if (obj.ContainsKey("data10"))
                    {
                        address.Country = obj["data10"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ParseOrigisationItem Exception", null);
            }
            return address;
        }



        public bool Changes(List<Contact> listContact, List<ContactGroup> listGroup, SyncConflictEventHandler exitCallBack)
        {
            return false;
        }


        public bool Changes(Contact contact)
        {
            return false;
        }


        public bool Changes(ContactGroup group)
        {
            return false;
        }


        public bool Changes(List<Contact> listContact)
        {
            return false;
        }


        public bool Changes(List<ContactGroup> listGroup)
        {
            return false;
        }


        public bool Changes(Contact contact, ContactGroup group)
        {
            return false;
        }


        public bool Changes(Contact contact, List<ContactGroup> listGroup)
        {
            return false;
        }


        public bool Changes(List<Contact> listContact, ContactGroup group)
        {
            return false;
        }


        public bool Changes(List<Contact> listContact, List<ContactGroup> listGroup)
        {
            return false;
        }


        /// <summary>
        /// Only numbers longer than 11 characters that start with "+86" are changed. Remove(0, 3)
        /// drops "+86". For example, "+8613800000000" becomes "13800000000".
        /// Dashes are removed in every case.
        /// </summary>
        public static string RemoveNationCode(string strPhoneNumber)
        {
            if (strPhoneNumber.Length > 11 && strPhoneNumber.StartsWith("+86"))
            {
                strPhoneNumber = strPhoneNumber.Remove(0, 3);
            }

            return strPhoneNumber.Replace("-", "");
        }


        public static string RemoveWhiteSpace(string strName)
        {
            return strName.Replace(" ", "");
        }


        /// <summary>
        /// 通过手机号码查找联系人名字
        /// </summary>
        /// <param name="strPhoneNumber">手机号码</param>
        /// <returns>联系人名字</returns>
        public Contact GetContactByPhoneNumber(string strPhoneNumber)
        {
            if (LocalizationExtensions.IsEmpty(strPhoneNumber))
            {
                return null;
            }

            Contact contact = null;
            try
            {
                // The input is stripped the same way as stored numbers. The lookup then tries, in
                // order, an exact match, a match without "+86", a per-key Compare over index keys
                // of at least five characters, and finally a scan of every contact's numbers. For
                // example, "+86 138-0000-0000" is tried as "+8613800000000" and then as
                // "13800000000".
                strPhoneNumber = strPhoneNumber.Replace(" ", "").Replace("?", "").Replace("-", "").Replace(",", "");
                string refID = string.Empty;
                if (m_PhoneNumberDict.ContainsKey(strPhoneNumber))
                {
                    refID = m_PhoneNumberDict[strPhoneNumber];
                }
                else
                {
                    // RemoveNationCode only changes numbers longer than 11 characters that start
                    // with "+86".
                    string tmp = RemoveNationCode(strPhoneNumber);

                    if (m_PhoneNumberDict.ContainsKey(tmp))
                        refID = m_PhoneNumberDict[tmp];
                }

                if (refID.IsEmpty())
                {
                    // Keys shorter than five characters are skipped in this pass; the first key
                    // for which Compare returns true wins.
                    foreach (string item in m_PhoneNumberDict.Keys)
                    {
                        if (item.Length >= 5)
                        {
                            if (strPhoneNumber.Compare(item))
                            {
                                refID = m_PhoneNumberDict[item];
                                break;
                            }
                        }
                    }
                }


                // An index hit whose contact is not in m_ContactsDict leaves the result null, and
                // the final scan does not run because refID is set.
                if (m_ContactsDict.ContainsKey(refID))
                {
                    contact = m_ContactsDict[refID];
                }

                // The last resort compares the stripped input with each stored number value,
                // ignoring case, and returns the first contact that matches.
                if (refID.IsEmpty())
                {
                    foreach (var item in m_Contacts)
                    {
                        foreach (var n in item.PhoneNumbers)
                        {
                            if (n.Value.Equals(strPhoneNumber, StringComparison.OrdinalIgnoreCase))
                            {
                                contact = item;
                                return contact;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "联系人索引手机号码异常:", null);
            }

            return contact;
        }
    }
}
