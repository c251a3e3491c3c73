/*
 * Builds an application/x-www-form-urlencoded body from a NameValueCollection. Each key and value
 * becomes UTF-8 bytes that are percent-encoded byte by byte, and the pairs are joined into one
 * ASCII byte array.
 */
namespace quameVik.Android
{
    internal class WebEncode
    {
        public static byte[] CollectionToBytes(System.Collections.Specialized.NameValueCollection dict)
        {
            var strTemp = string.Empty;
            var strBuilder = new System.Text.StringBuilder();
            // Pairs are written as key=value with & between them; strTemp is empty only before the
            // first pair. The indexer joins several values of one key with commas. A null value
            // yields "key=", since UrlEncode returns null and appending null adds nothing.
            foreach (string key in dict)
            {
                strBuilder.Append(strTemp);
                strBuilder.Append(UrlEncode(key));
                strBuilder.Append("=");
                strBuilder.Append(UrlEncode(dict[key]));
                strTemp = "&";
            }
            return System.Text.Encoding.ASCII.GetBytes(strBuilder.ToString());

        }
        /// <summary>
        /// The first pass counts spaces and unsafe bytes to size the output. Only unsafe bytes make
        /// it longer, by two each, because a space becomes a single '+'. When nothing needs
        /// encoding and alwaysCreateReturnValue is false, the input array itself is returned.
        /// </summary>
        private static byte[] UrlEncodeBytesToBytesInternal(byte[] bytes, int offset, int count, bool alwaysCreateReturnValue)
        {
            var num = 0;
            var num2 = 0;
            int i;
            for (i = 0; i < count; i++)
            {
                var ch = (char)bytes[offset + i];
                if (ch == ' ')
                {
                    num++;
                }
                else if (!IsSafe(ch))
                {
                    num2++;
                }
            }
            if (!alwaysCreateReturnValue && num == 0 && num2 == 0)
            {
                return bytes;
            }
            var buffer = new byte[count + (num2 * 2)];
            var num4 = 0;
            for (var j = 0; j < count; j++)
            {
                var ch1 = bytes[offset + j];
                var ch2 = (char)ch1;
                if (IsSafe(ch2))
                {
                    buffer[num4++] = ch1;
                    continue;
                }
                if (ch2 == ' ')
                {
                    buffer[num4++] = 0x2b;
                    continue;
                }
                // An unsafe byte becomes '%' plus two lowercase hex digits, so 0xE4 gives "%e4"
                // and "a b&c" encodes as "a+b%26c".
                buffer[num4++] = 0x25;
                buffer[num4++] = (byte)IntToHex((ch1 >> 4) & 15);
                buffer[num4++] = (byte)IntToHex(ch1 & 15);
            }
            return buffer;
        }
        private static byte[] UrlEncodeToBytes(string str, System.Text.Encoding e)
        {
            if (str == null)
            {
                return null;
            }
            var bytes = e.GetBytes(str);
            return UrlEncodeBytesToBytesInternal(bytes, 0, bytes.Length, false);
        }
        private static string UrlEncode(string str)
        {
            if (str == null)
            {
                return null;
            }
            return UrlEncode(str, System.Text.Encoding.UTF8);
        }

        private static string UrlEncode(string str, System.Text.Encoding e)
        {
            if (str == null)
            {
                return null;
            }
            return System.Text.Encoding.ASCII.GetString(UrlEncodeToBytes(str, e));
        }

        /// <summary>
        /// Maps 0-9 to '0'-'9' and 10-15 to 'a'-'f'.
        /// </summary>
        private static char IntToHex(int n)
        {
            if (n <= 9)
            {
                return (char)(n + 0x30);
            }
            return (char)((n - 10) + 0x61);
        }
        /// <summary>
        /// Letters, digits and ' ( ) * - . ! _ pass unchanged. Every other byte is encoded,
        /// including bytes 128-255 from multibyte UTF-8.
        /// </summary>
        private static bool IsSafe(char ch)
        {
            if ((((ch >= 'a') && (ch <= 'z')) || ((ch >= 'A') && (ch <= 'Z'))) || ((ch >= '0') && (ch <= '9')))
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
                case '!':
                case '_':
                    return true;
            }
            return false;

        }
    }
}
