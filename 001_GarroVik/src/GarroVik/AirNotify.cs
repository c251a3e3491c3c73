/*
 * Holds one notification record and builds it from a JSON dictionary received over the socket.
 * Convert reads the shared keys, then branches on alertType "ann" or "alert" to read auto-close
 * and storage flags, targeting filters and link handling, and returns null when the result has
 * neither title nor content. At read time, ExtraLinkUrl turns LinkUrl and ExtraParas into the
 * final link, pulling user fields from AirSocket.Shares.User. AppInfo carries the source app's
 * details: ConvertAppInfo parses them from a JSON string, and AppInfo.ToString writes the same
 * five keys back.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace GarroVik
{
    /// <summary>
    /// Most state is public fields or plain property wrappers, so callers may set any field after
    /// Convert without validation.
    /// </summary>
    public class AirNotify : IAirMsg
    {
        public String ApkID = string.Empty;
        public String Title = string.Empty;
        public String Content = string.Empty;
        public String Progress = string.Empty;
        public String MsgID = string.Empty;
        String mSbnKey = string.Empty;
        //it equals to id of SMS, it's used for reply msg only
        string _chatId = "";
        public String LinkUrl = string.Empty;
        public String AlertLanguage = string.Empty;
        public String AlertDeviceType = string.Empty;
        public String AlertChannel = string.Empty;
        /// <summary>
        /// Set only by the five-argument constructor, so it is 0 on every instance built by
        /// Convert.
        /// </summary>
        public int DataState = 0;
        public int TipCount = 0;
        public int AlertLoginLevel = 0;
        /// <summary>
        /// Array of objects, each with "key", "formType" and "includeKeys". Only the "ann" branch
        /// of Convert fills it, from link_handler.link_extra_keys, and only ExtraLinkUrl reads it.
        /// </summary>
        public JsonArray ExtraParas = null;
        /// <summary>
        /// The "ann" branch reads these bounds as ints. The "alert" branch strips dots from a
        /// version string first, so "1.2.3" becomes 123.
        /// </summary>
        public int AlertAppVerStart = 0;
        public int AlertAppVerEnd = 0;
        public int AlertOpenType = 0;
        /// <summary>
        /// Filled from "app_ver_beta", and only in the "ann" branch.
        /// </summary>
        public bool AlertOnlyBete = false;

        public bool AllowResizeWindow { get; set; }

        String mActionKey = string.Empty;
        String mActionMethod = string.Empty;
        JsonObject mActionParams = null;

        #region internal param
        public bool ShowDeviceInfo = true;
        public bool CanbeOverwritten = true;
        /// <summary>
        /// Convert sets this to the current Unix time in milliseconds. Other constructors leave it
        /// at 0.
        /// </summary>
        public long CreatedTime = 0;
        public long LastDisplayTime = 0;
        /// <summary>
        /// Defaults to construction time. Convert replaces it only when the dictionary has a "time"
        /// value in milliseconds.
        /// </summary>
        public DateTime Date = DateTime.Now;
        public AppKit.NSImage Icon = null;
        public bool IsSaving = false;
        public bool HasDisplay = false;
        public System.Action Action = null;
        public String SbnKey
        {
            set { mSbnKey = value; }
            get { return mSbnKey; }
        }
        //it sms msg ,it indicate id
        public String ChatId
        {
            set { _chatId = value; }
            // Returns "" instead of null, so callers can compare or concatenate the result without
            // a null check.
            get { return null == _chatId ? "" : _chatId; }
        }
        /// <summary>
        /// Builds the link to open, every time it is read. "[language]" becomes the lower-cased
        /// client language, ExtraParas adds query parameters, and the result goes through
        /// WebHelper.Share.AppendBasicInfoToUrl. Because "t" uses the current time, two reads can
        /// return different strings.
        /// </summary>
        public String ExtraLinkUrl
        {
            get
            {
                // An empty LinkUrl returns "" directly and skips the basic-info append, so callers
                // can test the result for emptiness.
                if (LinkUrl.IsEmpty())
                {
                    return "";
                }
                else
                {
                    var res = LinkUrl;
                    // For example, with CLanguageName "EN", "page?lang=[language]" becomes
                    // "page?lang=en".
                    res = res.Replace("[language]", AirConfig.Share.CLanguageName.ToLower());


                    if (ExtraParas != null)
                    {
                        UriBuilder ub = new UriBuilder(res);
                        // Parsing the existing query keeps the pairs already in the link. New
                        // parameters are added next to them, and the whole query is written back
                        // at the end.
                        NameValueCollection query = System.Web.HttpUtility.ParseQueryString(ub.Query);                        

                        foreach (var item in ExtraParas)
                        {
                            var hashDict = item as JsonObject;
                            var key = hashDict.GetString("key");
                            var formType = hashDict.GetString("formType");
                            var includeKeys = hashDict.GetArray("includeKeys");
                            // An entry missing any of key, formType or includeKeys is skipped
                            // without adding a parameter.
                            if (!key.IsEmpty() && !formType.IsEmpty() && includeKeys != null)
                            {
                                // In "encrypt" mode, every listed field goes into one JSON object.
                                // That object is serialized, encrypted by
                                // AirHelper.GetEncryptString, and added as the value of a single
                                // parameter named by "key".
                                if (formType == "encrypt")
                                {
                                    JsonObject dToEncrypt = new JsonObject();
                                    foreach (var litem in includeKeys)
                                    {
                                        var lv = (litem as JsonString).Value;
                                        switch (lv)
                                        {
                                            case "account_id":
                                                // The account id is parsed to a long here, so it is
                                                // stored as a JSON number rather than a string
                                                // inside the encrypted object.
                                                if(AirSocket.Shares.User!=null)
                                                    dToEncrypt.Add(lv, long.Parse( AirSocket.Shares.User.AccountId));
                                                break;
                                            case "device_id":
                                                if (AirSocket.Shares.User != null)
                                                    dToEncrypt.Add(lv, AirSocket.Shares.User.DeviceID);
                                                break;
                                            case "t":
                                                // "t" is the current time in Unix milliseconds,
                                                // taken when the property is read.
                                                dToEncrypt.Add(lv, DateTimeHelper.ToUnixMilliseconds(DateTime.Now));
                                                break;
                                            case "mail":
                                                if (AirSocket.Shares.User != null)
                                                    dToEncrypt.Add(lv, AirSocket.Shares.User.Account);
                                                break;
                                            case "nickname":
                                                if (AirSocket.Shares.User != null)
                                                    dToEncrypt.Add(lv, AirSocket.Shares.User.NickName);
                                                break;
                                            case "id":
                                                
                                                    // The message id is added even when no user is
                                                    // signed in. The user-based fields are left out in
                                                    // that case.
                                                    dToEncrypt.Add(lv, this.MsgID);
                                                break;
                                        }
                                    }

                                    // Names in includeKeys that match no case above add nothing.
                                    // An empty object is still encrypted and added under the key.
                                    query.Add(key, AirHelper.GetEncryptString(dToEncrypt.SaveString()));
                                }
                                else
                                {
                                    // In plain mode each matching name overwrites value. With
                                    // includeKeys ["id","t"], for example, only the timestamp is
                                    // sent under the key.
                                    object value = null;
                                    foreach (var litem in includeKeys)
                                    {
                                        var lv = (litem as JsonString).Value;
                                        switch (lv)
                                        {
                                            case "account_id":
                                                if (AirSocket.Shares.User != null)
                                                    value =(AirSocket.Shares.User.AccountId);
                                                break;
                                            case "device_id":
                                                if (AirSocket.Shares.User != null)
                                                    value =( AirSocket.Shares.User.DeviceID);
                                                break;
                                            case "t":
                                                value =( DateTimeHelper.ToUnixMilliseconds(DateTime.Now));
                                                break;
                                            case "mail":
                                                if (AirSocket.Shares.User != null)
                                                    value =( AirSocket.Shares.User.Account);
                                                break;
                                            case "nickname":
                                                if (AirSocket.Shares.User != null)
                                                    value =( AirSocket.Shares.User.NickName);
                                                break;
                                            case "id":
                                               
                                                    value =(this.MsgID);
                                                break;
                                        }
                                    }
                                    // No parameter is added when no name matched, or when every
                                    // match needed a user and none is signed in.
                                    if(value!=null)
                                    query.Add(key, value.ToString());
                                }
                            }
                        }
                        // The rebuilt query replaces the original one. UriBuilder then produces
                        // the full link, which is not appended as text.
                        ub.Query = query.ToString();
                        res = ub.ToString();
                    }

                    return WebHelper.Share.AppendBasicInfoToUrl(res, true, true);
                }
            }
        }
        public String ActionKey
        {
            set { mActionKey = value; }
            get { return mActionKey; }
        }
        public String ActionMethod
        {
            set { mActionMethod = value; }
            get { return mActionMethod; }
        }
        public JsonObject ActionParams
        {
            set { mActionParams = value; }
            get { return mActionParams; }
        }
        #endregion
        public AirNotifyType NotifyType { set; get; }
        public bool IsSystemNotication
        {
            // Alert, FriendAdd and FriendResult count as system notifications. Every other
            // NotifyType does not.
            get { return NotifyType == AirNotifyType.Alert || NotifyType == AirNotifyType.FriendAdd || NotifyType == AirNotifyType.FriendResult; }
        }
        public bool IgnoreAutoClose { set; get; }
        public AppInfo AppInfo { set; get; }

        long mNID = 0;
        public long NID
        {
            set { mNID = value; }
            get { return mNID; }
        }
        String mIdentifier = "";
        public String Identifier
        {
            set { mIdentifier = value; }
            get { return mIdentifier; }
        }
        /// <summary>
        /// These string ids default to "-1" rather than empty. Convert overwrites PID with a fresh
        /// value from AirCommon.CreatePid.
        /// </summary>
        String mPID = "-1";
        public String PID
        {
            set { mPID = value; }
            get { return mPID; }
        }
        String mPIDSrc = "-1";
        public String PIDSrc
        {
            set { mPIDSrc = value; }
            get { return mPIDSrc; }
        }
        String mFrom = "-1";
        public String From
        {
            set { mFrom = value; }
            get { return mFrom; }
        }
        AirDevice mDevice = null;
        public AirDevice Device
        {
            set { mDevice = value; }
            get { return mDevice; }
        }
        private String mPType = "-1";
        public String PType
        {
            set { mPType = value; }
            get { return mPType; }
        }

        public bool State=false;
        /// <summary>
        /// Leaves AppInfo null. AppName and other readers check for null, while Convert always
        /// fills in an AppInfo before returning.
        /// </summary>
        public AirNotify()
        {
            this.AppInfo = null;
        }
        public AirNotify(string apkId, string title, AppInfo appInfo, bool state)
            : this()
        {
            ApkID = apkId;
            Title = title;
            State = state;
            this.AppInfo = appInfo;
        }
        public AirNotify(string apkId, string title, AppInfo appInfo, bool state, int dataState)
            : this(apkId, title, appInfo, state)
        {
            DataState = dataState;
        }
        /// <summary>
        /// Builds a notification for a call. The title is the phone number, and when there is at
        /// least one contact, the first one supplies Content (its company name) and Icon (its
        /// photo).
        /// </summary>
        public AirNotify(AirCallState airCallstate)
            : this()
        {
            this.Device = airCallstate.Device;
            this.Title = airCallstate.PhoneNumber;
            if (airCallstate.Contacts.Count > 0)
            {
                PhoneContact pc = airCallstate.Contacts[0];
                this.Content = pc.CompanyName;
                this.Icon = pc.Photo;
            }
        }

        /// <summary>
        /// Null or empty input leaves the current AppInfo unchanged. Otherwise a new AppInfo is
        /// built that keeps its constructor defaults for any key that is absent, and it replaces
        /// the current one.
        /// </summary>
        public void ConvertAppInfo(string appInfo)
        {
            var appInfoStr = appInfo;
            if (!string.IsNullOrEmpty(appInfoStr))
            {
                AppInfo ai = new AppInfo();
                // The input must parse as a JSON object. The keys read here match those written by
                // AppInfo.ToString, so that output can be fed back in.
                JsonObject json = JsonParser.ParseJson(appInfoStr) as JsonObject;
                if (json.ContainsKey("name"))
                    ai.Name = json.GetString("name");
                if (json.ContainsKey("date"))
                    ai.Date = DateTimeHelper.ToLocaltimeFromMilliseconds((json["date"] as JsonNumber).Value);
                if (json.ContainsKey("size"))
                    ai.Size = json.GetString("size");
                if (json.ContainsKey("ver"))
                    ai.Ver = json.GetString("ver");
                if (json.ContainsKey("iconmd5"))
                    ai.IconMd5 = json.GetString("iconmd5");
                this.AppInfo = ai;
            }
        }

        bool mIsCollect = false;

        public bool IsCollect
        {
            get { return mIsCollect; }
            set { mIsCollect = value; }
        }

        /// <summary>
        /// Starts true. Convert only ANDs the "is_save" flags into it, so parsing can turn storage
        /// off but never back on.
        /// </summary>
        bool mNeedInsertToDb = true;

        public bool NeedInsertToDb
        {
            get { return mNeedInsertToDb; }
            set { mNeedInsertToDb = value; }
        }

        public bool NotShowAgain { get; set; }

        /// <summary>
        /// Falls back to Title when there is no AppInfo or its Name is empty.
        /// </summary>
        public String AppName
        {
            get
            {
                String appName = "";
                if (AppInfo != null)
                {
                    appName = AppInfo.Name;
                }
                if (appName.IsEmpty())
                {
                    appName = this.Title;
                }
                return appName;
            }
        }
        #region Quick reply
        public bool IsReply { set; get; }
        public bool IsUnread { set; get; }
        private List<ActionObject> mAction = null;
        public List<ActionObject> Actions
        {
            set { mAction = value; }
            get
            {
                // Created on first read, so Convert can add quick-reply actions without
                // initializing the list. A setter given null just lets the next read create a new
                // empty list.
                if (mAction == null)
                    mAction = new List<ActionObject>();
                return mAction;
            }
        }
        #endregion

        #region parse
        /// <summary>
        /// Builds a notification from dict. Keys shared by all types are read first, then one
        /// branch for "ann" or "alert". Any other alertType, including the default "", reads only
        /// the shared keys. Absent keys keep the field defaults.
        /// </summary>
        public static AirNotify Convert(AirSocket airSocket, JsonObject dict, string alertType = "")
        {
            AirNotify notify = null;
            try
            {
                // A null dictionary returns null before any logging or object creation.
                if (dict == null)
                {
                    return null;
                }

                // PID is fresh on each call and is later copied into Identifier. CreatedTime marks
                // when parsing happened.
                notify = new AirNotify() { PID = AirCommon.CreatePid(),CreatedTime=DateTimeHelper.CurrentUnixMilliseconds };

                if (dict.ContainsKey("nid"))
                {
                    notify.NID = dict.GetLong("nid");
                }
                if (dict.ContainsKey("apkid"))
                {
                    notify.ApkID = dict.GetString("apkid");
                }
                if (dict.ContainsKey("id"))
                {
                    notify.MsgID = dict.GetString("id");
                }
                if (dict.ContainsKey("title"))
                {
                    notify.Title = dict.GetString("title");
                }


                if (dict.ContainsKey("quick_reply"))
                {
                    notify.IsReply = dict.GetBool("quick_reply");
                }

                if (dict.ContainsKey("chatid"))
                {
                    notify.ChatId = dict.GetString("chatid");
                }

                if (dict.ContainsKey("sbn_key"))
                {
                    notify.SbnKey = dict.GetString("sbn_key");
                }

                // link_url is read before the branches. The "ann" link handler can then rewrite
                // it, and the "alert" open_type 2 step appends to it.
                if (dict.ContainsKey("link_url"))
                {
                    notify.LinkUrl = (dict["link_url"] as JsonString).Value;
                }

                if (dict.ContainsKey("login_level"))
                {
                    notify.AlertLoginLevel = dict.GetInt("login_level"); ;
                }

                // Content is still empty at this point, so summary is always applied when present.
                // A later "content" key overrides it.
                if (dict.ContainsKey("summary") && string.IsNullOrEmpty(notify.Content))
                {
                    notify.Content = (dict["summary"] as JsonString).Value;
                }

                if (alertType.Compare("ann"))
                {

                    if (dict.ContainsKey("is_auto_close"))
                    {
                        // Here is_auto_close is a boolean, and the flag is its negation. For
                        // example, true gives IgnoreAutoClose false, so the notification may close
                        // on its own.
                        notify.IgnoreAutoClose = !dict.GetBool("is_auto_close");
                    }

                    if (dict.ContainsKey("is_save"))
                    {
                        // Combined with AND, so is_save false disables storage and is_save true
                        // leaves the current value.
                        notify.NeedInsertToDb &= dict.GetBool("is_save");
                    }

                    // These targeting values are stored as the serialized JSON text of whatever
                    // the dictionary holds, not as parsed lists.
                    if (dict.ContainsKey("app_channel"))
                    {
                        notify.AlertChannel = dict["app_channel"].SaveString();
                    }

                    if (dict.ContainsKey("app_type"))
                    {
                        notify.AlertDeviceType = dict["app_type"].SaveString();
                    }
                    if (dict.ContainsKey("language"))
                    {
                        notify.AlertLanguage = dict["language"].SaveString();
                    }

                    if (dict.ContainsKey("app_ver_start"))
                    {
                        notify.AlertAppVerStart = dict.GetInt("app_ver_start");
                    }

                    if (dict.ContainsKey("app_ver_end"))
                    {
                        notify.AlertAppVerEnd = dict.GetInt("app_ver_end");
                    }


                    // link_handler supplies the action key, method, parameters and the extra link
                    // keys that ExtraLinkUrl uses later.
                    if (dict.ContainsKey("link_handler"))
                    {
                        var link_ = dict.GetObject("link_handler");
                        if (link_.ContainsKey("action"))
                        {
                            notify.ActionKey = link_.GetString("action");
                        }
                        if (link_.ContainsKey("method"))
                        {
                            notify.ActionMethod = link_.GetString("method");
                        }
                        if (link_.ContainsKey("params"))
                        {
                            notify.ActionParams = link_.GetObject("params");
                        }
                        if (link_.ContainsKey("link_extra_keys"))
                        {
                            notify.ExtraParas = link_.GetArray("link_extra_keys");
                        }

                        // A link rewrite happens only when there is both an action key and a
                        // parameter object. Other action keys are stored but change nothing here.
                        if (!notify.ActionKey.IsEmpty() && notify.ActionParams != null)
                        {
                            JsonObject actionParams = notify.ActionParams;
                            switch (notify.ActionKey)
                            {
                                case "upgrade":
                                    // An "upgrade" action replaces the link_url value with the url
                                    // from the action parameters.
                                    notify.LinkUrl = actionParams.GetString("url");
                                    break;
                                case "open_dyn_params":

                                    // Placeholders are filled only when dyn_params exists and the
                                    // socket is valid, because the values come from
                                    // airSocket.User.
                                    if (actionParams.ContainsKey("dyn_params") && !airSocket.Invalid())
                                    {
                                        var dynParams = actionParams.GetArray("dyn_params");

                                        var url = notify.LinkUrl;
                                        if (!url.IsEmpty())
                                        {
                                            // Each name replaces its literal "name={?}"
                                            // placeholder. For example, "p?id={?}&mail={?}" with
                                            // ["id","mail"] becomes "p?id=<account
                                            // id>&mail=<url-encoded account>". Names not listed
                                            // leave their placeholders unchanged.
                                            foreach (var item in dynParams)
                                            {
                                                var itemName = (item as JsonString).Value;
                                                if (!itemName.IsEmpty())
                                                    switch (itemName)
                                                    {
                                                        case "id":

                                                            url = url.Replace("id={?}", string.Format("id={0}", airSocket.User.AccountId));
                                                            break;
                                                        case "nickname":
                                                            url = url.Replace("nickname={?}", string.Format("nickname={0}", WebHelper.Share.UrlEncode(airSocket.User.NickName)));
                                                            break;
                                                        case "mail":
                                                            url = url.Replace("mail={?}", string.Format("mail={0}", WebHelper.Share.UrlEncode(airSocket.User.Account)));
                                                            break;
                                                        case "token":
                                                            //token=md5(token_salt + md5(id + mail))
                                                            var token = (AirConfig.Share.Ann_Token_Salt + (airSocket.User.AccountId + airSocket.User.Account).ToMD5()).ToMD5();
                                                            url = url.Replace("token={?}", string.Format("token={0}", token));
                                                            break;
                                                    }
                                            }
                                        }
                                        // Assigned even when the url was empty or nothing matched.
                                        // In those cases the value is unchanged.
                                        notify.LinkUrl = url;
                                    }
                                    break;
                            }
                        }
                    }


                    if (dict.ContainsKey("app_ver_beta"))
                    {
                        notify.AlertOnlyBete = dict.GetBool("app_ver_beta");
                    }
                }
                else if (alertType.Compare("alert"))
                {
                    // In the "alert" form, flags arrive as strings. Only "0" counts as false, so
                    // is_auto_close "0" means IgnoreAutoClose true.
                    if (dict.ContainsKey("is_auto_close"))
                    {
                        String isAutoClose = dict.GetString("is_auto_close");
                        notify.IgnoreAutoClose = isAutoClose == "0";
                    }

                    if (dict.ContainsKey("is_save"))
                    {
                        String isSave = dict.GetString("is_save");
                        // As in the "ann" branch, only "0" can turn storage off here.
                        notify.NeedInsertToDb &= isSave != "0";
                    }

                    if (dict.ContainsKey("akey"))
                    {
                        notify.ActionKey = dict.GetString("akey");
                    }

                    if (dict.ContainsKey("language"))
                    {
                        // A comma list is turned into JSON array text. For example, "en,fr"
                        // becomes en","fr and then ["en","fr"]. The values "all" and "" are kept
                        // as they are.
                        var language = dict.GetString("language");


                        if (language.IndexOf(",") != -1)
                        {
                            language = language.Replace(",", "\",\"");

                        }
                        if (!language.IsEmpty() && !language.Compare("all"))
                            language = "[\"" + language + "\"]";
                        notify.AlertLanguage = language;
                    }

                    if (dict.ContainsKey("channel"))
                    {
                        // Same conversion as language. For example, "a,b" becomes ["a","b"], while
                        // "all" and "" stay unchanged.
                        var channel = dict.GetString("channel");
                        if (channel.IndexOf(",") != -1)
                        {
                            channel = channel.Replace(",", "\",\"");
                        }
                        if (!channel.IsEmpty() && !channel.Compare("all"))
                            channel = "[\"" + channel + "\"]";

                        notify.AlertChannel = channel;
                    }

                    if (dict.ContainsKey("app_ver_start"))
                    {
                        // Dots are removed before parsing, so "2.1.0" gives 210. A string like
                        // "2.x" fails TryParse, and the bound is set to 0. An empty string leaves
                        // the bound unchanged.
                        string verStart = dict.GetString("app_ver_start").Replace(".", "");
                        if (!verStart.IsEmpty() && !Int32.TryParse(verStart, out notify.AlertAppVerStart))
                            notify.AlertAppVerStart = 0;
                    }

                    if (dict.ContainsKey("app_ver_end"))
                    {
                        var verEnd = dict.GetString("app_ver_end").Replace(".", "");
                        if (!verEnd.IsEmpty() && !Int32.TryParse(verEnd, out notify.AlertAppVerEnd))
                            notify.AlertAppVerEnd = 0;
                    }

                    if (dict.ContainsKey("device_type"))
                    {
                        // Commas are added at both ends so the ",3," check matches a whole entry.
                        // For example, "1,3" passes, while "13" and "31" do not. When it matches,
                        // the value becomes ["mac"]. Otherwise the padded string, such as ",1,2,",
                        // is stored as is.
                        var deviceType = "," + dict.GetString("device_type") + ",";

                        if (deviceType.ContainsEx(",3,", false))
                            notify.AlertDeviceType = "[\"mac\"]";
                        else
                        {
                            notify.AlertDeviceType = deviceType;
                        }
                    }

                    if (dict.ContainsKey("open_type"))
                    {
                        notify.AlertOpenType = dict.GetInt("open_type");
                    }

                    // Only the presence of a "collect" key matters. Its value is never read.
                    notify.IsCollect = notify.IsCollect || dict.ContainsKey("collect");

                    // For open_type 2, the account id and notice id are encrypted into a "q"
                    // parameter. The separator is "?" when the link has no query yet and "&" when
                    // it does. For example, "p" becomes "p?q=..." and "p?a=1" becomes
                    // "p?a=1&q=...".
                    if (notify.AlertOpenType == 2)
                    {

                        string url = notify.LinkUrl;
                        var path = new Newtonsoft.Json.Linq.JObject();
                        path.Add("account_id", AirSocket.Shares.User.AccountId);
                        path.Add("notice_id", notify.MsgID);
                        String encrypt = AirHelper.GetEncryptString(path.ToString(Newtonsoft.Json.Formatting.None));
                        var sign = "{0}?q={1}";
                        if (url.Contains("?"))
                        {
                            sign = "{0}&q={1}";
                        }
                        notify.LinkUrl = string.Format(sign, url, encrypt);
                    }
                }

                // appinfo arrives as a JSON string that is parsed a second time by ConvertAppInfo.
                if (dict.ContainsKey("appinfo"))
                {
                    notify.ConvertAppInfo((dict["appinfo"] as JsonString).Value);
                }

                // Guarantees an AppInfo before icon_md5 is written. Because of this, a successful
                // Convert never returns a notification with null AppInfo.
                if (notify.AppInfo == null)
                {
                    notify.AppInfo = new AppInfo();
                }

                if (dict.ContainsKey("icon_md5"))
                {
                    notify.AppInfo.IconMd5 = dict.GetString("icon_md5");
                }
                // Overrides any summary read earlier.
                if (dict.ContainsKey("content"))
                {
                    notify.Content = (dict["content"] as JsonString).Value;
                }

                if (dict.ContainsKey("progress"))
                {
                    notify.Progress = (dict["progress"] as JsonString).Value;
                }

                if (dict.ContainsKey("time"))
                {
                    // "time" is Unix milliseconds, truncated to long and converted to local time.
                    notify.Date = DateTimeHelper.ToLocaltimeFromMilliseconds((long)(dict["time"] as JsonNumber).Value);
                }

                if (dict.ContainsKey("icon"))
                {
                    // The icon is a Base64 string decoded into an image.
                    notify.Icon = ImageHelper.Base64ConvertToNSImage((dict["icon"] as JsonString).Value);
                }

                if (dict.ContainsKey("actionTitles"))
                {
                    var value = dict["actionTitles"];
                    // Only string entries of an array become quick-reply actions. Each action uses
                    // the title as both its id and its label, and entries of any other type are
                    // ignored.
                    if (value.JsonTypeCode == JsonTypeCode.Array)
                    {
                        foreach (var item in (value as JsonArray))
                        {
                            if (item.JsonTypeCode == JsonTypeCode.String)
                            {
                                var jItem = item as JsonString;
                                notify.Actions.Add(new ActionObject(jItem.Value, jItem.Value, true));
                            }
                        }
                    }
                }

                // Identifier repeats the freshly created PID, so each parsed notification gets its
                // own identifier.
                notify.Identifier = notify.PID;

                // A notification with neither title nor content is dropped, and the caller
                // receives null.
                if (string.IsNullOrEmpty(notify.Title) && string.IsNullOrEmpty(notify.Content))
                    notify = null;
            }
            catch (Exception e)
            {
                // On an exception the error is logged and the partly filled notification is
                // returned, unless the failure came before it was created.
                Log.Warning(e, "AirNotify.Convert");
            }

            return notify;
        }
        /// <summary>
        /// Returns value as an AirNotify when its runtime type is AirNotify or derives from it.
        /// Anything else, including null, gives null.
        /// </summary>
        public static AirNotify TryParse(object value)
        {
            AirNotify notify = null;

            if (value != null && value.GetType().IsEqualOrSubclassOf<AirNotify>())
            {
                notify = value as AirNotify;
            }

            return notify;
        }
        #endregion
    }


    /// <summary>
    /// Details of the source app. ConvertAppInfo fills it from JSON, and Convert makes sure every
    /// parsed notification has one.
    /// </summary>
    public class AppInfo
    {
        public String Name { get; set; }
        public DateTime Date { get; set; }
        public String Size { get; set; }
        public String Ver { get; set; }
        public String IconMd5 { get; set; }
        public AppInfo()
        {
            Name = "";
            // Defaults avoid null strings. The date stands in for "no date" when "date" is absent.
            Date = DateTime.Parse("1900/01/01");
            Size = "0";
            Ver = "";
            IconMd5 = "";
        }

        /// <summary>
        /// Serializes to indented JSON using the same keys that ConvertAppInfo reads, with the date
        /// written as Unix milliseconds.
        /// </summary>
        public override string ToString()
        {
            var json = new Newtonsoft.Json.Linq.JObject();

            json.Add("name", Newtonsoft.Json.Linq.JToken.FromObject(Name));
            json.Add("date", Newtonsoft.Json.Linq.JToken.FromObject(DateTimeHelper.ToUnixMilliseconds(Date)));
            json.Add("size", Newtonsoft.Json.Linq.JToken.FromObject(Size));
            json.Add("ver", Newtonsoft.Json.Linq.JToken.FromObject(Ver));
            json.Add("iconmd5", Newtonsoft.Json.Linq.JToken.FromObject(IconMd5));

            return json.ToString(Newtonsoft.Json.Formatting.Indented);
        }
    }
}
