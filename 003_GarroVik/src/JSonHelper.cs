/*
 * Reads the status and payload out of web API JSON replies. Two overloads test the "stat" field
 * for success. GetJsonError pulls readable error text from "content", and GetJsonContent unwraps
 * an encoded or encrypted "sec_content" field using "sec_mod" and the device's keys. All parsing
 * goes through JsonParser.ParseString, and most methods catch exceptions, log them and fall back
 * to a default.
 */
using System;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Text;
using Foundation;
using Newtonsoft.Json;
using Serilog;

namespace GarroVik
{
	public struct JSonHelper
	{
	    /// <summary>
	    /// Success only when "stat" is numerically 1; any other value logs the "content" text under
	    /// funcName. Nothing is caught here, so malformed JSON or a "stat" that is not a JsonNumber
	    /// throws to the caller.
	    /// </summary>
	    public static bool IsStatSuccess(string strResult, string funcName)
	    {
            JsonObject jsonObject = JsonParser.ParseString(strResult);
            if (jsonObject != null && jsonObject.ContainsKey("stat"))
            {
                if ((long)((JsonNumber)jsonObject["stat"]).Value == 1)
                    return true;
                if (jsonObject.ContainsKey("content"))
                    Log.Debug("Web API returned error, ({0}), {1}", funcName, ((JsonString)jsonObject["content"]).Value);
            }
            return false;
        }

        public static bool IsStatSuccess(string strResult)
        {
            bool success = false;
            try
            {
                JsonObject jsonObject = JsonParser.ParseString(strResult);
                if (jsonObject != null)
                {
                    // This overload reads "stat" as a boolean instead; a missing key, a null parse
                    // or any exception leaves the result false.
                    if (jsonObject.ContainsKey("stat"))
                        success = jsonObject.GetBool("stat");
                }
            }
            catch (System.Exception ex)
            {
                Log.Warning(ex, "WebHelper.IsStatSuccess Json Parse Error", Array.Empty<object>());
            }
            return success;
        }

        public static string GetJsonError(string strJson, AirDevice dev)
        {
            string str = string.Empty;
            try
            {
                // Returns "" for empty input, a missing or non-string "content", or a parse error.
                if (!strJson.IsEmpty())
                {
                    JsonObject jsonObject = JsonParser.ParseString(strJson);
                    if (jsonObject != null && jsonObject.ContainsKey("content") && jsonObject["content"].JsonTypeCode == JsonTypeCode.String)
                    {
                        str = jsonObject.GetString("content", false);
                        // The content is tried as Base64 of UTF-8 text; if decoding throws, the
                        // raw string is kept, and URL decoding runs in both cases.
                        try
                        {
                            str = Encoding.UTF8.GetString(Convert.FromBase64String(str));
                        }
                        catch (System.Exception)
                        {
                        }
                        str = WebHelper.Share.UrlDecode(str);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Warning(ex, "WebHelper.GetJsonError ,\r\n" + strJson, Array.Empty<object>());
            }
            return str;
        }

        public static string GetJsonContent(string strJson, AirDevice dev)
        {
            string jsonContent = strJson;
            try
            {
                // The substring check skips parsing for replies without "sec_content", which are
                // returned unchanged.
                if (!strJson.IsEmpty() && strJson.ContainsEx("sec_content", false))
                {
                    JsonObject jsonObject = JsonParser.ParseString(strJson);
                    if (jsonObject != null && jsonObject.ContainsKey("sec_content"))
                    {
                        // Without "sec_mod" the mode defaults to DES.
                        AirEncryptType airEncryptType = AirEncryptType.DES;
                        IJsonType jsonType = jsonObject["sec_content"];
                        if (jsonObject.ContainsKey("sec_mod"))
                            airEncryptType = (AirEncryptType)jsonObject.GetInt("sec_mod");
                        if (jsonType.JsonTypeCode == JsonTypeCode.String)
                        {
                            jsonContent = jsonObject.GetString("sec_content", false);
                            // A device with no EnKey gets plain Base64 plus URL decoding instead
                            // of decryption.
                            if (dev.EnKey.IsEmpty())
                            {
                                jsonContent = Encoding.UTF8.GetString(Convert.FromBase64String(jsonContent));
                                jsonContent = WebHelper.Share.UrlDecode(jsonContent);
                            }
                            else if (airEncryptType == AirEncryptType.AES)
                            {
                                var aes = new AESHelper(dev.ASKey, SeldeVia.Common.AES_KEY);
                                var aesValue = aes.Decrypto(jsonContent);
                                // Decrypto returning its input unchanged counts as failure: the
                                // event is collected and the still-encrypted text is returned.
                                if (aesValue.Compare(jsonContent))
                                {
                                    // 解密失败
                                    TDConnector.Shares.Collect(null, AirModelKey.Other, AirModelKey.DecryptoE2eeFail, "", FunctionSucceed.None);
                                }
                                else
                                {
                                    jsonContent = aesValue;
                                }

                            }
                            else
                                jsonContent = AirHelper.GetDecryptString(jsonContent, dev);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // After an exception the method returns jsonContent as it stood: the raw reply, or
                // the undecoded sec_content string once that had been read.
                Log.Warning(ex, "WebHelper.GetJsonContent ,\r\n",  Array.Empty<object>());
            }
            return jsonContent;
        }
	}
}
