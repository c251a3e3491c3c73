using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Foundation;
using Serilog;

namespace SeldeVia
{
    /// <summary>
    /// The app's shared helpers: keys, DES, hashes and hex, the machine's addresses and name, the
    /// app and OS versions, build flags and file serialization. LogException comes from
    /// quameVik.CoreModule.Common.
    /// </summary>
    public class Common : quameVik.CoreModule.Common
    {
        #region Keys

        // The key values are not in the project; these are placeholders. The DES keys are 8
        // bytes and the AES IV 16 characters, the sizes the algorithms take.
        public const string AES_KEY = "CHANGEMECHANGEME";
        public const string GET_USER_INFO_KEY = "CHANGEME";
        public const string RgbKeyString = "CHANGEME";
        public const string Salt = "SALT_PLACEHOLDER";
        public const string Token_Salt = "SALT_PLACEHOLDER";

        public static byte[] Get_New_Key { get { return Encoding.UTF8.GetBytes("CHANGEME"); } }

        public static byte[] Get_Business_New_Key { get { return Encoding.UTF8.GetBytes("CHANGEME"); } }

        #endregion

        #region Request names and identifiers

        public const string REQUEST_REQ_KEY = "q";
        public const string REQUEST_SOFT_VERSION_KEY = "app_ver";
        public const string REQUEST_PUBLIC_KEY_KEY = "pubkey";
        public const string REQUEST_PUBLIC_KEY_MD5_KEY = "pubkey_md5";

        /// <summary>
        /// The phone's WebSocket: address, port and the 7bb token as the path.
        /// </summary>
        public const string WS_URL_FORMATER = "ws://{0}:{1}/{2}";
        public const string WSS_URL_FORMATER = "wss://{0}:{1}/{2}";

        public const string App_Name = "GarroVik";
        public const string GarroVikHelperIdentifier = "com.pelviria.garrovikhelper";

        #endregion

        #region Build flags

        // The switch-mode menu of AppDelegate flips it for this run.
        public static bool IsDebug { get; set; } =
#if DEBUG
            true;
#else
            false;
#endif

        public static bool IsBeta
        {
            get
            {
#if BETA
                return true;
#else
                return false;
#endif
            }
        }

        public static bool IsUseStream
        {
            get
            {
#if USE_STREAM
                return true;
#else
                return false;
#endif
            }
        }

        /// <summary>
        /// Set by the file tools_mac/IsGarroVikDevelop in the app's resources.
        /// </summary>
        public static bool IsDevelop
        {
            get { return File.Exists(Path.Combine(NSBundle.MainBundle.ResourcePath, "tools_mac", "IsGarroVikDevelop")); }
        }

        /// <summary>
        /// Set by the file GarroVikMacVerboseLog in the document folder.
        /// </summary>
        public static bool IsVerboseLog
        {
            get { return File.Exists(Path.Combine(Folder.DocumentFolder, "GarroVikMacVerboseLog")); }
        }

        #endregion

        #region DES, hashes and hex

        /// <summary>
        /// CBC with PKCS7 padding.
        /// </summary>
        public static byte[] EncryptDES(byte[] data, byte[] key, byte[] iv)
        {
            return EncryptDES(data, key, iv, CipherMode.CBC, PaddingMode.PKCS7);
        }

        public static byte[] EncryptDES(byte[] data, byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
        {
            using (var des = new DESCryptoServiceProvider { Key = key, IV = iv, Mode = mode, Padding = padding })
            using (var encryptor = des.CreateEncryptor())
            {
                return encryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }

        /// <summary>
        /// CBC with PKCS7 padding. Null when the data does not decrypt with this key, so callers
        /// can try another.
        /// </summary>
        public static byte[] DecryptDES(byte[] data, byte[] key, byte[] iv)
        {
            return DecryptDES(data, key, iv, CipherMode.CBC, PaddingMode.PKCS7);
        }

        public static byte[] DecryptDES(byte[] data, byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
        {
            try
            {
                using (var des = new DESCryptoServiceProvider { Key = key, IV = iv, Mode = mode, Padding = padding })
                using (var decryptor = des.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(data, 0, data.Length);
                }
            }
            catch (CryptographicException ex)
            {
                Log.Warning(ex, "Common.DecryptDES");
                return null;
            }
        }

        /// <summary>
        /// The UTF-8 text encrypted with the UTF-8 key and IV, as Base64.
        /// </summary>
        public static string EncryptDES(string text, string key, string iv)
        {
            return Convert.ToBase64String(EncryptDES(Encoding.UTF8.GetBytes(text), Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(iv)));
        }

        /// <summary>
        /// The reverse of EncryptDES(string, string, string); empty when the text does not
        /// decrypt.
        /// </summary>
        public static string DecryptDES(string text, string key, string iv)
        {
            try
            {
                var result = DecryptDES(Convert.FromBase64String(text), Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(iv));
                return result == null ? string.Empty : Encoding.UTF8.GetString(result);
            }
            catch (FormatException ex)
            {
                Log.Warning(ex, "Common.DecryptDES");
                return string.Empty;
            }
        }

        /// <summary>
        /// The MD5 of the UTF-8 text, as 32 lowercase hex digits.
        /// </summary>
        public static string GetHashString(string text)
        {
            using (var md5 = MD5.Create())
            {
                return ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
            }
        }

        /// <summary>
        /// Two uppercase hex digits a byte.
        /// </summary>
        public static string ToHexString(byte[] bytes)
        {
            var builder = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
                builder.Append(b.ToString("X2"));
            return builder.ToString();
        }

        /// <summary>
        /// Either case is read; an odd length or a non-hex digit throws.
        /// </summary>
        public static byte[] FromHexString(string hex)
        {
            if (hex.Length % 2 != 0)
                throw new FormatException("Odd length of hex string");
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }

        /// <summary>
        /// Derives a device key: the bytes of the hex key XORed in turn with the UTF-8 bytes of
        /// the token (repeated), as hex. A 16-digit key gives an 8-byte DES key.
        /// </summary>
        public static string XorDk(string token, string key)
        {
            var keyBytes = FromHexString(key);
            var tokenBytes = Encoding.UTF8.GetBytes(token);
            for (int i = 0; i < keyBytes.Length; i++)
                keyBytes[i] ^= tokenBytes[i % tokenBytes.Length];
            return ToHexString(keyBytes);
        }

        public static string NewGuid()
        {
            return Guid.NewGuid().ToString("N");
        }

        #endregion

        #region Machine

        public static string GetComputerName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// The IPv4 address of the interface that is up and has a gateway (else the first one up
        /// with an IPv4 address); empty when there is none.
        /// </summary>
        public static string GetIPAddress()
        {
            var properties = ActiveInterface()?.GetIPProperties();
            var address = properties?.UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
            return address == null ? string.Empty : address.Address.ToString();
        }

        /// <summary>
        /// The IPv4 gateway of that interface; empty when there is none.
        /// </summary>
        public static string GetIPGatewayAddress
        {
            get
            {
                var properties = ActiveInterface()?.GetIPProperties();
                var gateway = properties?.GatewayAddresses.FirstOrDefault(g => g.Address.AddressFamily == AddressFamily.InterNetwork);
                return gateway == null ? string.Empty : gateway.Address.ToString();
            }
        }

        /// <summary>
        /// The hardware address of that interface as "xx:xx:xx:xx:xx:xx"; empty when there is none.
        /// </summary>
        public static string GetMacAddress()
        {
            var network = ActiveInterface();
            if (network == null)
                return string.Empty;
            return string.Join(":", network.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("x2")));
        }

        private static NetworkInterface ActiveInterface()
        {
            try
            {
                var up = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Where(n => n.GetIPProperties().UnicastAddresses.Any(a => a.Address.AddressFamily == AddressFamily.InterNetwork))
                    .ToList();
                return up.FirstOrDefault(n => n.GetIPProperties().GatewayAddresses.Any(g => g.Address.AddressFamily == AddressFamily.InterNetwork)) ?? up.FirstOrDefault();
            }
            catch (NetworkInformationException ex)
            {
                Log.Warning(ex, "Common.ActiveInterface");
                return null;
            }
        }

        /// <summary>
        /// The platform UUID from ioreg; off macOS, the machine id of /etc/machine-id.
        /// </summary>
        public static string GetMacUUID()
        {
            var uuid = ReadPlatformValue("IOPlatformUUID");
            if (uuid.Length == 0 && File.Exists("/etc/machine-id"))
                uuid = File.ReadAllText("/etc/machine-id").Trim();
            return uuid;
        }

        /// <summary>
        /// The serial number from ioreg; empty off macOS.
        /// </summary>
        public static string GetMacSerialNumber()
        {
            return ReadPlatformValue("IOPlatformSerialNumber");
        }

        private static string ReadPlatformValue(string name)
        {
            var match = Regex.Match(RunCommand("ioreg", "-rd1 -c IOPlatformExpertDevice"), "\"" + name + "\" = \"([^\"]*)\"");
            return match.Success ? match.Groups[1].Value : string.Empty;
        }

        /// <summary>
        /// The chipset models that system_profiler lists, joined by ", "; empty off macOS.
        /// </summary>
        public static string GetGraphicsInfo()
        {
            var models = Regex.Matches(RunCommand("system_profiler", "SPDisplaysDataType"), @"Chipset Model:\s*(.+)")
                .Cast<Match>().Select(m => m.Groups[1].Value.Trim());
            return string.Join(", ", models);
        }

        // The standard output of a program, or empty when it cannot be run.
        private static string RunCommand(string fileName, string arguments)
        {
            try
            {
                var info = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
                using (var process = Process.Start(info))
                {
                    var output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return output;
                }
            }
            catch (Exception ex)
            {
                Log.Debug(ex, "Common.RunCommand {FileName}", fileName);
                return string.Empty;
            }
        }

        #endregion

        #region Versions

        /// <summary>
        /// CFBundleName of the app, else App_Name.
        /// </summary>
        public static string GetApplicationName()
        {
            return InfoValue("CFBundleName") ?? App_Name;
        }

        /// <summary>
        /// The distribution channel: the Channel entry of the app's Info.plist, else empty.
        /// </summary>
        public static string GetChannelID()
        {
            return InfoValue("Channel") ?? string.Empty;
        }

        /// <summary>
        /// "appstore" for a copy installed from the Mac App Store (the bundle holds
        /// Contents/_MASReceipt), else the channel id.
        /// </summary>
        public static string GetStoreChannel()
        {
            if (Directory.Exists(Path.Combine(NSBundle.MainBundle.BundlePath, "Contents", "_MASReceipt")))
                return "appstore";
            return GetChannelID();
        }

        /// <summary>
        /// CFBundleShortVersionString, else the first three parts of the app's assembly version,
        /// for example "1.0.9194".
        /// </summary>
        public static string GetSoftVersion()
        {
            return InfoValue("CFBundleShortVersionString") ?? typeof(Common).Assembly.GetName().Version.ToString(3);
        }

        /// <summary>
        /// The version as the user sees it in About.
        /// </summary>
        public static string GetSoftVersionDescription()
        {
            return GetSoftVersion();
        }

        /// <summary>
        /// CFBundleVersion, else the whole assembly version.
        /// </summary>
        public static string GetBundleVersion()
        {
            return InfoValue("CFBundleVersion") ?? typeof(Common).Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// The soft version as one number, major * 10000 + minor * 100 + third part, the form the
        /// phone gives its own version in (3.2.0 is 30200). Missing parts count as 0.
        /// </summary>
        public static int GetVersionNumber()
        {
            var parts = GetSoftVersion().Split('.').Select(p => int.TryParse(p, out var n) ? n : 0).Concat(new[] { 0, 0, 0 }).ToArray();
            return parts[0] * 10000 + parts[1] * 100 + parts[2];
        }

        private static string InfoValue(string key)
        {
            var value = NSBundle.MainBundle.ObjectForInfoDictionary(key);
            return value == null || value.ToString().Length == 0 ? null : value.ToString();
        }

        private static string productVersion;
        private static Version macOSVersion;
        private static bool productVersionRead;

        // ProductVersion of SystemVersion.plist, read once; null off macOS.
        private static string ProductVersion
        {
            get
            {
                if (!productVersionRead)
                {
                    productVersionRead = true;
                    const string plist = "/System/Library/CoreServices/SystemVersion.plist";
                    if (File.Exists(plist))
                    {
                        var key = XDocument.Load(plist).Descendants("key").FirstOrDefault(k => k.Value == "ProductVersion");
                        productVersion = key == null ? null : ((XElement)key.NextNode).Value;
                    }
                    if (productVersion != null)
                        Version.TryParse(productVersion.Contains('.') ? productVersion : productVersion + ".0", out macOSVersion);
                }
                return productVersion;
            }
        }

        private static Version MacOSVersion
        {
            get { return ProductVersion == null ? null : macOSVersion; }
        }

        /// <summary>
        /// The macOS version, for example "10.13.6"; off macOS, the system's own version string.
        /// </summary>
        public static string GetMacOSVersion()
        {
            return ProductVersion ?? Environment.OSVersion.VersionString;
        }

        /// <summary>
        /// The macOS version with the minor and patch parts padded to the given width, so the
        /// text compares in order: 10.13.6 with width 2 is "10.1306". Empty off macOS.
        /// </summary>
        public static string GetMacOSVersion(int width)
        {
            var version = MacOSVersion;
            if (version == null)
                return string.Empty;
            return version.Major + "." + version.Minor.ToString().PadLeft(width, '0') + Math.Max(version.Build, 0).ToString().PadLeft(width, '0');
        }

        // False off macOS, where no old-macOS workaround applies.
        private static bool IsLessMacOS(int major, int minor)
        {
            return MacOSVersion != null && MacOSVersion < new Version(major, minor);
        }

        public static bool IsLessMacOS10x08() { return IsLessMacOS(10, 8); }
        public static bool IsLessMacOS10x09() { return IsLessMacOS(10, 9); }
        public static bool IsLessMacOS10x10() { return IsLessMacOS(10, 10); }
        public static bool IsLessMacOS10x11() { return IsLessMacOS(10, 11); }
        public static bool IsLessMacOS10x12() { return IsLessMacOS(10, 12); }
        public static bool IsLessMacOS10x13() { return IsLessMacOS(10, 13); }
        public static bool IsLessMacOS10x14() { return IsLessMacOS(10, 14); }

        public static bool IsEqualOrGreaterMacOS10x16()
        {
            return MacOSVersion != null && !IsLessMacOS(10, 16);
        }

        #endregion

        #region Files

        /// <summary>
        /// Writes the object to the file with the binary formatter.
        /// </summary>
        public static void Serialize(string file, object value)
        {
            using (var stream = new FileStream(file, FileMode.Create, FileAccess.Write))
            {
                new BinaryFormatter().Serialize(stream, value);
            }
        }

        /// <summary>
        /// Reads what Serialize wrote; default(T) when the file cannot be read as a T.
        /// </summary>
        public static T Deserialize<T>(string file)
        {
            try
            {
                using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    return (T)new BinaryFormatter().Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Common.Deserialize {File}", file);
                return default(T);
            }
        }

        #endregion
    }
}
