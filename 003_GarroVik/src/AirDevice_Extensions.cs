using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    public static class AirDevice_Extensions
    {
        /// <summary>
        /// Copies every readable and writable public property from the source into a new device
        /// built with the given id. Read-only properties keep whatever the constructor set. Any
        /// reflection failure is logged, and the partly filled clone is still returned.
        /// </summary>
        public static AirDevice Clone(this AirDevice device, string deviceId)
        {
            var clone = new AirDevice(deviceId);
            try
            {
                var type = clone.GetType();
                var properties = type.GetProperties();
                foreach (var property in properties)
                {
                    // The property is looked up again by name on the clone's runtime type, so only
                    // properties that type exposes are copied.
                    var propertyInfo = type.GetProperty(property.Name);
                    if (propertyInfo != null && propertyInfo.CanWrite && propertyInfo.CanRead)
                    {
                        var oldValue = propertyInfo.GetValue(device); 
                        propertyInfo.SetValue(clone, oldValue);
                    }
                }
                
            }
            catch (Exception e)
            {
                Log.Warning(e.ToString(),"Clone Device Error");
            }
            return clone;
        }

        public static bool IsLessAndroid7x(this AirDevice dev)
        {
            if (dev != null)
            {
                // If the level does not parse, it is 0, so an unreadable level counts as below
                // Android 7 and as not at or above it.
                int.TryParse(dev.SDKApiLevel, out var sdkApiLevel);
                return sdkApiLevel < 24;
            }
            return false;
        }

        public static bool IsEQAndroid7x(this AirDevice dev)
        {
            if (dev !=null)
            {
                int.TryParse(dev.SDKApiLevel,out int sdkApiLevel );
                return sdkApiLevel >= 24;
            }
            return false;
        }

        public static bool IsEQAndroid9x(this AirDevice dev)
        {
            if (dev != null)
            {
                int.TryParse(dev.SDKApiLevel,out int sdkApiLevel );
                return sdkApiLevel >= 28;
            }
            return false;
        }

        public static void DownloadDeviceIcon(this AirDevice device, EventHandler<AirDeviceIconArgs> callback)
        {
            if (device == null)
            {
                return;
            }
            var deviceIconUrl = device.PictureUrl;

            deviceIconUrl += "?ts=";
            var destinationPath = System.IO.Path.Combine(SeldeVia.Folder.DeviceImageCacheFolder, device.DeviceID);
            var result = WebHelper.Share.DownloadFileForSync(deviceIconUrl, destinationPath);
            if (result && callback != null)
            {
                callback.Invoke(device, new AirDeviceIconArgs(device, destinationPath));
            }
        }

        /// <summary>
        /// The pid is handed back through strPid before the send, so the caller gets it even when
        /// sending fails. It stays empty only when dev is null.
        /// </summary>
        public static void SendCommand(this AirDevice dev, string cmd, out string strPid,string type = null)
        {
            strPid = string.Empty;
            if (dev == null)
            {
                return;
            }
            try
            {
                string pid = dev.CurrentPid;
            strPid = pid;
            string strToken = dev.Token7bb;
            // An empty token is replaced with a placeholder, so the tk field is never blank.
            if (string.IsNullOrEmpty(strToken))
            {
                strToken = "xx";
            } 
            JObject obCmdData = new JObject();
            // With no type, the command travels as a query-string pair under "d", for example
            // "cmd=X&tk=T". With a type, the raw command is stored under that key.
            if (type == null)
            {
                obCmdData.Add("d", JToken.FromObject(string.Format("cmd={0}&tk={1}", cmd, strToken)));
            }
            else
            {
                obCmdData.Add(type, JToken.FromObject(cmd));
            }
            JObject obData = new JObject();
            obData.Add("pid", JToken.FromObject(pid));
            obData.Add("t", JToken.FromObject("7"));
            obData.Add("tm", JToken.FromObject("10"));
            obData.Add("cid", JToken.FromObject("0"));
            obData.Add("da", JToken.FromObject(obCmdData));

            // The message is sent as compact single-line JSON.
            string cmdRes = obData.ToString(Newtonsoft.Json.Formatting.None);
            dev.PipeWebSocket.Send(cmdRes, "");

            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception e)
            {
                Log.Warning(e, "Send Cmd Error");
            }
        }

        public static bool IsLan(this AirDevice device)
        {
            return device.Status == AirDeviceStatus.Lan;
        }

        public static bool IsWan(this AirDevice device)
        {
            return device.Status == AirDeviceStatus.Wan;
        }

        /// <summary>
        /// A string that does not parse counts as below the threshold.
        /// </summary>
        public static bool IsEqualOrGreater30270(this string ver)
        {
            var valid = false;
            if (int.TryParse(ver, out var version))
            {
                valid = version >= 30270;
            }
            return valid;
        }
        public static bool IsEqualOrGreater30271(this string ver)
        {
            var valid = false;
            if (int.TryParse(ver, out var version))
            {
                valid = version >= 30271;
            }
            return valid;
        }

        /// <summary>
        /// Returns true as soon as the device type matches one entry in the user's limited list.
        /// With no user or no list it returns false.
        /// </summary>
        public static bool IsLimitiDevice(this AirDevice device)
        {
            var valid = false;
            var user = AirSocket.Shares.User;
            if (user != null && user.NeedLimitDeviceType != null)
            {
                foreach (IJsonType type in user.NeedLimitDeviceType)
                {
                    if (type.ToInt() == (int) device.DeviceType)
                    {
                        return true;
                    }
                }
            }
            return valid;
        }

        /// <summary>
        /// Older macOS gets the ws address and newer macOS the wss one, and useBackUrl picks the
        /// backup pair. The result has the form
        /// base/pipe/deviceId/channelToken?f=..&amp;c=..&amp;uid=.., with basic info appended
        /// afterwards.
        /// </summary>
        public static string GetRealDataUrl(this AirDevice device,bool useBackUrl)
        {
            var strOpenHttp = "";
            if (useBackUrl)
            {
                strOpenHttp = SeldeVia.Common.IsLessMacOS10x08() ? device.LBSData.Ws_Back_Url : device.LBSData.Wss_Back_Url;
            }else
            {
                strOpenHttp = SeldeVia.Common.IsLessMacOS10x08() ? device.LBSData.WsUrl : device.LBSData.WssUrl;
            }
            var dataUrl = $"{strOpenHttp}/pipe/{device.DeviceID}/{device.ChannelToken}?f={SeldeVia.Common.GetSoftVersion()}&c={AirHelper.Device_Type}&uid={AirSocket.Shares.DeviceID}";
            return WebHelper.Share.AppendBasicInfoToUrl(dataUrl, true, true);
        }

        /// <summary>
        /// Shared devices are reported as unreachable without opening a socket.
        /// </summary>
        public static bool CheckNearbyConnectStatus(this AirDevice dev, string fromModule = "")
        {
            var connstatus = false;
            if (dev.NetOption.IPAddress.Compare(AirHelper.Const_ShareDeviceIPStr))
            {
                return connstatus;
            };
            
            var sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                var waitEvent = new ManualResetEvent(false);
                // The callback only signals the wait. Success is judged from sock.Connected
                // afterwards, so a refused or unfinished connect reads as false.
                sock.BeginConnect(dev.NetOption.IPAddress, dev.NetOption.FilePort, ar => { waitEvent.Set(); }, null);
                //Wait till connection process completes or timeout occurs
                waitEvent.WaitOne(5000);
                connstatus = sock != null && sock.Connected;
            }
            catch (Exception e)
            {
                Log.Warning(e, "CheckNearbyConnectStatus Error");
            }
            finally
            {
                if(sock != null)
                    sock.Close();
            }
            return connstatus;
        }

        /// <summary>
        /// The app version is read as a base of 10000 or 20000 plus a minor number. 10135 becomes
        /// 135, which is true, and 20136 becomes 136, which is false. A value below 10000 turns
        /// negative and also counts as true.
        /// </summary>
        public static bool IsLessOrEqualGarroVik303(this AirDevice dev)
        {
            var valid = false;
            if (dev != null && int.TryParse(dev.AppVersion,out var AppVersion))
            {

                if (AppVersion < 20000)
                {
                    AppVersion -= 10000;
                }
                else
                {
                    AppVersion -= 20000;
                }

                valid = AppVersion < 136 /*20136*/;
            }
            return valid;
        }

        public static bool IsLessOrEqualGarroVik414(this AirDevice dev)
        {
            var valid = false;
            if (dev != null && int.TryParse(dev.AppVersion, out var AppVersion))
            {
                valid = AppVersion <= 30211;
            }
            return valid;
        }

        /// <summary>
        /// Only Android devices can match. An AppVersion that does not parse becomes 0 and so
        /// counts as older than 40305020.
        /// </summary>
        public static bool IsLessGarroVik4352(this AirDevice dev)
        {
            if (dev != null)
            {
                if (dev.DeviceType != AirDeviceType.Android)
                {
                    return false;
                }
                int.TryParse(dev.AppVersion, out var version);
                return version < 40305020;
            }

            return false;
        }

        public static bool IsLessGarroVik429(this AirDevice dev)
        {
            var valid = false;
            if (dev != null && int.TryParse(dev.AppVersion, out var AppVersion))
            {
                valid = AppVersion < 30320;
            }
            return valid;
        }

        public static bool AllowTls12(this AirDevice device)
        {
            return false;
        }

        public static bool IsGreaterGarroVik412(this AirDevice dev)
        {
            var valid = false;
            if (dev != null && int.TryParse(dev.AppVersion, out var AppVersion))
            {
                valid = AppVersion > 30208;
            }
            return valid;
        }
        public static bool IsLessGarroVik419(this AirDevice dev)
        {
            var valid = false;
            if (dev != null && int.TryParse(dev.AppVersion,out var AppVersion))
            {
                valid = AppVersion < 30234;
            }
            return valid;
        }
        public static bool IsGreaterGarroVik419(this AirDevice dev)
        {
            var valid = false;
            if (dev != null && int.TryParse(dev.AppVersion, out var AppVersion))
            {
                valid = AppVersion >= 30241;
            }
            return valid;
        }
        /// <summary>
        /// Uses the same 30270 threshold as IsEqualOrGreater30270 on strings.
        /// </summary>
        public static bool IsEqualOrGreaterGarroVik424(this AirDevice dev)
        {
            var valid = false;
            if (dev != null && int.TryParse(dev.AppVersion, out var appVersion))
            {
                valid = appVersion >= 30270;
            }
            return valid;
        }

        /// <summary>
        /// Uses the same 30271 threshold as IsEqualOrGreater30271 on strings.
        /// </summary>
        public static bool IsSupportWebRTC(this AirDevice dev)
        {
            var valid = false;
            if (dev != null && int.TryParse(dev.AppVersion, out var appVersion))
            {
                valid = appVersion >= 30271;
            }
            return valid;
        }

        public static bool IsEqualOrGreaterGarroVik4245(this AirDevice dev)
        {
            var valid = false;
            if (dev != null && int.TryParse(dev.AppVersion, out var appVersion))
            {
                valid = appVersion >= 30277;
            }
            return valid;
        }

        /// <summary>
        /// This method and IsEqualOrGreaterGarroVik4245 are both true at exactly 30277.
        /// </summary>
        public static bool IsEqualOrLessGarroVik4245(this AirDevice dev)
        {
            var valid = false;
            if (dev != null && int.TryParse(dev.AppVersion, out var appVersion))
            {
                valid = appVersion <= 30277;
            }
            return valid;
        }

        public static bool IsGreaterGarroVik4260(this AirDevice dev)
        {
            var valid = false;
            if (dev != null && int.TryParse(dev.AppVersion, out var appVersion))
            {
                valid = appVersion > 30290;
            }
            return valid;
        }

        public static bool IsEqualOrGreaterGarroVik425(this AirDevice dev)
        {
            var valid = false;
            if (dev != null && int.TryParse(dev.AppVersion, out var appVersion))
            {
                valid = appVersion >= 30281;
            }
            return valid;
        }

        /// <summary>
        /// Both the global stream setting and device WebRTC support (version 30271 or higher) are
        /// required.
        /// </summary>
        public static bool CanUseStream(this AirDevice dev)
        {
            var valid = false;
            if (dev != null)
            {
                valid = AirConfig.Shares.UseStream && dev.IsSupportWebRTC();
            }
            return valid;
        }

        public static bool IsGreaterGarroVik413(this AirDevice dev)
        {
            var valid = false;
            if (dev != null && int.TryParse(dev.AppVersion, out var AppVersion))
            {
                valid = AppVersion > 30209;
            }
            return valid;
        }

        public static bool IsGreaterGarroVik414(this AirDevice dev)
        {
            var valid = false;
            if (dev != null && int.TryParse(dev.AppVersion, out var AppVersion))
            {
                valid = AppVersion > 30211;
            }
            return valid;
        }

        /// <summary>
        /// Uses the same base-subtraction scheme as IsLessOrEqualGarroVik303, with the threshold at
        /// minor version 148. For example, 20147 is true and 20148 is false.
        /// </summary>
        public static bool IsLessGarroVik320(this AirDevice dev)
        {
            var valid = false;
            if (dev != null && int.TryParse(dev.AppVersion, out var AppVersion))
            {
                if (AppVersion < 20000)
                {
                    AppVersion -= 10000;
                }
                else
                {
                    AppVersion -= 20000;
                }
                valid = AppVersion < 148 /*20148*/;
            }
            return valid;
        }

        /// <summary>
        /// Uses the same scheme with the threshold at minor version 149.
        /// </summary>
        public static bool IsLessGarroVik321(this AirDevice dev)
        {
            var valid = false;
            if (dev != null && int.TryParse(dev.AppVersion, out var AppVersion))
            {
                if (AppVersion < 20000)
                {
                    AppVersion -= 10000;
                }
                else
                {
                    AppVersion -= 20000;
                }
                valid = AppVersion < 149 /*20149*/;
            }
            return valid;
        }

        /// <summary>
        /// Uses the same scheme with the threshold at minor version 154.
        /// </summary>
        public static bool IsLessGarroVik322(this AirDevice dev)
        {
            var valid = false;
            if (dev != null && int.TryParse(dev.AppVersion, out var AppVersion))
            {
                if (AppVersion < 20000)
                {
                    AppVersion -= 10000;
                }
                else
                {
                    AppVersion -= 20000;
                }
                valid = AppVersion < 154 /*20154*/;
            }
            return valid;
        }

        public static bool IsGarroVik3x(this AirDevice dev) { return AirHelper.IsGarroVik3x(dev); }
        public static bool IsGarroVik4x(this AirDevice dev) { return AirHelper.IsGarroVik4x(dev); }
        public static bool IsAndroid4x4(this AirDevice dev) { return AirHelper.IsAndroid4x4(dev); }
        public static bool IsEqualOrGreaterAndroid4x4(this AirDevice dev) { return AirHelper.IsEqualOrGreaterAndroid4x4(dev); }
        public static bool IsEqualOrGreaterAndroid5x(this AirDevice dev) { return AirHelper.IsEqualOrGreaterAndroid5x(dev); }
        public static bool IsLessAndroid4x1(this AirDevice dev) { return AirHelper.IsLessAndroid4x1(dev); }
        public static bool IsLessAndroid4x3(this AirDevice dev) { return AirHelper.IsLessAndroid4x3(dev); }
    }
}
