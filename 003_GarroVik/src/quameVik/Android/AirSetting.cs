/*
 * Exposes process-wide settings for the Android side as static properties: a device-type code, an
 * installation ID and a login key pair kept in the config INI file, plus service endpoints.
 * Endpoint getters choose between test and production values from the debug flag, and between
 * product variants from the Folder flags, on every access, so results follow those flags at the
 * time of the call. The key pair is DES-encrypted on write and decrypted on read, with mEncryptKey
 * passed for both key arguments of the helpers.
 */
using SeldeVia;
using quameVik.CoreFoundation;
using System;

namespace quameVik.Android
{
    public class AirSetting
    {

        /// <summary>
        /// Key material for both DES calls on the stored key pair; values already in the INI file
        /// were encrypted with whatever value this held when they were written.
        /// </summary>
        public static string mEncryptKey = "CHANGEME";

        // Properties
        public static bool InChina
        {
            get
            {
                // Delegates to the GarroVik-level setting, so this class keeps no copy of its own.
                return GarroVik.AirSetting.InChina;
            }
        }

        public static string PC_DEVICE_TYPE
        {
            get
            {
                // Cast takes precedence over Business: with both flags set the result is CastMac,
                // and with neither it stays Mac; the enum's integer value is returned as a decimal
                // string.
                var type = skDeviceType.Mac;
                if (Folder.IsGarroVikCast)
                {
                    type = skDeviceType.CastMac;
                }
                else if (Folder.IsGarroVikBusiness)
                {
                    type = skDeviceType.BIZ_Mac;
                }
                return ((int)type).ToString();
            }
        }

        public static string UniqueID
        {
            get
            {
                // Reads the stored ID from the Setting section of the config INI file.
                var ret = IniClass.GetIniSectionKey("Setting", "UniqueID", Folder.ConfigIniFile);
                if (string.IsNullOrEmpty(ret))
                {
                    // An empty or missing entry yields a fresh GUID as 32 hex digits without
                    // hyphens ("N" format), but the getter does not store it, so until the setter
                    // saves a value each read returns a different ID.
                    ret = Guid.NewGuid().ToString("N");
                }
                return ret;
            }
            set
            {
                // Persists the ID, so later reads return it instead of generating a new one.
                IniClass.SetIniSectionKey("Setting", "UniqueID", value.ToString(), Folder.ConfigIniFile);
            }
        }

        public static string PrivateKey
        {
            get
            {
                // An empty or null result is returned unchanged, skipping decryption.
                var ret = IniClass.GetIniSectionKey("LoginSecret", "PrivateKey", Folder.ConfigIniFile);
                if (!string.IsNullOrEmpty(ret))
                {
                    ret = quameVik.CoreFoundation.Common.DecryptDES(ret, mEncryptKey, mEncryptKey);
                }
                return ret;
            }
            set
            {
                // Encrypts before storing, so the INI file holds only the DES ciphertext, which
                // the getter reverses with the same key.
                IniClass.SetIniSectionKey("LoginSecret", "PrivateKey", quameVik.CoreFoundation.Common.EncryptDES(value, mEncryptKey, mEncryptKey), Folder.ConfigIniFile);
            }
        }

        public static string PublicKey
        {
            get
            {
                // Same encrypted storage as PrivateKey, under the PublicKey entry of the
                // LoginSecret section.
                var ret = IniClass.GetIniSectionKey("LoginSecret", "PublicKey", Folder.ConfigIniFile);
                if (!string.IsNullOrEmpty(ret))
                {
                    ret = quameVik.CoreFoundation.Common.DecryptDES(ret, mEncryptKey, mEncryptKey);
                }
                return ret;
            }
            set
            {
                IniClass.SetIniSectionKey("LoginSecret", "PublicKey", quameVik.CoreFoundation.Common.EncryptDES(value, mEncryptKey, mEncryptKey), Folder.ConfigIniFile);
            }
        }

        /// <summary>
        /// Whenever the shared debug flag is on, the URL properties below return their test
        /// endpoints.
        /// </summary>
        public static bool IsTestMode { get { return SeldeVia.Common.IsDebug; } }
        public static bool IsPrivatizationDeployment { get; set; } = false;

        // Mqtt
        public static string UrlPushLB
        {
            get
            {
                // Business builds use their own push load-balancer pair, and all other builds,
                // Cast included, use the general one. Each branch then picks QA or production from
                // IsTestMode.
                if (Folder.IsGarroVikBusiness)
                {
                    return IsTestMode ? "http://pushlb-qa.service.example:8080/getpushserver/v1.0.0/" : "http://pushlb.biz.example/getpushserver/v1.0.0/";
                }
                else
                {
                    return IsTestMode ? "http://lbpull-qa.sandbox.service.example:8080/getpushserver/v1.0.0/" : "http://lbpull.service.example:8080/getpushserver/v1.0.0/";
                }

            }
        }

        public static string UrlShareCodeNew
        {
            get
            {
                // Here the Cast flag, not Business, selects the endpoint family, so Business
                // builds get the same URLs as the default build.
                if (Folder.IsGarroVikCast)
                {
                    return IsTestMode ? "http://web-watch.sandbox.service.example" : "http://web-watch.service.example";
                }
                else
                {
                    return IsTestMode ? "http://qa-rc.sandbox.service.example" : "http://rc.service.example";
                }
            }
        }

        public static string UrlShareCodeShare
        {
            get
            {
                if (Folder.IsGarroVikCast)
                {
                    return IsTestMode ? "http://qa-castshare.sandbox.service.example" : "http://castshare.service.example";
                }
                else
                {
                    return IsTestMode ? "http://qa-rcshare.sandbox.service.example" : "http://share.service.example";
                }
            }
        }

        public static string URLTurnServer
        {
            get
            {
                if (Folder.IsGarroVikBusiness)
                {
                    // Test mode gives the same credential endpoint for both variants; only the
                    // production value differs between Business and other builds.
                    return IsTestMode ? "http://203.0.113.10/turn/cred.php" : "http://rtc2.biz.example:8080/turn/cred.php";
                }
                else
                {
                    return IsTestMode ? "http://203.0.113.10/turn/cred.php" : "http://rtc.service.example:8080/turn/cred.php";
                }
            }
        }

        public static string UrlWebRtcUploadData
        {
            get
            {
                // One endpoint pair with no product-variant split; the remaining properties follow
                // the same pattern.
                return IsTestMode ? "http://qa-webrtclog.sandbox.service.example/uploadlog" : "http://webrtclog.service.example/uploadlog";
            }
        }

        public static string UrlConfigGetBatch
        {
            get
            {
                return IsTestMode ? "http://test.pubservice.sandbox.service.example:8080/config/get_batch" : "http://pubservice.service.example:8080/config/get_batch";
            }
        }

        public static string UrlLogin
        {
            get
            {
                return IsTestMode ? "http://test.account.sandbox.service.example:8080/v2" : "http://account.service.example:8080/v2";
            }
        }

        public static string UrlFriend
        {
            get
            {
                return IsTestMode ? "http://test.friends.sandbox.service.example:8080" : "http://friends.service.example:8080";
            }
        }

        public static string UrlSaveGarroVikTeamMsg
        {
            get
            {
                return IsTestMode ? "http://test.api.service.example/asset/savegiftleadsinfoto" : "http://api.service.example/asset/savegiftleadsinfoto";
            }
        }
    }
}
