/*
 * Resolves the service addresses the client uses. Most getters look up a named entry in a Setting
 * plist (Setting_debug.plist in debug builds), decrypt it and cache it in a static dictionary for
 * later calls. A second group finds the push and post addresses at run time: it requests the
 * UrlPushLB and UrlPostLB templates, filled with the account ID and a per-account push key, parses
 * the JSON reply and caches the results in static fields until ClearPushAndPostUrl resets them.
 * Encrypt rewrites the same plist with its values encrypted, the form loadValueFromPlist decrypts.
 * All state is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using AppKit;
using Foundation;

using GarroVik;

namespace quameVik.Android
{
    /// <summary>
    /// 网络连接配置
    /// </summary>
    public class AirSetting
    {
        #region
        /// <summary>
        /// Cache of decrypted plist values, keyed by plist key name and filled by
        /// loadValueFromPlist. Only non-empty values are stored, and nothing in this class removes
        /// entries, so a value edited in the plist after its first read is not seen until the
        /// process restarts.
        /// </summary>
        static Dictionary<string, string > _dictUrl = new Dictionary<string, string>();
        /// <summary>
		/// 第三方登录 2013-11-27
		/// "openid="+openid+"&f="+f+"&token="+(access_token);
		/// </summary>		
		public static string UrlThirdPartyLogin

        {
            get
            {
                // Each getter does a lookup on every access, but after the first successful read
                // the value comes from _dictUrl rather than from the file.
                return loadValueFromPlist("UrlThirdPartyLogin");
            }
        }

        /// <summary>
        /// 第三方注册 2013-11-27
        /// openid+f+nickname
        /// </summary>
        public static string UrlThirdPartyRegUser
        {
            get
            {
                return loadValueFromPlist("UrlThirdPartyRegUser");
            }
            

        }


        public static string  UrlGetPCConfig
        {
            get
            {
                // The plist key here is UrlPCGetConfig, not the property name, so renaming either
                // side breaks the lookup.
                return loadValueFromPlist("UrlPCGetConfig");
            }
        }




		/// <summary>
		/// PC端操作统计，例如PC主动刷新通讯录会进行统计
		/// </summary>
		public static string  UrlPhoneOpStat
        {
            get
            {
                return loadValueFromPlist("UrlPhoneOpStat");
            }
        }

        /// <summary>
        /// 验证码获取 POST　（　acctID
        /// </summary>
        public static string  UrlVerifyAccount
        {
            get
            {
                return loadValueFromPlist("UrlVerifyAccount");
            }
        }
        /// <summary>
        /// 获取到用户网站地址 POST
        /// </summary>
        public static string UrlGetWebSiteUrl
        {
            get
            {
                return loadValueFromPlist("UrlGetWebSiteUrl");
            }
        }
        /// <summary>
        /// 客户端链接状态 POST ip
        /// </summary>
        public static string  UrlLinkDeviceStat
        {
            get
            {
                return loadValueFromPlist("UrlLinkDeviceStat");
            }
        }
        /// <summary>
        /// 接收用户反馈 POST semail content
        /// </summary>
        public static string  UrlFeedback
        {
            get
            {
                return loadValueFromPlist("UrlFeedback");
            }
        }
        /// <summary>
        /// 流量统计
        /// </summary>
        public static string  UrlDataLB
        {
            get
            {
                return loadValueFromPlist("UrlDataLB");
            }
        }
        /// <summary>
        /// bit统计
        /// </summary>
        public static string UrlBitDataLB
        {
            get
            {
                return loadValueFromPlist("UrlBitDataLB");
            }
        }
        /// <summary>
        /// 发送公钥到手机
        /// </summary>
        public static string  UrlSendPubKey
        {
            get
            {
                return loadValueFromPlist("UrlSendPubKey");
            }
        }
        /// <summary>
        /// 推送统计
        /// </summary>
        public static string  UrlPushStat
        {
            get
            {
                return loadValueFromPlist("UrlPushStat");
            }
        }
        public static string UrlStartUpStat
        {
            get
            {
                return loadValueFromPlist("UrlStartUpStat");
            }
        }
        /// <summary>
        /// 远程控制中PC转发给手机消息
        /// </summary>
        public static string  UrlVNCForward
        {
            get
            {
                return loadValueFromPlist("UrlVNCForward");
            }
        }
        /// <summary>
        /// 云桌面下载
        /// </summary>
        public static string  UrlCloudDownload
        {
            get
            {
                return loadValueFromPlist("UrlCloudDownload");
            }
        }
        /// <summary>
        /// 获取黑白名单
        /// </summary>
        public static string UrlGetBlackList
        {
            get
            {
                // The key is UrlGetBlacklist with a lower-case l, unlike the property name, and
                // plist keys must match exactly.
                return loadValueFromPlist("UrlGetBlacklist");
            }

        }
        /// <summary>
        /// 登录网站管理我的账户
        /// </summary>
        public static string UrlManageMyAccount
        {
            get
            {
                return loadValueFromPlist("UrlManageMyAccount");
            }
        }
        /// <summary>
        /// 剩余N次使用此次数
        /// </summary>
        public static string UrlQuota
        {
            get
            {
                return loadValueFromPlist("UrlQuota");
            }
        }
        #region "成员头像"
        public static string  UrlUpdatePersonImage
        {
            get
            {
                return loadValueFromPlist("UrlUpdatePersonImage");
            }
        }
        #endregion
        /// <summary>
        /// 黑白名单发生修改
        /// </summary>
        public static string  UrlUpdateBlacklist
        {
            get
            {
                return loadValueFromPlist("UrlUpdateBlacklist");
            }
        }

        /// <summary>
        /// 错误信息收集
        /// </summary>
        public static string  UrlErrorCollection
        {
            get
            {
                return loadValueFromPlist("UrlErrorCollection");
            }
        }
        /// <summary>
        /// 获取本地下载短信
        /// </summary>
        public static string  UrlOffLineMsg
        {
            get
            {
                return loadValueFromPlist("UrlOffLineMsg");
            }
        }
        /// <summary>
        /// 反馈给PC的信息
        /// </summary> 
        public static string  UrlPCStat
        {
            get
            {
                return loadValueFromPlist("UrlPCStat");
            }
        }
        /// <summary>
        /// PC绑定取消获取
        /// </summary>
        public static string  UrlUnbindPC
        {
            get
            {
                return loadValueFromPlist("UrlUnbindPC");
            }
        }
        /// <summary>
        /// 推送到设备
        /// </summary>
        public static string  UrlPushToDevice
        {
            get
            {
                return loadValueFromPlist("UrlPushToDevice");
            }
        }
        public static string  UrlGetCountry
        {
            get
            {
                return loadValueFromPlist("UrlGetCountry");
            }
        }
        /// <summary>
        /// 注册
        /// </summary>
        public static string  UrlRegPC
        {
            get
            {
                return loadValueFromPlist("UrlRegPC");
            }
        }
        /// <summary>
        /// 手机娱乐照片
        /// </summary> 
        public static string  UrlPhonePhoto
        {
            get
            {
                return loadValueFromPlist("UrlPhonePhoto");
            }
        }
        public static string  UrlGetUserInfo
        {
            get
            {
                return loadValueFromPlist("UrlGetUserInfo");
            }
        }
        public static string  UrlGetUploadAuth
        {
            get
            {
                return loadValueFromPlist("UrlGetUploadAuth");
            }
        }
        /// <summary>
        /// 云桌面响应通知
        /// </summary>
        public static string  UrlCloudResponse
        {
            get
            {
                return loadValueFromPlist("UrlCloudResponse");
            }
        }
        /// <summary>
        /// 注册
        /// </summary>
        public static string  UrlGetRegUser
        {
            get
            {
                return loadValueFromPlist("UrlGetRegUser");
            }
        }
        /// <summary>
        /// 获得验证码
        /// </summary>
        public static string  UrlCaptcha
        {
            get
            {
                return loadValueFromPlist("UrlCaptcha");
            }
        }
        /// <summary>
        /// 忘记密码
        /// </summary>
        public static string  UrlForgetPassword
        {
            get
            {
                return loadValueFromPlist("UrlForgetPassword");
            }
        }
        public static string  UrlGooglePlay
        {
            get
            {
                return loadValueFromPlist("UrlGooglePlay");
            }
        }
        public static string  UrlPushLB
        {
            get
            {
                // GetUrlPush uses this value as a format template: {0} receives the account ID and
                // {1} the push key from AirHelper.GetPCPushKey.
                return loadValueFromPlist("UrlPushLB");
            }
        }
        public static string  UrlPostLB
        {
            get
            {
                // Same template shape as UrlPushLB, filled by GetPostUrl, which expects the reply
                // to carry push_pub_url.
                return loadValueFromPlist("UrlPostLB");
            }
        }
        public static string UrlLogin
        {
            get
            {
                return loadValueFromPlist("UrlLogin");
            }
        }
        /// <summary>
        /// 是否使用ＴＣＰ协议
        /// </summary>
        public static bool UseTCP
        {
            get
            {
                // An unset flag defaults to true, so the TCP subscription address is chosen in
                // GetUrlPush. bool.Parse accepts only true or false text (any case, with
                // surrounding whitespace) and throws otherwise.
                if (string.IsNullOrEmpty(mUseTCP))
                {
                    mUseTCP = "true";
                }
                return bool.Parse(mUseTCP);
            }
        }
        /// <summary>
        /// 更改用户密码
        /// </summary>
        public static string  UrlChangePassword
        {
            get
            {
                // The plist key is the shorter UrlChangePwd, not the property name.
                return loadValueFromPlist("UrlChangePwd");
            }
        }
        public static string  UrlGetUploadPersonIcon
        {
            get
            {
                return loadValueFromPlist("UrlGetUploadPersonIcon");
            }
        }
        /// <summary>
        /// 获取流量统计
        /// </summary>
        public static string  UrlGetDataflow
        {
            get
            {
                return loadValueFromPlist("UrlGetDataflow");
            }
        }
        /// <summary>
        /// 登录
        /// </summary> 
        public static string  UrlLoginRecord
        {
            get
            {
                return loadValueFromPlist("UrlLoginRecord");
            }
        }
        public static string  UrlPush
        {
            set
            {
                // Write-only: stores a push address directly, so GetUrlPush returns it without
                // contacting the server. Setting an empty string makes the next GetUrlPush fetch
                // again.
                mUrlPush = value;
            }
        }
        /// <summary>
        /// 发送返回值
        /// </summary>
        public static string  UrlPostBase
        {
            set
            {
                mUrlPostBase = value;
                // Keeps mUrlPost derived from the base in the same way GetPostUrl does, so a base
                // of B yields B/push. Assigning null leaves mUrlPostBase null and mUrlPost just
                // /push, because string.Format writes null as empty.
                mUrlPost = string.Format("{0}/push", mUrlPostBase);
            }
        }
        public static string  UrlSaveChannel
        {
            get
            {
                return loadValueFromPlist("UrlSaveChannel");
            }
        }
        /// <summary>
        /// 获取应用图标
        /// </summary>
        public static string  UrlAppIcon
        {
            get
            {
                return loadValueFromPlist("UrlAppIcon");
            }
        }
        public static string  UrlUploadStat
        {
            get
            {
                return loadValueFromPlist("UrlUploadStat");
            }
        }
        public static string  UrlDownloadStat
        {
            get
            {
                return loadValueFromPlist("UrlDownloadStat");
            }
        }
        /// <summary>
        /// 检查应用版本是否更新
        /// </summary>
        public static string  UrlCheckUpdate
        {
            get
            {
                return loadValueFromPlist("UrlCheckUpdate");
            }
        }
        /// <summary>
        /// 条款
        /// </summary>
        public static string  UrlEula
        {
            get
            {
                return loadValueFromPlist("UrlEula");
            }
        }
        /// <summary>
        /// SNS
        /// </summary>
        public static string  UrlSeniorSNS
        {
            get
            {
                return loadValueFromPlist("UrlSeniorSNS");
            }
        }
        /// <summary>
        /// SNS
        /// </summary>
        public static string  UrlSNS
        {
            get
            {
                return loadValueFromPlist("UrlSNS");
            }
        }
        public static string  UrlPrivacyPolicy
        {
            get
            {
                return loadValueFromPlist("UrlPrivacyPolicy");
            }
        }
        public static string  UrlAutoLogin
        {
            get
            {
                return loadValueFromPlist("UrlAutoLogin");
            }
        }
        public static string  UrlGarroVikPremium
        {
            get
            {
                return loadValueFromPlist("UrlGarroVikPremium");
            }
        }
        public static string  UrlGarroVikBrowser
        {
            get
            {
                // The key spells the name as UrlGarrovikBrowser with a lower-case v, and the
                // lookup is exact.
                return loadValueFromPlist("UrlGarrovikBrowser");
            }
        }
        public static string UrlGarroVik
        {
            get
            {
                // Unlike the plist-backed getters, this value is fixed in code, so it is not
                // cached and does not depend on the debug/release choice of settings file.
                return ("http://www.product-site.example/");
               
            } 
        }
        public static string UrlQiniu
        {
            get
            {
                return ("http://upload.qiniu.com");

            }
        }
        public static string Salt
        {
            get
            {
                // A fixed string returned as is, not read from the plist.
                return ("SALT_PLACEHOLDER");

            }
        }
        #endregion

        #region 变量定义

        /// <summary>
        /// Text form of the TCP flag read by UseTCP; empty means not set, which UseTCP treats as
        /// true.
        /// </summary>
        private static string mUseTCP = string.Empty;

        /// <summary>
        /// Cached push subscription address from GetUrlPush or the UrlPush setter; empty means the
        /// next GetUrlPush asks the server.
        /// </summary>
        private static string mUrlPush = string.Empty;
        /// <summary>
        /// Post address, the base plus /push whenever it is set by GetPostUrl or the UrlPostBase
        /// setter.
        /// </summary>
        private static string mUrlPost = string.Empty;
        /// <summary>
        /// Base post address taken from the push_pub_url field. GetSession and UrlPostNoPrivate
        /// return forms of it, and its being empty is what makes those two trigger a fetch.
        /// </summary>
        private static string mUrlPostBase = string.Empty;

        private static string mUrlPushToDevice = string.Empty;
        #endregion

        /// <summary>
        /// Clears the push and post URL.
        /// </summary>
        public static void ClearPushAndPostUrl()
        {
            // Emptying these three fields makes the next GetUrlPush, UrlPost, GetSession or
            // UrlPostNoPrivate call request the addresses again. mUseTCP and the plist cache are
            // left as they are.
            mUrlPost = string.Empty;
            mUrlPush = string.Empty;
            mUrlPostBase = string.Empty;
        }
        public static string GetSession(string acctID, out string strRet, out string strErr)
        {
            strRet = string.Empty;
            strErr = string.Empty;
            // The base is fetched only when none is cached. In that case strRet and strErr report
            // GetPostUrl's last reply and error; otherwise they stay empty.
            if (string.IsNullOrEmpty(mUrlPostBase))
            {
                GetPostUrl(acctID, out strRet, out strErr);
            }
            string strUrl = loadValueFromPlist("UrlGetSession");
            // Returns empty if the base could not be obtained after GetPostUrl's attempts or the
            // UrlGetSession entry is missing, so callers must test for an empty result.
            if (string.IsNullOrEmpty(mUrlPostBase) || string.IsNullOrEmpty(strUrl))
            {
                return string.Empty;
            }
            // The UrlGetSession entry is a format template whose {0} is replaced by the base post
            // address without the /push suffix.
            return string.Format(strUrl, mUrlPostBase);
        }
        /// <summary>
        /// Urls the post no private.
        /// </summary>
        /// <returns>The post no private.</returns>
        /// <param name="acctID">Acct I.</param>
        public static string UrlPostNoPrivate(string acctID)
        {
            string strRet;
            string strErr;
            // Same lazy fetch as GetSession, but the fetch's reply and error are discarded.
            // Returns the base without /push, or empty when every attempt failed.
            if (string.IsNullOrEmpty(mUrlPostBase))
            {
                GetPostUrl(acctID, out strRet, out strErr);
            }
            return mUrlPostBase;
        }
        /// <summary>
        /// 对配置文件中的url 进行加密
        /// </summary>
        public static void Encrypt()
        {
            try
            {
				// Picks the same file loadValueFromPlist reads, so the values encrypted here are
				// the ones later decrypted there.
				string path = tbCommon.GetResourceFile("Script", !tbCommon.IsDebug ? "Setting.plist" : "Setting_debug.plist");
                if (File.Exists(path))
                {
                    NSMutableDictionary dict = NSMutableDictionary.FromFile(path);
                    // UrlEU acts as a marker. Once it is present, the file is treated as already
                    // encrypted and left untouched, so a second run does not encrypt the values
                    // twice.
                    NSObject obj =  dict.ValueForKey(new NSString("UrlEU"));
                    if (obj == null)
                    {
                        // The marker is added before the loop, so it is rewritten in encrypted
                        // form along with the other entries; only its presence is checked later.
                        dict.Add(new NSString("UrlEU"), new NSString("EncryptString"));
                        foreach(NSObject key in dict.Keys)
                        {
                            obj = dict[key];
                            if (obj != null)
                            {
                                
                                string str = dict[key].ToString();
                                dict.Remove(key);
                                // Each value is replaced by AirHelper.GetEncryptString applied to
                                // its string form.
                                dict.Add(key, new NSString(AirHelper.GetEncryptString(str)));
                            }
                        }
                        // With atomically set to true, Foundation writes to a temporary file and
                        // then moves it into place, so an interrupted write leaves the old plist.
                        dict.WriteToFile(path, true);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Failures are logged with their stack trace and not rethrown, so callers cannot
                // tell whether encryption happened.
                quameVik.CoreFoundation.Common.LogException(ex.StackTrace, "Encrypt");
            }
        }
        private static string loadValueFromPlist(string key)
        {
            string strValue = string.Empty;
            try
            {
                // A cache hit skips the file entirely.
                _dictUrl.TryGetValue(key, out strValue);
                if (strValue.IsEmpty())
                {
					// Debug builds read Setting_debug.plist and others read Setting.plist, both
					// resolved under the Script resource folder by tbCommon.GetResourceFile.
					string path = tbCommon.GetResourceFile("Script", !tbCommon.IsDebug ? "Setting.plist" : "Setting_debug.plist");

                    if (File.Exists(path))
                    {
                        NSMutableDictionary dict = NSMutableDictionary.FromFile(path);
                        // A missing key, or a value that is not an NSString, gives null here, and
                        // nothing is decrypted.
                        NSString value = dict.ValueForKey(new NSString(key)) as Foundation.NSString;
                        if (value != null)
                        {
                            strValue = value.ToString();
                            // Values are stored encrypted (see Encrypt) and decrypted again on
                            // each cache miss.
                            strValue = AirHelper.GetDescryptString(strValue);

                        }
                       
                    }
                    // Empty results are not cached, so a missing key is looked up in the file
                    // again on every access.
                    if (!strValue.IsEmpty())
                    {
                        _dictUrl.Add(key, strValue);
                    }
                }

            }
            catch (System.Exception ex)
            {
                // Errors are logged and swallowed, and the caller gets whatever strValue held at
                // that point.
                quameVik.CoreFoundation.Common.LogException(ex.StackTrace, "loadValueFromPlist");
            }
            return strValue;
        }
        
        public static string GetUrlPush(string acctID, out string strRet, out string strErr)
        {
            strErr = string.Empty;
            strRet = string.Empty;
            // The server is asked only when no push address is cached. Unlike GetPostUrl, this
            // makes a single attempt, so a failed reply leaves mUrlPush empty and the next call
            // tries again.
            if (string.IsNullOrEmpty(mUrlPush))
            {
                NSError err = null;
                // The UrlPushLB template receives the account ID as {0} and
                // AirHelper.GetPCPushKey(acctID) as {1}. WebHelper.GetString reports failure
                // through err.
                string str = WebHelper.GetString(string.Format(UrlPushLB, acctID, AirHelper.GetPCPushKey(acctID)), out err);

                strRet = str;
                if (err != null)
                {
                    strErr = err.ToString();
                }
                if (!string.IsNullOrEmpty(str))
                {
                    quameVik.CoreFoundation.JsonObject obj = quameVik.CoreFoundation.JsonParser.ParseJson(str) as quameVik.CoreFoundation.JsonObject;
                    if (obj != null)
                    {
                        // UseTCP picks which field of the reply is kept: push_tcp_sub_url for TCP,
                        // push_ws_sub_url otherwise. A reply missing the chosen field leaves the
                        // cache empty.
                        if (UseTCP)
                        {
                            if (obj.ContainsKey("push_tcp_sub_url"))
                            {
                                mUrlPush = (obj["push_tcp_sub_url"] as quameVik.CoreFoundation.JsonString).Value;
                            }
                        }
                        else
                        {
                            if (obj.ContainsKey("push_ws_sub_url"))
                            {
                                mUrlPush = (obj["push_ws_sub_url"] as quameVik.CoreFoundation.JsonString).Value;
                            }
                        }
                    }
                }
            }
            return mUrlPush;
        }
        public static string UrlPost(string acctID, out string strRet, out string strErr)
        {
            strRet = string.Empty;
            strErr = string.Empty;
            // Fills mUrlPost lazily via GetPostUrl; strRet and strErr are filled only when that
            // fetch runs.
            if (string.IsNullOrEmpty(mUrlPost))
            {
                GetPostUrl(acctID, out strRet, out strErr);
            }
            return mUrlPost;
        }
        static void GetPostUrl(string acctID, out string strRet, out string strErr)
        {
            // Up to three requests are made. An empty reply, a non-object reply or one without
            // push_pub_url each uses up one attempt, and the loop stops at the first reply that
            // has the field.
            int tryMost = 3;
            int tryCount = 0;
            strRet = string.Empty;
            strErr = string.Empty;
            while (tryCount < tryMost)
            {
                NSError err = null;
                string strUrl = string.Format(UrlPostLB, acctID, AirHelper.GetPCPushKey(acctID));
                string str = WebHelper.GetString(strUrl, out err);
                // strRet is overwritten on each attempt and so describes the last request. strErr
                // is set only when err is non-null, so it can still hold an earlier attempt's
                // error.
                strRet = str;
                if (err != null)
                {
                    strErr = err.ToString();
                }   
                // Every raw reply is logged, including empty ones.
                quameVik.CoreFoundation.Common.Log(string.Format("sub address: {0}", str));
                if (string.IsNullOrEmpty(str))
                {
                    tryCount++;
                    continue;
                }
                quameVik.CoreFoundation.JsonObject obj = quameVik.CoreFoundation.JsonParser.ParseJson(str) as quameVik.CoreFoundation.JsonObject;
                if (obj != null && obj.ContainsKey("push_pub_url"))
                {
                    // Example: a push_pub_url of B sets mUrlPostBase to B and mUrlPost to B/push.
                    mUrlPostBase = (obj["push_pub_url"] as quameVik.CoreFoundation.JsonString).Value;
                    mUrlPost = string.Format("{0}/push", mUrlPostBase);
                    break;
                }
                tryCount++;
            }
        }
		// 本次请求时所使用的serverTimestamp（从ssl/cert/get接口中获得，单位毫秒）

		private static long mServerTimeStamp ;
		/// <summary>
		/// Plain static storage with no conversion or validation; it reads 0 until something sets
		/// it.
		/// </summary>
		public static long ServerTimeStamp {
			get {
				return mServerTimeStamp;
			}
			set {
				mServerTimeStamp = value;
			}
		}
        public static string  EnableNotificationAndroidSDKVersion
        {
            get
            {
                // Returned as a string, not a number, so callers compare or parse it themselves.
                return "13";
            }
        }
     }
}
