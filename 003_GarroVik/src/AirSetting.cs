/*
 * Collects the program's service addresses behind properties that mostly pass straight through to
 * the shared AirUrl.Instance, and keeps the push and post server addresses that are resolved at
 * runtime. LoadDomains settles the InChina flag from the culture, the UI language, the locale and
 * the time zone. It may then fill ReplaceDomains from a lookup request, and HadLoadedDomains gates
 * that work so it runs at most once per successful load. GetPushUrl, UrlPost, UrlPostNoPrivate and
 * GetSession share the cached _UrlPush_, _UrlPushBack_, _UrlPost_ and _UrlPostBase_ fields and the
 * _isResetUrl_ flag. Each of them calls a load-balancer address only when its cache is empty or
 * ResetPushAndPostUrl has raised the flag. The streaming properties at the end read from AirConfig
 * and write to the configuration ini file.
 */
using SeldeVia;
using Foundation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using StreamQualityEnum = GarroVik.AirStreamClient.StreamQualityEnum;

namespace GarroVik
{
    /// <summary>
    /// Most members are static. The instance members (the prefix properties without static and the
    /// SMS properties) are reached through the shared Default instance, yet their setters still
    /// write into the single AirUrl.Instance.
    /// </summary>
    public class AirSetting
    {
        #region 接口域名

        /// <summary>
        /// Starts false. LoadDomains overwrites it from the culture name while no load has
        /// finished, and sets it true when the language check matches. Because the setter is
        /// public, callers can also force it.
        /// </summary>
        private static bool _InChina_ = false; //访问哪个资源
        public static bool InChina
        {
            get { return _InChina_; }
            set { _InChina_ = value; }
        }

        /// <summary>
        /// Filled by LoadDomains from the "lbs" object of the lookup response. Keys already present
        /// are overwritten, and nothing in this class removes entries, so values from an earlier
        /// load stay unless the same key comes back.
        /// </summary>
        public static Dictionary<string, string> ReplaceDomains = new Dictionary<string, string>();

        /// <summary>
        /// Three states drive LoadDomains. Null means no load yet or the last request failed. False
        /// means a load is running, because it is set before any network call. True means finished.
        /// When there is no network the value stays null, so a later call tries again.
        /// </summary>
        private static bool? _HadLoadDomains_ = null; //已经加载CDN线路
        public static bool? HadLoadedDomains
        {
            get { return _HadLoadDomains_; }
            set { _HadLoadDomains_ = value; }
        }

        /// <summary>
        /// 加载域名
        /// </summary>
        public static void LoadDomains()
        {
            // Recomputed only while no lookup has started or the last one failed, so the result of
            // the China branch is kept afterwards. Only the China branch below can override it
            // later in the same call.
            if (HadLoadedDomains == null)
                InChina = System.Globalization.CultureInfo.CurrentCulture.Name.Contains("CN");

            // Used only for the log line and, together with requestWay, to decide whether the
            // lookup request is sent.
            bool is_zh_Hans = false;

            // BaseUtcOffset ignores daylight saving, and Hours drops the minutes. For example,
            // UTC+5:30 gives 5 and UTC+8 gives 8; 8 alone is enough to make languageIsChina true.
            int timeZoneHour = TimeZoneInfo.Local.BaseUtcOffset.Hours; //当前系统时区

            // Passed unchanged into both the log line and the lookup URL, so the server receives
            // the raw locale identifier.
            string language = NSLocale.CurrentLocale.LocaleIdentifier;

            // Both true (finished) and false (in progress) return here, so only the null state
            // goes on to the network work. InChina has already been recomputed above only in the
            // null case.
            if (HadLoadedDomains != null)
            {
                return;
            }

            // Any one of the four tests is enough. For example, a UI language of "en" with a
            // locale of "en_US" still counts when the base offset is 8 hours.
            bool languageIsChina =
              AirConfig.Shares.CurrentUILanguage.ContainsEx("zh") ||
              language.ContainsEx("zh-Hans") ||
              language.ContainsEx("zh") || timeZoneHour == 8;

            // Without connectivity nothing is changed at all, so HadLoadedDomains stays null and
            // the next call repeats the whole check.
            if (SCNetworkReachability.Shares.NetworkIsConnected)
            {
                // Setting false before any request makes a second call that arrives while this one
                // runs return at the earlier check instead of sending duplicate requests.
                HadLoadedDomains = false;
                // Stays 0 on the China branch. Otherwise it becomes 1 or -1 from the domain check,
                // and the value is sent to the server as the third URL argument.
                int requestWay = 0; //0 是普通方式 ， 1是CN方式访问， -1是国际方式访问
                if (languageIsChina)
                {
                    is_zh_Hans = true;
                    InChina = true;
                }
                else
                {
                    // The check request succeeding gives 1, which skips the lookup below. A failed
                    // check gives -1, which triggers it.
                    requestWay = IsCap3G() ? 1 : -1;
                }

                Log.Information("PreLoad language is {0} , timeZoneHour is {1}, is_zh_cn  is {2},  get json false {3} ",
                    language, timeZoneHour, is_zh_Hans, requestWay);

                // The lookup runs for the China branch (requestWay 0) or after a failed domain
                // check (-1). With requestWay 1, no lookup happens, but the load is still marked
                // finished below.
                if (is_zh_Hans || requestWay == -1)
                {
                    // UrlGarrovikLbs must have placeholders {0} to {3} for language, hour offset,
                    // request way and device type.
                    string url = string.Format(UrlGarrovikLbs, language, timeZoneHour, requestWay, AirHelper.Device_Type);
                    ExecuteResult result = WebHelper.Share.GetString(url, 5, true);
                    // On a transport-level failure the state goes back to null and the method
                    // exits early. The next LoadDomains call therefore recomputes InChina from the
                    // culture and tries the whole sequence again.
                    if (result.NoError == false)
                    {
                        HadLoadedDomains = null;
                        return;
                    }
                    Log.Information("PreLoad result {0}", result.Code);
                    // A response without a transport error but with a non-success code leaves
                    // ReplaceDomains unchanged, yet the load is still marked finished at the end.
                    if (result.Code == ResultCode.Success)
                    {
                        // Every entry of the "lbs" object is stored under its own key, with its
                        // value converted to text by ToString.
                        foreach (var item in (result.JsonObject.GetObject("lbs")))
                        {
                            ReplaceDomains[item.Key] = item.Value.ToString();
                        }
                    }

                }

                // Reached after the lookup succeeds or is skipped, so later calls return early
                // until something sets HadLoadedDomains back to null.
                HadLoadedDomains = true;
            }
        }

        /// <summary>
        /// Sends one request to UrlCheckDomain and reports only whether it completed without error.
        /// The response body is ignored, and the error code is logged either way.
        /// </summary>
        private static bool IsCap3G()
        {
            ExecuteResult result = WebHelper.Share.GetString(UrlCheckDomain, 5, false, "", 1, true);
            Log.Information("check domain result = {0}", result.ErrorCode);
            if (result.NoError == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The static setter writes into the shared AirUrl instance, so every reader of this prefix
        /// sees the new value at once.
        /// </summary>
        public static string UrlLbPrefix
        {
            get
            {
                return AirUrl.Instance.UrlLbPrefix;
            }
            set
            {
                AirUrl.Instance.UrlLbPrefix = value;
            }
        }

        public static string UrlGarroVikPrefix
        {
            get
            {
                return AirUrl.Instance.UrlGarroVikPrefix;
            }
            set
            {
                AirUrl.Instance.UrlGarroVikPrefix = value;
            }
        }

        /// <summary>
        /// This is an instance property, normally used through Default. Because it reads and writes
        /// the single AirUrl instance, a value set through any AirSetting instance is seen by all
        /// of them.
        /// </summary>
        public string UrlStat3Prefix
        {
            get
            {
                return AirUrl.Instance.UrlStat3Prefix;
            }
            set
            {
                AirUrl.Instance.UrlStat3Prefix = value;
            }
        }

        public string UrlId4Prefix
        {
            get
            {
                // Backed by UrlId4P20Prefix, the same field that UrlBasePersonHeadImageDownload
                // returns.
                return AirUrl.Instance.UrlId4P20Prefix;
            }
            set
            {
                AirUrl.Instance.UrlId4P20Prefix = value;
            }
        }

        public string UrlSrv3Prefix
        {
            get
            {
                return AirUrl.Instance.UrlSrv3Prefix;
            }
            set
            {
                AirUrl.Instance.UrlSrv3Prefix = value;
            }
        }

        public string UrlTDPrefix
        {
            get
            {
                return AirUrl.Instance.UrlTDPrefix;
            }
            set
            {
                AirUrl.Instance.UrlTDPrefix = value;
            }
        }

        public string UrlUCPrefix
        {
            get
            {
                return AirUrl.Instance.UrlUCPrefix;
            }
            set
            {
                AirUrl.Instance.UrlUCPrefix = value;
            }
        }

        public string UrlBizPrefix
        {
            get
            {
                return AirUrl.Instance.UrlBizPrefix;
            }
            set
            {
                AirUrl.Instance.UrlBizPrefix = value;

            }
        }

        public string UrlHelpPrefix
        {
            get
            {
                return AirUrl.Instance.UrlHelpPrefix;
            }
            set
            {
                AirUrl.Instance.UrlHelpPrefix = value;
            }
        }

        public string UrlForumsPrefix
        {
            get
            {
                return AirUrl.Instance.UrlForumsPrefix;
            }
            set
            {
                AirUrl.Instance.UrlForumsPrefix = value;
            }
        }

        public string UrlPcPrefix
        {
            get
            {
                return AirUrl.Instance.UrlPcPrefix;
            }
            set
            {
                AirUrl.Instance.UrlPcPrefix = value;
            }
        }

        public string UrlUcFilePrefix
        {
            get
            {
                return AirUrl.Instance.UrlUcFilePrefix;
            }
            set
            {
                AirUrl.Instance.UrlUcFilePrefix = value;
            }
        }

        public string UrlStatPushPrefix
        {
            get
            {
                return AirUrl.Instance.UrlStatPushPrefix;
            }
            set
            {
                AirUrl.Instance.UrlStatPushPrefix = value;
            }
        }

        public string UrlWebGarroVikPrefix
        {
            get
            {
                return AirUrl.Instance.UrlWebGarroVikPrefix;
            }
            set
            {
                AirUrl.Instance.UrlWebGarroVikPrefix = value;
            }
        }

        /// <summary>
        /// Read-only. LoadDomains uses it as a format string with four arguments.
        /// </summary>
        public static string UrlGarrovikLbs
        {
            get
            {
                return AirUrl.Instance.UrlGarrovikLbs;
            }
        }

        /// <summary>
        /// Read-only. IsCap3G requests it and looks only at whether the request succeeded.
        /// </summary>
        public static string UrlCheckDomain
        {
            get
            {
                return AirUrl.Instance.UrlCheckDomain;
            }
        }

        public static string UrlPhoneVerify
        {
            get
            {
                return AirUrl.Instance.UrlPhoneVerify;
            }
        }

        public static string UrlGetSOSUploadAuth
        {
            get
            {
                return AirUrl.Instance.UrlGetSOSUploadAuth;
            }
        }

        public static string UrlHasBindPhone
        {
            get
            {
                return AirUrl.Instance.UrlHasBindPhone;
            }
        }

        public static string UrlSetDeviceName
        {
            get
            {
                return AirUrl.Instance.UrlSetDeviceName;
            }
        }

        //email验证页面
        public static string UrlEmailVerify
        {
            get
            {
                return AirUrl.Instance.UrlEmailVerify;
            }
        }

        public static string UrlSendEmailVerify
        {
            get
            {
                return AirUrl.Instance.UrlSendEmailVerify;
            }
        }

        //Turn服务器
        public static string UrlTurnServer
        {
            get
            {
                return AirUrl.Instance.UrlTurnServer;
            }
        }

        public static string UrlGoogleOAuth
        {
            get
            {
                return AirUrl.Instance.UrlGoogleOAuth;
            }
        }

        public static string UrlStreamingLog
        {
            get
            {
                return AirUrl.Instance.UrlStreamingLog;
            }
        }
        //通话记录
        public static string UrlDialRecord
        {
            get
            {
                return AirUrl.Instance.UrlDialRecord;
            }
        }

        /// <summary>
        /// Only raises the shared flag, and the cached addresses stay in place. The next call to
        /// GetPushUrl, UrlPost, UrlPostNoPrivate or GetSession refetches, and a refetch that yields
        /// nothing usable keeps the old values.
        /// </summary>
        public static void ResetPushAndPostUrl()
        {
            _isResetUrl_ = true;
        }

        public static string UrlQueryUserInfo
        {
            get
            {
                return AirUrl.Instance.UrlQueryUserInfo;
            }
        }

        public static string UrlGetConnectStatus
        {
            get
            {
                return AirUrl.Instance.UrlGetConnectStatus;
            }
        }

        public static string UrlNonRootHelper
        {
            get
            {
                return AirUrl.Instance.UrlNonRootHelper;
            }
        }

        //删除离线文件
        public static string UrlDeleteOfflineFile
        {
            get
            {
                return AirUrl.Instance.UrlDeleteOfflineFile;
            }
        }


        //5,0设备连线指南
        public static string UrlDeviceLinkGuid
        {
            get
            {
                // Backed by the AirUrl member named UrlDeviceLinkFAQ, not by one with this
                // property's own name.
                return AirUrl.Instance.UrlDeviceLinkFAQ;
            }
        }

        //权限授权帮助页面
        public static string UrlAirMirrorPermissionsFAQ
        {
            get
            {
                return AirUrl.Instance.UrlAirMirrorPermissionsFAQ;
            }
        }

        //Android6.0 授权帮助
        public static string UrlDevice6xAuthorizeHelp
        {
            get
            {
                // Backed by UrlDevice6xAuthorizeFAQ in AirUrl; the names differ.
                return AirUrl.Instance.UrlDevice6xAuthorizeFAQ;
            }
        }

        public static string UrlNonRootFAQ
        {
            get
            {
                return AirUrl.Instance.UrlNonRootFAQ;
            }
        }

        //GarroVik 帮助
        public static string UrlGarroVikHelp
        {
            get
            {
                // Backed by UrlGarroVikFAQ in AirUrl; the names differ.
                return AirUrl.Instance.UrlGarroVikFAQ;
            }
        }

        public static string UrlWebUnbind
        {
            get
            {
                return AirUrl.Instance.UrlWebUnbind;
            }
        }

        public static string UrlQuickGuide
        {
            get
            {
                return AirUrl.Instance.UrlQuickGuide;
            }
        }

        public static string UrlApkBeta
        {
            get
            {
                return AirUrl.Instance.UrlApkBeta;
            }
        }

        public static string UrlApkRelease
        {
            get
            {
                return AirUrl.Instance.UrlApkRelease;
            }
        }

        public static string UrlGooglePlayBeta
        {
            get
            {
                return AirUrl.Instance.UrlGooglePlayBeta;
            }
        }

        public static string UrlGooglePlayRelease
        {
            get
            {
                return AirUrl.Instance.UrlGooglePlayRelease;
            }
        }

        public static string UrlPCBeta
        {
            get
            {
                return AirUrl.Instance.UrlPCBeta;
            }
        }

        public static string UrlSaveTeamMsg
        {
            get
            {
                return AirUrl.Instance.UrlSaveTeamMsg;
            }
        }

        public static string UrlGetAvatar
        {
            get
            {
                return AirUrl.Instance.UrlGetAvatar;
            }
        }

        public static string UrlChangeNickname
        {
            get
            {
                return AirUrl.Instance.UrlChangeNickname;
            }
        }

        public static string UrlS3PartAuth
        {
            get
            {
                return AirUrl.Instance.UrlS3PartAuth;
            }
        }

        public static string UrlS3PartComplete
        {
            get
            {

                return AirUrl.Instance.UrlS3PartComplete;
            }
        }

        public static string UrlS3PartUpload
        {
            get
            {
                return AirUrl.Instance.UrlS3PartUpload;
            }
        }

        public static string UrlSystemNotifyResp
        {
            get
            {
                return AirUrl.Instance.UrlSystemNotifyResp;
            }
        }

        public static string UrlSystemNotify
        {
            get
            {
                return AirUrl.Instance.UrlSystemNotify;
            }
        }

        public static string UrlSendByEmail
        {
            get
            {
                return AirUrl.Instance.UrlSendByEmail;
            }
        }

        /// <summary>
        /// 相对地址的头像从个人头像所在的服务下载
        /// </summary>
        public static string UrlBasePersonHeadImageDownload
        {
            get
            {
                // Returns the same prefix as the UrlId4Prefix instance property, so relative
                // avatar paths are resolved against that prefix.
                return AirUrl.Instance.UrlId4P20Prefix;
            }
        }

        /// <summary>
        /// 发给手机的短信命令
        /// </summary>
        public static readonly AirSetting Default = new AirSetting();

        /// <summary>
        /// These SMS values come from constants on AirPhoneInterface and are read on each access;
        /// nothing here changes them.
        /// </summary>
        public string SMSDeleteByID => AirPhoneInterface.URL_DELETE_MESSAGE;

        public string SMSDeleteByIds => AirPhoneInterface.URL_DELETE_MESSAGE_LIST;

        public string SMSGetGroupLimit => AirPhoneInterface.URL_GET_SMSGROUP;

        public string SMSGetMessageSID => AirPhoneInterface.URL_GET_SMS_SID;

        public string SMSGetMessageRowIDGroup => AirPhoneInterface.URL_GET_SMS;

        public static string UrlGetBetaRelation
        {
            get
            {
                return AirUrl.Instance.UrlGetBetaRelation;
            }
        }

        public static string UrlLog
        {
            get
            {
                return AirUrl.Instance.UrlLog;
            }
        }

        public static string UrlPushCollect
        {
            get
            {
                return AirUrl.Instance.UrlPushCollect;
            }
        }

        public static string UrlFriend
        {

            get
            {
                return AirUrl.Instance.UrlFriend;
            }
        }

        public static string UrlAppMsgStat
        {
            get
            {
                return AirUrl.Instance.UrlAppMsgStat;
            }
        }

        public static string UrlGetFindDevice
        {
            get
            {
                return AirUrl.Instance.UrlGetFindDevice;
            }
        }


        public static string UrlPostActionData
        {
            get
            {
                return AirUrl.Instance.UrlPostActionData;
            }
        }

        public static string UrlThirdPartyLogin
        {
            get
            {
                return AirUrl.Instance.UrlThirdPartyLogin;
            }
        }

        public static string UrlThirdPartyRegUser
        {
            get
            {
                return AirUrl.Instance.UrlThirdPartyRegUser;
            }
        }

        public static string UrlGetPCConfig
        {
            get
            {
                return AirUrl.Instance.UrlGetPCConfig;
            }
        }

        public static string UrlPhoneOpStat
        {
            get
            {
                return AirUrl.Instance.UrlPhoneOpStat;
            }
        }

        public static string UrlAirIMEStat
        {
            get
            {
                return AirUrl.Instance.UrlAirIMEStat;
            }
        }

        public static string UrlVerifyAccount
        {
            get
            {
                return AirUrl.Instance.UrlVerifyAccount;
            }
        }

        public static string UrlAirCloudStat
        {
            get
            {
                return AirUrl.Instance.UrlAirCloudStat;
            }
        }

        public static string UrlGetWebSiteUrl
        {
            get
            {
                return AirUrl.Instance.UrlGetWebSiteUrl;
            }
        }

        public static string UrlGetpublicity
        {
            get
            {
                return AirUrl.Instance.UrlGetpublicity;
            }
        }

        public static string UrlLinkDeviceStat
        {
            get
            {
                return AirUrl.Instance.UrlLinkDeviceStat;
            }
        }

        public static string UrlFeedback
        {
            get
            {
                return AirUrl.Instance.UrlFeedback;
            }
        }

        public static string UrlDataLB
        {
            get
            {
                return AirUrl.Instance.UrlDataLB;
            }
        }

        public static string UrlBitDataLB
        {
            get
            {
                return AirUrl.Instance.UrlBitDataLB;
            }
        }

        public static string UrlSendPubKey
        {
            get
            {
                return AirUrl.Instance.UrlSendPubKey;
            }
        }

        public static string UrlPushStat
        {
            get
            {
                return AirUrl.Instance.UrlPushStat;
            }
        }

        public static string UrlForwardClient
        {
            get
            {

                return AirUrl.Instance.UrlForwardClient;
            }
        }

        public static string UrlSendPubKeyStat
        {
            get
            {
                return AirUrl.Instance.UrlSendPubKeyStat;
            }
        }

        public static string UrlStartUpStat
        {
            get
            {
                return AirUrl.Instance.UrlStartUpStat;
            }
        }

        public static string UrlVNCForward
        {
            get
            {

                return AirUrl.Instance.UrlVNCForward;
            }
        }

        public static string UrlCloudDownload
        {
            get
            {
                return AirUrl.Instance.UrlCloudDownload;
            }
        }

        public static string UrlGetBlackList
        {
            get
            {
                return AirUrl.Instance.UrlGetBlackList;
            }
        }

        public static string UrlManageMyAccount
        {
            get
            {
                return AirUrl.Instance.UrlManageMyAccount;
            }
        }

        public static string UrlQuota
        {
            get
            {
                return AirUrl.Instance.UrlQuota;
            }
        }

        public static string UrlUpdatePersonImage
        {
            get
            {
                return AirUrl.Instance.UrlUpdatePersonImage;
            }
        }

        public static string UrlUpdateBlacklist
        {
            get
            {
                return AirUrl.Instance.UrlUpdateBlacklist;
            }
        }


        #region Private

        /// <summary>
        /// One flag serves both the push path and the post path. GetPostUrl clears it when the
        /// response has a "post" key, and GetPushUrl clears it when it returns a non-empty primary
        /// address. Whichever clears it first stops the other path from refetching if that path
        /// already holds a cached value.
        /// </summary>
        private static bool _isResetUrl_ = false;

        /// <summary>
        /// Primary push address. It is empty until GetPushUrl fetches one or the UrlPush setter
        /// assigns one.
        /// </summary>
        private static string _UrlPush_ = string.Empty;

        /// <summary>
        /// Fallback push address. GetPushUrl copies the primary into it whenever it is still empty.
        /// </summary>
        private static string _UrlPushBack_ = string.Empty;

        private static string _UrlPost_ = string.Empty;

        /// <summary>
        /// The post server as returned under the "post" key, without a scheme.
        /// </summary>
        private static string _UrlPostBase_ = string.Empty;

        #endregion

        /// <summary>
        /// Refetches when the post base is missing or a reset is pending. It then puts the base
        /// into the {0} slot of AirUrl's session template; for example, template "a{0}b" with base
        /// "h" gives "ahb". It returns an empty string if either part is empty, and strRet and
        /// strErr stay empty whenever no fetch ran.
        /// </summary>
        public static string GetSession(string acctID, out string strRet, out string strErr)
        {
            strRet = "";
            strErr = "";
            if (string.IsNullOrEmpty(_UrlPostBase_) || _isResetUrl_)
            {
                GetPostUrl(acctID, out strRet, out strErr);
            }
            string strURL = AirUrl.Instance.UrlGetSession;

            // The check looks at the base and not at _UrlPost_, so a base set to empty through
            // UrlPostBase still leads to an empty result here.
            if (string.IsNullOrEmpty(_UrlPostBase_) || string.IsNullOrEmpty(strURL))
                return string.Empty;

            return string.Format(strURL, _UrlPostBase_);
        }

        public static string UrlErrorCollection
        {
            get
            {
                return AirUrl.Instance.UrlErrorCollection;
            }
        }

        public static string UrlGetToken
        {
            get
            {
                return AirUrl.Instance.UrlGetToken;
            }
        }

        public static string UrlOffLineMsg
        {
            get
            {
                return AirUrl.Instance.UrlOffLineMsg;
            }
        }

        public static string UrlPCStat
        {
            get
            {
                return AirUrl.Instance.UrlPCStat;
            }
        }

        public static string UrlUnbindPC
        {
            get
            {
                return AirUrl.Instance.UrlUnbindPC;
            }
        }

        public static string UrlPushToDevice
        {
            get
            {
                return AirUrl.Instance.UrlPushToDevice;
            }
        }

        public static string UrlGetCountry
        {
            get
            {
                return AirUrl.Instance.UrlGetCountry;
            }
        }
        public static string UrlRegPC
        {
            get
            {
                return AirUrl.Instance.UrlRegPC;
            }
        }
        public static string UrlUpdatePC
        {
            get
            {
                return AirUrl.Instance.UrlUpdatePC;
            }
        }


        public static string UrlGetUserInfo
        {
            get
            {
                return AirUrl.Instance.UrlGetUserInfo;
            }
        }

        public static string UrlGetUploadAuth
        {
            get
            {
                return AirUrl.Instance.UrlGetUploadAuth;
            }
        }
        public static string UrlCloudResponse
        {
            get
            {
                return AirUrl.Instance.UrlCloudResponse;
            }
        }

        public static string UrlGetRegUser
        {
            get
            {
                return AirUrl.Instance.UrlGetRegUser;
            }
        }

        public static string UrlCaptcha
        {
            get
            {
                return AirUrl.Instance.UrlCaptcha;
            }
        }

        public static string UrlForgetPassword
        {
            get
            {
                return AirUrl.Instance.UrlForgetPassword;
            }
        }

        public static string UrlPushLB
        {
            get
            {
                return AirUrl.Instance.UrlPushLB;
            }
        }

        public static string UrlPostLB
        {
            get
            {
                return AirUrl.Instance.UrlPostLB;
            }
        }

        public static string UrlLogin
        {
            get
            {
                return AirUrl.Instance.UrlLogin;
            }
        }

        public static string UrlLoginWithUid
        {
            get
            {
                return AirUrl.Instance.UrlLoginWithUid;
            }
        }

        public static string UrlBindPush
        {
            get
            {
                return AirUrl.Instance.UrlBindPush;
            }
        }

        public static string UrlPostToDevice
        {
            get
            {
                return AirUrl.Instance.UrlPostToDevice;
            }
        }

        public static string UrlGetSOSShare
        {
            get
            {
                return AirUrl.Instance.UrlGetSOSShare;
            }
        }

        public static string UrlChangePassword
        {
            get
            {
                return AirUrl.Instance.UrlChangePassword;
            }
        }
        public static string UrlNotFoundNearbyFAQ
        {
            get
            {
                return AirUrl.Instance.UrlNotFoundNearbyFAQ;
            }
        }

        public static string UrlGetUploadPersonIcon
        {
            get
            {
                return AirUrl.Instance.UrlGetUploadPersonIcon;
            }
        }

        public static string UrlGetDataflow
        {
            get
            {
                return AirUrl.Instance.UrlGetDataflow;
            }
        }


        //登录账号管理
        public static string UrlLoginRecord
        {
            get
            {
                return AirUrl.Instance.UrlLoginRecord;
            }
        }


        public static string UrlAppIcon
        {
            get
            {
                return AirUrl.Instance.UrlAppIcon;
            }
        }

        public static string UrlUploadStat
        {
            get
            {
                return AirUrl.Instance.UrlUploadStat;
            }
        }

        public static string UrlDownloadStat
        {
            get
            {
                return AirUrl.Instance.UrlDownloadStat;
            }
        }

        public static string UrlCheckUpgrade
        {
            get
            {
                return AirUrl.Instance.UrlCheckUpgrade;
            }
        }

        public static string UrlEula
        {
            get
            {
                return AirUrl.Instance.UrlEula;
            }
        }

        public static string UrlSignup
        {
            get
            {
                return AirUrl.Instance.UrlSignup;
            }
        }

        public static string UrlSeniorSNS
        {
            get
            {
                return AirUrl.Instance.UrlSeniorSNS;
            }
        }

        public static string UrlSNS
        {
            get
            {
                return AirUrl.Instance.UrlSNS;
            }
        }

        public static string UrlPrivacyPolicy
        {
            get
            {
                return AirUrl.Instance.UrlPrivacyPolicy;
            }
        }

        public static string UrlUpgradeWebPackage
        {
            get
            {
                return AirUrl.Instance.UrlUpgradeWebPackage;
            }
        }


        public static string UrlPostNoPrivate(string acctID)
        {
            string returnValue = string.Empty;
            string error = string.Empty;
            if (string.IsNullOrEmpty(_UrlPostBase_) || _isResetUrl_)
            {
                GetPostUrl(acctID, out returnValue, out error);
            }
            return _UrlPostBase_;
        }

        public static string UrlAutoLogin
        {
            get
            {
                return AirUrl.Instance.UrlAutoLogin;
            }
        }

        public static string UrlGarroVikPremium
        {
            get
            {
                return AirUrl.Instance.UrlGarroVikPremium;
            }
        }

        public static string UrlGarroVikAddDevices
        {
            get
            {
                return AirUrl.Instance.UrlGarroVikAddDevices;
            }
        }

        public static string UrlGarroVikRenewal
        {
            get
            {
                return AirUrl.Instance.UrlGarroVikRenewal;
            }
        }

        public static string UrlGarroVikBrowser
        {
            get
            {
                return AirUrl.Instance.UrlGarroVikBrowser;
            }
        }

        public static string UrlGarroVik
        {
            get
            {
                return AirUrl.Instance.UrlGarroVik;
            }
        }

        public static string UrlGarroVikDownload
        {
            get
            {
                return AirUrl.Instance.UrlGarroVikDownload;
            }
        }

        public static string UrlGarroVikBeta
        {
            get
            {
                return AirUrl.Instance.UrlGarroVikBeta;
            }
        }

        public static string UrlQiniu
        {
            get
            {
                return AirUrl.Instance.UrlQiniu;
            }
        }

        public static string UrlOfRefreshToken
        {
            get
            {
                return AirUrl.Instance.UrlOfRefreshToken;
            }
        }


        #region private


        /// <summary>
        /// Cached text of the global TCP setting. It is re-read only while it is null or empty, so
        /// once a value is cached, later changes to the global setting are not seen.
        /// </summary>
        private static string _useTCP_ = string.Empty;

        public static bool UseTCP
        {
            get
            {
                if (string.IsNullOrEmpty(_useTCP_))
                {
                    _useTCP_ = SeldeVia.Global.StreamingUseTcp;
                    if (string.IsNullOrEmpty(_useTCP_))
                    {
                        _useTCP_ = SeldeVia.Global.StreamingUseTcp;
                    }
                }
                // bool.Parse accepts "True" or "False" in any case, with surrounding whitespace.
                // Any other text throws FormatException, and a null value throws
                // ArgumentNullException, so the global setting must hold one of those two words.
                return bool.Parse(_useTCP_);
            }
        }
        #endregion

        /// <summary>
        /// The load-balancer call runs only when there is no cached primary or a reset is pending.
        /// Otherwise the cached addresses are used directly. The response fills the primary and
        /// fallback push addresses, and in TCP mode also the post base. The method then picks the
        /// fallback or the primary from the retry count and the caller's flag. strRet and strErr
        /// are filled only when a fetch happens.
        /// </summary>
        public static string GetPushUrl(string acctID, int reConnectCount, bool userBackPushUrl, out string strRet, out string strErr)
        {
            strErr = string.Empty;
            strRet = string.Empty;
            if (_UrlPush_.IsEmpty() || _isResetUrl_)
            {
                // The account ID goes into {0} of UrlPushLB and the account's push key into {1}.
                ExecuteResult re = WebHelper.Share.GetString(string.Format(UrlPushLB, acctID, AirHelper.GetPCPushKey(acctID)));
                if (re.Code == ResultCode.Success)
                {
                    strRet = re.ToString();
                }
                else
                {
                    strErr = re.Message;
                    Log.Information("GetPushUrl error {0} {1}", re.ReturnCode, re.Message);
                }
                // After an error strRet stays empty, so parsing is skipped and every cached
                // address keeps its earlier value.
                if (strRet.IsNotEmpty())
                {
                    JsonObject pushs = JsonParser.ParseString(strRet);
                    if (pushs != null)
                    {
                        // In TCP mode the same response also carries the post address. Assigning
                        // it through the UrlPostBase setter rebuilds _UrlPost_ as well. The
                        // non-TCP branch leaves the post address alone.
                        if (AirSetting.UseTCP)
                        {
                            string pushCon = pushs.GetString("post", false);
                            // Each key is applied only when its value is non-empty, so a partial
                            // response updates some addresses and keeps the rest.
                            if (pushCon.IsNotEmpty())
                            {
                                UrlPostBase = pushCon;
                            }
                            string tempPushUrl = pushs.GetString("push_tcp", false);
                            if (tempPushUrl.IsNotEmpty())
                            {
                                _UrlPush_ = tempPushUrl;
                            }
                            string SecPushUrl = pushs.GetString("push_tcp_back", false);
                            if (SecPushUrl.IsNotEmpty())
                            {
                                _UrlPushBack_ = SecPushUrl;
                            }

                        }
                        else
                        {
                            string pushCon = pushs.GetString("push", false);
                            if (pushCon.IsNotEmpty())
                            {
                                _UrlPush_ = pushCon;
                            }
                            string SecPushUrl = pushs.GetString("push_back", false);
                            if (SecPushUrl.IsNotEmpty())
                            {
                                _UrlPushBack_ = SecPushUrl;
                            }
                        }
                    }
                }
            }

            // When the server supplied no fallback, the primary stands in. The copy then stays
            // even if a later fetch changes the primary without supplying a fallback.
            if (_UrlPushBack_.IsEmpty())
            {
                _UrlPushBack_ = _UrlPush_;
            }

            // The single | evaluates both operands but yields the same result as ||. For example,
            // with RetryConnectPushCount at 3, a reConnectCount of 4 returns the fallback, while 3
            // with userBackPushUrl false goes on to the primary. Returning here leaves a pending
            // reset flag set, so the next call fetches again.
            if (reConnectCount > AirConfig.Shares.RetryConnectPushCount | userBackPushUrl)
            {
                return _UrlPushBack_;
            }
            // The reset flag is cleared only when a usable primary is about to be returned. If the
            // fetch produced nothing, the flag stays set and the next call tries again.
            if (_UrlPush_.IsNotEmpty() && _isResetUrl_)
            {
                _isResetUrl_ = false;
            }
            return _UrlPush_;
        }

        /// <summary>
        /// 返回可用url，防止push链接服务器端口和数据端口分开的情况。
        /// </summary>
        /// <param name="pushUrl"></param>
        /// <returns></returns>
        public static string GetUrlPush(string pushUrl)
        {
            string tmpPushUrl = pushUrl;
            // When a push port is configured, whatever follows the first colon is replaced by that
            // port. For example, "host:5000" with PushPort "6000" gives "host:6000", and "host"
            // without a colon also gives "host:6000". The input must therefore be a bare host with
            // an optional port, and it must not be null while a port is set. Without a configured
            // port the input is returned unchanged.
            string tempPort = AirConfig.Shares.PushPort;
            if (!(string.IsNullOrEmpty(tempPort)))
            {
                string[] pushUrlArray = pushUrl.Split(':');
                tmpPushUrl = pushUrlArray[0] + ":" + tempPort;
            }
            return tmpPushUrl;
        }

        /// <summary>
        /// The setter replaces the primary directly. It touches neither the fallback nor the reset
        /// flag, so a pending reset still causes GetPushUrl to refetch and overwrite it.
        /// </summary>
        public static string UrlPush
        {
            get
            {
                return _UrlPush_;
            }
            set
            {
                _UrlPush_ = value;
            }
        }

        public static string UrlPushBack
        {
            get
            {
                return _UrlPushBack_;
            }
            set
            {
                _UrlPushBack_ = value;
            }
        }

        public static string UrlPostBase
        {
            get
            {
                return _UrlPostBase_;
            }
            set
            {
                _UrlPostBase_ = value;
                _UrlPost_ = string.Format("http://{0}", _UrlPostBase_);

            }
        }

        /// <summary>
        /// Refetches when the full post address is empty or a reset is pending. It may still return
        /// an empty string when that fetch fails. strRet and strErr stay empty when no fetch ran.
        /// </summary>
        public static string UrlPost(string acctID, out string strRet, out string strErr)
        {
            strRet = string.Empty;
            strErr = string.Empty;
            if (string.IsNullOrEmpty(_UrlPost_) || _isResetUrl_)
            {
                GetPostUrl(acctID, out strRet, out strErr);
            }
            return _UrlPost_;
        }

        /// <summary>
        /// Requests UrlPostLB (account ID in {0}, push key in {1}) and takes the "post" value from
        /// the JSON response as the new post base. It keeps trying until a response carries a
        /// "post" key or the attempt counter reaches tmpLoopConut. The response text goes back
        /// through returnValue whether or not the request succeeded, and error receives the message
        /// only on a non-success code.
        /// </summary>
        private static void GetPostUrl(string acctID, out string returnValue, out string error)
        {
            // Sets the number of attempts. At 1, a single request is made. Each attempt that
            // returns empty text or lacks a "post" key adds one to tmpLoopIndex.
            int tmpLoopConut = 1;
            int tmpLoopIndex = 0;
            returnValue = "";
            error = "";
            while (tmpLoopIndex < tmpLoopConut)
            {
                //Post地址
                //第一次
                string strP = string.Format(UrlPostLB, acctID, AirHelper.GetPCPushKey(acctID));
                var result = WebHelper.Share.GetString(strP);
                var public_string = result.ToString();
                returnValue = public_string;
                if (result.Code != ResultCode.Success)
                {
                    error = result.Message;
                }

                // Logs the whole response text together with any error message.
                Log.Debug("[85]GetPostUrl:{0},{1}", public_string, error);
                if (string.IsNullOrEmpty(public_string))
                {
                    tmpLoopIndex++;
                    continue;
                }
                if (string.IsNullOrEmpty(public_string))
                    break;
                var temp = JsonParser.ParseJson(public_string) as JsonObject;
                // A response that fails to parse as a JSON object, or that has no "post" key,
                // counts as a used attempt and leaves the cached addresses unchanged.
                if (temp != null && temp.ContainsKey("post"))
                {
                    // Both fields change together, and only for a non-empty "post" value, so an
                    // empty value keeps the previous addresses.
                    if (!LocalizationExtensions.IsEmpty(LocalizationExtensions.GetString(temp, "post", false)))
                    {
                        _UrlPostBase_ = (temp["post"] as JsonString).Value;
                        _UrlPost_ = string.Format("http://{0}", _UrlPostBase_);
                    }
                    // The flag is cleared whenever the key is present, even if its value was
                    // empty. This also ends a pending reset for GetPushUrl.
                    _isResetUrl_ = false;
                    break;
                }
                else
                {
                    tmpLoopIndex = tmpLoopIndex + 1;
                }
            }
        }

        public static string EnableNotificationAndroidSDKVersion
        {
            get
            {
                // A fixed value, returned as text rather than read from AirUrl or the
                // configuration.
                return "20";
            }
        }


        public static string UrlS3FeedbackAuthPart
        {
            get
            {
                return AirUrl.Instance.UrlS3FeedbackAuthPart;
            }
        }

        public static string UrlS3FeedbackComplete
        {
            get
            {
                return AirUrl.Instance.UrlS3FeedbackComplete;
            }
        }

        public static string UrlFeedbackAuth
        {
            get
            {
                return AirUrl.Instance.UrlFeedbackAuth;
            }
        }

        public static string UrlFeedbackBind
        {
            get
            {
                return AirUrl.Instance.UrlFeedbackBind;
            }
        }

        public static string UrlPCFeedback
        {
            get
            {
                return AirUrl.Instance.UrlPCFeedback;
            }
        }

        public static string UrlFriendRemark
        {
            get
            {
                return AirUrl.Instance.UrlFriendRemark;
            }
        }

        public static string UrlFileManagerOfUpload
        {
            get
            {
                return AirUrl.Instance.UrlFileManagerOfUpload;
            }
        }

        public static string UrlFileManagerOfDownload
        {
            get
            {
                return AirUrl.Instance.UrlFileManagerOfDownload;
            }
        }

        public static string UrlNewLoginStat
        {
            get
            {
                return AirUrl.Instance.UrlNewLoginStat;
            }
        }

        public static string UrlAirMirrorScreenshot
        {
            get
            {
                return AirUrl.Instance.UrlAirMirrorScreenshot;
            }
        }

        public static string UrlAirMirrorCamera
        {
            get
            {
                return AirUrl.Instance.UrlAirMirrorCamera;
            }
        }

        public static string UrlGetCommonConfig
        {
            get
            {
                return AirUrl.Instance.UrlGetCommonConfig;
            }
        }

        public static string UrlGetFavorites
        {
            get
            {
                return AirUrl.Instance.UrlGetFavorites;
            }
        }

        public static string UrlUpdateFavorites
        {
            get
            {
                return AirUrl.Instance.UrlUpdateFavorites;
            }
        }

        public static string UrlHome
        {
            get
            {
                return AirUrl.Instance.UrlHome;
            }
        }


        /// <summary>
        /// The getter reads AirConfig.Shares.StreamFPS, while the setter writes the "fps" key of
        /// the "MirrorOptions" section in the config ini file. The setter does not update
        /// AirConfig.Shares here, so a read right after a set returns whatever AirConfig currently
        /// holds.
        /// </summary>
        public static int StreamingFPS
        {
            get
            {
                return AirConfig.Shares.StreamFPS;
            }
            set
            {
                IniClass.SetIniSectionKey("MirrorOptions", "fps", value.ToString(), Folder.ConfigIniFile);
            }
        }

        /// <summary>
        /// The getter maps AirConfig's DynamicImageQuality to a stream quality and returns it as an
        /// int, while the setter writes its argument to the ini "quality" key. The setter does not
        /// touch DynamicImageQuality, so a value written here does not affect what the getter
        /// returns.
        /// </summary>
        public static int StreamingQuality
        {
            get
            {
                // Any quality setting outside the three matched pairs leaves this at Default.
                AirStreamClient.StreamQualityEnum quality = AirStreamClient.StreamQualityEnum.Default;
                switch (AirConfig.Shares.DynamicImageQuality)
                {
                    // The plain and D_ variants of each level map alike: HD pairs give
                    // BestQuality, SD pairs AutoSelect, and LD pairs BestSpeed.
                    case AirMirrorQualityEnum.HD:
                    case AirMirrorQualityEnum.D_HD:
                        quality = AirStreamClient.StreamQualityEnum.BestQuality;
                        break;
                    case AirMirrorQualityEnum.SD:
                    case AirMirrorQualityEnum.D_SD:
                        quality = AirStreamClient.StreamQualityEnum.AutoSelect;
                        break;
                    case AirMirrorQualityEnum.LD:
                    case AirMirrorQualityEnum.D_LD:
                        quality = AirStreamClient.StreamQualityEnum.BestSpeed;
                        break;
                    default:
                        break;
                }
                return (int)quality;
            }
            set
            {
                IniClass.SetIniSectionKey("MirrorOptions", "quality", value.ToString(), Folder.ConfigIniFile);
            }
        }
        #endregion
    }
}
