/*
 * Builds a plugin install status for one AirDevice from a JSON reply and reports whether an
 * upgrade is needed. Convert starts from the constructor defaults (vnc result Normal, every
 * boolean flag false). It then overwrites fields only for the vnc_result and
 * addon_platform_version keys it finds in the parsed object. A null parse result leaves those
 * defaults in place. Upgrade combines the vnc result with the phone and Mac flags, while
 * PCUpgrade, Timeout and Offline play no part in it.
 */
using System;
using SeldeVia;
using Newtonsoft.Json;

namespace GarroVik
{
    public class InstallPluginResult
    {
        public AirDevice Device;

        public InstallPluginResult ()
        {
            PluginVncResult = InstallPluginType.Normal;
        }

        public InstallPluginType PluginVncResult;
        public bool PhoneUpgrade;
        public bool PCUpgrade;
        public bool MACUpgrade = false;
        public bool Timeout;
        public bool Offline;

        public int AddonPhoneVersion { get; set; }

        public bool Upgrade{
            get{
                return PluginVncResult != InstallPluginType.Normal || PhoneUpgrade || MACUpgrade;
            }
        }            


        public static InstallPluginResult Convert(AirDevice dev, string strJson){
            InstallPluginResult re = new InstallPluginResult ();
            re.Device = dev;

            JsonObject jObj = JsonParser.ParseString(strJson);
            if (jObj != null) {                
                if (jObj.ContainsKey("vnc_result")) {                    
                    int vncResult = jObj.GetInt("vnc_result");
                    re.PluginVncResult = (InstallPluginType)vncResult;
                }
                if (jObj.ContainsKey ("addon_platform_version")) {
                    int addonPhoneVer = jObj.GetInt ("addon_platform_version");
                    // PhoneUpgrade is set only when the device expects a strictly newer add-on
                    // than the reported one: expected 5 and reported 3 sets it, while equal
                    // versions leave it false.
                    if (re.Device.AirMirror.AddonMatchPhoneVersion > addonPhoneVer)
                        re.PhoneUpgrade = true;
                }
                re.AddonPhoneVersion = jObj.GetInt ("version");

                // Numeric comparison of each dot-separated component; for example "10.0" sorts after "9.0".
                if (VersionFormation.FormatVersion(Common.GetSoftVersion ()) < VersionFormation.FormatVersion(re.Device.AirMirror.AddonMatchMacVersion)) 
                    re.MACUpgrade = true;
            }    

            return re;
        }

        public override string ToString ()
        {
            
            // Only the vnc result and the phone and PC flags appear in the text.
            return String.Format("DevicePluginStatus: vncResult:{0}, \r\n",PluginVncResult.ToString()) + 
                String.Format("PhoneUpgrade:{0}\tPCUpgrade:{1}\r\n",PhoneUpgrade.ToString(),PCUpgrade.ToString());
        }
    }
}
