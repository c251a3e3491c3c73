/*
 * Encodes text or bytes as Base64 with '+' and '/' swapped for '-' and '_', and keeps any '='
 * padding.
 */
using System;
using System.Text;

namespace Qiniu
{
    /// <summary>
    /// Base64URLSafe
    /// 原则是：base64结果中的"+"替换为"-"
    /// base64结果中的"/"替换为"_"
    /// </summary>
    public static class Base64URLSafe
    {

        /// <summary>
        /// Text is encoded as UTF-8 first, so "hi" (bytes 0x68 0x69) becomes "aGk=". Null or empty
        /// text gives an empty string.
        /// </summary>
        public static string Encode(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            byte[] bytes = Encoding.UTF8.GetBytes(text);
            string result = Convert.ToBase64String(bytes);
            result = result.Replace('+', '-').Replace('/', '_');

            return result;
        }

        public static string ToBase64URLSafe(string str)
        {
            return Encode(str);
        }

        /// <summary>
        /// Uses the same mapping for raw bytes, and a null or empty array gives an empty string.
        /// </summary>
        public static string Encode(byte[] bs)
        {
            if (bs == null || bs.Length == 0)
            {
                return string.Empty;
            }
            string result = Convert.ToBase64String(bs);
            result = result.Replace('+', '-').Replace('/', '_');

            return result;
        }
    }
}
