/*
 * Parses a text header describing a VNC screen image into a VncScreenshot (region, length, end
 * flag, rotation, lock and keyboard state). It also turns the phone's plugin-install reply into an
 * InstallPluginResult. VncScreenshot.Convert fills a caller-supplied object in place and reports
 * success by its return value. InstallPluginResult.Convert reads the JSON reply and compares the
 * reported versions with the device's required plugin versions and this application's version. It
 * sets the upgrade flags from those comparisons, and Upgrade combines them.
 */
using System;
using System.Linq;
using SeldeVia;
using CoreGraphics;

namespace GarroVik
{
    public class VncScreenshot
    {
        private CGRect mRectangle = CGRect.Empty;
        private bool mIsEnd = false;
        private int mLen = 0;

        private bool mLockScreen = false;
        private int mImeBoard = 0;

        public bool SocketError { get; set; }
        public Foundation.NSData ImageData { get; set; }
        public CGRect Rectangle
        {
            get
            {
                return mRectangle;
            }
            set
            {
                mRectangle = value;
            }
        }
        public bool IsEnd
        {
            get
            {
                return mIsEnd;
            }
            set
            {
                mIsEnd = value;
            }
        }
        public int Len
        {
            get
            {
                return mLen;
            }
            set
            {
                mLen = value;
            }
        }
        public bool LockScreen
        {
            get
            {
                return mLockScreen;
            }
            set
            {
                mLockScreen = value;
            }
        }
        public ScreenRotationEnum Rotation { get; set; }
        public int ImeBoard
        {
            get
            {
                return mImeBoard;
            }
            set
            {
                mImeBoard = value;
            }
        }

        public override string ToString()
        {
            return string.Format("[rect={0},len={1},end={2},rotate={3},lockscreen={4}]",
                this.Rectangle.ToString(),
                this.Len.ToString(), this.IsEnd.ToString(), this.Rotation, this.LockScreen.ToString());
        }

        /// <summary>
        /// Each value is the text after its key up to the next ',' or ']'. For example,
        /// "[x=0,y=0,w=720,h=1280,len=5000,end=1,rotate=1,flag=0,screenoff=1]" gives a 720 by 1280
        /// rectangle at 0,0, Len 5000, IsEnd true, LockScreen true and ImeBoard 0.
        /// </summary>
        public static bool Convert(string strReceive, ref VncScreenshot vncScreenshot)
        {
            bool retBool = false;
            try
            {
                // The object is created before any checks, so the caller holds a non-null instance
                // even when false is returned.
                if (vncScreenshot == null)
                {
                    vncScreenshot = new VncScreenshot();
                }

                // Only x, y, w, h and len are required up front. The other keys are read without
                // such a check, and any parse exception lands in the catch, which returns false.
                if (!(strReceive.Contains("x=") && strReceive.Contains("y=") && strReceive.Contains("w=") && strReceive.Contains("h=") && strReceive.Contains("len=")))
                {
                    return false;
                }

                int x = strReceive.IndexOf("x=") + 2;
                int y = strReceive.IndexOfAny(new char[] { ',', ']' }, x);
                int xx = int.Parse(strReceive.Substring(x, y - x));

                x = strReceive.IndexOf("y=") + 2;
                y = strReceive.IndexOfAny(new char[] { ',', ']' }, x);
                int yy = int.Parse(strReceive.Substring(x, y - x));

                x = strReceive.IndexOf("w=") + 2;
                y = strReceive.IndexOfAny(new char[] { ',', ']' }, x);
                int ww = int.Parse(strReceive.Substring(x, y - x));

                x = strReceive.IndexOf("h=") + 2;
                y = strReceive.IndexOfAny(new char[] { ',', ']' }, x);
                int hh = int.Parse(strReceive.Substring(x, y - x));

                x = strReceive.IndexOf("len=") + 4;
                y = strReceive.IndexOfAny(new char[] { ',', ']' }, x);
                int ll = int.Parse(strReceive.Substring(x, y - x));

                x = strReceive.IndexOf("end=") + 4;
                y = strReceive.IndexOfAny(new char[] { ',', ']' }, x);
                // end counts as true only when its value is exactly "1".
                bool ee = strReceive.Substring(x, y - x) == "1";

                x = strReceive.IndexOf("rotate=") + 7;
                y = strReceive.IndexOfAny(new char[] { ',', ']' }, x);
                string ro = strReceive.Substring(x, y - x);

                x = strReceive.IndexOf("flag=") + 5;
                y = strReceive.IndexOfAny(new char[] { ',', ']' }, x);
                int ime = int.Parse(strReceive.Substring(x, y - x));

                bool locked = false;
                // The lock state comes from a literal "screenoff=1" anywhere in the text; any
                // other value, or no such key, means unlocked.
                if (strReceive.Contains("screenoff=1"))
                    locked = true;

                // Fields are assigned only after every value has parsed, so a failing string
                // leaves an existing object's previous values in place.
                vncScreenshot.Rectangle = new CGRect(xx, yy, ww, hh);
                vncScreenshot.Len = ll;
                vncScreenshot.IsEnd = ee;
                vncScreenshot.LockScreen = locked;
                vncScreenshot.Rotation = (ScreenRotationEnum)ro.ToInt32();
                vncScreenshot.ImeBoard = ime;

                retBool = true;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "VncScreenshot.Convert");
                retBool = false;
            }

            return retBool;
        }
    }

    public class InstallPluginResult
    {
        public AirDevice Device;
        public InstallPluginType PluginVncResult = InstallPluginType.Normal;
        // 手机是否要求升级
        public bool PhoneUpgrade = false;
        // 电脑是否要求升级
        public bool PCUpgrade = false;
        // Mac端是否要求升级
        public bool MACUpgrade = false;
        // 是否超时
        public bool Timeout = false;
        // 手机离线 
        public bool Offline = false;
        /// <summary>
        /// 手机内的插件版本
        /// </summary>
        public int AddonPhoneVersion { get; set; }

        /// <summary>
        /// PCUpgrade takes no part here; only a non-Normal plugin result, or the phone or Mac flag,
        /// makes this true.
        /// </summary>
        public bool Upgrade
        {
            get
            {
                // 手机端
                return PluginVncResult != InstallPluginType.Normal || PhoneUpgrade || MACUpgrade;
            }
        }

        public static InstallPluginResult Convert(AirDevice dev,string strJson)
        {
            InstallPluginResult ipr = new InstallPluginResult();
            ipr.Device = dev;
            // When the text does not parse, the result keeps its defaults: Normal, no upgrade
            // flags and AddonPhoneVersion 0.
            var jo = JsonParser.ParseString(strJson);
            if (jo != null)
            {
                // 插件错误代码
                if (jo.ContainsKey("result"))
                {
                    int result = jo.GetInt("result");
                    ipr.PluginVncResult = (InstallPluginType)result;
                }

                // 手机对应的插件程序的app版本号
                if (jo.ContainsKey("app_ver"))
                {
                    int addonMatchMin = jo.GetInt("app_ver");
                    // The phone plugin needs an upgrade when the device requires a higher version
                    // than the phone reports, e.g. required 5 and app_ver 3.
                    if (ipr.Device.AirMirror.AddonMatchPhoneVersion > addonMatchMin)//说明对应的手机端插件不匹配
                    {
                        ipr.PhoneUpgrade = true;
                    }
                }

                ipr.AddonPhoneVersion = jo.GetInt("ver");
                 
                // 比较插件中的mac对应的最小版本号
                if (CompareVersion(SeldeVia.Common.GetSoftVersion(), ipr.Device.AirMirror.AddonMatchMacVersion) < 0)
                {
                    // Set when this application's version is lower than the Mac version the device
                    // requires.
                    ipr.MACUpgrade = true;
                }
            }
            return ipr;
        }

        /// <summary>
        /// Uses System.Version ordering when both strings parse, so "1.10" is newer than "1.9".
        /// Otherwise it falls back to culture-aware string comparison, where for example "1.10a"
        /// sorts before "1.9a".
        /// </summary>
        private static int CompareVersion(string a, string b)
        {
            Version va, vb;
            if (Version.TryParse(a, out va) && Version.TryParse(b, out vb))
            {
                return va.CompareTo(vb);
            }
            return string.Compare(a, b);
        }

        public override string ToString()
        {
            return string.Format("PluginVncResult:{0}  PluginVncResult:{1}  PhoneUpgrade:{2}  PCUpgrade:{3}",
                this.PluginVncResult.ToString(), this.PluginVncResult.ToString(), this.PhoneUpgrade.ToString(), this.PCUpgrade.ToString());
        }
    }
}
