/*
 * Builds an upgrade verdict for a device from a JSON reply. Convert parses the string, copies the
 * numeric result into PluginVncResult, and sets PhoneUpgrade when the device's phone plugin
 * version is above the reported app_ver. It sets MACUpgrade when the running software's version is
 * older than the device's MAC version. Upgrade then folds these into one flag.
 */
using System;
using quameVik.CoreFoundation;

namespace quameVik.Android
{   
    public class InstallPluginResult
    {

        //升级手机插件
        //升级PC插件
        //升级PC主程序
        public AirDevice Device;
        public bool PhoneUpgrade;
        public bool PCUpgrade;
        public bool MACUpgrade;
        public bool Upgrade
        {
            get
            {
                // True when the install result is anything but Normal, or the phone or MAC flag is
                // set; PCUpgrade is not read here.
                return PluginVncResult != InstallPluginType.Normal || PhoneUpgrade || MACUpgrade;
            }
        }
        public InstallPluginType PluginVncResult = InstallPluginType.Normal;

        public static InstallPluginResult Convert(AirDevice dev, string strJson)
        {
            InstallPluginResult msg = new InstallPluginResult();
            msg.Device = dev;
            JsonObject info = JsonParser.ParseString(strJson);
            // If parsing yields null, the result keeps its defaults (Normal, no upgrade flags),
            // and the MAC version check below is skipped too.
            if (info == null)
            {
                return msg;
            }

            if (info.ContainsKey("result"))
            {
                int re = JsonGetValue.GetJsonInt(info, "result");
                msg.PluginVncResult = (InstallPluginType)re;
            }
            // When app_ver is absent, PhoneUpgrade stays false.
            if (info.ContainsKey("app_ver"))
            {
                int re = JsonGetValue.GetJsonInt(info, "app_ver");
                if (msg.Device.PluginVNCPhoneVersions > re)
                {
                    msg.PhoneUpgrade = true;
                }
            }

            // Versions are compared part by part as numbers: "1.9" sorts before "1.10".
            if (CompareVersions(Common.GetSoftVersion(), msg.Device.PluginVNCMACVersions) < 0)
            {
                msg.MACUpgrade = true;
            }

            return msg;
        }

        /// <summary>
        /// Returns a negative number, zero or a positive number, like CompareTo. A missing part
        /// counts as "0", so "2.0" equals "2.0.0" and "2.0.1" is greater than "2.0". A part that is
        /// not numeric falls back to a string comparison, and a null string on either side sorts
        /// before any non-null one.
        /// </summary>
        private static int CompareVersions(string a, string b)
        {
            if (a == null || b == null)
            {
                return string.Compare(a, b);
            }
            string[] pa = a.Split('.');
            string[] pb = b.Split('.');
            int n = Math.Max(pa.Length, pb.Length);
            for (int i = 0; i < n; i++)
            {
                string sa = i < pa.Length ? pa[i] : "0";
                string sb = i < pb.Length ? pb[i] : "0";
                long na, nb;
                int c;
                if (long.TryParse(sa, out na) && long.TryParse(sb, out nb))
                {
                    c = na.CompareTo(nb);
                }
                else
                {
                    c = string.Compare(sa, sb);
                }
                if (c != 0)
                {
                    return c;
                }
            }
            return 0;
        }

        public override string ToString()
        {
            return string.Format("PluginVncResult:{0}  PluginVncResult:{1}  PhoneUpgrade:{2}  PCUpgrade:{3}", this.PluginVncResult.ToString(), this.PluginVncResult.ToString(), this.PhoneUpgrade.ToString(), this.PCUpgrade.ToString());
        }
    }
}
