using System;
using System.Collections.Specialized;
using System.Net.Sockets;
using AppKit;
using Foundation;
using Newtonsoft.Json.Linq;
using WebSocket4Net;

namespace GarroVik
{
    public static class LocalizationExtensions
    {
        /// <summary>
        /// Truncates each coordinate toward zero with an int cast, so (1.7, -1.7) becomes (1, -1).
        /// </summary>
        public static CoreGraphics.CGPoint ToInt(this CoreGraphics.CGPoint point)
        {
            return new CoreGraphics.CGPoint((int)point.X, (int)point.Y);
        }
        /// <summary>
        /// Rounds each dimension up, so 10.2 x 3.0 becomes 11 x 3 and the result is never smaller
        /// than the input.
        /// </summary>
        public static CoreGraphics.CGSize ToInt(this CoreGraphics.CGSize size)
        {
            return new CoreGraphics.CGSize(Math.Ceiling(size.Width), Math.Ceiling(size.Height));
        }

        /// <summary>
        /// Truncates the origin and rounds the size up; for x = 1.5 and width = 2.2 this gives x =
        /// 1 and width = 3, so the right edge moves from 3.7 to 4. With a non-negative origin the
        /// result encloses the original rect, but a negative origin is truncated toward zero, which
        /// moves it right.
        /// </summary>
        public static CoreGraphics.CGRect ToInt(this CoreGraphics.CGRect rect)
        {
            return new CoreGraphics.CGRect((int)rect.X, (int)rect.Y, Math.Ceiling(rect.Width), Math.Ceiling(rect.Height));
        }
        /// <summary>
        /// MaxY, MaxX, MinY and MinX read the origin and size exactly as stored, so a rect with a
        /// negative width or height gives a min larger than its max.
        /// </summary>
        public static nfloat MaxY(this CoreGraphics.CGRect rect)
        {
            return rect.Y + rect.Height;
        }
        public static nfloat MaxX(this CoreGraphics.CGRect rect)
        {
            return rect.X + rect.Width;
        }

        public static nfloat MinY(this CoreGraphics.CGRect rect)
        {
            return rect.Y;
        }
        public static nfloat MinX(this CoreGraphics.CGRect rect)
        {
            return rect.X;
        }

        /// <summary>
        /// A null thread counts as not alive, so callers can test a thread field before it is ever
        /// assigned.
        /// </summary>
        public static bool IsALiveExt(this System.Threading.Thread thd)
        {
            bool alive = false;
            if (thd != null)
            {
                alive = thd.IsAlive;
            }
            return alive;
        }
        /// <summary>
        /// Does nothing for a null or finished thread. A ThreadAbortException, raised when a thread
        /// aborts itself, is swallowed; any other exception, such as one from a runtime that does
        /// not support Abort, is logged rather than passed on.
        /// </summary>
        public static void AbortExt(this System.Threading.Thread thd)
        {
            if (thd != null && thd.IsAlive)
            {
                try
                {
                    thd.Abort();
                }
                catch (System.Threading.ThreadAbortException) { }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Thread Interrupt!");
                }
            }
        }
        /// <summary>
        /// Unlike AbortExt, this catches nothing, and Join blocks the caller with no timeout until
        /// the target thread has actually ended.
        /// </summary>
        public static void AbortWithJoinExt(this System.Threading.Thread thd)
        {
            if (thd != null && thd.IsAlive)
            {
                thd.Abort();
                thd.Join();
            }
        }


        /// <summary>
        /// Writes "key=value" pairs joined by '&amp;' without URL-encoding; keys "a" and "b" with
        /// values "1" and "2" give "a=1&amp;b=2". A key holding several values yields the
        /// collection's comma-joined text, and an empty collection yields "".
        /// </summary>
        public static string ToWebString(this NameValueCollection value)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(); ;
            foreach (string k in value.Keys)
            {
                string v = value[k];

                sb.AppendFormat("{0}={1}&", k, v);
            }
            // TrimEnd strips every trailing '&', so one left at the end of the last value is
            // removed along with the final separator.
            return sb.ToString().TrimEnd('&');
        }


        /// <summary>
        /// False for a null collection, a missing key, or a value that is empty or whitespace only.
        /// </summary>
        public static bool Exists(this NameValueCollection collection, string key)
        {
            if (collection == null) return false;
            return collection.Get(key).IsNotEmpty();
        }

        /// <summary>
        /// Any parse failure, or a parsed value that is not a JSON object, makes the cast or parse
        /// throw, and the empty catch turns that into a null return.
        /// </summary>
        public static Newtonsoft.Json.Linq.JObject ToJObject(this string json)
        {
            Newtonsoft.Json.Linq.JObject obj = null;
            try
            {
                obj = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(json);
            }
            catch
            {
            }
            return obj;
        }
        /// <summary>
        /// Same as ToJObject but for arrays: text that fails to parse or is not a JSON array gives
        /// null.
        /// </summary>
        public static Newtonsoft.Json.Linq.JArray ToJArray(this string json)
        {
            Newtonsoft.Json.Linq.JArray obj = null;
            try
            {
                obj = (Newtonsoft.Json.Linq.JArray)Newtonsoft.Json.JsonConvert.DeserializeObject(json);
            }
            catch
            {
            }
            return obj;
        }

        /// <summary>
        /// Returns null when parsing or the cast to JToken fails.
        /// </summary>
        public static Newtonsoft.Json.Linq.JToken ToJToken(this string json)
        {
            Newtonsoft.Json.Linq.JToken obj = null;

            try
            {
                obj = (Newtonsoft.Json.Linq.JToken)Newtonsoft.Json.JsonConvert.DeserializeObject(json);
            }
            catch
            {
            }
            return obj;
        }
        public static string CombineUrl(this string url, string paramValue)
        {
            int q = url.IndexOf("?", StringComparison.OrdinalIgnoreCase);
            if (q >= 0)
            {
                string oldurl = url;
                url = oldurl.Substring(0, q);
                if (paramValue.Length > 0)
                {
                    paramValue = oldurl.Substring(q + 1) + "&" + paramValue;
                }
                else
                {
                    paramValue = oldurl.Substring(q + 1);
                }
            }
            return new UriBuilder(url) { Query = paramValue }.Uri.ToString();
        }
        /// <summary>
        /// Loads the domain table only while HadLoadedDomains has no value, so later calls skip
        /// loading. Only the first key found in the url, in the table's enumeration order, is used.
        /// </summary>
        public static string CheckDomain(this string url)
        {
            if (!AirSetting.HadLoadedDomains.HasValue)
            {
                AirSetting.LoadDomains();
            }
            if (AirSetting.ReplaceDomains != null && AirSetting.ReplaceDomains.Count > 0)
            {
                foreach (string oldKey in AirSetting.ReplaceDomains.Keys)
                {
                    if (url.ContainsEx(oldKey))
                    {
                        string newKey = AirSetting.ReplaceDomains[oldKey];
                        if (newKey.IsNotEmpty())
                        {
                            // Regex.Escape makes the key match literally, and doubling "$" keeps
                            // the replacement from being read as a group reference; every
                            // occurrence is replaced regardless of case.
                            url = System.Text.RegularExpressions.Regex.Replace(url, System.Text.RegularExpressions.Regex.Escape(oldKey), newKey.Replace("$", "$$"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                        }
                        // The loop stops after the first matching key even when its replacement is
                        // blank, in which case the url is returned unchanged.
                        break;
                    }
                }

            }
            return url;
        }


        /// <summary>
        /// Replaces the "/storage/emulated/" prefix, in any case, with "/sdcard/", keeping the
        /// rest: "/storage/emulated/0/a.txt" becomes "/sdcard/0/a.txt".
        /// </summary>
        public static string ToSDCardString(this string fullName)
        {
            if (fullName.StartsWith("/storage/emulated/", StringComparison.OrdinalIgnoreCase))
            {
                fullName = "/sdcard/" + fullName.Substring("/storage/emulated/".Length);
            }
            return fullName;
        }
        /// <summary>
        /// Returns CGSize.Empty when the image cannot be loaded or is not valid, and logs any
        /// exception; the loaded image is disposed before returning.
        /// </summary>
        public static CoreGraphics.CGSize GetImageSize(this string fileName)
        {
            CoreGraphics.CGSize size = CoreGraphics.CGSize.Empty;
            try
            {
                AppKit.NSImage image = fileName.ToImage();
                if (image != null && image.IsValid())
                {
                    size = image.Size;
                }
                image?.Dispose(); image = null;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "get image size failed :");
            }
            return size;
        }
        /// <summary>
        /// Removes a single leading occurrence, ignoring case: "abcabcx" with "ABC" gives "abcx".
        /// If the prefix is not at position 0 the value is returned as is.
        /// </summary>
        public static string TrimStart(this string value, string replaceStr)
        {
            string result = value;

            if (value.IndexOf(replaceStr, StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = value.Substring(replaceStr.Length);
            }


            return result;
        }


        /// <summary>
        /// Null, empty or whitespace-only input returns "", so a lone space is not encoded.
        /// </summary>
        public static string ToUrlEncode(this string value)
        {
            if (value.IsNotEmpty())
            {
                return WebHelper.Share.UrlEncode(value);
            }
            return "";
        }
        /// <summary>
        /// Like ToUrlEncode, blank input returns "" without calling the decoder.
        /// </summary>
        public static string ToUrlDecode(this string value)
        {
            if (value.IsNotEmpty())
            {
                return WebHelper.Share.UrlDecode(value);
            }
            return "";
        }

        public static string FormatExt(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        /// <summary>
        /// Both comparisons ignore case using ordinal rules; a null argument throws.
        /// </summary>
        public static bool StartsWithEx(this string sourceValue, string value)
        {
            return sourceValue.StartsWith(value, StringComparison.OrdinalIgnoreCase);
        }

        public static bool EndsWithEx(this string sourceValue, string value)
        {
            return sourceValue.EndsWith(value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Looks up an icon in this order: an image named after the lower-cased extension, then a
        /// shared archive or audio icon for known extensions, then the unknown icon.
        /// Path.GetExtension takes only the last extension, so "a.tar.gz" is treated as "gz". A
        /// name with no extension gets the archive icon only when isDirectory is true, and the
        /// final null check ensures the unknown icon whenever nothing else loaded.
        /// </summary>
        public static AppKit.NSImage GetExtensionImage(this string fileName, bool isDirectory = false)
        {
            string ext = System.IO.Path.GetExtension(fileName).ToLower().TrimStart('.');
            string strImageName = "";
            AppKit.NSImage image = null;

            if (ext.IsNotEmpty())
            {
                strImageName = string.Format("History_View_Icon_Small_{0}.png", ext);
                image = strImageName.LocalImage();
                if (image == null)
                {
                    switch (ext)
                    {
                        case "7z":
                        case "7zip":
                        case "aar":
                        case "apk":
                        case "ar":
                        case "arj":
                        case "bz2":
                        case "bzip":
                        case "bzip2":
                        case "cpio":
                        case "gz":
                        case "gzip":
                        case "rar":
                        case "rpm":
                        case "tar":
                        case "xar":
                        case "z":
                        case "zip":
                            strImageName = "History_View_Icon_Small_zip.png";
                            break;
                        case "amr":
                        case "aac":
                        case "mp3":
                        case "m4a":
                        case "wav":
                            strImageName = "History_View_Icon_Small_mp3.png";
                            break;
                        default:
                            strImageName = "History_View_Icon_Small_unknown.png";
                            break;
                    }
                    image = strImageName.LocalImage();
                }

            }
            else if (isDirectory)
            {
                image = "History_View_Icon_Small_zip.png".LocalImage();
            }
            if (image == null)
            {
                image = "History_View_Icon_Small_unknown.png".LocalImage();
            }
            return image;
        }
        /// <summary>
        /// Picks a name with the same rules as GetExtensionImage but returns it instead of an
        /// image. The per-extension image is loaded only to check that it exists and is then
        /// disposed. Unlike GetExtensionImage, a non-directory name with no extension returns ""
        /// instead of the unknown icon name.
        /// </summary>
        public static string GetExtensionImageFile(this string fileName, bool isDirectory = false)
        {
            string ext = System.IO.Path.GetExtension(fileName).ToLower().TrimStart('.');
            string strImageName = "";
            AppKit.NSImage image = null;

            if (ext.IsNotEmpty())
            {
                strImageName = string.Format("History_View_Icon_Small_{0}.png", ext);
                image = strImageName.LocalImage();
                if (image == null)
                {
                    switch (ext)
                    {
                        case "7z":
                        case "7zip":
                        case "aar":
                        case "apk":
                        case "ar":
                        case "arj":
                        case "bz2":
                        case "bzip":
                        case "bzip2":
                        case "cpio":
                        case "gz":
                        case "gzip":
                        case "rar":
                        case "rpm":
                        case "tar":
                        case "xar":
                        case "z":
                        case "zip":
                            strImageName = "History_View_Icon_Small_zip.png";
                            break;
                        case "amr":
                        case "aac":
                        case "mp3":
                        case "m4a":
                        case "wav":
                            strImageName = "History_View_Icon_Small_mp3.png";
                            break;
                        default:
                            strImageName = "History_View_Icon_Small_unknown.png";
                            break;
                    }
                }
            }
            else if (isDirectory)
            {
                strImageName = "History_View_Icon_Small_zip.png";
            }
            if (image != null)
            {
                image.DisposeEx();
            }
            return strImageName;
        }










        /// <summary>
        /// With allowEmpty true, an array whose elements are all empty returns "" rather than bare
        /// separators; {"", ""} gives "" instead of "(][)". With allowEmpty false the separators
        /// are always produced. The default separator is "(][)".
        /// </summary>
        public static string ToJoin(this string[] arr, string joinStr = "(][)", bool allowEmpty = true)
        {
            string str = "";
            if (allowEmpty)
            {
                var temp = String.Join("", arr);
                if (temp.Length > 0)
                {
                    str = String.Join(joinStr, arr);
                }
            }
            else
            {
                str = String.Join(joinStr, arr);
            }
            return str;
        }




        /// <summary>
        /// Parses the whole JSON text on every call and reads one key through GetInt, so a missing
        /// key or bad value yields 0. GetLongFromJson works the same way with GetLong.
        /// </summary>
        public static int GetIntFromJson(this string value, string key)
        {

            return JsonParser.ParseString(value).GetInt(key);
        }

        public static long GetLongFromJson(this string value, string key)
        {

            return JsonParser.ParseString(value).GetLong(key);
        }

        public static string GetJsonContent(this string value, AirDevice dev)
        {
            return JSonHelper.GetJsonContent(value, dev);
        }

        /// <summary>
        /// A null value gives an empty string; otherwise the decimal text of the string's
        /// GetHashCode.
        /// </summary>
        public static string GetHash(this string value)
        {
            string strHash = "";
            if (value != null)
            {
                strHash = value.GetHashCode().ToString();
            }
            return strHash;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes and strips BitConverter's dashes, giving 32 lower-case hex digits
        /// ("0A-1B..." becomes "0a1b..."). A null value throws.
        /// </summary>
        public static string ToMD5(this string value)
        {
            return System.BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(value))).Replace("-", "").ToLower();
        }

        /// <summary>
        /// Returns the text after the last splitChar: "a/b/c" with '/' gives "c". No separator, a
        /// trailing separator, or a null value each give "".
        /// </summary>
        public static string LastIndexString(this string value, char splitChar)
        {
            string result = "";
            if (value == null)
            {
                return "";
            }
            int i = value.LastIndexOf(splitChar);
            if (i != -1)
            {
                result = value.Substring(i + 1);
            }
            return result;
        }


        /// <summary>
        /// Converts full-width characters to half-width: the ideographic space U+3000 becomes an
        /// ordinary space, and U+FF01 to U+FF5E are shifted down by 65248 into ASCII 33 to 126, so
        /// 'Ａ' (65313) becomes 'A' (65). All other characters are kept.
        /// </summary>
        public static string ToDBC(this string input)
        {
            char[] c = input.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                if (c[i] == 12288)
                {
                    c[i] = (char)32;
                    continue;
                }
                if (c[i] > 65280 && c[i] < 65375)
                    c[i] = (char)(c[i] - 65248);
            }
            return new string(c);
        }
        public static int ToInt32(this string str)
        {
            int result;
            int.TryParse(str, out result);
            return result;
        }


        public static byte[] ToBytes(this string str)
        {
            return System.Text.Encoding.UTF8.GetBytes(str);
        }

        public static long ToLong(this string str)
        {
            long result;
            long.TryParse(str, out result);
            return result;
        }

        public static double ToDouble(this string str)
        {
            double result;
            double.TryParse(str, out result);
            return result;
        }

        public static double ToDouble(this int value)
        {
            return value;
        }

        /// <summary>
        /// Whether every edge of border is set in value.
        /// </summary>
        public static bool Contains(this DrawLineBorder_Enum value, DrawLineBorder_Enum border)
        {
            // An empty border value with no bits set makes this true for any value.
            return (value & border) == border;
        }

        /// <summary>
        /// Trims both strings and compares them ignoring case. If either is null the result is
        /// false, so IsNotEqual returns true when one or both are null.
        /// </summary>
        public static bool Compare(this string strA, string strB)
        {
            bool result = false;
            if (strA != null && strB != null)
            {
                result = (string.Compare(strA.Trim(), strB.Trim(), true) == 0);
            }
            return result;
        }

        public static bool IsNotEqual(this string strA, string strB)
        {
            return !Compare(strA, strB);
        }

        /// <summary>
        /// A null source gives false, but a null search string makes IndexOf throw.
        /// </summary>
        public static bool ContainsEx(this string a, string b, StringComparison comparison)
        {
            bool result = false;
            if (a != null)
            {
                result |= a.IndexOf(b, comparison) >= 0;
            }
            return result;
        }


        /// <summary>
        /// removeSpace strips only ordinary spaces and only from the source: "a b" contains "ab"
        /// when it is set, but "ab" never contains "a b".
        /// </summary>
        public static bool ContainsEx(this string a, string b, bool removeSpace = false)
        {
            bool result = false;
            if (a != null)
            {
                if (removeSpace)
                {
                    a = a.Replace(" ", "");
                }
                result = (a.ToLower().IndexOf(b.ToLower(), StringComparison.OrdinalIgnoreCase) >= 0);
            }
            return result;
        }



        /// <summary>
        /// Returns -1 for a null source or value instead of throwing.
        /// </summary>
        public static int StringIndexOf(this string source, string value, StringComparison comparisonType)
        {
            int findremove = -1;
            if (source == null || value == null)
            {
                return findremove;
            }

            return source.IndexOf(value, comparisonType);
        }

        /// <summary>
        /// Null, empty and whitespace-only strings all count as empty.
        /// </summary>
        public static bool IsEmpty(this string str)
        {
            bool result = false;
            if (str == null)
            {
                result = true;
            }
            else if (str.Trim().Length == 0)
            {
                result = true;
            }
            return result;
        }

        public static bool IsNotEmpty(this string str)
        {
            return !IsEmpty(str);
        }



        /// <summary>
        /// An NSImage, or any subclass of it, is disposed inside an autorelease pool so objects
        /// autoreleased during disposal are drained when the using block ends; other objects are
        /// disposed directly. Null is ignored.
        /// </summary>
        public static void DisposeEx(this NSObject obj)
        {
            if (obj != null)
            {
                if (obj.IsEqualOrSubclassOf<NSImage>())
                {
                    using (new NSAutoreleasePool())
                    {
                        obj.Dispose();
                    }
                }
                else
                {
                    obj.Dispose();
                }
            }
        }

        /// <summary>
        /// Only a null or empty key is returned unchanged; any other key, including whitespace, is
        /// looked up through ResourcesHelper.
        /// </summary>
        public static string LocalString(this string key)
        {
            if (!string.IsNullOrEmpty(key))
            {
                return ResourcesHelper.GetString(key);
            }
            return key;
        }

        /// <summary>
        /// Splits on split and returns the item at index, or "" when index is past the end: "a,b,c"
        /// with ',' and 1 gives "b", with 3 gives "". The index must not be negative.
        /// </summary>
        public static string GetValueFromArray(this string value, char split, int index)
        {
            string defvalue = "";
            string[] arr = value.Split(split);
            if (arr.Length > index)
            {
                defvalue = arr[index];
            }
            return defvalue;
        }

        /// <summary>
        /// Matches path-reserved characters plus the apostrophe, ampersand and curly quotes.
        /// </summary>
        public static bool ContainsInvalidCharacter(this string str)
        {

            return str.IndexOfAny(new char[] { '\\', '/', ':', '*', '\"', '>', '<', '|', '\'', '&', '“', '”', '?' }) >= 0;
        }
        /// <summary>
        /// Returns true when any UTF-16 surrogate is present, that is any character outside the
        /// Basic Multilingual Plane; symbols inside that plane are not detected.
        /// </summary>
        public static bool HasEmojiChar(this string str)
        {
            bool hasSurrogate = false;
            foreach (char ch in str)
            {
                if (Char.IsSurrogate(ch))
                {
                    hasSurrogate = true;
                    break;
                }
            }
            return hasSurrogate;
        }

        /// <summary>
        /// A blank name or a file that does not exist both count as success. Only IOException is
        /// caught and turned into false; other exceptions reach the caller.
        /// </summary>
        public static bool DeleteFile(this string filename)
        {
            bool deleted = false;
            try
            {
                if (filename.IsEmpty())
                {
                    return true;
                }
                if (System.IO.File.Exists(filename))
                {
                    System.IO.File.Delete(filename);
                }

                deleted = true;
            }
            catch (System.IO.IOException err)
            {
                Log.Warning(err, "delete file failed.");
            }
            return deleted;
        }

        /// <summary>
        /// The destination is deleted first so File.Move does not fail on an existing file. Any
        /// failure is logged and gives false, and a destination already deleted stays gone.
        /// </summary>
        public static bool MoveTo(this string sourceFile, string destFile)
        {
            bool moved = false;
            try
            {
                destFile.DeleteFile();
                System.IO.File.Move(sourceFile, destFile);
                moved = true;
            }
            catch (Exception err)
            {
                Log.Warning(err, "move file failed.");
            }
            return moved;
        }

        /// <summary>
        /// Integer division first truncates to whole mebibytes, then scales by 1,000,000: 3,000,000
        /// gives 2 * 1,000,000 = 2,000,000, and anything under 1,048,576 gives 0.
        /// </summary>
        public static long ToLinuxByte(this long value)
        {
            return value / (1024 * 1024) * 1000 * 1000;
        }

        public static string ToHexString(this byte[] bytes)
        {
            return SeldeVia.Common.ToHexString(bytes);
        }

        /// <summary>
        /// A socket is invalid when it is null or has no User; IsValid is the inverse.
        /// </summary>
        public static bool Invalid(this AirSocket socket)
        {
            bool result = false;
            if (socket == null)
            {
                result = true;
            }
            else if (socket.User == null)
            {
                result = true;
            }
            return result;
        }
        public static bool IsValid(this AirSocket socket)
        {
            if (socket == null)
            {
                return false;
            }
            return !socket.Invalid();
        }

        public static bool IsAlive(this Socket socket)
        {
            return (socket != null && socket.Connected);
        }

        /// <summary>
        /// Only the Open state counts as alive; connecting or closing sockets do not.
        /// </summary>
        public static bool IsAlive(this WebSocket4Net.WebSocket ws)
        {
            return (ws != null && ws.State == WebSocketState.Open);
        }

        /// <summary>
        /// A null object, a missing key or a failed conversion, which is logged, all give
        /// default(T).
        /// </summary>
        public static T GetValue<T>(this JObject jobj, string key)
        {
            T result = default(T);
            if (jobj == null)
            {
                return result;
            }
            try
            {
                Newtonsoft.Json.Linq.JToken val;
                if (jobj.TryGetValue(key, out val))
                {
                    return val.Value<T>();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
            return result;
        }

        /// <summary>
        /// Checks for presence only, so a key whose value is JSON null still counts.
        /// </summary>
        public static bool Contains(this JObject jobj, string key)
        {
            if (jobj == null)
            {
                return false;
            }
            Newtonsoft.Json.Linq.JToken val;
            if (jobj.TryGetValue(key, out val))
            {
                return true;

            }
            return false;
        }






        public static string ToSaveString(this JsonObject json)
        {
            return JsonParser.SaveString(json);
        }
        public static string ToSaveString(this JsonArray json)
        {
            return JsonParser.SaveString(json);
        }

        /// <summary>
        /// A Boolean is read directly. A Number is truncated to int and compared with 1, so 1.9 is
        /// true and 2 is false. Any other type is compared, trimmed and ignoring case, with "true".
        /// A missing key or an exception gives false.
        /// </summary>
        public static bool GetBool(this JsonObject jsObj, string strKey)
        {
            bool result = false;
            try
            {
                if (jsObj != null && jsObj.ContainsKey(strKey))
                {
                    var val = jsObj[strKey];
                    if (val.JsonTypeCode == JsonTypeCode.Boolean)
                    {
                        result = (val as JsonBoolean).Value;
                    }
                    else if (val.JsonTypeCode == JsonTypeCode.Number)
                    {
                        result = ((int)((val as JsonNumber).Value)) == 1;
                    }
                    else
                    {
                        result = val.ToString().Compare("true");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
            return result;
        }

        /// <summary>
        /// JSON null and a missing key give 0. Numbers are truncated toward zero by the cast, and
        /// other types are parsed from their text through ToInt32, which gives 0 on failure.
        /// </summary>
        public static int GetInt(this JsonObject jsObj, string strKey)
        {
            int result = 0;
            try
            {
                if (jsObj != null)
                {
                    if (jsObj.ContainsKey(strKey))
                    {
                        var jsObjValue = jsObj[strKey];
                        if (jsObjValue.JsonTypeCode != JsonTypeCode.Null)
                        {
                            if (jsObjValue.JsonTypeCode == JsonTypeCode.Number)
                            {
                                result = (int)(jsObjValue as JsonNumber).Value;
                            }
                            else
                            {
                                result = jsObjValue.ToString().ToInt32();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
            return result;
        }
        /// <summary>
        /// Same conversion as GetInt, applied to a value already taken out of its container.
        /// </summary>
        public static int ToInt(this IJsonType jsObj)
        {
            int result = 0;

            try
            {
                if (jsObj != null)
                {
                    if (jsObj.JsonTypeCode != JsonTypeCode.Null)
                    {
                        if (jsObj.JsonTypeCode == JsonTypeCode.Number)
                        {
                            result = (int)(jsObj as JsonNumber).Value;
                        }
                        else
                        {
                            result = jsObj.ToString().ToInt32();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
            return result;
        }

        /// <summary>
        /// Same rules as GetInt but with a long cast and ToLong.
        /// </summary>
        public static long GetLong(this JsonObject jsObj, string strKey)
        {
            long result = 0;

            try
            {
                if (jsObj != null)
                {
                    if (jsObj.ContainsKey(strKey))
                    {
                        var jsObjValue = jsObj[strKey];
                        if (jsObjValue.JsonTypeCode != JsonTypeCode.Null)
                        {
                            if (jsObjValue.JsonTypeCode == JsonTypeCode.Number)
                            {
                                result = (long)(jsObjValue as JsonNumber).Value;
                            }
                            else
                            {
                                result = jsObjValue.ToString().ToLong();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
            return result;
        }

        public static double GetDouble(this JsonObject jsObj, string strKey)
        {
            double result = 0;
            try
            {
                if (jsObj != null)
                {
                    if (jsObj.ContainsKey(strKey))
                    {
                        var jsObjValue = jsObj[strKey];
                        if (jsObjValue.JsonTypeCode != JsonTypeCode.Null)
                        {
                            if (jsObjValue.JsonTypeCode == JsonTypeCode.Number)
                            {
                                result = (jsObjValue as JsonNumber).Value;
                            }
                            else
                            {
                                result = jsObjValue.ToString().ToDouble();
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
            return result;
        }

        /// <summary>
        /// Returns null unless the key exists and holds an array; GetObject follows the same rule
        /// for objects.
        /// </summary>
        public static JsonArray GetArray(this JsonObject jsObj, string strKey)
        {

            JsonArray result = null;
            try
            {
                if (jsObj != null)
                {
                    if (jsObj.ContainsKey(strKey))
                    {
                        var jsObjValue = jsObj[strKey];
                        if (jsObjValue != null && jsObjValue.JsonTypeCode == JsonTypeCode.Array)
                        {
                            result = jsObjValue as JsonArray;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
            return result;
        }

        public static JsonObject GetObject(this JsonObject jsObj, string strKey)
        {
            JsonObject result = null;
            try
            {
                if (jsObj != null)
                {
                    if (jsObj.ContainsKey(strKey))
                    {
                        var jsObjValue = jsObj[strKey];
                        if (jsObjValue != null && jsObjValue.JsonTypeCode == JsonTypeCode.Object)
                        {
                            result = jsObjValue as JsonObject;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
            return result;
        }




        /// <summary>
        /// The optional key is used only when strKey is absent and strOptionalKey is present; a
        /// strKey holding JSON null does not fall back. A string value is returned raw, other
        /// non-null values as JSON text through SaveString when saveString is set or through
        /// ToString otherwise. Null or missing values give "".
        /// </summary>
        public static string GetString(this JsonObject jsObj, string strKey, string strOptionalKey, bool saveString = false)
        {


            string result = string.Empty;
            try
            {
                string newKey = strKey;

                if (jsObj != null && !jsObj.ContainsKey(strKey) && jsObj.ContainsKey(strOptionalKey))
                {
                    newKey = strOptionalKey;

                }

                if (jsObj != null && jsObj.ContainsKey(newKey))
                {
                    var jsObjValue = jsObj[newKey];
                    if (jsObjValue.JsonTypeCode == JsonTypeCode.String)
                    {
                        result = (jsObjValue as JsonString).Value;
                    }
                    else if (jsObjValue.JsonTypeCode != JsonTypeCode.Null)
                    {
                        if (saveString)
                        {
                            result = JsonParser.SaveString(jsObjValue);
                        }
                        else
                        {
                            result = jsObjValue.ToString();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
            return result;
        }


        /// <summary>
        /// Same value rules as the two-key overload, without the fallback key.
        /// </summary>
        public static string GetString(this JsonObject jsObj, string strKey, bool saveString = false)
        {


            string result = string.Empty;
            try
            {



                if (jsObj != null && jsObj.ContainsKey(strKey))
                {
                    var jsObjValue = jsObj[strKey];
                    if (jsObjValue.JsonTypeCode == JsonTypeCode.String)
                    {
                        result = (jsObjValue as JsonString).Value;
                    }
                    else if (jsObjValue.JsonTypeCode != JsonTypeCode.Null)
                    {
                        if (saveString)
                        {
                            result = JsonParser.SaveString(jsObjValue);
                        }
                        else
                        {
                            result = jsObjValue.ToString();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
            return result;
        }
        /// <summary>
        /// A plain cast: a type mismatch, or null cast to a value type, throws inside the try and
        /// gives default(T).
        /// </summary>
        public static T ToObject<T>(this object objValue)
        {
            T result = default(T);
            try
            {
                result = (T)objValue;
            }
            catch (System.Exception)
            {

                result = default(T);
            }
            return result;
        }





        /// <summary>
        /// Null and DBNull give the default. Other values go through Convert.ChangeType, so "42"
        /// becomes 42 for int, while "abc" fails and the empty catch leaves value at the default.
        /// </summary>
        public static T GetValue<T>(this object dbData, T defaltValue)
        {
            T value = defaltValue;
            try
            {

                if (dbData != null && !(dbData is DBNull))
                {
                    value = (T)Convert.ChangeType(dbData, typeof(T));
                }
                else
                {
                    value = defaltValue;
                }
            }
            catch
            {
            }
            return value;
        }



        /// <summary>
        /// Matches the exact type or a derived class; IsSubclassOf ignores interfaces, so an
        /// interface T never matches through implementation.
        /// </summary>
        public static bool IsEqualOrSubclassOf<T>(this Type type)
        {
            Type t = typeof(T);
            if (type.Equals(t) || type.IsSubclassOf(t))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the object's runtime type, which lets DisposeEx detect NSImage subclasses; null
        /// gives false.
        /// </summary>
        public static bool IsEqualOrSubclassOf<T>(this object typeObject)
        {
            if (typeObject == null)
            {
                return false;
            }
            Type t = typeof(T);
            Type type = typeObject.GetType();
            if (type.Equals(t) || type.IsSubclassOf(t))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Writes the lowest length bytes in big-endian order: 258 with length 4 gives {0, 0, 1,
        /// 2}, and with length 2 gives {1, 2}. C# masks int shift counts to five bits, so with
        /// length 5 the shift of 32 acts as 0 and 258 gives {2, 0, 0, 1, 2}.
        /// </summary>
        public static byte[] ToBytes(this int value, int length = 4)
        {
            byte[] byts = new byte[length];

            for (int i = 0; i < length; i++)
            {
                byts[length - 1 - i] = (byte)(value >> (i * 8) & 0xff);
            }
            return byts;
        }

        /// <summary>
        /// Unlike the two-argument GetValue, a conversion failure from Value&lt;T&gt; is not caught
        /// and reaches the caller; only a null object or a missing property returns defaultValue.
        /// </summary>
        public static T GetValue<T>(this JObject jobject, string name, T defaultValue)
        {
            if (jobject == null)
            {
                return defaultValue;
            }

            if (jobject.Property(name) != null)
            {
                return jobject.Value<T>(name);
            }

            return defaultValue;
        }
    }
}
