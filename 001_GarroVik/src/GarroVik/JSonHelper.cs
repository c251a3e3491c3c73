/*
 * Reads the status, error message and payload out of JSON reply strings. Each method parses the
 * raw text with JsonParser and checks that a key exists before reading it, so a missing field
 * gives false, an empty string or unchanged text. Three of the four methods also catch and log
 * exceptions. The payload reader picks its decoding from the device's EnKey and the reply's etype:
 * plain Base64 plus URL decoding, AES, or the device decryption in AirHelper.
 */
using System;
using System.Text;
using System.Web.Services.Description;
using GarroVik.Http;
using SeldeVia;
using Newtonsoft.Json;

namespace GarroVik
{
    /// <summary>
    /// 處理json相關
    /// </summary>
    public struct JSonHelper
    {
        /// <summary>
        /// 統一IsStatSuccess防範json結構不完整造成的處理錯誤
        /// 防止code不存在報錯 
        /// </summary>
        /// <param name="strResult"></param>
        /// <param name="funcName"></param>
        /// <returns></returns>
        public static bool IsStatSuccess(string strResult, string funcName)
        {
            var json = JsonParser.ParseString(strResult);
            if (json is not null)
            {
                if (json.ContainsKey("code"))
                {
                    // Success means a numeric code equal to 1. Any other code, a missing code or a
                    // null parse result falls through to false.
                    if ((long) (json["code"] as JsonNumber).Value == 1)
                    {
                        return true;
                    }

                    // The msg field is logged only on failure, together with the caller-supplied
                    // funcName, so the log line shows whose request failed.
                    if (json.ContainsKey("msg"))
                    {
                        var message = ((json["msg"] as JsonString).Value).ToString();
                        Log.Debug("IsStatSuccess-> {0} msg = {1}",
                            funcName,
                            message);
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// This overload reads code through GetBool instead of comparing it to 1. Any exception is
        /// logged as a warning and the result stays false.
        /// </summary>
        public static bool IsStatSuccess(string strResult)
        {
            var bResult = false;
            try
            {
                var json = JsonParser.ParseString(strResult);
                if (json is not null)
                {
                    if (json.ContainsKey("code"))
                    {
                        bResult = json.GetBool("code");
                    }
                }
            }
            catch (Exception exp)
            {
                Log.Warning(exp, "tbCommon.IsStatSuccess", Array.Empty<Object>());
            }

            return bResult;
        }
        /// <summary>
        /// 取得錯誤訊息
        /// </summary>
        /// <param name="strJson"></param>
        /// <returns></returns>
        public static string GetJsonError(string strJson, AirDevice dev)
        {
            var strResult = string.Empty;
            try
            {
                if (!strJson.IsEmpty())
                {
                    var json = JsonParser.ParseString(strJson);
                    if (json is not null)
                    {
                        // Only an err field of string type is read. Any other type leaves the
                        // result empty.
                        if (json.ContainsKey("err") && json["err"].JsonTypeCode == JsonTypeCode.String)
                        {
                            strResult = json.GetString("err", false);
                            // Base64 decoding is optional here: if err is not valid Base64, the
                            // exception is swallowed and the raw string goes on to URL decoding.
                            try
                            {
                                strResult =
                                    Encoding.UTF8.GetString(Convert.FromBase64String(strResult));
                            }
                            catch (Exception)
                            {
                            }

                            // URL decoding runs on both paths, so a plain-text err with %XX
                            // escapes is still unescaped.
                            strResult = WebHelper.Share.UrlDecode(strResult);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Log.Warning(exp, "GetContent->" + strJson, Array.Empty<Object>());
            }

            return strResult;
        }

        /// <summary>
        /// 讀取Json內的字串
        /// </summary>
        /// <param name="strJson"></param>
        /// <returns></returns>
        public static string GetJsonContent(string strJson, AirDevice dev)
        {
            // Because the result starts as the input, a reply without a string content field, or
            // with no content at all, comes back unchanged.
            string strResult = strJson;

            try
            {
                if (!strJson.IsEmpty() && strJson.ContainsEx("content", false))
                {
                    var json = JsonParser.ParseString(strJson);
                    if (json is not null)
                    {
                        if (json.ContainsKey("content"))
                        {
                            // DES is the assumed scheme when etype is absent. When etype is
                            // present, it is cast straight to AirEncryptType without a range
                            // check.
                            AirEncryptType encryptType = AirEncryptType.DES;
                            var jsonType = json["content"];
                            if (json.ContainsKey("etype"))
                            {
                                encryptType = (AirEncryptType) json.GetInt("etype");
                            }

                            if (jsonType.JsonTypeCode == JsonTypeCode.String)
                            {
                                strResult = json.GetString("content", false);
                                // A device without EnKey gets no decryption, only Base64 and then
                                // URL decoding. A Base64 error here lands in the outer catch, and
                                // the raw content value is returned.
                                if (dev.EnKey.IsEmpty())
                                {
                                    strResult =
                                        Encoding.UTF8.GetString(Convert.FromBase64String(strResult));
                                    strResult = WebHelper.Share.UrlDecode(strResult);
                                }
                                else
                                {
                                    if (encryptType == AirEncryptType.AES)
                                    {
                                        // AES uses the device's ASKey with Common.AES_KEY. The
                                        // code treats output equal to the input as a failed
                                        // decryption: it reports DecryptoE2eeFail through
                                        // TDConnector and returns the content still encrypted.
                                        string strDe = new AESHelper(dev.ASKey, Common.AES_KEY).Decrypto(strResult);
                                        if(strDe.Compare(strResult))
                                        {
                                            TDConnector.Shares.Collect(null, AirModelKey.Other, AirModelKey.DecryptoE2eeFail, "",FunctionSucceed.None);
                                        }
                                        else
                                        {
                                            strResult = strDe;
                                        }
                                    }
                                    else
                                    {
                                        // Any other etype, including the DES default, is decrypted
                                        // by AirHelper.GetDecryptString using the device.
                                        strResult = AirHelper.GetDecryptString(strResult, dev);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Log.Warning(exp, "GetContent", Array.Empty<Object>());
            }

            return strResult;
        }
    }
}
