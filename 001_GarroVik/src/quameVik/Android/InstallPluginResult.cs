using System;
using quameVik.CoreFoundation;

namespace quameVik.Android
{   
    /// <summary>
    /// Upgrade is true for any non-Normal plugin result or for a phone or Mac upgrade; PCUpgrade
    /// does not count toward it.
    /// </summary>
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
                return PluginVncResult != InstallPluginType.Normal || PhoneUpgrade || MACUpgrade;
            }
        }
        public InstallPluginType PluginVncResult = InstallPluginType.Normal;

        public static InstallPluginResult Convert(AirDevice dev, string strJson)
        {
            InstallPluginResult msg = new InstallPluginResult();
            msg.Device = dev;
            JsonObject info = JsonParser.ParseString(strJson);
            // JSON that fails to parse yields a result with only Device set and every flag at its
            // default.
            if (info == null)
            {
                return msg;
            }

            if (info.ContainsKey("result"))
            {
                int re = JsonGetValue.GetJsonInt(info, "result");
                msg.PluginVncResult = (InstallPluginType)re;
            }
            if (info.ContainsKey("app_ver"))
            {
                int re = JsonGetValue.GetJsonInt(info, "app_ver");
                // A phone upgrade is flagged when the device's stored version is higher than the
                // reported app_ver.
                if (msg.Device.PluginVNCPhoneVersions > re)
                {
                    msg.PhoneUpgrade = true;
                }
            }

            // Versions are compared as strings, not numbers: "1.10" sorts before "1.9".
            if (string.Compare(Common.GetSoftVersion(), msg.Device.PluginVNCMACVersions) < 0)
            {
                msg.MACUpgrade = true;
            }

            return msg;
        }

        public override string ToString()
        {
            return string.Format("PluginVncResult:{0}  PluginVncResult:{1}  PhoneUpgrade:{2}  PCUpgrade:{3}", this.PluginVncResult.ToString(), this.PluginVncResult.ToString(), this.PhoneUpgrade.ToString(), this.PCUpgrade.ToString());
        }
    }
}
