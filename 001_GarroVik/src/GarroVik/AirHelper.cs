/*
 * Helper methods for the macOS client, in three groups. The first opens web pages in the default
 * browser, adding the session token or basic query info on a background worker first. The second
 * builds the sign-up, login and auto-login requests: it puts JSON payloads in a DES-encrypted hex
 * field "q", posts them with a limited number of retries, and wraps the parsed reply in an
 * ExecuteResult. The third drives adb through /bin/bash with NSTask, to list USB phones and to
 * push and run the port-query tool before it starts, checks or kills the mirror services on the
 * phone. DoTask does not wait for the process, so the mirror routines put fixed SpinWait delays
 * between dependent adb steps. Shared state lives in AirConfig.Share, AirSocket.Shares and
 * AppDelegate.Share; this class keeps no mutable fields of its own.
 */
using System;
using System.ComponentModel;
using System.IO;
using AppKit;
using Foundation;
using Newtonsoft.Json.Linq;
using SeldeVia;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Threading;
using System.Security.Cryptography;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// Static-only helper with no instance state; every member can be called from any thread, but
    /// the update check and OpenUrl touch AppKit objects and should complete on the UI thread.
    /// </summary>
    public class AirHelper
    {
        /// <summary>
        /// Numeric middle part of the push keys built by GetPCPushKey (always 200) and
        /// GetPhonePushKey (100 for Android, 400 otherwise).
        /// </summary>
        public enum PushKeyEnum
        {
            P_Android = 100,
            P_WindowAndMac = 200,
            P_iOS = 400
        }

        #region Property

        /// <summary>
        /// Appends the session token on a BackgroundWorker thread, then opens the result in
        /// RunWorkerCompleted. That event is raised on the synchronization context that started the
        /// worker, usually the UI thread.
        /// </summary>
        public static void OpenUrlUseToken(string url, Action action = null, bool appendBasicInfo = true)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                try
                {
                    url += (url.Contains("?") ? "&" : "?") + String.Format(WebHelper.ZH_USE_TOKEN_URL_FORMAT, AirSocket.Shares.GetToken());
                }
                catch { }
                e.Result = url;
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                try
                {
                    // Exceptions from opening are swallowed, so the callback below still runs and
                    // the caller is never told whether a page opened.
                    OpenUrl((string)e.Result, appendBasicInfo);
                }
                catch { }
                finally
                {
                    // Runs in finally, so the optional callback fires once after each attempt,
                    // whether it succeeded or not.
                    action?.Invoke();
                }
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Opens a URL in the default browser after validation, an optional domain check and
        /// optional basic-info query parameters. Every failure is logged and swallowed.
        /// </summary>
        public static void OpenUrl(string url, bool appendBasicInfo = true, bool checkDomain = true)
        {
            try
            {
                if (url.IsEmpty())
                {
                    return;
                }

                // Any brace in the URL, such as an unfilled "{0}" format placeholder, makes the
                // URL be logged and dropped instead of opened.
                if (url.IndexOf('{') >= 0 || url.IndexOf('}') >= 0)
                {
                    Log.Information("url:{0} is invalid", url);
					return;
                }

				// The CheckDomain extension is applied only when checkDomain is true. Otherwise
				// the URL goes to the browser as given.
				string urlDomain = checkDomain ? url.CheckDomain() : url;
            
                if (appendBasicInfo)
                {
                    // Callers that already put the basic info into the URL (GotoExchange,
                    // GoGarroVikPremium) pass appendBasicInfo false so it is not added twice.
                    urlDomain = WebHelper.Share.AppendBasicInfoToUrl(urlDomain);
                }

                var nsurl = new NSUrl(urlDomain);
                if (nsurl != null)
                {
                    NSWorkspace.SharedWorkspace.OpenUrl(nsurl);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, nameof(OpenUrl));
            }
        }

        /// <summary>
        /// Starts chmod -R +x on the folder and returns at once without waiting for it to finish. A
        /// failure to start is only logged.
        /// </summary>
        public static void ChmodFolder(string fname)
        {
            try
            {
                Process.Start("chmod", $" -R +x '{fname}'");
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Chmod");
            }
        }

        /// <summary>
        /// Same as ChmodFolder, without -R: only the named file is marked executable, and the call
        /// does not wait for chmod.
        /// </summary>
        public static void ChmodFile(string fname)
        {
            try
            {
                Process.Start("chmod", $" +x '{fname}'");
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Chmod");
            }
        }

        public static string GarroVikIconFileName
        {
            get
            {
                return "feedback_logo";
            }
        }

        /// <summary>
        /// "public.file-url" is the uniform type identifier that the macOS pasteboard uses for
        /// dragged file URLs.
        /// </summary>
        public static string DraggingPasteboardKey
        {
            get
            {
                return "public.file-url";
            }
        }

        public static string CustomPushIdentifier
        {
            get
            {
                return "push_connect_failed";
            }
        }

        /// <summary>
        /// Package name of the phone app. It is sent as package_id in login requests, passed with
        /// -n when the stream service starts, and used with dumpsys in GetGarroVikVersion.
        /// </summary>
        public static string GarroVikSku
        {
            get
            {
                return "com.sand.garrovik";
            }
        }

        public static string GarroVikIconFile
        {
            get
            {
                return ResourcesHelper.GetImageFile("feedback_logo.tiff");
            }
        }

        public static string AddFriendKey
        {
            get
            {
                return "#addFriend#";
            }
        }

        /// <summary>
        /// Sent as the device_type field of every sign-up and login payload, and as device_type in
        /// the E2EE query.
        /// </summary>
        public static string Device_Type
        {
            get { return "3"; }
        }

        /// <summary>
        /// service路径
        /// </summary>
        public static string LibvncServerPath
        {
            // Fixed on-device path of the older mirror library. StartAirMirrorWithoutRoot and
            // HasOpenAirMirror use it when the app version is below the 30270 check, and as a
            // fallback launch path.
            get { return "./data/data/com.sand.garrovik/lib/libvncServer.so"; }
        }
        /// <summary>
        /// service路径
        /// </summary>
        public static string LibvncServerShortPath
        {
            // Short library name. getLibServerPath looks for it by default, and the `ps -e`
            // process check uses it on devices flagged as API level 26 or higher.
            get { return "libvncServer.so"; }
        }
        /// <summary>
        /// Stream service路径
        /// </summary>
        public static string LibStreamingServerPath
        {
            // Fixed fallback path of the stream service library, used when the path found in the
            // package's lib folder fails to start.
            get { return "/data/data/com.sand.garrovik/lib/libadjServer.so"; }
        }

        /// <summary>
        /// Stream library name looked up in the package lib folder, and grepped for in the process
        /// list on API level 26+ devices.
        /// </summary>
        public static string LibStreamServerShortPath
        {
            get { return "libadjServer.so"; }
        }

        #endregion

        /// <summary>
        /// Sent as the "expire" field of the login request built by GetLoginReq. FriendExpire holds
        /// the same value.
        /// </summary>
        public static int Expire
        {
            get { return 604800; }
        }

        public static int FriendExpire
        {
            get { return 604800; }
        }

        // The "val" of a push the phone takes in (SendMsg, SendFriendMsg) and of a wake-up push;
        // the phone's values are not in this code, so these hold placeholders as Common.Salt does.
        public const string InnerSendMsg = "INNER_SEND_MSG_PLACEHOLDER";

        public const string WakeupString = "WAKEUP_PLACEHOLDER";

        // The address a shared (remote-support) device is listed with; it has no LAN socket.
        public const string Const_ShareDeviceIPStr = "SHARE_DEVICE_IP_PLACEHOLDER";

        // This Mac's own id, under which a signed-in user's local data is kept.
        public static string GetLocalId()
        {
            return Common.GetMacUUID();
        }

        // The model number kept with the account's saved sign-in: the hash of the account and
        // this Mac's id.
        public static string GenerateModelNumber(string account)
        {
            return Common.GetHashString(account + GetLocalId());
        }

        //返回加密验证请求的字符串
        public static string EncryptCheckLoginString(String str, AirDevice dev)
        {
            // The DES key is the first four characters of DeviceID followed by the first four of
            // LogicKey. For example, "ab12…" and "9f8e…" give "ab129f8e". Its UTF-8 bytes serve as
            // both key and IV. Either id shorter than four characters makes Substring throw.
            string strKey = string.Format("{0}{1}", dev.DeviceID.Substring(0, 4), dev.LogicKey.Substring(0, 4));
            byte[] keys = System.Text.Encoding.UTF8.GetBytes(strKey);
            return GetEncryptString(str, keys);
        }

        //返回加密E2EE请求的Uri
        public static string GetEncryptE2eeForUri(AirDevice dev, string strRealUrl, bool containIPAddress = true)
        {
            // Does nothing when E2EE is off: the URL comes back unchanged.
            if (dev.EnableE2ee)
            {
                UriBuilder uriBuilder = new UriBuilder(strRealUrl);
                string strInfo = string.Format("{0}{1}", uriBuilder.Query.TrimStart('?'), uriBuilder.Fragment);
                // The original query and fragment are replaced by q=<encrypted, URL-encoded> and
                // device_type=3. The fragment is cleared on the next line so it does not leak in
                // clear text.
                uriBuilder.Query = string.Format("q={0}&device_type={1}", GetE2eeEncryptString(dev, strInfo), Device_Type);
                uriBuilder.Fragment = string.Empty;

                // With containIPAddress false, only path and query are returned, for example
                // "/p?q=…&device_type=3", for callers that prefix their own host.
                strRealUrl = containIPAddress ? uriBuilder.ToString() : string.Format("{0}{1}", uriBuilder.Path, uriBuilder.Query);
            }

            return strRealUrl;
        }

        //返回加密E2EE请求的字符串
        public static string GetE2eeEncryptString(AirDevice dev, string value)
		{
			var enStr = value;
            if (dev.EnableE2ee)
			{
                // AES with the device's ASKey and the shared Common.AES_KEY. The output is
                // URL-encoded because it travels inside a query string.
                var encryptStr = new AESHelper(dev.ASKey, Common.AES_KEY).Encrypto(value);
                enStr = WebHelper.Share.UrlEncode(encryptStr);
            }

			return enStr;
        }

        //返回加密字符串
        public static string GetEncryptString(string value, byte[] keys = null)
		{
			var strResult = "";
            if (keys == null)
            {
                keys = System.Text.Encoding.UTF8.GetBytes(Common.GET_USER_INFO_KEY);
            }

            if (value.IsNotEmpty())
			{
				var data = Common.EncryptDES(System.Text.Encoding.UTF8.GetBytes(value), keys, keys);

				if (data != null)
				{
					strResult = Common.ToHexString(data);
				}
			}

			return strResult;
		}

        //返回加密字符串
        public static byte[] GetEncryptArrayForParamQ(string json, byte[] keys = null)
        {
            // Encrypts the JSON to hex, then form-encodes it as the single field q=<hex>. The
            // returned bytes are the POST body used by the sign-up requests.
            string enKeyStr = AirHelper.GetEncryptString(json, keys);

            NameValueCollection nvs = new NameValueCollection();
            nvs.Add("q", enKeyStr);
            var postData = WebEncode.CollectionToBytes(nvs);

            return postData;
        }

        //返回解密字符串
        public static string GetDecryptString(string value, byte[] keys = null)
        {
            // Same as the overload below, with the success flag dropped. The caller cannot tell a
            // failed decrypt from plain input, because both return the input text.
            return GetDecryptString(value, out bool result, keys);
        }

        //返回解密字符串
        public static string GetDecryptString(string str, out bool blnDecryptResult, byte[] keys = null)
        {
            var result = str;
            blnDecryptResult = false;

            if (keys == null)
            {
                keys = System.Text.Encoding.Default.GetBytes(Common.GET_USER_INFO_KEY);
            }

            if (!str.IsEmpty())
			{
                try
                {
                    // Tries the given (or default) key first, then AirCommon.Get_New_Key as a
                    // second key, so text encrypted with either key can be read.
                    var decResult = Common.DecryptDES(Common.FromHexString(str), keys, keys);
                    if (decResult == null)
                    {
                        decResult = Common.DecryptDES(Common.FromHexString(str), AirCommon.Get_New_Key, AirCommon.Get_New_Key);
                    }

                    if (decResult != null)
                    {
                        result = System.Text.Encoding.UTF8.GetString(decResult);
                        blnDecryptResult = true;
                    }
                }
                catch (Exception ex)
				{
                    // Exceptions, for example from FromHexString on non-hex input, are logged with
                    // the input text, and the original string is returned.
                    Log.Warning("GetDecryptString -> Descrypt Failure, str: {0}", str);
				}

                
            }

            return result;
		}


        /// <summary>
        /// 7bb 之后的版本
        /// </summary>
        /// <returns>The encrypt string.</returns>
        /// <param name="str">String.</param>
        /// <param name="dev">Device.</param>
        public static string GetEncryptString(string str, AirDevice dev)
		{
			var result = str;

            if (!str.IsEmpty() && !dev.EnKey.IsEmpty())
			{
                try
				{
                    byte[] desKey = null;
                    if (dev.AppVersion.ToInt32() >= 30200 && dev.EnKey.Length >= 16)
                    {
                        var serverToken = dev.Token7bb;
                        // On the newer path, a missing Token7bb means no key can be built, so the
                        // plaintext is returned as is.
                        if (serverToken.IsEmpty()) return result;

                        desKey = Common.FromHexString(SeldeVia.Common.XorDk(serverToken, dev.EnKey));
                    }
                    else
                    {
                        desKey = System.Text.Encoding.Default.GetBytes(dev.EnKey);
                    }
                    // Returns hex DES output. On any exception, or when str or EnKey is empty, the
                    // input is returned unencrypted.
                    result = Common.ToHexString(Common.EncryptDES(System.Text.Encoding.UTF8.GetBytes(str), desKey, desKey));
                }
                catch (Exception ex)
				{
                    Log.Warning("GetDecryptString -> Descrypt Failure, str: {0}", str);
                }
            }

			return result;
		}

        //返回解密字符串
        /// <summary>
        /// 7bb 之后的版本
        /// </summary>
        /// <returns>The decrypted string.</returns>
        /// <param name="str">String.</param>
        /// <param name="dev">Device.</param>
        public static string GetDecryptString(string str, AirDevice dev)
        {
            var result = str;
            if (!str.IsEmpty() && !dev.EnKey.IsEmpty())
            {
                try
				{
                    byte[] desKey = null;
                    if (dev.AppVersion.ToInt32() >= 30200 && dev.EnKey.Length >= 16)
                    {
                        var serverToken = dev.Token7bb;
                        if (serverToken.IsEmpty()) return result;
                        desKey = Common.FromHexString(SeldeVia.Common.XorDk(serverToken, dev.EnKey));
                    }
                    else
                    {
                        desKey = System.Text.Encoding.Default.GetBytes(dev.EnKey);
                    }
                    // A null DES result leaves result as the original hex string, so on failure
                    // the caller gets the ciphertext back.
                    var decResult = Common.DecryptDES(Common.FromHexString(str), desKey, desKey);
                    if (decResult != null)
                    {
                        result = System.Text.Encoding.UTF8.GetString(decResult);
                    }
                }
                catch (Exception ex)
				{
                    Log.Warning("GetDecryptString -> Descrypt Failure, str: {0}", str);
                }
            }

            return result;
        }

        /// <summary>
        /// True only when the device's API level is strictly above the configured level. With a
        /// setting of "18", API level 19 gives true and 18 gives false. A null string converts to
        /// 0, and non-numeric text throws FormatException, which is not caught here.
        /// </summary>
        public static bool CanShowNotificationServiceGuide(AirDevice dev)
		{
            var sdkVersion = Convert.ToInt32(AirSetting.EnableNotificationAndroidSDKVersion);
            if (Convert.ToInt32(dev.SDKApiLevel) > sdkVersion)
            {
                return true;
            }
            else 
            {
                return false;
            }
		}

		public static string GetNickName(string strMail)
		{
			var str = string.Empty;
			if (!strMail.IsEmpty())
			{
				var index = strMail.LastIndexOf('@');
				if (index != -1)
				{
					str = strMail.Substring(0, index);
				}	
			}

			return str;
		}

		#region sign_up

		/// <summary>
		/// Asks the server to send a verification mail. Code is -1 unless a reply containing "code"
		/// parses. Code 1 only means a reply was parsed: the server's own verdict is inside Value.
		/// </summary>
		public static ExecuteResult SendEmailVerify(string acct)
		{
            ExecuteResult result = ExecuteResult.Empty;
			result.Code = -1;

			try
			{
				ExecuteResult er = ExecuteResult.Empty;
				JsonObject jo = null;

                JObject joData = new JObject();
                joData.Add("mail", acct);
				joData.Add("type", 2);
                joData.Add("device_type", Device_Type);
                var postData = AirHelper.GetEncryptArrayForParamQ(joData.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_New_Key);

                string url = AirSetting.UrlSendEmailVerify;
                // The "\"code\"" substring test keeps non-JSON bodies, such as error pages, away
                // from the parser.
                string responseStr = WebHelper.Share.PostDataNoChecked(url, postData).ToString();
				if (responseStr.Contains("\"code\""))
				{
					jo = JsonParser.ParseString(responseStr);
				}

				if (jo != null)
				{
					result.Value = jo;
					result.Code = 1;
					result.Message = "";
				}
			}
			catch (Exception e)
			{
                // On an exception, Code stays -1 and Message carries the full exception text.
                result.Message = e.ToString();
			}

			return result;
		}

		/// <summary>
		/// Sends the mail verification code together with reg_type "5". Result codes follow
		/// SendEmailVerify: 1 means a reply was parsed, and the server verdict is in Value.
		/// </summary>
		public static ExecuteResult ValidRegister(string acct, string validCode)
		{
            ExecuteResult result = ExecuteResult.Empty;
			result.Code = -1;

			try
			{
                ExecuteResult er = ExecuteResult.Empty;
                JsonObject jo = null;

                JObject joData = new JObject();
                joData.Add("mail", acct);
                joData.Add("verify_code", validCode);
                joData.Add("reg_type", "5");
                joData.Add("type", 2);
                joData.Add("device_type", Device_Type);
                var postData = AirHelper.GetEncryptArrayForParamQ(joData.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_New_Key);
                string url = AirSetting.UrlEmailVerify;
                string responseStr = WebHelper.Share.PostDataNoChecked(url, postData).ToString();
                if (responseStr.Contains("\"code\""))
                {
                    jo = JsonParser.ParseString(responseStr);
                }

				if (jo != null)
				{
					result.Value = jo;
					result.Code = 1;
					result.Message = "";
				}
			}
			catch (Exception e)
			{
                result.Message = e.ToString();
			}

			return result;
		}

		/// <summary>
		/// Registers an account. The encrypted payload goes to the third-party or the normal
		/// registration URL, depending on isThirdPairty.
		/// </summary>
		public static ExecuteResult Register(string acct, string pwd, string nick, string captcha, string phpsessid, bool isThirdPairty)
		{
			ExecuteResult result = ExecuteResult.Empty;
			result.Code = -1;
            var retryCount = 0;

            try
            {
                ExecuteResult er = ExecuteResult.Empty;
                JsonObject jo = null;

                JObject joData = new JObject();
                joData.Add("mail", acct);
                joData.Add("pwd", pwd);
                joData.Add("nickname", nick);
                joData.Add("locale", AirConfig.Share.CLanguageName);
                joData.Add("captcha", captcha);
                joData.Add("reg_type", "5");
                joData.Add("phpsessid", phpsessid);
                joData.Add("from_type", Common.GetChannelID());
                joData.Add("device_type", Device_Type);
                var postData = AirHelper.GetEncryptArrayForParamQ(joData.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_New_Key);
                string url = "";

                if (isThirdPairty)
                {
                    url = AirSetting.UrlThirdPartyRegUser;
                }
                else
                {
					url = AirSetting.UrlGetRegUser;
                }

                // With retryCount starting at 0 and the loop condition retryCount < 1, the body
                // runs once. The extra attempt happens inside the body: after a one-second wait, a
                // second POST is made if the first reply did not parse.
                do
                {
                    er = WebHelper.Share.PostDataNoChecked(url, postData);
                    var responseStr = er.ToString();
                    if (responseStr.Contains("\"code\""))
                    {
                        jo = JsonParser.ParseString(responseStr);
                    }

                    if (jo == null)
                    {
                        Utility.WaitSeconds(1);
                        er = WebHelper.Share.PostDataNoChecked(url, postData);
                        if (er.Code == ResultCode.Success)
                        {
                            responseStr = er.ToString();
                            if (responseStr.Contains("\"code\""))
                            {
                                jo = JsonParser.ParseString(responseStr);
                            }
                        }
                        else
                        {
                            // When the second POST fails at transport level, its ExecuteResult
                            // replaces result. The caller then sees that error's code and message
                            // instead of the default -1.
                            result = er;
                        }
                    }

                    retryCount++;
                } while (jo == null && retryCount < 1);
          

                if (jo != null)
                {
                    result.Value = jo;
                    result.Code = 1;
                    result.Message = "";
                }
            }
            catch (Exception e)
            {
                result.Message = e.ToString();
			}

			return result;
		}

		#endregion

        #region login request

        /*
         * 登录过程中会遇到的几种错误
        * 1.用户邮箱和密码错误
        * 2.用户邮箱为空
        * 3.断网情况下登录错误
        * 4.跨区登录错误
        */
		public static ExecuteResult Login(string acct, string pwd)
		{
			ExecuteResult result = ExecuteResult.Empty;
			result.Code = -1;

            try
            {
                ExecuteResult er = ExecuteResult.Empty;
                var responseStr = "";
                JsonObject jo = null;

                var postData = new NameValueCollection();
                string strLoginReq = AirHelper.GetLoginReq(acct, pwd);
                postData.Add("q", strLoginReq);
                postData.Add("app_ver", Common.GetSoftVersion());
                // The client's E2EE public key and its MD5 hash travel in clear form fields next
                // to the encrypted q payload.
                postData.Add("e2e_enc_pubkey", AirEncryption.Shares.PublicKey);
                postData.Add("e2e_enc_pubkey_hash", AirEncryption.Shares.PublicKeyMd5);
                byte[] rgbPostData = WebEncode.CollectionToBytes(postData);


                er = WebHelper.Share.PostDataNoChecked(AirSetting.UrlLogin, rgbPostData, 20);
                if (er.NoError)
                {
                    responseStr = er.ToString();
                    if (responseStr.Contains("\"code\""))
                    {
                        jo = JsonParser.ParseString(responseStr);
                    }
                }

                for (int i = 0; jo == null && i < 1; i++)
                {
                    Utility.WaitSeconds(1);
                    er = WebHelper.Share.PostDataNoChecked(AirSetting.UrlLogin, rgbPostData, 20);
                    if (er.NoError)
                    {
                        responseStr = er.ToString();
                        if (responseStr.Contains("\"code\""))
                        {
                            jo = JsonParser.ParseString(responseStr);
                        }

                        if (jo != null)
                        {
                            break;
                        }
                    }
                }

                // The result is the last ExecuteResult, whatever its outcome, and Value is the
                // parsed reply or null. Callers must check Value and not only the transport code.
                result = er;
                result.Value = jo;
			}
			catch (Exception e)
			{
				// ErrorCode -1 marks a local exception, as opposed to a server or transport error.
				result.ErrorCode = -1;
                result.Message = e.ToString();
                Log.Warning(e.ToString(), $"{nameof(AirHelper)}.{nameof(Login)}");
            }

			return result;
		}


		/// <summary>
		/// Builds the encrypted q payload for a password login. The uuid field is the MAC address,
		/// DES-encrypted with AirCommon.RgbKey and hex-encoded. The whole JSON is then encrypted
		/// with Get_New_Key.
		/// </summary>
		public static string GetLoginReq(string acct, string pwd)
		{
            var uuid = Convert.ToString(Common.ToHexString(Common.EncryptDES(System.Text.Encoding.UTF8.GetBytes(Common.GetMacAddress()), AirCommon.RgbKey, AirCommon.RgbKey)));

            JObject joData = new JObject();
            joData.Add("mail", acct);
            joData.Add("pwd", pwd);
            joData.Add("uuid", uuid);
            joData.Add("package_id", AirHelper.GarroVikSku);
            joData.Add("device_type", Device_Type);
            joData.Add("expire", Expire.ToString());
            // unique_id joins the stored device id and the MAC address with a comma, for example
            // "<id>,<mac>". AutoLogin sends it in the same format.
            joData.Add("unique_id", AirConfig.Share.Unique_Device_ID + "," + Common.GetMacAddress());
            joData.Add("pubkey", "1");
            joData.Add("lang", AirConfig.Share.CLanguageName);
            joData.Add("local_port", AirFileServer.FILE_SERVER_PORT);
            joData.Add("mac", Common.GetMacAddress());
            joData.Add("channel", Common.GetChannelID());
            joData.Add("local_ip", Common.GetIPAddress());
            joData.Add("os_type", Common.GetMacOSVersion());
            joData.Add("name", Common.GetComputerName());
            joData.Add("app_channel", Common.GetChannelID());
            joData.Add("app_version", Common.GetSoftVersion());

            return AirHelper.GetEncryptString(joData.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_New_Key);
		}

		/// <summary>
		/// Token-based login. It sends the raw MAC as uuid, where GetLoginReq encrypts it, and
		/// is_tp_signin 1 for third-party sign-in. It makes up to four POSTs in total.
		/// </summary>
		public static ExecuteResult AutoLogin(string acct, string strAutoToken, bool isThirdLogin)
        {
			ExecuteResult result = ExecuteResult.Empty;
			result.Code = -1;

            Log.Information($"login log: start auto login: {DateTimeHelper.CurrentUnixMilliseconds}");
            try
			{
                ExecuteResult er = ExecuteResult.Empty;
                var postData = new NameValueCollection();
                var responseStr = "";
                string loginReqJson = "";
                JsonObject jo = null;
                JObject joData = new JObject();
                joData.Add("token", strAutoToken);
                joData.Add("pubkey", "1");
                joData.Add("device_type", Device_Type);
                joData.Add("unique_id", AirConfig.Share.Unique_Device_ID + "," + Common.GetMacAddress());
                joData.Add("lang", AirConfig.Share.CLanguageName);
                joData.Add("local_port", AirFileServer.FILE_SERVER_PORT);
                joData.Add("mac", Common.GetMacAddress());
                joData.Add("channel", Common.GetChannelID());
                joData.Add("local_ip", Common.GetIPAddress());
                joData.Add("os_type", Common.GetMacOSVersion());
                joData.Add("name", Common.GetComputerName());
                joData.Add("app_channel", Common.GetChannelID());
                joData.Add("app_version", Common.GetSoftVersion());
                joData.Add("uuid", Common.GetMacAddress());
                joData.Add("package_id", GarroVikSku);
                joData.Add("mail", acct);
                joData.Add("is_tp_signin", isThirdLogin ? 1 : 0);
              
                loginReqJson = joData.ToString(Newtonsoft.Json.Formatting.None);
                loginReqJson = AirHelper.GetEncryptString(loginReqJson, AirCommon.Get_New_Key);
                postData.Add("q", loginReqJson);
                postData.Add("app_ver", Common.GetSoftVersion());
                postData.Add("e2e_enc_pubkey", AirEncryption.Shares.PublicKey);
                postData.Add("e2e_enc_pubkey_hash", AirEncryption.Shares.PublicKeyMd5);
                byte[] rgbPostData = WebEncode.CollectionToBytes(postData);
				
                er = WebHelper.Share.PostDataNoChecked(AirSetting.UrlAutoLogin, rgbPostData, 20);
                if (er.NoError)
                {
                    responseStr = er.ToString();
                    if (responseStr.Contains("\"code\""))
                    {
                        // Uses the JSON already parsed by ExecuteResult when there is one, and
                        // parses the body text only as a fallback.
                        jo = er.JsonObject ?? JsonParser.ParseString(responseStr);
                    }
                }

                // Retries up to three times, 0.1 seconds apart, while the result is not IsOk or no
                // JSON was parsed. A retry stops early as soon as a reply is IsOk, even if its
                // body did not parse.
                for (int i = 0; (!er.IsOk || jo == null) && i < 3; i++)
                {
                    Utility.WaitSeconds(0.1);
                    er = WebHelper.Share.PostDataNoChecked(AirSetting.UrlAutoLogin, rgbPostData, 20);
                    if (er.NoError)
                    {
                        responseStr = er.ToString();
                        if (responseStr.Contains("\"code\""))
                        {
                            jo = er.JsonObject ?? JsonParser.ParseString(responseStr);
                        }

                        if (er.IsOk)
                        {
                            break;
                        }
                    }
                   
                }
                
                // As in Login, the last ExecuteResult is returned with Value set to the parsed
                // reply, which may be null.
                result = er;
                result.Value = jo;
                Log.Information($"login log: end auto login: {DateTimeHelper.CurrentUnixMilliseconds}");
            }
            catch (Exception e)
			{
                result.ErrorCode = -1;
				result.Message = e.ToString();
            }
			return result;
		}
		#endregion


		#region 绑定设备

		#region Get IP && return JsonPath

		// url带port, 实时流, Android 和Window 都可以用
		public static JsonObject GetLbAddress(string id, string type)
		{
			JsonObject result = null;
			string strParameters = "";

			var type2 = type.ToLower();
			switch (type2)
			{
				case "gopush":
					// gopush alone also carries the PC push key built from the id, for example
					// "p-200-u1" in a release build.
					strParameters = string.Format("id={0}&key={1}&st={2}&dt={3}&side={4}", id, GetPCPushKey(id), type, "jsonp", "sub");
					break;
				case "data":
					strParameters = string.Format("id={0}&st={1}&dt={2}&side={3}", id, type, "jsonp", "web");
					break;
				case "bitdata":
					strParameters = string.Format("id={0}&st={1}&dt={2}&side={3}", id, type, "jsonp", "web");
					break;
                case "camera":
                    strParameters = string.Format("id={0}&st={1}&side={2}", id, type, "all");
                    break;
                case "airmirror":
					strParameters = string.Format("id={0}&st={1}&side={2}", id, type, "all");
					break;
				default:
					break;
			}

			string liveUrl = string.Format("{0}?{1}", AirSetting.UrlLbPrefix, strParameters);
			var er = WebHelper.Share.GetString(liveUrl);
			if (er.Code == ResultCode.Success)
			{
				var str = er.ToString();
				if (str.IsNotEmpty())
				{
					result = JsonParser.ParseString(str);
				}
			}

			return result;
		}

        /// <summary>
        /// 获取data数据的地址, 目前只有文件管理使用到
        /// </summary>
        public static JsonObject GetLBDataAddress(string deviceID)
        {
            JsonObject joResult = null;
            ExecuteResult erResult = null;

            try
            {
                // The device id is URL-encoded before it goes into the UrlDataLB format string.
                var dataLBUrl = string.Format(AirSetting.UrlDataLB, WebHelper.Share.UrlEncode(deviceID));
                erResult = WebHelper.Share.GetString(dataLBUrl);
                if (erResult.Code == ResultCode.Success)
                {
                    var resultString = erResult.ToString();
                    if (!resultString.IsEmpty())
                    {
                        joResult = JsonParser.ParseString(resultString);
                    }
                }
                else
                {
                    Log.Information("GetDataAddress -> Code={0}, Message={1}", erResult.ReturnCode, erResult.Message);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                erResult = new ExecuteResult(-1, e.ToString());
                Log.Warning(e, $"{nameof(AirHelper)}.GetDataAddress");
            }

            if (joResult == null)
            {
                JsonObject temp = new JsonObject();
                temp.Add("GetDataAddress", 0);
                temp.Add("ErrorCode", erResult.Code);
                temp.Add("ErrorText", erResult.Message);
                joResult = temp;
            }


            return joResult;
        }

        /// <summary>
        /// Looks up the bitdata server for a device and SIM id, both URL-encoded into UrlBitDataLB.
        /// Returns null on any failure; the reason is only logged.
        /// </summary>
        public static JsonObject GetBitDataAddress(string deviceID, string imsi)
        {
            JsonObject joResult = null;

            // 获取json path
            try
            {
                var bitDataLBUrl = string.Format(AirSetting.UrlBitDataLB, WebHelper.Share.UrlEncode(deviceID), WebHelper.Share.UrlEncode(imsi));
                var er = WebHelper.Share.GetString(bitDataLBUrl);
                if (er.Code == ResultCode.Success)
                {
                    var result = er.ToString();

                    if (!result.IsEmpty())
                    {
                        joResult = JsonParser.ParseString(result);
                    }
                    else
                    {
                        Log.Information("GetBitDataAddress result is empty");
                    }
                }
                else
                {
                    Log.Information("GetBitDataAddress -> Code={0},Message={1}", er.ReturnCode, er.Message);
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception e)
            {
                Log.Warning(e, $"{nameof(AirHelper)}.{nameof(GetBitDataAddress)}");
            }

            return joResult;
        }

		#endregion


		/// <summary>
		/// Example: an account "abc" gives "t-200-abc" in a debug build and "p-200-abc" otherwise.
		/// </summary>
		public static string GetPCPushKey(string strAccountID)
		{
			return string.Format("{0}-{1}-{2}", Common.IsDebug ? "t" : "p", (int)PushKeyEnum.P_WindowAndMac, strAccountID);
		}

		/// <summary>
		/// Example: an Android device "d1" in a release build gives "p-100-d1"; with isAndroid
		/// false it gives "p-400-d1".
		/// </summary>
		public static string GetPhonePushKey(string strDeviceId, bool isAndroid)
		{
			// Debug模式下连接到测试的GoPush服务器
			return string.Format("{0}-{1}-{2}", Common.IsDebug ? "t" : "p", (int)(isAndroid ? PushKeyEnum.P_Android : PushKeyEnum.P_iOS), strDeviceId);

		}

		#endregion

		#region 应用程序自动更新

		/// <summary>
		/// 检查更新
		/// </summary>
		/// <param name="showPrompt">Show prompt.</param>
		public static void CheckSoftUpdate(bool showPrompt = true, string upgradeUrl = null, bool isForceCheck = false, bool allowsForceUpdate = true)
		{
			// The full-screen state is stored first, so that while the app is full screen the
			// check is skipped and the flag stays set. Another check can then run when full screen
			// ends.
			AirConfig.Share.CheckSoftUpdateWhenExitFullScreenAppSpace = AirConfig.Share.IsOnFullScreenAppSpace;
			// 若所处的应用程序为全屏状态则取消检查更新，并且在退出全屏状态的时候进行检查更新。所有特意设置了一个全局的配置
			if (AirConfig.Share.CheckSoftUpdateWhenExitFullScreenAppSpace) return;

			string ver = Common.GetSoftVersion();
			int innerVer = Common.GetVersionNumber();
			var localize = Common.GetMacOSVersion();
			BackgroundWorker bw = new BackgroundWorker();
			bw.DoWork += (sender, e) =>
			{
				try
				{
                    // Format arguments in order: current version, the constant 2, URL-encoded
                    // channel, inner version number, 1 or 0 for beta, language. A non-null
                    // upgradeUrl replaces the default URL format.
                    var updateUrl = string.Format(upgradeUrl ?? AirSetting.UrlCheckUpgrade, ver, 2, WebHelper.Share.UrlEncode(Common.GetChannelID()), innerVer, Common.IsBeta ? 1 : 0, AirConfig.Share.CLanguageName);
					// If building or fetching throws, e.Result stays null and the completed
					// handler does nothing.
					e.Result = WebHelper.Share.GetString(updateUrl);
				}
				catch (Exception ex)
				{
					Log.Warning(ex, nameof(CheckSoftUpdate));
				}
			};
			bw.RunWorkerCompleted += (sender, e) =>
			{
				try
				{
					if (e.Result != null)
					{
						ExecuteResult er = e.Result as ExecuteResult;
						if (er.NoError)
						{
							JsonObject jo = JsonParser.ParseString(er.ToString());
							if (jo != null && jo.ContainsKey("code"))
							{
								// 已有新版本
								if (jo.GetInt("code") == 1)
								{
									JsonObject jd = jo.GetObject("data");
									if (jd != null)
									{
										AirSoftUpdateArgs args = new AirSoftUpdateArgs
										{
											CurrentVersion = ver,
											NewVersion = jd.GetString("app_ver"),
											InnerVersion = jd.GetInt("inner_ver"),
											CanIgnore = jd.GetBool("can_ignore"),
											IsForce = jd.GetBool("force_update"),
											HashCode = jd.GetString("md5"),
											FileUrl = jd.GetString("url_download"),
											UpdateLogUrl = jd.GetString("url_updatelog"),
                                            NavigateUrl = jd.GetString("url_navigate")
										};

										// A caller that disallows forced updates turns a forced
										// update into an optional one before any other test.
										if (!allowsForceUpdate)
											args.IsForce = false;

										if (!isForceCheck)
										{
											// Outside forced checks, an update is skipped silently
											// when it is optional, ignorable, and its inner
											// version equals the one the user chose to ignore.
											if (!args.IsForce && args.CanIgnore && AirConfig.Share.IgnoreVersion == args.InnerVersion)
												return;
										}

										UpdateSoftController uc = AppDelegate.Share.UpdateSoftController;
										// An update window that is already visible blocks a second
										// one. A hidden window is replaced.
										if (uc != null && uc.Window.IsVisible)
											return;
										
										AppDelegate.Share.UpdateSoftController = new UpdateSoftController(args);
										AppDelegate.Share.UpdateSoftController.Window.Level = NSWindowLevel.PopUpMenu;

										NSApplication app = NSApplication.SharedApplication;
										app.ActivateIgnoringOtherApps(true);
										// Forced updates open a modal session on the update
										// window. Optional ones attach to the main window, and are
										// not shown at all when there is no main window
										// controller.
										if (args.IsForce)
											app.BeginModalSession(AppDelegate.Share.UpdateSoftController.Window);
										else if (AppDelegate.Share.MWController != null)
											AppDelegate.Share.UpdateSoftController.ShowWindow(AppDelegate.Share.MWController.MainWindow);
									}
								}
								else
								{
									// Any reply code other than 1 counts as "already latest". The
									// alert appears only when showPrompt is true.
									if (showPrompt)
									{
										var alert = new AirAlert(Common.GetApplicationName(), ResourcesHelper.GetString("Common_OK"), ResourcesHelper.GetString("Main_LatestVersion"));
										alert.Alert.RunModal();
									}
								}
							}
						}
						else
						{
							Log.Information("CheckSoftUpdate->Code={0},Message={1}", er.ReturnCode, er.Message);
						}
					}
				}
				catch (Exception ex)
				{
					Log.Warning(ex, nameof(CheckSoftUpdate));
				}
			};
			bw.RunWorkerAsync();
		}

		#endregion


		#region PC端下载设备

		/// <summary>
		/// Android devices only. An AppVersion that does not parse becomes 0 and so counts here (0
		/// &lt;= 67). Non-Android and null devices give false.
		/// </summary>
		public static bool IsGarroVik2x(AirDevice dev)
		{
			if (dev != null)
			{
                if (dev.DeviceType != AirDeviceType.Android) return false;

				int.TryParse(dev.AppVersion, out var version);

				return version <= 67;
			}

			return false;
		}

		/// <summary>
		/// Android app versions from 68 to 30159 inclusive. The lower bound lines up with
		/// IsGarroVik2x's upper bound.
		/// </summary>
		public static bool IsGarroVik3x(AirDevice dev)
		{
			if (dev != null)
			{
                if (dev.DeviceType != AirDeviceType.Android) return false;

				int.TryParse(dev.AppVersion, out var version);

				return version > 67 && version < 30160;
			}

			return false;
		}


        /// <summary>
        /// Android app versions of 30160 or more. The three checks above split all Android versions
        /// with no overlap.
        /// </summary>
        public static bool IsGarroVik4x(AirDevice dev)
        {
            if (dev != null)
            {
                if (dev.DeviceType != AirDeviceType.Android) return false;

                int.TryParse(dev.AppVersion, out var version);

                return version >= 30160;
            }

            return false;
        }

        /// <summary>
        /// Same test as IsGarroVik4x: Android and an app version of 30160 or more.
        /// </summary>
        public static bool IsGarroVik4x4(AirDevice dev)
		{
			if (dev != null)
			{
                if (dev.DeviceType != AirDeviceType.Android) return false;

				int.TryParse(dev.AppVersion, out var version);

				return version >= 30160;
			}

			return false;
		}

		// 是否兼容GarroVik 4的软件, Android 4.4以上, 尚未验证4.3以及以下
		public static bool IsEqualOrGreaterAndroid4x4(AirDevice dev)
		{
			if (dev != null)
			{


                int.TryParse(dev.SDKApiLevel, out var version);

				return version >= 19;
			}

			return false;
		}

		/// <summary>
		/// This check and the API level checks below do not test dev for null, so a null device
		/// throws. A level that does not parse becomes 0: the "less than" checks then return true
		/// and the "at least" checks false.
		/// </summary>
		public static bool IsAndroid4x4(AirDevice dev){
			int.TryParse(dev.SDKApiLevel, out var version);
			return version == 19;
		}

		public static bool IsLessAndroid4x(AirDevice dev)
		{
			int.TryParse(dev.SDKApiLevel, out var version);

			return version < 14;
		}

        public static bool IsAndroid9x(AirDevice dev)
        {
            int.TryParse(dev.SDKApiLevel, out var version);

            return version >= 28;
        }

		public static bool IsLessAndroid4x1(AirDevice dev){
			int.TryParse(dev.SDKApiLevel, out var version);
			return version < 16;
		}

		public static bool IsLessAndroid4x3(AirDevice dev)
		{
			int.TryParse(dev.SDKApiLevel, out var version);
			return version < 18;
		}

		public static bool IsEqualOrGreaterAndroid10x(AirDevice dev)
		{
			int.TryParse(dev.SDKApiLevel, out var version);
			return version >= 29;
		}

		public static bool IsEqualOrGreaterAndroid5x(AirDevice dev)
		{
			int.TryParse(dev.SDKApiLevel, out var version);
			return version >= 21;
		}

		public static bool IsEqualOrGreaterAndroid7x(AirDevice dev)
		{
			int.TryParse(dev.SDKApiLevel, out var version);

			return version >= 24;
		}

		public static bool IsEqualOrGreaterAndroid8x(AirDevice dev)
		{
			int.TryParse(dev.SDKApiLevel, out var version);

			return version >= 26;
		}

        public static bool IsEqualOrGreaterAndroid6x(AirDevice dev)
        {
            int.TryParse(dev.SDKApiLevel, out var version);

            return version >= 23;
		}

		#endregion

		/// <summary>
		/// Opens the account page. Format arguments: filtered language, basic query info and token.
		/// OpenUrl's default appendBasicInfo still applies.
		/// </summary>
		public static void GotoMyAccount(string token)
		{
			OpenUrl(string.Format(AirSetting.UrlManageMyAccount, AirConfig.Share.FilterLanguageName, WebHelper.Share.GetBasicInfoOfUrl(), token));
		}

		public static void GotoGarrovikWeb()
		{
			OpenUrl(string.Format(AirSetting.UrlGarroVik, AirConfig.Share.FilterLanguageName));
		}

		/// <summary>
		/// Builds the exchange URL with basic info on a worker thread. When it contains "{0}"
		/// (compared case-insensitively), the token is substituted there; otherwise it is used as
		/// is. OpenUrl then gets appendBasicInfo false because the info is already present.
		/// </summary>
		public static void GotoExchange(AirPayFromType type){
			var bw = new BackgroundWorker();
			bw.DoWork += (sender, e) => {
				try {
					var url = WebHelper.Share.AppendBasicInfoToUrl(AirConfig.Share.ExchangeUrl);
                    if (url.IndexOf("{0}", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        e.Result = string.Format(url, AirSocket.Shares.GetToken());
                    }
                    else
                    {
                        e.Result = url;
                    }
				} catch {
				}
			};
			bw.RunWorkerCompleted += (sender, e) => {
				try {
					AirHelper.OpenUrl(e.Result as string, false);
				} catch {
				}
			};
			bw.RunWorkerAsync();
		}

		/// <summary>
		/// Picks the purchase page by entry type: adding devices, renewal, or the default premium
		/// page. Each is formatted with language, basic info, token and the numeric type. A failure
		/// leaves e.Result null, and OpenUrl returns at once on an empty URL.
		/// </summary>
		public static void GoGarroVikPremium(AirPayFromType type)
		{
			var bw = new BackgroundWorker();
			bw.DoWork += (sender, e) =>
			{
				try
				{
					var url = "";
					if (type == AirPayFromType.UpdateUseDeviceCount) {
						url = AirSetting.UrlGarroVikAddDevices;
					} else if (type == AirPayFromType.AdvancedAccountExpiration) {
						url = AirSetting.UrlGarroVikRenewal;
					} else {
						url = AirSetting.UrlGarroVikPremium;
					}

					e.Result = string.Format(url,
											AirConfig.Share.FilterLanguageName, 					//语言
											WebHelper.Share.GetBasicInfoOfUrl(), 					//参数的公共部分
											AirSocket.Shares.GetToken(), 							//token
											(int)type);												//支付入口类型
				}
				catch {
				}
			};
			bw.RunWorkerCompleted += (sender, e) =>
			{
				try 
				{
					OpenUrl(e.Result as string, false);
				} 
				catch {
				}
			};
			bw.RunWorkerAsync();
		}

		//是否打印详细的日志
		public static bool IsVerboseLog
		{
			get
			{
				if (IsDevelop)
				{
					return true;
				}

				var result = false;

				try
				{
					var path = System.IO.Path.Combine(Folder.DocumentFolder, "verbose.dll");
					result = File.Exists(path);
				}
				catch
				{

				}

				return result;
			}
			// The setter only creates or deletes the marker file. Setting false while IsDevelop is
			// true still leaves the getter returning true.
			set
			{
				try
				{
					var path = System.IO.Path.Combine(Folder.DocumentFolder, "verbose.dll");

					if (value)
					{
						if (!File.Exists(path))
						{
							File.Create(path).Close();
						}
					}
					else
					{
						if (File.Exists(path))
						{
							File.Delete(path);
						}
					}
				}
				catch
				{

				}
			}
		}

        //是否开发者模式
        public static bool IsDevelop
        {
            get
            {
                var result = false;
                try
                {
                    result = File.Exists(ResourcesHelper.GetFile("Script", "develop.dll"));
                }
                catch
                {

                }

                return result;
            }
        }

        //是否开启自动换渠道号
        public static bool IsAutoChannel
        {
            get
            {
                var result = false;

                try
                {
                    result = File.Exists(ResourcesHelper.GetFile(Folder.DocumentFolder, "autochannel.dll"));
                }
                catch
                {

                }

                return result;
            }
        }
        /// <summary>
        /// 检测OSX本地USB设备，然后搜索对应的设备ID写进garrovik/data/data/xx/...adb.ini  这次由new 方法
        /// </summary>
        public static string GetOSSystem_Profiler(out string deviceNames)
        {
            var deviceSNs = "";
            deviceNames = "";
            try
            {
                var jsonstr = " system_profiler SPUSBDataType ";
                var jsonitem = DoTaskAndReturn("/bin/bash", "-c", jsonstr);
                // Drops the top "USB:" header. Then each remaining "Name:" line followed by a
                // blank line becomes "Name[###]", which marks where getSerialNumber splits the
                // name from the properties.
                jsonitem = jsonitem.Replace("USB:\n\n", "");
                jsonitem = jsonitem.Replace(":\n\n", "[###]");
                int index = 0;
                while (true)
                {
                    if (jsonitem.IsEmpty()) break;

                    // Blocks are separated by blank lines; each pass cuts one block off the front
                    // of the remaining text.
                    index = jsonitem.IndexOf("\n\n", StringComparison.OrdinalIgnoreCase);
                    string jsonitemstr = "";
                    if (index > 0)
                    {
                        // Keeps one trailing '\n' and removes all spaces. "Serial Number:" thus
                        // becomes "SerialNumber:", and a property on the last line still has the
                        // newline that getSerialNumber needs to find its end.
                        jsonitemstr = jsonitem.Substring(0, index + 1).Replace(" ", "");
                        jsonitem = jsonitem.Substring(index + 2);
                    }
                    else
                    {
                        if (!jsonitem.IsNotEmpty()) break;
                        jsonitemstr = jsonitem;
                        jsonitem = "";
                    }
                    if (jsonitemstr.IsNotEmpty())
                    {
                        string name, sn, vid;
                        getSerialNumber(jsonitemstr, out name, out sn, out vid);
                        // Three vendor filters drop devices whose VendorID text contains the
                        // listed strings.
                        if (!vid.ContainsEx("0x05e3", false))
                        {
							//过滤掉MAC本机设备
							if (!vid.ContainsEx("AppleInc.", false))
                            {
                                if (!vid.ContainsEx("GenesysLogic", false))
                                {
                                    // The duplicate test wraps both sides in pipes: with deviceSNs
                                    // "A1|B2", "|A1|B2|" contains "|B2|", so B2 is skipped, while
                                    // "B" alone would not match.
                                    if (sn.IsNotEmpty() && !name.ContainsEx("Virtual", false) && !name.ContainsEx("USBStorage", false) && !string.Format("|{0}|", deviceSNs).Contains(string.Format("|{0}|", sn)))
                                    {
                                        // Drops any text from the first '(' onward, so
                                        // "0x1234(Vendor)" becomes "0x1234" before it is written
                                        // to the adb ini.
                                        index = vid.IndexOf("(", StringComparison.OrdinalIgnoreCase);
                                        if (index >= 0)
                                        {
                                            vid = vid.Substring(0, index);
                                        }
                                        USBDetector.WriteVidToAdbIni(vid);
                                        var androidName = GetAndDroidName(sn);

                                        deviceSNs += (deviceSNs.IsNotEmpty() ? "|" : "") + sn;
                                        // The brand and model name reported by adb is preferred;
                                        // the USB name is used when adb returns nothing.
                                        deviceNames += (deviceNames.IsNotEmpty() ? "|" : "") + (androidName.IsEmpty() ? name : androidName);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, nameof(GetOSSystem_Profiler));
            }
            return deviceSNs;
        }

		/// <summary>
		/// Splits one block at "[###]" into the device name and its properties. When the marker is
		/// missing, Substring(0, -1) throws, the error is logged, and all three outputs stay "".
		/// </summary>
		private static void getSerialNumber(string jsonitem, out string name, out string sn, out string vid)
        {
            name = "";
            sn = "";
            vid = "";
            try
            {
                var indexOf = jsonitem.IndexOf("[###]", StringComparison.OrdinalIgnoreCase);
                name = jsonitem.Substring(0, indexOf);
                jsonitem = jsonitem.Substring(indexOf + "[###]".Length);

                // The key includes the leading '\n', so it matches only at the start of a line.
                // The value runs to the next newline: "\nSerialNumber:X9\n" gives "X9".
                var key = "\nSerialNumber:";
                indexOf = jsonitem.IndexOf(key, StringComparison.OrdinalIgnoreCase);
                if (indexOf >= 0)
                {
                    int endindexOf = jsonitem.IndexOf("\n", indexOf + 2, StringComparison.OrdinalIgnoreCase);
                    int length = key.Length;
                    sn = jsonitem.Substring(indexOf + length, endindexOf - indexOf - length);
                }

                key = "\nVendorID:";
                indexOf = jsonitem.IndexOf(key, StringComparison.OrdinalIgnoreCase);
                if (indexOf >= 0)
                {
                    int endindexOf = jsonitem.IndexOf("\n", indexOf + 2, StringComparison.OrdinalIgnoreCase);
                    int length = key.Length;
                    vid = jsonitem.Substring(indexOf + length, endindexOf - indexOf - length);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, nameof(getSerialNumber));
            }

        }

        /// <summary>
        /// Wraps a value in single quotes for bash and turns each embedded quote into '\'' (close,
        /// escaped quote, reopen). For example ab'c becomes 'ab'\''c', and null becomes ''.
        /// </summary>
        private static string QuoteShellArg(string value)
        {
            return "'" + (value ?? "").Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// 判断应用是否安装
        /// </summary>
        /// <param name="apk">Apk.</param>
        public static int DeviceExistsApp(string apk, string sn)
        {
            var result = string.Format("'{0}' -s {1} shell dumpsys package {2} | grep versionCode", ResourcesHelper.GetFile("Script", "adb"), QuoteShellArg(sn), QuoteShellArg(apk));
            var jsonitem = DoTaskAndReturn("/bin/bash", "-c", result);

            Log.Debug("DeviceExistsApp->{0}", jsonitem);

            if (jsonitem.StartsWith("error:", StringComparison.OrdinalIgnoreCase))
            {
                return -1;
            }
            else if (!jsonitem.ContainsEx("versionCode", false))
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Turns getprop lines into JSON. For example, "[ro.product.brand]:
        /// [Acme]\n[ro.product.model]: [M1]\n" becomes
        /// {"ro.product.brand":"Acme","ro.product.model":"M1"}, and the method returns "Acme M1".
        /// Output that does not parse gives "".
        /// </summary>
        public static string GetAndDroidName(string sn)
        {
            var result = "";
            var adb = ResourcesHelper.GetFile("Script", "adb");
            var cmd = "";
            var jsonitemstr = "";
            cmd = string.Format("'{0}' -s {1} shell getprop " + "| grep \"ro.product.model\\|ro.product.brand\""
                    , adb, QuoteShellArg(sn));
            jsonitemstr = DoTaskAndReturn("/bin/bash", "-c", cmd);
            jsonitemstr = jsonitemstr.TrimEnd("\n".ToCharArray());
            jsonitemstr = jsonitemstr.Replace("\n", ", ");
            jsonitemstr = jsonitemstr.Replace("\r", "");
            jsonitemstr = jsonitemstr.Replace("]: [", "\":\"");
            jsonitemstr = jsonitemstr.Replace("], [", "\",\"");
            jsonitemstr = jsonitemstr.TrimStart('[').TrimEnd(']');
            jsonitemstr = "{\"" + jsonitemstr + "\"}";
            var jo = JsonParser.ParseString(jsonitemstr);
            if (jo != null)
            {
                result = string.Format("{0} {1}", jo.GetString("ro.product.brand"), jo.GetString("ro.product.model"));
            }
            return result;
        }

		/// <summary>
		/// Starts the stream mirror service on an unrooted phone. The order is: kill any running
		/// copy, push getport, make it executable, ask it for free ports, launch the library, wait,
		/// and check the process list. DoTask does not wait for adb, so the SpinUntil calls with an
		/// always-false condition serve as fixed pauses between steps.
		/// </summary>
		public static bool StartStreamMirrorWithoutRoot(string sn, bool isAndroid8x, string deviceName = "")
        {
            var isSucc = false;
            try
            {
                //OSX和android连接，不需要root，直接调用镜像程序
                var localPort = 20100; //本地端口 > 1000
                var globalPort = 20200; //内部服务端口 > 1000
                var adb = ResourcesHelper.GetFile("Script", "adb");
                var shPath = ResourcesHelper.GetFile("Script", "getport"); //C++编译的本地可执行文件, 用于查询可用的端口号, (已做权限处理，不需要在chmod)
                								
                string cmd, returnStr;

				var shfile = ResourcesHelper.GetFile("Script", "killStreamingMirror.sh"); //启动镜像服务端 在launchPath 环境变量
				DoTask("/bin/bash", shfile, adb, sn, isAndroid8x ? "1" : "0");

                cmd = string.Format("'{0}' -s {1} push \"{2}\" /data/local/tmp", adb, QuoteShellArg(sn), shPath);
                DoTask("/bin/bash", "-c", cmd); //复制到空文件夹
                SpinWait.SpinUntil(() => { return false; }, 500);

                cmd = string.Format("'{0}' -s {1} shell chmod 755 /data/local/tmp/getport", adb, QuoteShellArg(sn));
                DoTask("/bin/bash", "-c", cmd); //设置可执行权限
                SpinWait.SpinUntil(() => { return false; }, 100);


                cmd = string.Format("'{0}' -s {1} shell /data/local/tmp/getport -l {2} -s {3}", adb, QuoteShellArg(sn), localPort, globalPort);
                returnStr = DoTaskAndReturn("/bin/bash", "-c", cmd); //越狱设备, 查询可用端口
                Log.Debug("StartStreamMirrorWithoutRoot->getport({0})->{1}", deviceName, returnStr);
                SpinWait.SpinUntil(() => { return false; }, 1000);
                
                // When getport prints nothing, no launch is attempted and the method returns
                // false.
                if (returnStr.IsNotEmpty())
                {
                    var iindex = returnStr.IndexOf('{');
                    var lindex = returnStr.IndexOf('}');
                    if (iindex >= 0 && lindex > 0)
                    {
                        // Takes the text from the first '{' to the first '}', which holds only for
                        // flat JSON such as {"local port":20101,"service port":20201}.
                        returnStr = returnStr.Substring(iindex, lindex - iindex + 1);
                        if (returnStr.IsNotEmpty())
                        {
                            JsonObject jo = JsonParser.ParseString(returnStr);
                            if (jo != null)
                            {
                                localPort = jo.GetInt("local port"); //设备本地端口有可能不一样
                                globalPort = jo.GetInt("service port"); //内部服务端口
                            }
                        }
                    }

                    SpinWait.SpinUntil(() => { return false; }, 1000);
                    // First tries the stream library found in the package's own lib folder.
                    var adbRemoteLibPath = getLibServerPath(sn, LibStreamServerShortPath);
                    cmd = string.Format("'{0}' -s {1} shell {2} -p {3} -n {4}", adb, QuoteShellArg(sn), QuoteShellArg(adbRemoteLibPath), localPort, GarroVikSku);
                    DoTask("/bin/bash", "-c", cmd);
                    Log.Debug("StartStreamMirrorWithoutRoot->{0},sn={1},devicename={2}", cmd, sn, deviceName);
                    SpinWait.SpinUntil(() => { return false; }, 3000);
                    isSucc = HasOpenStreamMirror(sn, isAndroid8x);
                    // 如果没有打开service,启动新版的service失败,启动旧版service (没有执行getport, new 的时候不会继续执行)
                    if (!isSucc)
                    {
                        // Second attempt, using the fixed path of the stream library. Its result
                        // is the one returned.
                        adbRemoteLibPath = LibStreamingServerPath;
                        cmd = string.Format("'{0}' -s {1} shell {2} -p {3} -n {4}", adb, QuoteShellArg(sn), adbRemoteLibPath, localPort, GarroVikSku);
                        DoTask("/bin/bash", "-c", cmd);
                        SpinWait.SpinUntil(() => { return false; }, 3000);
                        isSucc = HasOpenStreamMirror(sn, isAndroid8x);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, nameof(StartAirMirrorWithoutRoot));
            }

            Log.Debug("StartStreamMirrorWithoutRoot->isSucc={0},sn={1},devicename={2}", isSucc, sn, deviceName);
            return isSucc;
        }

		/// <summary>
		/// Starts the mirror service without root. When both port arguments are 0, it runs getport
		/// itself, starting from 31002/32002; otherwise it uses the given ports. Unlike the stream
		/// path, it checks the process list right after launching, without a delay.
		/// </summary>
		public static bool StartAirMirrorWithoutRoot(string sn, bool isAndroid8x, int localPort = 0, int globalPort = 0, string deviceName = "")
        {
			var isSucc = false;
			try
			{
                var localPortCos = 31002; //本地端口 start 端口
                var globalPortCos = 32002; //内部服务端口 开始端口
                var adb = ResourcesHelper.GetFile("Script", "adb");
                var shPath = ResourcesHelper.GetFile("Script", "getport"); //C++编译的本地可执行文件, 用于查询可用的端口号, (已做权限处理，不需要在chmod)
                string cmd = "";
                string returnStr = "";
                bool hasgetport = false;
                if (localPort == 0 && globalPort == 0) //new 方法没有执行
                {
                    cmd = string.Format("'{0}' -s {1} push \"{2}\" /data/local/tmp", adb, QuoteShellArg(sn), shPath);
                    DoTask("/bin/bash", "-c", cmd); //复制到空文件夹
                    SpinWait.SpinUntil(() => { return false; }, 500);

                    cmd = string.Format("'{0}' -s {1} shell chmod 755 /data/local/tmp/getport", adb, QuoteShellArg(sn));
                    DoTask("/bin/bash", "-c", cmd); //设置可执行权限
                    SpinWait.SpinUntil(() => { return false; }, 100);


                    cmd = string.Format("'{0}' -s {1} shell /data/local/tmp/getport -l {2} -s {3}", adb, QuoteShellArg(sn), localPortCos, globalPortCos);
                    returnStr = DoTaskAndReturn("/bin/bash", "-c", cmd); //越狱设备, 查询可用端口
                    if (returnStr.IsNotEmpty())
                    {
                        var iindex = returnStr.IndexOf('{');
                        var lindex = returnStr.IndexOf('}');
                        if (iindex >= 0 && lindex > 0)
                        {
                            returnStr = returnStr.Substring(iindex, lindex - iindex + 1);
                            if (returnStr.IsNotEmpty())
                            {
                                JsonObject jo = JsonParser.ParseString(returnStr);
                                if (jo != null)
                                {
                                    localPortCos = jo.GetInt("local port"); //设备本地端口有可能不一样
                                    globalPortCos = jo.GetInt("service port"); //内部服务端口
                                    hasgetport = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    localPortCos = localPort;
                    globalPortCos = globalPort;
                }

              
                // The port broadcast to the phone app is sent only when getport actually reported
                // ports, not when the caller passed them in.
                if (hasgetport)
                {
                    cmd = string.Format("'{0}' -s {1} shell am broadcast -a action_nonroot_airmirror_port_receive --ei globalPort {2} --ei localPort {3}", adb, QuoteShellArg(sn), globalPortCos, localPortCos);
                    DoTask("/bin/bash", "-c", cmd); //通知服务端 本地和远端口 (旧服务不会监听，没有影响)
                }

                var adbGarroVikVersion = GetGarroVikVersion(sn);
                var adbRemoteLibPath = "";
                // App versions passing the 30270 check launch the library from the package lib
                // folder with the package name after -n. Older ones use the fixed LibvncServerPath
                // with "-n 1".
                if (AirDevice_Extensions.IsEqualOrGreater30270(adbGarroVikVersion)) // garrovik 的新版启动方式
                {
                    adbRemoteLibPath = getLibServerPath(sn);
                    cmd = string.Format("'{0}' -s {1} shell {4} -p {2} -l {3} -n com.sand.garrovik -c s -e {5}", adb, QuoteShellArg(sn), globalPortCos, localPortCos, QuoteShellArg(adbRemoteLibPath), "e");
                }
                else
                {
                    adbRemoteLibPath = LibvncServerPath;
                    cmd = string.Format("'{0}' -s {1} shell {4} -p {2} -l {3} -n 1 -c s -e {5}", adb, QuoteShellArg(sn), globalPortCos, localPortCos, adbRemoteLibPath, "e");
                }
                Log.Debug("StartAirMirrorWithoutRoot.1->{0},devicename={1},garrovikver={2}", cmd, deviceName, adbGarroVikVersion);
                DoTask("/bin/bash", "-c", cmd);
                isSucc = HasOpenAirMirror(sn, isAndroid8x);

                // check, 如果没有打开service, 原先的启动镜像方式打开 , 或者1.9.6 之前的版本
                if (!isSucc && !LocalizationExtensions.Compare(adbRemoteLibPath, LibvncServerPath))
                {
                    adbRemoteLibPath = LibvncServerPath;
                    cmd = string.Format("'{0}' -s {1} shell {4} -p {2} -l {3} -n 1 -c s -e {5}", adb, QuoteShellArg(sn), globalPortCos, localPortCos, adbRemoteLibPath, "e");
                    DoTask("/bin/bash", "-c", cmd);
                    Log.Debug("StartAirMirrorWithoutRoot.2->{0},devicename={1},garrovikver={2}", cmd, deviceName, adbGarroVikVersion);
                }
            }
			catch (Exception e)
			{
                Log.Warning(e, nameof(StartAirMirrorWithoutRoot));
            }

            Log.Debug("StartAirMirrorWithoutRoot->isSucc={0},sn={1},devicename={2}", isSucc, sn,deviceName);
            return isSucc;
        }

		/// <summary>
		/// Parses the phone app's versionCode from dumpsys. For example, "    versionCode=30270
		/// minSdk=21" becomes "versionCode=30270" (spaces turned into line breaks, empty lines
		/// dropped), and the part after '=' gives "30270". With no output it returns "". A first
		/// token without '=' is returned whole.
		/// </summary>
		public static string GetGarroVikVersion(string serialNumber)
        {
            var adb = ResourcesHelper.GetFile("Script", "adb");
            var cmd = string.Format("'{0}' -s {1} shell dumpsys package {2} | grep versionCode", adb, QuoteShellArg(serialNumber), AirHelper.GarroVikSku);
            var returnStr = DoTaskAndReturn("/bin/bash", "-c", cmd);
            returnStr = returnStr.Replace(" = ", "=").Replace(" ", "\n");  
            var arry = returnStr.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (arry.Length > 0)
            {
                returnStr = arry[0];
                var indexof = returnStr.IndexOf("=", StringComparison.Ordinal);
                returnStr = returnStr.Substring(indexof + 1, returnStr.Length - indexof - 1);
            }
			return returnStr;
        }


		/// <summary>
		/// Finds a library path inside the package's native lib folder. The first dumpsys line
		/// containing "lib" and '=' gives the folder. If its listing names libName, the result is
		/// folder/libName. Otherwise the first listed entry is taken as a subfolder:
		/// folder/entry/libName. Returns "" when nothing is found. Inside this method,
		/// LibvncServerPath is the local variable, not the property.
		/// </summary>
		private static string getLibServerPath(string serialNumber, string libName = "libvncServer.so")
		{
			var LibvncServerPath = string.Empty;
			var adb = ResourcesHelper.GetFile("Script", "adb");
			var cmd = string.Format("'{0}' -s {1} shell dumpsys package com.sand.garrovik | grep lib", adb, QuoteShellArg(serialNumber));
			var returnStrr = DoTaskAndReturn("/bin/bash", "-c", cmd);
			var dataPath = string.Empty;
			if (returnStrr.IsNotEmpty() && returnStrr.Trim().Contains("="))
			{
				var arry = returnStrr.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
				if (arry.Length > 0)
				{
					returnStrr = arry[0];
					var indexof = returnStrr.IndexOf("=", StringComparison.Ordinal);
					dataPath = returnStrr.Substring(indexof + 1, returnStrr.Length - indexof - 1).Trim();

					cmd = string.Format("'{0}' -s {1} shell ls {2}", adb, QuoteShellArg(serialNumber), QuoteShellArg(dataPath));
					var ctrl = DoTaskAndReturn("/bin/bash", "-c", cmd);
					if (ctrl.IsNotEmpty())
					{
						if (ctrl.ContainsEx(libName, false))
						{
							LibvncServerPath = string.Format("{0}/{1}", dataPath, libName);
						}
						else if(ctrl.IsNotEmpty())
						{
							var arrys = ctrl.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
							if (arrys.Length > 0)
							{
								var libName1 = arrys[0];
								LibvncServerPath = string.Format("{0}/{1}/{2}", dataPath, libName1, libName);
							}
						}
					}
				}
			}

			return LibvncServerPath;
		}

		/// <summary>
		/// True when the phone reports an SDK level of 26 or more. The trailing newline in adb's
		/// output is allowed by int.TryParse. Output that does not parse, or no output, gives
		/// false.
		/// </summary>
		public static bool IsAndDroid8x(string sn)
        {
            var adb = ResourcesHelper.GetFile("Script", "adb");
            var cmd = "";
            var returnStr = "";
            var lib8 = 0;
            cmd = string.Format("'{0}' -s {1} shell getprop ro.build.version.sdk", adb, QuoteShellArg(sn));
            returnStr = DoTaskAndReturn("/bin/bash", "-c", cmd);
            if (returnStr.IsNotEmpty())
            {
                int.TryParse(returnStr, out lib8);
            }
            return lib8 >= 26;
        }

        /// <summary>
        /// Runs the kill script with adb, the serial and the level flag, then pauses 500 ms because
        /// DoTask does not wait for the script.
        /// </summary>
        public static void KillAirMirrorService(string sn)
        {
            var adb = ResourcesHelper.GetFile("Script", "adb");
            var shfile = ResourcesHelper.GetFile("Script", "killAirMirror.sh"); //杀掉 服务端 镜像程序
            var isAndroid8x = IsAndDroid8x(sn) ? "1" : "0";
            DoTask("/bin/bash", shfile, adb, sn, isAndroid8x);
            SpinWait.SpinUntil(() => { return false; }, 500);
        }

        /// <summary>
        /// Same as KillAirMirrorService but for the stream service, and without the pause, so the
        /// script may still be running when this returns.
        /// </summary>
        public static void KillStreamMirrorService(string sn)
        {
            var adb = ResourcesHelper.GetFile("Script", "adb");
            var shfile = ResourcesHelper.GetFile("Script", "killStreamingMirror.sh"); //杀掉 服务端 镜像程序
            var isAndroid8x = IsAndDroid8x(sn);


            DoTask("/bin/bash", shfile, adb, sn, isAndroid8x ? "1" : "0");
        }

		/// <summary>
		/// Picks the library path by the same version rule as StartAirMirrorWithoutRoot. It then
		/// greps the phone's process list for that path, and awk prints the second column on the
		/// Mac side. Any output counts as running.
		/// </summary>
		public static bool HasOpenAirMirror(string sn, bool isAndroid8x)
        {
            var adb = ResourcesHelper.GetFile("Script", "adb");
            var adbGarroVikVersion = GetGarroVikVersion(sn);
            var libName = "";
            if (AirDevice_Extensions.IsEqualOrGreater30270(adbGarroVikVersion))
            {
                libName = getLibServerPath(sn);
            }
            else
            {
                libName = LibvncServerPath;
            }
            var checkcmd = string.Format("'{0}' -s {1} shell {2}", adb, QuoteShellArg(sn), QuoteShellArg("ps | grep " + libName)) + " | awk '{print $2}'";
            // For devices flagged as API level 26+, the check uses `ps -e` and greps only the
            // short library name, not the full path.
            if (isAndroid8x)
            {
                checkcmd = string.Format("'{0}' -s {1} shell 'ps -e | grep {2}'", adb, QuoteShellArg(sn), LibvncServerShortPath) + " | awk '{print $2}'";
            }
            var result1 = DoTaskAndReturn("/bin/bash", "-c", checkcmd);
            return result1.IsNotEmpty();
        }

		public static bool HasOpenAirMirrorService(string sn, bool isAndroid8x)
        {
            return HasOpenStreamMirror(sn, isAndroid8x) || HasOpenAirMirror(sn, isAndroid8x);
        }

        /// <summary>
        /// Greps the process list for the stream library path found in the package lib folder, or
        /// for its short name on API level 26+ devices. Non-empty output means running.
        /// </summary>
        public static bool HasOpenStreamMirror(string sn, bool isAndroid8x)
        {
            var adb = ResourcesHelper.GetFile("Script", "adb");
            var checkcmd = "";
            var adbRemoteLibPath = "";

            adbRemoteLibPath = getLibServerPath(sn, LibStreamServerShortPath);

            checkcmd = string.Format("'{0}' -s {1} shell {2}", adb, QuoteShellArg(sn), QuoteShellArg("ps | grep " + adbRemoteLibPath)) + " | awk '{print $2}'";
            if (isAndroid8x)
            {
                checkcmd = string.Format("'{0}' -s {1} shell 'ps -e | grep {2}'", adb, QuoteShellArg(sn), LibStreamServerShortPath) + " | awk '{print $2}'";
            }
            var result1 = DoTaskAndReturn("/bin/bash", "-c", checkcmd);
            return result1.IsNotEmpty();
        }

        /// <summary>
        /// Runs the adb kill script and returns without waiting for it.
        /// </summary>
        public static void KillAdb()
        {
            var shPath = ResourcesHelper.GetFile("Script", "killadb.sh");
            DoTask("/bin/bash", shPath);
        }

        /// <summary>
        /// Captures standard output only; standard error is not redirected. ReadDataToEndOfFile
        /// blocks until the process closes its output, usually when it exits, so a hanging adb
        /// command blocks the caller.
        /// </summary>
        public static string DoTaskAndReturn(string launchPath, params string[] args)
        {
            var task = new NSTask
            {
                LaunchPath = launchPath,
                Arguments = args
            };

            var pipe = new NSPipe();
            var readHandle = pipe.ReadHandle;
            task.StandardOutput = pipe;
            task.Launch();
            var data = readHandle.ReadDataToEndOfFile();
            readHandle.CloseFile();
            return data.ToString();
        }

        /// <summary>
        /// Launches and returns at once, without output capture or exit status. Callers that depend
        /// on the command having finished must wait on their own.
        /// </summary>
        public static void DoTask(string launchPath, params string[] args)
        {
            var task = new NSTask
            {
                LaunchPath = launchPath,
                Arguments = args
            };

            task.Launch();
        }

        /// <summary>
        /// Launches and blocks until the process exits. Output is not captured.
        /// </summary>
        public static void DoTaskWaitUntilExit(string launchPath, params string[] args)
        {
            var task = new NSTask
            {
                LaunchPath = launchPath,
                Arguments = args
            };

            task.Launch();
            task.WaitUntilExit();
        }


        /// <summary>
        /// Same as the overload above, but the process runs with the given working directory.
        /// </summary>
        public static void DoTaskWaitUntilExit(string launchPath, string currDirectoryPath, params string[] args)
        {
            var task = new NSTask
            {
                LaunchPath = launchPath,
                Arguments = args,
                CurrentDirectoryPath = currDirectoryPath
            };

            task.Launch();
            task.WaitUntilExit();
        }
    }
}
