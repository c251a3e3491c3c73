/*
 * Builds form-style key=value strings joined by '&' from a NameValueCollection, and can end-to-end
 * encrypt them for a device. Keys and values go through a local URL encoder. It converts text to
 * UTF-8 bytes and keeps letters, digits and the characters '()*-._! as they are. A space becomes
 * '+', and every other byte becomes a percent escape. CollectionToBytes returns the ASCII bytes of
 * that string.
 */
using System.Collections.Specialized;
using System.Text;
using SeldeVia;

namespace GarroVik
{
    internal class WebEncode
    {
        #region Collection Parse

        public static byte[] CollectionToBytes(NameValueCollection dict, AirDevice dev = null)
        {
            return Encoding.ASCII.GetBytes(CollectionToString(dict, dev));
        }

        public static string CollectionToString(NameValueCollection dict, AirDevice dev = null)
        {
            string strParamter = string.Empty;
            var sb = new StringBuilder();
            // Encryption applies only when a device is given and has EnableE2ee set. The whole
            // joined string is then passed to AirHelper.GetE2eeEncryptString.
            var bEncrypt = dev is not null && dev.EnableE2ee;
            foreach (var k in dict.AllKeys)
            {
                // The separator is empty before the first pair and '&' after it, so the pairs a=1
                // and b="x y" give "a=1&b=x+y".
                sb.Append(strParamter);
                sb.Append(UrlEncode(k));
                sb.Append("=");
                sb.Append(UrlEncode(dict[k]));
                strParamter = "&";
            }

            string strResult = sb.ToString();
            if (bEncrypt)
            {
                strResult = AirHelper.GetE2eeEncryptString(dev, strResult);
            }
            return strResult;
        }

        #endregion
        #region UrlEncode



        private static byte[] UrlEncodeBytesToBytesInternal(byte[] arrData, int offset, int count, bool alwaysCreateReturnValue)
        {
            var spaceCount = 0;
            var unsafeCount = 0;
            for (var i = 0; i < count; i++)
            {
                // Non-ASCII text arrives as UTF-8 bytes of 0x80 and above, which IsSafe rejects,
                // so each such byte is percent-escaped.
                var ch = (char)arrData[offset + i];
                if (ch == ' ')
                {
                    spaceCount++;
                }
                else if (!IsSafe(ch))
                {
                    unsafeCount++;
                }
            }

            // When there is nothing to escape and alwaysCreateReturnValue is false, the input
            // array itself is returned, not a copy. This is correct only because UrlEncodeToBytes
            // passes offset 0 and the full length.
            if (!alwaysCreateReturnValue && spaceCount == 0 && unsafeCount == 0)
            {
                return arrData;
            }

            // Each unsafe byte grows by two bytes, while a space stays one byte as '+'. For
            // example, "a b/" has one space and one unsafe byte, so it needs 4 + 2 = 6 bytes:
            // "a+b%2f".
            byte[] encodedBytes = new byte[count + unsafeCount * 2];
            var writeIndex = 0;
            for (var j = 0; j < count; j++)
            {
                byte b = arrData[offset + j];
                var c = (char)b;
                if (IsSafe(c))
                {
                    encodedBytes[writeIndex++] = b;
                }
                else if (c == ' ')
                {
                    encodedBytes[writeIndex++] = 43;
                }
                else
                {
                    encodedBytes[writeIndex++] = 37;
                    encodedBytes[writeIndex++] = (byte)IntToHex((b >> 4) & 15);
                    encodedBytes[writeIndex++] = (byte)IntToHex(b & 15);
                }
            }

            return encodedBytes;
        }

        private static byte[] UrlEncodeToBytes(string str, Encoding e)
        {
            if (str == null)
                return null;

            byte[] bytes = e.GetBytes(str);
            return UrlEncodeBytesToBytesInternal(bytes, 0, bytes.Length, false);
        }

        public static string UrlEncode(string str)
        {
            if (str == null)
            {
                return null;
            }

            return UrlEncode(str, Encoding.UTF8);
        }

        private static string UrlEncode(string str, Encoding e)
        {
            if (str == null)
            {
                return null;
            }

            return Encoding.ASCII.GetString(UrlEncodeToBytes(str, e));
        }

        private static char IntToHex(int n)
        {
            if (n <= 9)
            {
                return (char)(n + 48);
            }

            // Values 10 to 15 map to 'a' to 'f', so escapes use lowercase hex digits.
            return (char)(n - 10 + 97);
        }

        private static bool IsSafe(char ch)
        {
            if ((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') || (ch >= '0' && ch <= '9'))
            {
                return true;
            }

            switch (ch)
            {
                case '\'':
                case '(':
                case ')':
                case '*':
                case '-':
                case '.':
                case '_':
                case '!':
                    return true;
            }

            return false;
        }



        #endregion
    }
}
