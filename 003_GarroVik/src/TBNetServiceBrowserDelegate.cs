/*
 * Bonjour browser callbacks that track nearby devices on the local network, using each service
 * name as a device ID. A found service is handed to a TBNetServiceDelegate and resolved when the
 * device is unknown or was marked disconnected long enough ago; the resolved address is handled
 * there. A removed service marks its listed device disconnected, stamps the time in seconds,
 * reports it and adds it to the socket's RemoveNearbyDevices list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Foundation;
using Serilog;
namespace GarroVik
{
    public class TBNetServiceBrowserDelegate : NSNetServiceBrowserDelegate
    {
        private AirSocket _socket;
        /// <summary>
        /// Holds each service being resolved, keyed by device ID; a later find for the same ID
        /// replaces the entry.
        /// </summary>
        private readonly Dictionary<string, NSNetService> _resolvingServices = new Dictionary<string, NSNetService>();

        public TBNetServiceBrowserDelegate(AirSocket socket)
        {
            _socket = socket;
        }
        public TBNetServiceBrowserDelegate(IntPtr handle) : base(handle)
        {
        }
        public override void SearchStopped(NSNetServiceBrowser sender)
        {
        }

        public override void FoundService(NSNetServiceBrowser sender, NSNetService service, bool moreComing)
        {
            try
            {
                if (_socket.Invalid())
                    return;

                var strDeviceId = service.Name;
                long lastTimestamp = DateTimeHelper.CurrentUnixSeconds;
                service.Delegate = new TBNetServiceDelegate(_socket);

                #region 只要有重连的就必须进行解析

                var find = _socket.NearbyDevices.Find(aa => LocalizationExtensions.Compare(aa.DeviceID, strDeviceId));
                if (find == null)
                {
                    // A device missing from NearbyDevices may still be in RemoveNearbyDevices from
                    // an earlier removal, and its timestamp then governs the check below.
                    find = _socket.RemoveNearbyDevices.Find(aa => LocalizationExtensions.Compare(aa.DeviceID, strDeviceId));
                }
                #endregion

                if (strDeviceId.IsNotEmpty())
                {
                    // Resolves unknown devices and disconnected ones dropped at least 5 seconds
                    // earlier: a device removed at 100 and found at 103 is ignored, while one
                    // found at 105 is resolved. A listed device that is still connected is not
                    // resolved again.
                    if (find == null || (find != null && find.DisConnected && lastTimestamp - find.Timestamp >= 5))
                    {
                        // Resolve times out after 30 seconds. The service is held, so it and its
                        // delegate are not released mid-resolve.
                        _resolvingServices[strDeviceId] = service;
                        service.Resolve(30);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "OnNearbyDeviceFound");
            }
        }

        public override void ServiceRemoved(NSNetServiceBrowser sender, NSNetService service, bool moreComing)
        {
            try
            {
                if (_socket.Invalid())
                    return;

                var strDeviceId = service.Name;
                if (!strDeviceId.IsEmpty())
                {
                    var find = _socket.NearbyDevices.Find(aa => LocalizationExtensions.Compare(aa.DeviceID, strDeviceId));
                    if (find != null)
                    {
                        Log.Debug("find nearby device:{Name}, {IPAddress}, {DeviceID}", find.Name, find.NetOption.IPAddress, find.DeviceID);
                        find.DisConnected = true;
                        find.Timestamp = DateTimeHelper.CurrentUnixSeconds;
                        _socket.OnCallBack(AirMsgType.NearbyDeviceRemove, find);

                        // Older entries for the same ID are removed first, so RemoveNearbyDevices
                        // holds one entry per device. The device also stays in NearbyDevices,
                        // flagged DisConnected.
                        _socket.RemoveNearbyDevices.RemoveAll(aa => LocalizationExtensions.Compare(aa.DeviceID, strDeviceId));
                        _socket.RemoveNearbyDevices.Add(find);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "OnNearbyDeviceRemove");
            }
        }
    }
}
