/*
 * Holds one signed-in account's profile, tokens, quotas, device list and store and advert
 * settings, all filled from server JSON. Convert builds a user from a sign-in dictionary. The
 * constructor runs UpdateUserInfo, which copies the profile fields, raises OnUserInfoRefresh and
 * notifies AirSocket. Convert then reads the token and device keys, toggles the AfterGetDevices
 * state and queues the avatar download on a background thread. GetStoreConfig and
 * GetAdvertisingConfig fetch their lists on the refresh thread and download icons into the cache
 * folder. GetDataFlow fetches usage figures under a per-instance lock, and ConvertDataFlow applies
 * them and raises OnDataFlowRefresh.
 */
using System;
using System.Collections.Generic;

using System.Drawing;
using System.IO;

using AppKit;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Foundation;

using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using SeldeVia;

namespace GarroVik
{
    /// <summary>
    /// Most fields are public and written directly by the JSON parsers below, so a field keeps its
    /// default until a reply carries its key.
    /// </summary>
    public class AirUser
    { 
        #region Field
        /// <summary>
        /// Path of the cached avatar, written by LoadUserImage; it is empty when there was no URL
        /// or no valid image came down after three tries.
        /// </summary>
        public string PersonImageFile = string.Empty;

        /// <summary>
        /// Copied from the "session_token" key in UpdateUserInfo.
        /// </summary>
        public string SessionToken = string.Empty;

        /// <summary>
        /// Detail: Gets or sets UID, UID is used when a user makes request.
        /// </summary>
        public string AccountId = string.Empty;

        /// <summary>
        /// The account id under the name the older callers use.
        /// </summary>
        public string ID { get { return AccountId; } }

        /// <summary>
        /// Detail: Gets or sets username of this user.
        /// </summary>
        public string Name = string.Empty;

        /// <summary>
        /// Detail: Gets or sets nickname of this user.
        /// </summary>
        public string NickName = string.Empty;

        /// <summary>
        /// Copied from the "company_name" key.
        /// </summary>
        public string CompanyName = string.Empty;

        /// <summary>
        /// Detail: Gets or sets email address of this user.
        /// </summary>
        public string Account = string.Empty;

        /// <summary>
        /// 总流量
        /// </summary>
        public long TotalDataFlow = 0;

        /// <summary>
        /// 已使用流量
        /// </summary>
        public long UsedDataFlow = 0;

        /// <summary>
        /// Raw integer from "is_recurring", stored without interpretation.
        /// </summary>
        public int IsRecurring;

        /// <summary>
        /// 邮件验证
        /// </summary>
        public bool MailVerify;

        /// <summary>
        /// Copied from "app_mail_skip_verify".
        /// </summary>
        public bool SkipMailVerfy;

        /// <summary>
        /// Backing value for Country, written from the "ip" object's "country" key.
        /// </summary>
        string country;
        public string Country
        {
            get
            {
                // For these two account types the system locale's country code is returned and the
                // stored value is ignored, although the setter still stores it.
                if (AccountType == AirAccountType.NotAccountLogin || AccountType == AirAccountType.NonRootLogin)
                    return Foundation.NSLocale.CurrentLocale.CountryCode;

                return country;
            }
            set { country = value; }
        }

        /// <summary>
        /// No shown code assigns this.
        /// </summary>
        public string Logo_Url = string.Empty;

        /// <summary>
        /// Copied from the "original_id" key.
        /// </summary>
        public string DeviceID = string.Empty;

        /// <summary>
        /// Detail: Gets or sets UniqueId, UniqueId is used in binding scene.
        /// </summary>
        public string UniqueId = string.Empty;

        /// <summary>
        /// Filled by Convert from "jtoken"; RefreshJToken comes from "refresh_jtoken".
        /// </summary>
        public string JToken = "";

        public string RefreshJToken = "";

        /// <summary>
        /// Set by Convert to the local clock's Unix seconds when the tokens are read.
        /// </summary>
        public long LastJTokenTime;

        /// <summary>
        /// Values the sign-in reply carries; LastSessionTime is the sign-in time in Unix seconds.
        /// </summary>
        public string DToken = string.Empty;

        public long Expire;

        public string AccountEmail = string.Empty;

        public bool HasPwd;

        public int AccountProject;

        public string DirectoryID = string.Empty;

        public long LastSessionTime;

        /// <summary>
        /// The account's public key that packets sent straight to a device are encrypted with.
        /// </summary>
        public string PublicKey = string.Empty;

        /// <summary>
        /// Stays -1 until a reply carries "max_user_device_nums"; both Convert and UpdateUserInfo
        /// set it.
        /// </summary>
        public int MaxUserDeviceCount = -1;

        /// <summary>
        /// Null until a reply carries "app_mnumnv".
        /// </summary>
        public JsonArray NeedLimitDeviceType;

        /// <summary>
        /// Default of 1, replaced by "multi_scr_server_count".
        /// </summary>
        public int MaxUseAirMirrorCount = 1;

        /// <summary>
        /// Token lifetime in seconds: 2 * 3600 = 7200 by default, overwritten by "jtoken_expired".
        /// The refresh token's default below is 7 * 24 * 3600 = 604800 seconds, overwritten by
        /// "refresh_jtoken_expired".
        /// </summary>
        public long JTokenExpired = 2 * 3600;

        public long RefreshJTokenExpired = 7 * 24 * 3600;

        /// <summary>
        /// Copied from "lastdatetime" by Convert; AutoToken below comes from "token".
        /// </summary>
        public string AppLastModify = string.Empty;

        public string AutoToken = string.Empty;

        /// <summary>
        /// Free until "app_pay_type" arrives. That integer is cast straight to the enum, so a
        /// number with no named member is still stored.
        /// </summary>
        public AirAccountType AccountType = AirAccountType.Free;

        /// <summary>
        /// Filled from the "accountType" key, while AccountType itself comes from "app_pay_type".
        /// </summary>
        public int Vip = 0;

        /// <summary>
        /// 是否需要验证手机
        /// </summary>
        private bool s_NeedPhoneVerify = false;
        /// <summary>
        /// 是否需要验证手机
        /// </summary>
        public bool NeedPhoneVerify
        {
            get { return s_NeedPhoneVerify; }
            set { s_NeedPhoneVerify = value; }
        }

        public bool IsFree { get { return AccountType == AirAccountType.Free; } }

        /// <summary>
        /// Convert flips the AfterGetDevices flag with XOR and compares the result with All.
        /// </summary>
        public AirUserStateEnum UserState = AirUserStateEnum.None;

        /// <summary>
        /// Decimal byte limits: 20,000,000, 200,000,000 and 1,000,000,000. They are replaced by the
        /// "standard_data_size" values after ToLinuxByte.
        /// </summary>
        public long FreeMaxFileSize = 20 * 1000 * 1000;

        public long UnlockMaxFileSize = 200 * 1000 * 1000;

        public long PremiumMaxFileSize = 1000 * 1000 * 1000;

        public long PremiumMaxFMFileSize = 200 * 1000 * 1000;

        public long UnlockDataFlow = 1000 * 1000 * 1000;

        /// <summary>
        /// Sent as 1 or 0 in the store-config request URL.
        /// </summary>
        public bool IsUnlock = false;

        /// <summary>
        /// True only when "allowSendFolder" is exactly the string "true".
        /// </summary>
        public bool AllowSendFolder = false;

        /// <summary>
        /// Lazily created. After Dispose sets it to null, the next get returns a new empty list.
        /// </summary>
        private List<AirStoreConfig> m_StoreConfigs;
        public List<AirStoreConfig> StoreConfigs
        {
            get
            {
                if (m_StoreConfigs == null)
                    m_StoreConfigs = new List<AirStoreConfig>();

                return m_StoreConfigs;
            }
            set { m_StoreConfigs = value; }
        }

        /// <summary>
        /// 默认配置
        /// </summary>
        private List<AirStoreConfig> m_AdvertisingConfigs;

        /// <summary>
        /// 默认配置
        /// </summary>
        public List<AirStoreConfig> AdvertisingConfigs
        {
            get
            {
                if (m_AdvertisingConfigs == null)
                    m_AdvertisingConfigs = new List<AirStoreConfig>();

                return m_AdvertisingConfigs;
            }
            set { m_AdvertisingConfigs = value; }
        }

        /// <summary>
        /// Zero until "lan_timeout" arrives; WanConnTimeout below does the same with "wan_timeout".
        /// </summary>
        private int m_LanConnTimeOut = 0;

        public int LanConnTimeOut
        {
            get { return m_LanConnTimeOut; }
            set { m_LanConnTimeOut = value; }
        }

        private int m_WanConnTimeout = 0;

        public int WanConnTimeout
        {
            get { return m_WanConnTimeout; }
            set { m_WanConnTimeout = value; }
        }
        /// <summary>
        /// Lazily created like the config lists, and replaced wholesale by Convert when the reply
        /// has "devices".
        /// </summary>
        private List<AirDevice> m_Devices;
        public List<AirDevice> Devices
        {
            get
            {
                if (m_Devices == null)
                    m_Devices = new List<AirDevice>();

                return m_Devices;
            }
            set { m_Devices = value; }
        }

        /// <summary>
        /// Copies only AccountId and a new list holding the same AirDevice objects; every other
        /// field keeps its constructor default. An exception is logged, and the partly filled copy
        /// is still returned.
        /// </summary>
        public AirUser Clone()
        {
            AirUser user = new AirUser();
            try
            {
                user.AccountId = this.AccountId;
                user.Devices = new List<AirDevice>(Devices);
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "AirDevice");
            }
            return user;
        }

        /// <summary>
        /// A static NSObject used only to reach InvokeOnMainThread from the avatar thread.
        /// </summary>
        private static NSObject MainThreadCallObject = new NSObject();

        private int m_lastAndroidVersion = 0;

        /// <summary>
        /// Serialises GetDataFlow calls on the same instance.
        /// </summary>
        private object m_SyncRoot = new object();

        public int LastAndroidVersion
        {
            get { return m_lastAndroidVersion; }
            set { m_lastAndroidVersion = value; }
        }

        public event Action OnDataFlowRefresh;

        public event Action OnUserInfoRefresh;
        #endregion

        //The default constructor.
        public AirUser ()
        {
            // Fills the lists up front, so UpdateUserInfo and Convert can write into them straight
            // away.
            Devices = new List<AirDevice>();
            StoreConfigs = new List<AirStoreConfig>();
            AdvertisingConfigs = new List<AirStoreConfig>();
        }

        /// <summary>
        /// UpdateUserInfo reads dict without a null check; Convert tests dict for null before
        /// calling this constructor.
        /// </summary>
        public AirUser(JsonObject dict) : this()
        {
            UpdateUserInfo(dict);
        }

        #region Public Methods

        public AirDevice GetDevice(string devId)
        {
            // Matches by calling each device's Equals with the id string, while IsAndroidDevice
            // compares DeviceID through LocalizationExtensions.Compare. List.Find returns null
            // when no device matches.
            return Devices.Find(a => a.Equals(devId));
        }

        public bool ExistsDevice(string devId)
        {
            return Devices.Exists(a => a.Equals(devId));
        }

        public bool IsAndroidDevice(string devId)
        {
            var result = false;
            // Returns false for an empty list or an unknown id, and true only when the matching
            // device's type is Android.
            if (Devices != null && Devices.Count > 0)
            {
                var device = Devices.Find(aa => LocalizationExtensions.Compare(aa.DeviceID, devId));
                if (device != null)
                {
                    result = device.DeviceType == AirDeviceType.Android;
                }
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Returns null for a null dict. If an exception follows construction, the partly filled
        /// user is returned after the warning is logged. The "URL" and "timestamp" keys change
        /// shared settings rather than this user.
        /// </summary>
        public static AirUser Convert(JsonObject dict)
        {
            AirUser user = null;
            try
            {
                if (dict != null)
                {
                    // The constructor has already run UpdateUserInfo, so the profile fields are
                    // set before the token and device keys below are read.
                    user = new AirUser(dict) { AutoToken = dict.GetString("token", false) };
                    //与其他平台兼容
                    if (dict.ContainsKey("lastdatetime"))
                    {
                        user.AppLastModify = dict.GetString("lastdatetime", false);
                    }
                    if (dict.ContainsKey("phonecode"))
                    {
                        user.UniqueId = dict.GetString("phonecode", false);
                    }
                    if (dict.ContainsKey("devices"))
                    {
                        // The device list is rebuilt for this account id and replaces whatever the
                        // constructor created.
                        user.Devices = AirDevice.Convert(user.AccountId, null, dict["devices"] as JsonArray);
                    }
                    //更换域名
                    if (dict.ContainsKey("URL"))
                    {
                        // Changes the shared base URL that later requests use, for every user
                        // object.
                        AirSetting.UrlPostBase = dict.GetString("URL", false);
                    }
                    //解决PC与手机时间不一致导致JTon过期问题
                    if (dict.ContainsKey("timestamp"))
                    {
                        AirConfig.Shares.ServerTimeStamp = dict.GetLong("timestamp");
                    }
                    if (dict.ContainsKey("jtoken"))
                    {
                        user.JToken = dict.GetString("jtoken", false);
                    }
                    if (dict.ContainsKey("jtoken_expired"))
                    {
                        user.JTokenExpired = dict.GetLong("jtoken_expired");
                    }
                    if (dict.ContainsKey("refresh_jtoken"))
                    {
                        user.RefreshJToken = dict.GetString("refresh_jtoken", false);
                    }
                    if (dict.ContainsKey("refresh_jtoken_expired"))
                    {
                        user.RefreshJTokenExpired = dict.GetLong("refresh_jtoken_expired");
                    }
                    if (dict.ContainsKey("max_user_device_nums"))
                    {
                        user.MaxUserDeviceCount = dict.GetInt("max_user_device_nums");
                    }
                    // The local time at which the tokens were received, in Unix seconds.
                    user.LastJTokenTime = DateTimeHelper.CurrentUnixSeconds;

                    // The user was just created, so the state starts at None and the XOR leaves
                    // only AfterGetDevices set. The All branch runs only when that one flag equals
                    // All.
                    user.UserState = user.UserState ^ AirUserStateEnum.AfterGetDevices;

                    if (user.UserState == AirUserStateEnum.All)
                    {
                        AirSocket.Shares.GetCloudDownload();
                        AirSocket.Shares.GetOffLineMsg();
                    }

                    // The avatar is fetched on a thread of its own, so Convert returns before the
                    // image is ready.
                    ThreadManager.Shares.Add("airuser.getavatar", () =>
                    {
                        // The lambda captures dict and user. It runs after Convert has returned,
                        // and then sets PersonImageFile and raises OnUserInfoRefresh.
                        user.LoadUserImage(dict.GetObject("userAvatar"));
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirUser Convert");
            }
            return user;
        }

        #region Image
        //Use dictAvatar to get this user's image.
        //If not available , will download a temp image first .

        public void RefreshUserImage(JsonObject dictAvatar)
        {
            // Queues the same named task as Convert, so the avatar is reloaded off the calling
            // thread.
            ThreadManager.Shares.Add("airuser.getavatar", () =>
            {
                LoadUserImage(dictAvatar);
            });
        }

        /// <summary>
        /// A null dictAvatar does nothing, and no event is raised. The URL comes from
        /// "downloadUrl", or else "small_url_path".
        /// </summary>
        private void LoadUserImage(JsonObject dictAvatar)
        {
            if (dictAvatar != null)
            {
                var strImageFile = "";
                var strImageDldUrl = "";
                var strImageMd5 = "";

                if (dictAvatar.ContainsKey("downloadUrl"))
                {
                    strImageDldUrl = dictAvatar.GetString("downloadUrl", false);
                }
                else if (dictAvatar.ContainsKey("small_url_path"))
                {
                    strImageDldUrl = dictAvatar.GetString("small_url_path", false);
                }
                if (dictAvatar.ContainsKey("small_url_path_md5"))
                {
                    strImageMd5 = dictAvatar.GetString("small_url_path_md5", false);
                }
                else
                {
                    // With no md5 the name prefix is the current time to the second. Each such
                    // call then gets a new cache name and misses any earlier file.
                    strImageMd5 = DateTime.Now.ToString("yyyyMMddHHmmss");
                }

                var retry = 0;

                strImageFile = "";

                if (LocalizationExtensions.IsNotEmpty(strImageDldUrl))
                {
                    // Example: cache folder "C/", md5 "ab12" and URL ".../img/face.jpg" give
                    // "C/ab12_face.jpg".
                    var strTempFile = Folder.PersonImageCacheFolder + strImageMd5 + "_" + Path.GetFileName(strImageDldUrl);
                    Action action = () =>
                    {
                        if (NSImage_Extension.IsValidImageFile(strTempFile))
                        {
                            strImageFile = strTempFile;
                        }
                    };

                    if (File.Exists(strTempFile))
                    {
                        // InvokeOnMainThread waits for the action, so strImageFile is already set
                        // when the emptiness test below reads it. An existing cached file that
                        // passes the image check skips the download.
                        MainThreadCallObject.InvokeOnMainThread(action);
                    }
                    if (LocalizationExtensions.IsEmpty(strImageFile))
                    {
                        do
                        {
                            // A fresh random "v" query is added on each try, so each request URL
                            // is distinct. Each download overwrites the same temp file.
                            var url = strImageDldUrl + "?v=" + Guid.NewGuid().ToString("N");

                            WebHelper.Share.DownloadFileForSync(url, strTempFile);

                            if (File.Exists(strTempFile))
                            {
                                MainThreadCallObject.InvokeOnMainThread(action ?? (action = ()=> {
                                if (NSImage_Extension.IsValidImageFile(strTempFile))
                                {
                                    strImageFile = strTempFile;
                                }
                            }));
                            }

                            if (LocalizationExtensions.IsNotEmpty(strImageFile))
                            {
                                break;
                            }

                            // At most three downloads. The loop stops early once the file passes
                            // the image validity check.
                            retry++;
                        } while (retry < 3);
                    }
                }

                // Set even when empty, and the event is raised either way, so listeners see both
                // success and failure.
                this.PersonImageFile = strImageFile;

                OnRefreshUserInfo();
            }
        }
        #endregion

        public void Dispose()
        {
            try
            {
                // Devices are disposed from a snapshot array, then the list is cleared and
                // dropped. Lists that are already empty are left in place.
                if (Devices != null && Devices.Count > 0)
                {
                    AirDevice[] devices = Devices.ToArray();
                    foreach (AirDevice device in devices)
                    {
                        device.Dispose();
                    }
                    Devices.Clear();
                    Devices = null;
                }
                if (StoreConfigs != null && StoreConfigs.Count > 0)
                {
                    StoreConfigs.Clear();
                    StoreConfigs = null;
                }
                if (AdvertisingConfigs != null && AdvertisingConfigs.Count > 0)
                {
                    AdvertisingConfigs.Clear();
                    AdvertisingConfigs = null;
                }
            }
            catch (Exception ex)
            {
                // A failure part way through is logged, and the remaining lists are left
                // untouched.
                Log.Warning(ex, "AirUser Release");
            }
        }

        public void UpdateUserInfo(JsonObject dict)
        {
            var a = "";
            // The reply is ignored when "account_id" is missing or empty. It is also ignored when
            // it differs, case-insensitively, from a non-empty AccountId already held. Example:
            // AccountId "A1" accepts "a1" but not "B2".
            if (dict.ContainsKey("account_id"))
            {
                a = dict.GetString("account_id", false);
            }
            if (LocalizationExtensions.IsEmpty(a))
            {
                return;
            }
            else if (LocalizationExtensions.IsNotEmpty(AccountId) && string.Compare(AccountId, a, true) != 0)
            {
                return;
            }

            AccountId = a;

            if (dict.ContainsKey("ip"))
            {
                Country = (dict["ip"] as JsonObject).GetString("country", false);
            }
            if (dict.ContainsKey("email"))
            {
                // The email is stored trimmed. It also seeds NickName below when no nick name was
                // supplied.
                Account = dict.GetString("email", false).Trim();
            }
            if (dict.ContainsKey("user_name"))
            {
                Name = dict.GetString("user_name", false);
            }
            if (dict.ContainsKey("nick_name"))
            {
                NickName = dict.GetString("nick_name", false);
            }
            if (dict.ContainsKey("company_name"))
            {
                CompanyName = dict.GetString("company_name", false);
            }
            if (LocalizationExtensions.IsEmpty(NickName) && !LocalizationExtensions.IsEmpty(Account))
            {
                NickName = AirHelper.GetNickName(Account);
            }
            // Read without a ContainsKey check, so a reply without "upper_limit" still overwrites
            // TotalDataFlow with whatever GetLong gives for a missing key.
            TotalDataFlow = dict.GetLong("upper_limit");
            if (dict.ContainsKey("multi_scr_server_count"))
            {
                MaxUseAirMirrorCount = dict.GetInt("multi_scr_server_count");
            }
            if (dict.ContainsKey("mail_verify"))
            {
               // True only for the integer 1; any other value gives false.
               MailVerify = dict.GetInt("mail_verify") == 1;
            }
            if (dict.ContainsKey("app_mail_skip_verify"))
            {
                SkipMailVerfy = dict.GetBool("app_mail_skip_verify");
            }
            if (dict.ContainsKey("is_recurring"))
            {
                IsRecurring = dict.GetInt("is_recurring");
            } 
            if (dict.ContainsKey("allowSendFolder"))
            {
                AllowSendFolder = dict.GetString("allowSendFolder", false) == "true";
            }
            if (dict.ContainsKey("original_id"))
            {
                DeviceID = dict.GetString("original_id", false);
            }
            if (dict.ContainsKey("session_token"))
            {
                SessionToken = dict.GetString("session_token", false);
            }
            //garrovik platform free user  file size and fm flow changed begin
            if (dict.ContainsKey("standard_data_size"))
            {
                // Each of the four sizes is replaced only when its own key is present; absent keys
                // keep the earlier values.
                var size_dict = dict.GetObject("standard_data_size");
                if (size_dict != null)
                {
                    //1. unlock 资费卡方案
                    if (size_dict.ContainsKey("unlock"))
                    {
                        UnlockMaxFileSize = size_dict.GetLong("unlock").ToLinuxByte();
                    }
                    //2. Premium 订阅方案
                    if (size_dict.ContainsKey("premium"))
                    {
                        PremiumMaxFileSize = size_dict.GetLong("premium").ToLinuxByte();
                    }
                    //3. Free 免费用户
                    if (size_dict.ContainsKey("free"))
                    {
                        FreeMaxFileSize = size_dict.GetLong("free").ToLinuxByte();
                    }
                    //4. unlock package
                    if (size_dict.ContainsKey("unlock_data_size"))
                    {
                        UnlockDataFlow = size_dict.GetLong("unlock_data_size").ToLinuxByte();
                    }
                }
            }
            //garrovik platform free user  file size and fm flow changed end 
            if (dict.ContainsKey("max_user_device_nums"))
            {
                MaxUserDeviceCount = dict.GetInt("max_user_device_nums");
            }
            if (dict.ContainsKey("app_mnumnv"))
            {
                NeedLimitDeviceType = dict.GetArray("app_mnumnv");
            }
            if (dict.ContainsKey("app_pay_type"))
            {
                AccountType = (AirAccountType)dict.GetInt("app_pay_type");
            }
            if (dict.ContainsKey("app_mail_veri_pop"))
            {
                NeedPhoneVerify = dict.GetBool("app_mail_veri_pop");
            }
            if (dict.ContainsKey("accountType"))
            {
                Vip = dict.GetInt("accountType");
            }
            //连接超时时间调度
            if (dict.ContainsKey("lan_timeout"))
            {
                LanConnTimeOut = dict.GetInt("lan_timeout");
            }
            if (dict.ContainsKey("wan_timeout"))
            {
                WanConnTimeout = dict.GetInt("wan_timeout");
            }
            if (dict.ContainsKey("android_latest_ver_code"))
            {
                LastAndroidVersion = dict.GetInt("android_latest_ver_code");
            }
            // Logs the app version, the Android version code just read and the macOS version on
            // every accepted update.
            Log.Information("Yes, just mark, app vesion:{0}, android latest version:{1}, macos:{2}"
                , SeldeVia.Common.GetSoftVersion(), LastAndroidVersion, SeldeVia.Common.GetMacOSVersion());

            // Local listeners are notified first, then AirSocket's callback gets UserInfoRefresh.
            // Both run for every dictionary that passes the account-id check.
            OnRefreshUserInfo();

            AirSocket.Shares.OnCallBack(AirMsgType.UserInfoRefresh);
        }

        /// <summary>
        /// 刷新用户资料
        /// </summary>
        public void OnRefreshUserInfo()
        {
            this.OnUserInfoRefresh?.Invoke();
        }

        public void GetAdvertisingConfig(Action action)
        {
            // The request runs on the refresh thread, and action is called afterwards whether the
            // request succeeded or not. vip is 1 only for Premium accounts.
            ThreadManager.Shares.Add(AirConst.Refresh_Thread, () =>
            {
                var vip = AccountType == AirAccountType.Premium ? 1 : 0;
                var language = AirConfig.Shares.CLanguageName;
                var url = string.Format(AirSetting.UrlGetpublicity, AccountId, Country, AirHelper.Device_Type,
                    language, vip);

                var er = WebHelper.Share.GetString(url);
                var str = er.ToString();
                if (er.NoError)
                {
                    var dictResult = JsonParser.ParseString(str);
                    // The adverts are parsed only when the reply parses and its "stat" equals 1;
                    // otherwise the current list stays.
                    if (dictResult != null && dictResult.GetInt("stat") == 1)
                    {
                        ParseAdvertisingConfig(dictResult);
                    }
                }
                if (action != null)
                {
                    action();
                }
            });
        }

        private void ParseAdvertisingConfig(JsonObject dictResult)
        {
            // A reply without a "result" array leaves the current adverts in place.
            var arr_dict = dictResult.GetArray("result");
            if (arr_dict == null)
                return;

            if (AdvertisingConfigs != null)
                AdvertisingConfigs.Clear();
            else
                AdvertisingConfigs = new List<AirStoreConfig>();
            var i = 0;
            foreach (JsonObject cfg_dict in arr_dict)
            {
                var config = new AirStoreConfig();

                var dict = cfg_dict;
                if (dict.ContainsKey("url"))
                    config.URL = dict["url"].ToString();
                // An entry that has a "pos" key gets its index in the array as Position, not the
                // key's value; other entries keep the default Position.
                if (dict.ContainsKey("pos"))
                    config.Position = i;
                if (dict.ContainsKey("image"))
                {
                    var imageUrl = dict.GetString("image", false);

                    // Example: Position 2 and image "x/banner.jpg" give "AdvConfig_2.jpg". An
                    // image URL with no extension gets ".png".
                    var imageName = String.Format("AdvConfig_{0}{1}", config.Position, LocalizationExtensions.IsEmpty(Path.GetExtension(imageUrl)) ? ".png" : Path.GetExtension(imageUrl));
                    config.DefaultIconUrl = imageUrl;
                    config.DefaultIconLocalPath = Path.Combine(Folder.CacheResourceFolder, imageName);

                    // The download is synchronous, so parsing waits for each image in turn.
                    DownloadImage(new string[] { imageUrl, config.DefaultIconLocalPath });
                }

                AdvertisingConfigs.Add(config);
                i++;
            }

            // Sorts ascending by Position. List.Sort is not stable, so entries with the same
            // Position may change order.
            AdvertisingConfigs.Sort((x, y) => (x.Position < y.Position) ? -1 : ((x.Position == y.Position) ? 0 : 1));
        }

        public void GetStoreConfig(Action action)
        {
            // action runs only after a successful parse. A request error logs and returns, while a
            // failed stat or a missing "result" clears StoreConfigs; neither calls action.
            ThreadManager.Shares.Add(AirConst.Refresh_Thread, () =>
            {
                var unlock = IsUnlock ? 1 : 0;
                var vip = AccountType == AirAccountType.Premium ? 1 : 0;
                var language = AirConfig.Shares.CLanguageName;
                var channel = SeldeVia.Common.GetStoreChannel();
                // Query order: country, language, vip (1 only for Premium), unlock flag and store
                // channel.
                var url = string.Format(AirSetting.UrlGetWebSiteUrl, this.Country, language, vip, unlock, channel);

                var er = WebHelper.Share.GetString(url);
                var str = er.ToString();
                if (!er.NoError)
                {
                    Log.Information("Set store {0}, url {1}", er.ErrorCode.Value, er.Message);
                    return;
                }

                if (JSonHelper.IsStatSuccess(str, "result"))
                {
                    var dictResult = JsonParser.ParseString(str);

                    if (!dictResult.ContainsKey("result"))
                    {
                        StoreConfigs.Clear();
                        Log.Information("json return has no result");
                        return;
                    }

                    ParseStoreConfig(dictResult);
                    if (action != null)
                    {
                        action();
                    }
                }
                else
                {
                    StoreConfigs.Clear();
                    Log.Information("Set storeconfig is not successful");
                }
            });
        }

        /// <summary>
        /// Unlike the advert parser, Position is taken from the "pos" value itself.
        /// </summary>
        private void ParseStoreConfig(JsonObject dictResult)
        {
            var arr_dict = dictResult.GetArray("result");
            if (arr_dict == null)
                return;

            StoreConfigs.Clear();

            foreach (JsonObject cfg_dict in arr_dict)
            {
                var config = new AirStoreConfig();

                var dict = cfg_dict;
                if (dict.ContainsKey("url"))
                {
                    config.URL = dict["url"].ToString();
                }
                if (dict.ContainsKey("open_type"))
                {
                    config.OpenType = dict.GetInt("open_type");
                }
                if (dict.ContainsKey("pos"))
                {
                    config.Position = dict.GetInt("pos");
                }
                if (dict.ContainsKey("icon"))
                {
                    var iconDic = dict.GetObject("icon");
                    if (iconDic.ContainsKey("check"))
                    {
                        var imgUrl = iconDic.GetString("check", false);
                        // The icon names depend only on Position, so two entries with the same pos
                        // write to the same cached file.
                        var iconName = string.Format("CheckIcon_{0}.png", config.Position);

                        config.CheckIconUrl = imgUrl;
                        config.CheckIconLocalPath = Path.Combine(Folder.CacheResourceFolder, iconName);

                        DownloadImage(new string[] { imgUrl, config.CheckIconLocalPath });
                    }
                    if (iconDic.ContainsKey("default"))
                    {
                        var imgUrl = iconDic.GetString("default", false);
                        var iconName = string.Format("DefaultIcon_{0}.png", config.Position);

                        config.DefaultIconUrl = imgUrl;
                        config.DefaultIconLocalPath = Path.Combine(Folder.CacheResourceFolder, iconName);

                        DownloadImage(new string[] { imgUrl, config.DefaultIconLocalPath });
                    }
                }
                if (dict.ContainsKey("url_param"))
                {
                    config.UrlParam = dict.GetString("url_param", false);
                }
                if (dict.ContainsKey("create_date"))
                {
                    config.CreateTime = dict.GetString("create_date", false);
                }

                string pos = AirConfig.Shares.CLanguageName;
                var url = config.URL;
                // The stored URL is used as a format string with the language in {0}; for example,
                // ".../{0}/buy" with "en" becomes ".../en/buy". Braces other than {0} make
                // string.Format throw.
                url = string.Format(url, pos);
                if (!string.IsNullOrEmpty(config.UrlParam))
                {
                    // The parameter is joined with "&" when a query exists and with "?" otherwise.
                    // Example: ".../buy?a=1" and "b=2" give ".../buy?a=1&b=2".
                    if (url.IndexOf("?") >= 0)
                        url = url + "&" + config.UrlParam;
                    else
                        url = url + "?" + config.UrlParam;
                }
                config.URL = url;

                StoreConfigs.Add(config);
            }
            StoreConfigs.Sort((x, y) => (x.Position < y.Position) ? -1 : ((x.Position == y.Position) ? 0 : 1));
        }

        //Download image from server .
        private void DownloadImage(object state)
        {
            // state must be a two-element string downloadArgs: download URL, then local path.
            var downloadArgs = state as string[];
            // The downloaded file is written to the local path, and the call returns only when the
            // download finishes.
            var strDownloadURL = downloadArgs[0];
            var strPath = downloadArgs[1];

            WebHelper.Share.DownloadFileForSync(strDownloadURL, strPath);
        }

        private string GetFileNameFromUrl(string url)
        {
            // URL-decodes, keeps the file name, drops any query after "?" and removes "~".
            // Example: ".../a~b.png?v=1" gives "ab.png".
            var ff = Path.GetFileName(WebHelper.Share.UrlDecode(url)).Split(new char[] { '?' })[0];
            ff = ff.Replace("~", "");
            return ff;
        }

        //Get dataFlow from server.
        public bool GetDataFlow(object sender)
        {
            // The request body is a JSON object holding only the account id. It is encrypted with
            // AirCommon.Get_New_Key, and the reply is decrypted with SeldeVia.Common.Get_New_Key.
            JsonObject dictResult = null;
            lock (m_SyncRoot)
            {
                try
                {
                    string jsonBlock = string.Empty;
                    string strResult = string.Empty;

                    JObject jobject = new JObject();
                    jobject.Add(AirQueryKey.UID, AccountId);
                    jsonBlock = jobject.ToString(Newtonsoft.Json.Formatting.None);

                    jsonBlock = AirHelper.GetEncryptString(jsonBlock, AirCommon.Get_New_Key);

                    string url = AirSetting.UrlGetDataflow;
                    url = string.Format(url, jsonBlock);
                    strResult = WebHelper.Share.GetString(url).ToString();

                    // An empty reply leaves dictResult null, so the method returns false.
                    if (!string.IsNullOrEmpty(strResult))
                    {
                        strResult = AirHelper.GetDecryptString(strResult, SeldeVia.Common.Get_New_Key);
                        var dictNewResult = JsonParser.ParseString(strResult);
                        if (dictNewResult != null && dictNewResult.ContainsKey(AirQueryKey.RESULT))
                        {
                            // "result" must be a JSON number equal to 1. Only then is the "datas"
                            // object used.
                            var result = (dictNewResult[AirQueryKey.RESULT] as JsonNumber).Value;
                            if (((long)result) == 1)
                            {
                                dictResult = (dictNewResult["datas"] as JsonObject);
                            }
                        }
                    }

                    if (dictResult == null)
                    {
                        return false;
                    }
                    else
                    {
                        ConvertDataFlow(dictResult);
                    }
                }
                catch (Exception ex)
                {
                    // A caught exception is logged inside the lock, and control then reaches the
                    // final return true.
                    Log.Warning(ex, "get data flow failed");
                }
            }
            return true;
        }

        /// <summary>
        /// Only the keys that are present overwrite the totals. The event is raised even when
        /// neither key was present, and from GetDataFlow it runs while m_SyncRoot is held.
        /// </summary>
        public void ConvertDataFlow(JsonObject dictResult)
        {
            if (dictResult.ContainsKey("upper_limit"))
            {
                TotalDataFlow = dictResult.GetLong("upper_limit");
            }
            if (dictResult.ContainsKey("used_flow"))
            {
                UsedDataFlow = dictResult.GetLong("used_flow");
            }

            this.OnDataFlowRefresh?.Invoke();
        }
    }
}
