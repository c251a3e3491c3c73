/*
 * Groups extension helpers for AirDevice: version gates, a socket command sender, a URL builder,
 * an icon download and a reachability probe. Most gates parse AppVersion with int.TryParse and
 * compare it to a fixed threshold, so a null device or a non-numeric version gives false. The
 * Android gates differ: a failed parse of SDKApiLevel counts as 0. SendCommand wraps a command in
 * a pid/from/to/ptype/body JSON envelope and writes it to the device's PipeWebSocket.
 * GetRealDataUrl reads the device's LBSData, CheckNearbyConnectStatus reads its NetOption, and
 * CanUseStream combines a global AirConfig flag with the WebRTC gate.
 */
using System;
using System.Linq;
using Mono.Zeroconf;
using Serilog;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.IO;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using SeldeVia;

namespace GarroVik
{
    public static class AirDevice_Extensions
    {
        /// <summary>
        /// A missing or non-numeric SDKApiLevel leaves num at 0, so such a device counts as below
        /// API 24 and this returns true. Only a null device returns false.
        /// </summary>
        public static bool IsLessAndroid7x(this AirDevice dev)
        {
            if (dev == null)
            {
                return false;
            }
            int.TryParse(dev.SDKApiLevel, out int num);
            return num < 24;
        }

        /// <summary>
        /// For non-null devices this is the exact complement of IsLessAndroid7x: API level 24 or
        /// higher. An unparseable level is treated as 0 and so gives false.
        /// </summary>
        public static bool IsEQAndroid7x(this AirDevice dev)
        {
            if (dev == null)
            {
                return false;
            }
            int.TryParse(dev.SDKApiLevel, out int num);
            return num >= 24;
        }

        /// <summary>
        /// Determines whether [is e qandroid9x] [the specified dev].
        /// </summary>
        /// <returns><c>true</c> if [is e qandroid9x] [the specified dev]; otherwise, <c>false</c>.</returns>
        /// <param name="dev">Dev.</param>
        public static bool IsEQAndroid9x(this AirDevice dev)
        {
            if (dev == null)
            {
                return false;
            }
            int.TryParse(dev.SDKApiLevel, out int num);
            // Uses the same parse as the 7.x checks with the threshold raised to API 28. For
            // example, "28" gives true, while "27" or an empty value gives false.
            return num >= 28;
        }

        /// <summary>
        /// 下载去设备Icon
        /// </summary>
        /// <param name="device"></param>
        public static void DownloadDeviceIcon(this AirDevice device, EventHandler<AirDeviceIconArgs> callback)
        {
            if (device == null)
            {
                return;
            }
            // The "-s.png" suffix is appended to PictureUrl. The cache path is the device's
            // DeviceID inside the image cache folder, so each device maps to one file name.
            string url = device.PictureUrl;
            url += "-s.png";
            var file = Path.Combine(Folder.DeviceImageCacheFolder, device.DeviceID);
            if (WebHelper.Share.DownloadFileForSync(url, file))
            {
                // The callback fires only when the download reports success, with the device as
                // sender and the cached file path in DeviceImageFile. On failure the caller is not
                // notified at all.
                callback?.Invoke(device, new AirDeviceIconArgs(device, file));
            }
        }

        /// <summary>
        /// Sends cmd to the device over its PipeWebSocket and returns, through strPid, the pid
        /// stamped on the message. strPid stays empty when dev is null.
        /// </summary>
        public static void SendCommand(this AirDevice dev, string cmd, out string strPid, string type = null)
        {
            strPid = string.Empty;
            if (dev == null)
            {
                return;
            }
            try
            {
                strPid = dev.CurrentPid;
                var token = dev.Token7bb;
                if (string.IsNullOrEmpty(token))
                {
                    // An absent token is sent as the literal text "null", so the command string
                    // always carries a 7bb parameter.
                    token = "null";
                }
                var body = new JObject();
                // With no type, the body is {"command": "cmd&7bb=token"}. With a type, the raw cmd
                // goes under that key and no token is added; for example, type "x" and cmd "y"
                // give {"x":"y"}.
                if (type == null)
                {
                    body.Add("command", JToken.FromObject($"{cmd}&7bb={token}"));
                }
                else
                {
                    body.Add(type, cmd);
                }
                var o = new JObject();
                o.Add("pid", JToken.FromObject(strPid));
                o.Add("from", JToken.FromObject("web"));
                o.Add("to", JToken.FromObject("phone"));
                o.Add("ptype", JToken.FromObject("request"));
                o.Add("body", JToken.FromObject(body));

                // Serialized on one line without indentation. The whole envelope looks like
                // {"pid":...,"from":"web","to":"phone","ptype":"request","body":{...}}.
                string str = o.ToString(Formatting.None);
                dev.PipeWebSocket.Send(str);
            }
            catch (ThreadAbortException)
            {
                //don't do anything
            }
            catch (Exception ex)
            {
                // Send failures, including a null PipeWebSocket, are logged as warnings and not
                // rethrown. strPid still holds the pid that was read before the failure.
                Log.Warning(ex, "AirSocket.Send");
            }
        }





        /// <summary>
        /// 是否是局域网设备
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static bool IsLan(this AirDevice device)
        {
            // Compares Status alone against the LAN value; IsWan below does the same for the WAN
            // value.
            return device.Status == AirDeviceStatus.Lan;
        }

        /// <summary>
        /// 是否是公网设备
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static bool IsWan(this AirDevice device)
        {
            return device.Status == AirDeviceStatus.Wan;
        }


        /// <summary>
        /// String form of the 30270 gate; IsEqualOrGreater30271 below is the same with 30271. A
        /// value that does not parse as an int gives false rather than throwing.
        /// </summary>
        public static bool IsEqualOrGreater30270(this string ver)
        {
            bool rs = false;
            if (int.TryParse(ver, out int n))
            {
                rs = n >= 30270;
            }
            return rs;
        }

        public static bool IsEqualOrGreater30271(this string ver)
        {
            bool rs = false;
            if (int.TryParse(ver, out int n))
            {
                rs = n >= 30271;
            }
            return rs;
        }







        /// <summary>
        /// True when the current user's NeedLimitDeviceType list contains this device's DeviceType
        /// as an integer. False when there is no user, no list or no match.
        /// </summary>
        public static bool IsLimitiDevice(this AirDevice device)
        {
            bool b = false;
            var user = AirSocket.Shares.User;
            if (user != null && user.NeedLimitDeviceType != null)
            {
                foreach (IJsonType item in user.NeedLimitDeviceType)
                {
                    if (item.ToInt() == (int)device.DeviceType)
                    {
                        return true;
                    }
                }
            }
            return b;
        }

        public static string GetRealDataUrl(this AirDevice device, bool useBackUrl)
        {
            string url;
            if (useBackUrl)
            {
                // Picks the plain ws URLs when Common.IsLessMacOS10x08 reports an older macOS and
                // the wss URLs otherwise. useBackUrl chooses the backup pair instead of the
                // primary one.
                url = Common.IsLessMacOS10x08() ? device.LBSData.Ws_Back_Url : device.LBSData.Wss_Back_Url;
            }
            else
            {
                url = Common.IsLessMacOS10x08() ? device.LBSData.WsUrl : device.LBSData.WssUrl;
            }
            // The query carries the device id, channel token, heartbeat=1, software version,
            // client device type and this client's own device id. The result is then passed
            // through AppendBasicInfoToUrl.
            string str = $"{url}/web?id={device.DeviceID}&token={device.ChannelToken}&heartbeat=1&version={Common.GetSoftVersion()}&device_type={AirHelper.Device_Type}&client_device_id={AirSocket.Shares.DeviceID}";
            return WebHelper.Share.AppendBasicInfoToUrl(str, true, true);
        }

        public static bool CheckNearbyConnectStatus(this AirDevice dev, string fromModule)
        {
            bool result = false;
            if (dev.NetOption.IPAddress == "0.0.0.0") return result;
            Socket socket = new Socket(AddressFamily.InterNetwork/*IPv4*/, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                ManualResetEvent waitEvent = new ManualResetEvent(false);
                // Connects asynchronously to FilePort and waits at most 5000 ms for the callback.
                // A connect that fails or times out leaves Connected false, so either case gives
                // false.
                socket.BeginConnect(dev.NetOption.IPAddress, dev.NetOption.FilePort, ar =>
                {
                    waitEvent.Set();
                }, null);
                waitEvent.WaitOne(5000);
                result = socket != null && socket.Connected;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSocket.ParseDevice.CreateSocket");
            }
            finally
            {
                // The socket is closed in every path, so this only probes reachability and never
                // keeps the connection open.
                if (socket != null)
                {
                    socket.Close();
                }
            }
            return result;
        }


        /// <summary>
        /// Turns AppVersion into an offset by subtracting 10000 below 20000 and 20000 otherwise,
        /// then tests the offset against 136. For example, "10130" gives 130 (true), "20140" gives
        /// 140 (false), and "30211" gives 10211 (false).
        /// </summary>
        public static bool IsLessOrEqualGarroVik303(this AirDevice dev)
        {
            bool result = false;
            if (dev != null)
            {
                if (int.TryParse(dev.AppVersion, out int ver))
                {
                    if (ver < 20000)
                    {
                        ver -= 10000;
                    }
                    else
                    {
                        ver -= 20000;
                    }
                    result = ver < 136;
                }
            }
            return result;
        }


        /// <summary>
        /// A plain numeric threshold on AppVersion: true for 30211 or below, so "30211" gives true
        /// and "30212" gives false.
        /// </summary>
        public static bool IsLessOrEqualGarroVik414(this AirDevice dev)
        {
            bool result = false;
            if (dev != null)
            {
                if (int.TryParse(dev.AppVersion, out int ver))
                {
                    result = ver <= 30211;
                }
            }
            return result;
        }

        public static bool IsLessGarroVik429(this AirDevice dev)
        {
            bool result = false;
            if (dev != null)
            {
                if (int.TryParse(dev.AppVersion, out int ver))
                {
                    result = ver < 30320;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns false for every device; the argument is not read.
        /// </summary>
        public static bool AllowTls12(this AirDevice device)
        {
            return false;
        }

        /// <summary>
        /// Uses a strict comparison, so 30208 itself gives false and 30209 gives true.
        /// </summary>
        public static bool IsGreaterGarroVik412(this AirDevice dev)
        {
            bool result = false;
            if (dev != null)
            {
                if (int.TryParse(dev.AppVersion, out int ver))
                {
                    result = ver > 30208;
                }
            }
            return result;
        }

        public static bool IsLessGarroVik419(this AirDevice dev)
        {
            bool result = false;
            if (dev != null)
            {
                if (int.TryParse(dev.AppVersion, out int ver))
                {
                    result = ver < 30234;
                }
            }
            return result;
        }

        /// <summary>
        /// True from 30241 upward. Versions 30234 to 30240 are therefore neither below 419 by
        /// IsLessGarroVik419 nor above it here.
        /// </summary>
        public static bool IsGreaterGarroVik419(this AirDevice dev)
        {
            bool result = false;
            if (dev != null)
            {
                if (int.TryParse(dev.AppVersion, out int ver))
                {
                    result = ver >= 30241;
                }
            }
            return result;
        }

        /// <summary>
        /// Uses the same 30270 threshold as the string gate IsEqualOrGreater30270.
        /// </summary>
        public static bool IsEqualOrGreaterGarroVik424(this AirDevice dev)
        {
            bool result = false;
            if (dev != null)
            {
                if (int.TryParse(dev.AppVersion, out int ver))
                {
                    result = ver >= 30270;
                }
            }
            return result;
        }

        /// <summary>
        /// WebRTC support is gated on AppVersion 30271 or later, the same threshold as
        /// IsEqualOrGreater30271.
        /// </summary>
        public static bool IsSupportWebRTC(this AirDevice dev)
        {
            bool result = false;
            if (dev != null)
            {
                if (int.TryParse(dev.AppVersion, out int ver))
                {
                    result = ver >= 30271;
                }
            }
            return result;
        }

        /// <summary>
        /// Both this and IsEqualOrLessGarroVik4245 include 30277, so a device at exactly 30277
        /// passes both.
        /// </summary>
        public static bool IsEqualOrGreaterGarroVik4245(this AirDevice dev)
        {
            bool result = false;
            if (dev != null)
            {
                if (int.TryParse(dev.AppVersion, out int ver))
                {
                    result = ver >= 30277;
                }
            }
            return result;
        }

        public static bool IsEqualOrLessGarroVik4245(this AirDevice dev)
        {
            bool result = false;
            if (dev != null)
            {
                if (int.TryParse(dev.AppVersion, out int ver))
                {
                    result = ver <= 30277;
                }
            }
            return result;
        }

        /// <summary>
        /// Uses a strict comparison: 30290 gives false and 30291 gives true.
        /// </summary>
        public static bool IsGreaterGarroVik4260(this AirDevice dev)
        {
            bool result = false;
            if (dev != null)
            {
                if (int.TryParse(dev.AppVersion, out int ver))
                {
                    result = ver > 30290;
                }
            }
            return result;
        }

        public static bool IsEqualOrGreaterGarroVik425(this AirDevice dev)
        {
            bool result = false;
            if (dev != null)
            {
                if (int.TryParse(dev.AppVersion, out int ver))
                {
                    result = ver >= 30281;
                }
            }
            return result;
        }

        /// <summary>
        /// Streaming needs both the global AirConfig.Share.UseStream switch and a device that
        /// passes IsSupportWebRTC.
        /// </summary>
        public static bool CanUseStream(this AirDevice dev)
        {
            bool result = false;
            if (dev != null)
            {
                result = AirConfig.Share.UseStream && IsSupportWebRTC(dev);
            }
            return result;
        }

        public static bool IsGreaterGarroVik413(this AirDevice dev)
        {
            bool result = false;
            if (dev != null)
            {
                if (int.TryParse(dev.AppVersion, out int ver))
                {
                    result = ver > 30209;
                }
            }
            return result;
        }

        public static bool IsGreaterGarroVik414(this AirDevice dev)
        {
            bool result = false;
            if (dev != null)
            {
                if (int.TryParse(dev.AppVersion, out int ver))
                {
                    result = ver > 30211;
                }
            }
            return result;
        }

        /// <summary>
        /// Uses the same offset scheme as IsLessOrEqualGarroVik303, with threshold 148.
        /// IsLessGarroVik321 and IsLessGarroVik322 use 149 and 154. For example, "10148" gives
        /// offset 148, which is false here but true for the 321 check.
        /// </summary>
        public static bool IsLessGarroVik320(this AirDevice dev)
        {
            bool result = false;
            if (dev != null)
            {
                if (int.TryParse(dev.AppVersion, out int ver))
                {
                    if (ver < 20000)
                    {
                        ver -= 10000;
                    }
                    else
                    {
                        ver -= 20000;
                    }
                    result = ver < 148;
                }
            }
            return result;
        }

        public static bool IsLessGarroVik321(this AirDevice dev)
        {
            bool result = false;
            if (dev != null)
            {
                if (int.TryParse(dev.AppVersion, out int ver))
                {
                    if (ver < 20000)
                    {
                        ver -= 10000;
                    }
                    else
                    {
                        ver -= 20000;
                    }
                    result = ver < 149;
                }
            }
            return result;
        }

        public static bool IsLessGarroVik322(this AirDevice dev)
        {
            bool result = false;
            if (dev != null)
            {
                if (int.TryParse(dev.AppVersion, out int ver))
                {
                    if (ver < 20000)
                    {
                        ver -= 10000;
                    }
                    else
                    {
                        ver -= 20000;
                    }
                    result = ver < 154;
                }
            }
            return result;
        }
    }
}
