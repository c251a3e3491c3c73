/*
 * Provides static helpers for an account and device client. It DES-encrypts JSON request bodies
 * into hex strings, posts them for registration, login and auto login, and parses the replies into
 * JsonObject values. Register, GetLoginReq and AutoLogin each build a JObject, serialize it
 * without formatting and pass it through GetEncryptString, and the result is sent as the form
 * field q; Login and AutoLogin also add app_ver. The posting methods post again, up to three more
 * times and half a second apart, while the reply does not parse. Other helpers reverse the
 * encryption, look up data-server addresses by device, hash files, build push keys and check a
 * reply's status code.
 */
using System;
using System.Collections.Generic;
using AppKit;
using GarroVik;
using Foundation;
using System.Collections.Specialized;
using System.Web;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using quameVik.CoreFoundation;
using System.Security.Cryptography.X509Certificates;

namespace quameVik.Android
{
    public class AirHelper
    {
	    /// <summary>
	    /// Gives static code a way to reach InvokeOnMainThread; in this class only ConvertToNSImage
	    /// uses it.
	    /// </summary>
	    static NSObject _invoker = new NSObject ();
	    /// <summary>
	    /// GetEncryptString uses the UTF-8 bytes of this text as both the DES key and the IV, and
	    /// GetDescryptString uses its Encoding.Default bytes in the same two roles.
	    /// </summary>
	    public static string GET_USER_INFO_KEY {
		    get { return "KEY_HERE"; }
	    }

	    /* 设备类型 */
	    public static string Device_Type{ get { return "3"; } }

	    /* PackageID */
	    public static string Package_ID{ get { return "com.sand.garrovik"; } }

        private static Dictionary<string, Dictionary<string, string>> mDictAcctCookies = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Gets the encrypt string.
        /// </summary>
        /// <returns>The encrypt string.</returns>
        /// <param name="value">Value.</param>
        public static string GetEncryptString(string  value)
	    {
		    string strEncryptValue = string.Empty;
		    // Null or empty input skips encryption and yields an empty string rather than null.
		    if (!string.IsNullOrEmpty(value))
		    {
			    byte[] p = System.Text.Encoding.UTF8.GetBytes(value);
			    // The UTF-8 bytes are encrypted in CBC mode with zero padding, and the cipher
			    // bytes are then hex-encoded so the result can travel as plain text in a form
			    // field. Zero padding fills out the last block with zero bytes rather than
			    // recording a length.
			    strEncryptValue =quameVik.CoreFoundation.Common.ToHexString(quameVik.CoreFoundation.Common.EncryptDES(System.Text.Encoding.UTF8.GetBytes(value),System.Text.Encoding.UTF8.GetBytes(GET_USER_INFO_KEY), System.Text.Encoding.UTF8.GetBytes(GET_USER_INFO_KEY), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.Zeros));
		    }
		    return strEncryptValue;
	    }
	    /// <summary>
	    /// Overload that drops the success flag, so a caller cannot tell a failed decryption from
	    /// text that came back unchanged.
	    /// </summary>
	    public static string GetDescryptString(string value)
	    {
		    bool blnDecryptResult = true;
		    return GetDescryptString(value, out blnDecryptResult);
	    }

	    /// <summary>
	    /// Returns the decrypted text on success, or the original string when it is empty or
	    /// decryption throws; blnDecryptResult is true only in the first case. The hex string is
	    /// turned back into bytes, decrypted with the same key and IV as GetEncryptString, and read
	    /// as UTF-8.
	    /// </summary>
	    public static string GetDescryptString(string str,out  bool blnDecryptResult)
	    {
		    string strDescrpt = str;
		    string strDecryptResult = string.Empty;
		    blnDecryptResult = false;
		    if (!str.IsEmpty())
		    {
			    try
			    {
					strDecryptResult = System.Text.Encoding.UTF8.GetString(quameVik.CoreFoundation.Common.DecryptDES(quameVik.CoreFoundation.Common.FromHexString(str), Encoding.Default.GetBytes(GET_USER_INFO_KEY),Encoding.Default.GetBytes(GET_USER_INFO_KEY), CipherMode.CBC, PaddingMode.Zeros));
					strDescrpt = strDecryptResult;
					blnDecryptResult = true;
			    }
			    catch (System.Exception) {
					// Bad hex or a decryption error is logged together with the input and then
					// swallowed, so strDescrpt still holds the original input.
					quameVik.CoreFoundation.Common.LogException("Descrypt Failure, str = " + str, "GetDescryptString");
			    }
		    }
		    return strDescrpt;
	    }

        /// <summary>
        /// 判断当前设备是否支持通知服务
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        public static bool CanShowNotificationServiceGuide(AirDevice dev)
	    {
		    // The comparison below is strictly greater-than: with a minimum of 18, API level 19
		    // returns true and API level 18 returns false.
		    int nSDKMin = Convert.ToInt32(AirSetting.EnableNotificationAndroidSDKVersion);
		    int nSDKVsn = Convert.ToInt32(dev.SDKApiLevel);

		    if (nSDKVsn > nSDKMin)
			    return true;
		    else
			    return false;
	    }

        /// <summary>
        /// Decodes base64 into an NSImage built on the main thread. It returns null when the base64
        /// is invalid, when it decodes to no bytes, or when the NSImage constructor throws.
        /// InvokeOnMainThread runs the block synchronously, so img is set before the method
        /// returns.
        /// </summary>
        public static NSImage ConvertToNSImage(string strValue)
        {
            NSImage img = null;
            try
            {
                // Invalid base64 throws here; the catch below logs it, and img stays null.
                byte[] tyObj = Convert.FromBase64String(strValue);
                if (tyObj != null && tyObj.Length > 0)
                {
                    NSData data = NSData.FromArray(tyObj);
                    _invoker.InvokeOnMainThread(delegate
                    {
                        try
                        {
                            img = new NSImage(data);
                        }
                        catch
                        {
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                quameVik.CoreFoundation.Common.LogException(ex.ToString(), "AirHelper.ConvertToImage");
            }
			return img;
	    }

	    /// <summary>
	    /// Registers an account and returns the parsed reply, or null when no attempt parses.
	    /// isThirdPairty picks the third-party registration URL or the normal one, both for the
	    /// first post and for every retry.
	    /// </summary>
	    public static quameVik.CoreFoundation.JsonObject Register(string acct, string pwd, string nick, string captcha, string phpsessid, bool isThirdPairty)
	    {
		    NameValueCollection postValues = new NameValueCollection();
		    NSError errRet = null;
		    quameVik.CoreFoundation.JsonObject retObj = null;
		    string strResult = string.Empty;
		    string strQString = string.Empty;

		    // req reg
		    JObject reqObj = new JObject ();
		    reqObj.Add ("mail", acct);
		    reqObj.Add ("pwd", pwd);
		    reqObj.Add ("nickname", nick);
		    reqObj.Add ("locale", GarroVik.AirConfig.GetInstance().CLanguageName);
		    reqObj.Add ("captcha", captcha);
		    reqObj.Add ("reg_type", "5");
            reqObj.Add("phpsessid", phpsessid);
            reqObj.Add("from_type", quameVik.CoreFoundation.Common.GetChannelID());
            strQString = reqObj.ToString(Newtonsoft.Json.Formatting.None);
		    strQString = GetEncryptString(strQString);
		    postValues.Add("q", strQString);

		    // The form holds only the q field, and the same byte array is reused for every retry.
		    byte[] btPost = WebEncode.CollectionToBytes(postValues);

		    if (isThirdPairty) {
			    strResult = WebHelper.PostData (AirSetting.UrlThirdPartyRegUser, btPost, 20);
		    } else {
			    strResult = WebHelper.PostData(AirSetting.UrlGetRegUser, btPost, 20);
		    }

		    if (errRet != null)
			    quameVik.CoreFoundation.Common.LogException(errRet.ToString(), "AirHelper.Register");

		    // There are up to three retries after the first post, each after a half-second wait,
		    // so at most four posts in total. Every post here passes 20 as its timeout argument.
		    int retry = 3;
		    int i = 0;
			retObj = quameVik.CoreFoundation.JsonParser.ParseString (strResult);
		    while (retObj==null && i<retry) {
				quameVik.CoreFoundation.Utility.WaitSeconds (0.5);
				strResult = WebHelper.PostData(isThirdPairty ? AirSetting.UrlThirdPartyRegUser : AirSetting.UrlGetRegUser, btPost, 20);
				retObj = quameVik.CoreFoundation.JsonParser.ParseString (strResult);
				i++;
		    }
		    return retObj;
	    }

	    /// <summary>
	    /// Posts the encrypted login request plus app_ver and returns the parsed reply or null.
	    /// strRet always holds the raw text of the last response. The first post passes 30 as its
	    /// timeout and the retries pass 20.
	    /// </summary>
	    public static quameVik.CoreFoundation.JsonObject Login(string acct, string pwd,out string strRet,out string strErr)
	    {
		    string strMacAddress = quameVik.CoreFoundation.Common.GetMacAddress ();

		    NameValueCollection postValues = new NameValueCollection();
		    NSError errRet = null;
		    quameVik.CoreFoundation.JsonObject retObj;

		    string strQString = GetLoginReq(acct, pwd);
		    postValues.Add("q", strQString);

		    postValues.Add("app_ver", quameVik.CoreFoundation.Common.GetSoftVersion());

		    byte[] btPost = WebEncode.CollectionToBytes(postValues);
		    string strResult = WebHelper.PostData (AirSetting.UrlLogin, btPost, 30);

		    strRet = strResult;
		    strErr = string.Empty;
		    if (errRet != null)
			    strErr = errRet.ToString ();

		    // 失败重试
		    int retryCount = 3;
		    int i = 0;
		    retObj = quameVik.CoreFoundation.JsonParser.ParseString(strResult);
		    while (retObj==null&&i<retryCount) {
			    quameVik.CoreFoundation.Utility.WaitSeconds (0.5);
			    strResult = WebHelper.PostData (AirSetting.UrlLogin, btPost, 20);
			    strRet = strResult;
			    if (errRet != null)
				    strErr = errRet.ToString ();				
			    retObj = quameVik.CoreFoundation.JsonParser.ParseString(strResult);
			    i++;
		    }

		    return retObj;
	    }

	    public static  string GetLoginReq(string acct, string pwd)
	    {
		    // uuid is the MAC address DES-encrypted with RgbKey and hex-encoded, while unique_id
		    // below carries the same MAC address in plain text.
		    byte[] macAddressRet = quameVik.CoreFoundation.Common.EncryptDES(System.Text.Encoding.UTF8.GetBytes(quameVik.CoreFoundation.Common.GetMacAddress()), quameVik.CoreFoundation.Common.RgbKey, quameVik.CoreFoundation.Common.RgbKey);
		    string uuid = quameVik.CoreFoundation.Common.ToHexString(macAddressRet);

		    string strQString = string.Empty;

		    JObject reqObj = new JObject ();
		    reqObj.Add ("mail", acct);
		    reqObj.Add ("pwd", pwd);
		    reqObj.Add ("uuid", uuid);
		    reqObj.Add ("package_id", Package_ID);
		    reqObj.Add ("device_type", Device_Type);
		    // 7 * 24 * 3600 = 604800, the number of seconds in a week, sent as the string
		    // "604800".
		    reqObj.Add ("expire", (7 * 24 * 3600).ToString());
		    reqObj.Add ("unique_id", quameVik.CoreFoundation.Common.GetMacAddress());
		    reqObj.Add ("pubkey", "1");
		    reqObj.Add ("lang", GarroVik.AirConfig.GetInstance().CLanguageName);
		    strQString = reqObj.ToString (Newtonsoft.Json.Formatting.None);

		    strQString = GetEncryptString(strQString);	
		    return strQString;
	    }

	    /// <summary>
	    /// Sends a saved token to log in again, with start and end written to the log with
	    /// millisecond timestamps. The post, encoding and retry flow matches Login.
	    /// </summary>
	    public static quameVik.CoreFoundation.JsonObject AutoLogin (string acct,  string strAutoToken,out string strRet,out string strErr)
	    {
		    var msg2 = "login log: start auto login: {0}";
		    var sms2 = DateTimeHelper.CurrentTimeMilliseconds (DateTime.Now);
		    quameVik.CoreFoundation.Common.Log (string.Format (msg2, sms2));

		    NameValueCollection postValues = new NameValueCollection();
		    NSError errRet = null;
		    quameVik.CoreFoundation.JsonObject retObj=null;

		    // req auto_login
		    JObject reqObj = new JObject ();
		    reqObj.Add ("token", strAutoToken);
		    reqObj.Add ("pubkey", "1");
		    reqObj.Add ("device_type", Device_Type);
		    reqObj.Add ("unqiue_id", quameVik.CoreFoundation.Common.GetMacAddress());
		    reqObj.Add ("lang", GarroVik.AirConfig.GetInstance().CLanguageName);
		    string strQString = string.Empty;
		    string strResult = string.Empty;
		    strQString = reqObj.ToString (Newtonsoft.Json.Formatting.None);

		    strQString = GetEncryptString(strQString);
		    postValues.Add("q", strQString);
		    postValues.Add("app_ver", quameVik.CoreFoundation.Common.GetSoftVersion());

		    byte[] btPost = WebEncode.CollectionToBytes(postValues);
		    // Only this first post passes errRet out. The retries below use the overload without
		    // it, so strErr keeps the text from the first post's error.
		    strResult = WebHelper.PostData(AirSetting.UrlAutoLogin, btPost, 30, out errRet);

		    strRet = strResult;
		    strErr = string.Empty;
		    if (errRet != null)
			    strErr = errRet.ToString ();

		    retObj = quameVik.CoreFoundation.JsonParser.ParseString(strResult);
		    int retryCount = 3;
		    int i = 0;
		    while (retObj == null && i < retryCount) {
			    quameVik.CoreFoundation.Utility.WaitSeconds (0.5);
			    strResult = WebHelper.PostData(AirSetting.UrlAutoLogin, btPost, 20);
			    strRet = strResult;
			    if (errRet != null)
				    strErr = errRet.ToString ();
			    retObj = quameVik.CoreFoundation.JsonParser.ParseString(strResult);
			    i++;
		    }

		    var msg = "login log: end auto login: {0}";
		    var sms = DateTimeHelper.CurrentTimeMilliseconds (DateTime.Now);
		    quameVik.CoreFoundation.Common.Log (string.Format (msg, sms));

		    return retObj;
	    }

	    /// <summary>
	    /// URL-encodes the device ID, formats it into UrlDataLB and fetches the result with a GET.
	    /// An empty reply yields null without any parsing.
	    /// </summary>
	    public static quameVik.CoreFoundation.JsonObject GetDataAddress (string deviceID)
	    {
		    quameVik.CoreFoundation.JsonObject jdata = null;
		    string strUrl = string.Format(AirSetting.UrlDataLB, quameVik.CoreFoundation.Http.GetInstance().UrlEncode(deviceID));
		    string strResult = WebHelper.GetString(strUrl);
		    if (!strResult.IsEmpty())
		    {			
				jdata = quameVik.CoreFoundation.JsonParser.ParseString( strResult );
		    }
		    return jdata;
	    }

	    /// <summary>
	    /// Works like GetDataAddress, but fills two placeholders, device ID first and then IMSI,
	    /// both URL-encoded.
	    /// </summary>
	    public static quameVik.CoreFoundation.JsonObject GetBitDataAddress (string deviceID, string imsi)
	    {
		    quameVik.CoreFoundation.JsonObject jdata = null;
		    string strUrl = string.Format(AirSetting.UrlBitDataLB, quameVik.CoreFoundation.Http.GetInstance().UrlEncode(deviceID), quameVik.CoreFoundation.Http.GetInstance().UrlEncode(imsi));
		    string strResult = WebHelper.GetString(strUrl);
		    if (!strResult.IsEmpty())
		    {
				jdata = quameVik.CoreFoundation.JsonParser.ParseString( strResult );
		    }
		    return jdata;
	    }

	    /// <summary>
	    /// Returns the file's MD5 digest as hex text. The file is opened read-only with
	    /// FileShare.Read, so other readers can keep it open; a missing file throws.
	    /// </summary>
	    public static string GetFileHash(string strFileName)
	    {
		    using(var fs = new FileStream(strFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
		    {
			    var md5CryptServiceProvider = new MD5CryptoServiceProvider();
			    var cryptBytes = md5CryptServiceProvider.ComputeHash(fs);
			    return quameVik.CoreFoundation.Common.ToHexString(cryptBytes);
		    }
	    }

	    /// <summary>
	    /// The prefix is t when tbCommon.IsDebug is true and p otherwise, with 200 in the middle.
	    /// For example, account 42 with IsDebug false gives p-200-42.
	    /// </summary>
	    public static string GetPCPushKey(string strAccountID)
	    {
		    if (tbCommon.IsDebug)
			    return string.Format("t-200-{0}", strAccountID);
		    else
			    return string.Format("p-200-{0}", strAccountID);
	    }

	    /// <summary>
	    /// Uses the same scheme as GetPCPushKey but with 100 in the middle; device abc with IsDebug
	    /// true gives t-100-abc.
	    /// </summary>
	    public static string GetPhonePushKey(string strDeviceID)
	    {
		    if (tbCommon.IsDebug)
			    return string.Format("t-100-{0}", strDeviceID);
		    else
			    return string.Format("p-100-{0}", strDeviceID);
	    }

	    /// <summary>
	    /// Returns true only when the reply parses and its code equals 1. Any other parsed code
	    /// writes the msg field, if there is one, to the console prefixed by funcName; an
	    /// unparsable reply or one without code returns false with no output.
	    /// </summary>
	    public static bool IsStatSuccess(string strResult, string funcName)
	    {
			JsonObject retObj = quameVik.CoreFoundation.JsonParser.ParseString(strResult);
		    if (retObj != null && retObj.ContainsKey("code"))
		    {
				long retcode = (long)((retObj ["code"] as JsonNumber).Value);
			    if (retcode == 1)
				    return true;
			    else
			    {
				    if (retObj.ContainsKey("msg"))
					    Console.WriteLine("{0} msg = {1}", funcName, ((retObj ["msg"] as JsonString).Value).ToString()); 
			    }
		    }
		    return false;
	    }
    }
}
