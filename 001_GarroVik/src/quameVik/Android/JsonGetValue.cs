/*
 * Static helpers pull typed values out of the quameVik.CoreFoundation JSON object model. They
 * return 0, an empty string or false when a key is missing or holds a different JSON type, so
 * callers cannot tell an absent field from one that carries the default. GetContent builds on
 * GetJsonString to unpack a content field holding Base64 text of UTF-8 bytes that are themselves
 * URL-encoded text.
 */
using System;
using quameVik.CoreFoundation;


using System.Windows.Forms;
using System.Text;
using System.Web;
using quameVik.CoreFoundation;


namespace quameVik.Android
{
	/// <summary>
	/// 处理以Json格式返回值的处理
	/// </summary>
	public class JsonGetValue
    {
		public static string  GetContent(string strJson)
        {
            string content = string.Empty;
            // Null or empty input returns an empty string without parsing.
            if (string.IsNullOrEmpty(strJson))
                return content;  
            JsonObject jsonO = JsonParser.ParseString(strJson);
            bool bJson;
            if (jsonO != null && true == jsonO.ContainsKey("content"))
            {
                IJsonType joType = jsonO["content"];
                // A content field of any other JSON type is ignored, and empty is returned.
                bJson = joType.JsonTypeCode == JsonTypeCode.String;
                if (bJson)
                {
                    content = GetJsonString(jsonO, "content");
                   
                    // Decoding runs in a fixed order: Base64 to bytes, bytes to UTF-8 text, then
                    // URL decoding, which also turns + into a space. Invalid Base64 throws
                    // FormatException, which reaches the caller.
                    content = Encoding.UTF8.GetString(Convert.FromBase64String(content));
                  
                    content = HttpUtility.UrlDecode(content);
                   
                }
                
            }
            return content;    
        }
        /// <summary>
        /// 从json 对象中得到value
        /// </summary>
        /// <param name="joJson"></param>
        /// <param name="strKey"></param>
        /// <returns></returns>
        public static int  GetJsonInt(JsonObject joJson, string strKey)
        {
            // This method also accepts a null joJson and returns 0 for it.
            int nRet = 0;
            if (joJson != null && true == joJson.ContainsKey(strKey))
            {
                IJsonType joType = joJson[strKey];
                bool bJson = joType.JsonTypeCode == JsonTypeCode.Number;
                if (bJson)
                {
                    JsonNumber jsonNumber = joType as JsonNumber;
                    nRet =(int) jsonNumber.Value;
                }
            }
            return nRet;
        }
        public static long GetJsonLong(JsonObject joJson, string strKey)
        {
            long nRet = 0;
            // Unlike GetJsonInt, there is no null check here, so joJson must not be null; the same
            // holds for GetJsonString and GetJsonBool.
            if (true == joJson.ContainsKey(strKey))
            {
                IJsonType joType = joJson[strKey];
                bool bJson = joType.JsonTypeCode == JsonTypeCode.Number;
                if (bJson)
                {
                    JsonNumber jsonNumber = joType as JsonNumber;
                    nRet = (long)jsonNumber.Value;
                }
            }
            return nRet;
        }
        public static string GetJsonString(JsonObject joJson, string strKey)
        {
            string strRet = string.Empty;
            if (true == joJson.ContainsKey(strKey))
            {
                IJsonType joType = joJson[strKey];
                bool bJson = joType.JsonTypeCode == JsonTypeCode.String;
                if (bJson)
                {
                    JsonString jsonNumber = joType as JsonString;
                    strRet = jsonNumber.Value;
                }
            }
            return strRet;
        }
        public static bool GetJsonBool(JsonObject joJson, string strKey)
        {
            bool bRet = false;
            if (true == joJson.ContainsKey(strKey))
            {
                IJsonType joType = joJson[strKey];
                bool bJson = joType.JsonTypeCode == JsonTypeCode.Boolean;
                if (bJson)
                {
                    JsonBoolean jsonNumber = joType as JsonBoolean;
                    bRet = jsonNumber.Value;
                }
            }
            return bRet;
        }
	}
}
