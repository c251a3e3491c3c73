/*
 * Handles Bonjour browsing events for an AirSocket. A found service, whose name is used as the
 * device ID, gets a TBNetServiceDelegate attached to handle its resolve result. A removed service
 * flags the matching nearby device as disconnected and records it in RemoveNearbyDevices. Both
 * callbacks return at once when the socket reports Invalid, and both catch and log exceptions.
 */
using System;
using System.Net;
using System.Collections.Generic;
namespace GarroVik {
    public class TBNetServiceBrowserDelegate : Foundation.NSNetServiceBrowserDelegate
    {
        private AirSocket _socket;
        /// <summary>
        /// Holds each service by device ID while it resolves, and a later find for the same ID
        /// replaces the entry.
        /// </summary>
        private readonly Dictionary<string, Foundation.NSNetService> _resolvingServices = new Dictionary<string, Foundation.NSNetService>();

        public TBNetServiceBrowserDelegate(AirSocket socket)
        {
            _socket = socket;
        }

        public TBNetServiceBrowserDelegate(IntPtr handle) : base(handle)
        {
        }
		public override void SearchStopped (Foundation.NSNetServiceBrowser sender)
		{
		}

		public override void FoundService (Foundation.NSNetServiceBrowser sender, Foundation.NSNetService service, bool moreComing)
		{
            try {
                if(_socket.Invalid())
                {
                    return;
                }
            	string strDeviceId = service.Name;
                long timestamp = DateTimeHelper.CurrentUnixSeconds;
            	service.Delegate = new TBNetServiceDelegate (_socket);
	            AirDevice dev = _socket.NearbyDevices.Find (aa => 
	            	aa.DeviceID.Compare(strDeviceId));
	            if (dev == null)
	            {
	                dev = _socket.RemoveNearbyDevices.Find(aa =>
	                    aa.DeviceID.Compare(strDeviceId));
	            }
	            if (strDeviceId.IsNotEmpty()) {
	                // Resolves only when the device is unknown, or when it is flagged disconnected
	                // and was stamped at least 5 seconds ago. A device stamped at T and found
	                // again at T+3 is ignored, while at T+6 it is resolved with a 30-second
	                // timeout.
	                if (dev == null || (dev != null && dev.DisConnected && (timestamp - dev.Timestamp) >= 5))
                    {
                        _resolvingServices[strDeviceId] = service;
                        service.Resolve(30);
                    }
	            }
            } catch (Exception ex) {
                Log.Warning(ex, "foundService");
            }
		}

		public override void ServiceRemoved (Foundation.NSNetServiceBrowser sender, Foundation.NSNetService service, bool moreComing)
		{
            try {
                if(_socket.Invalid())
                {
                    return;
                }
                string strDeviceId = service.Name;
                if (!strDeviceId.IsEmpty()) {
                    AirDevice dev = _socket.NearbyDevices.Find (aa => 
                        aa.DeviceID.Compare(strDeviceId));
                    if (dev != null) {
                        Log.Debug("TBNetServiceBrowserDelegate.ServiceRemoved: {0} IpAddress = {1}, DeviceId={2}",dev.Name, dev.NetOption.IPAddress, dev.DeviceID);
                        dev.DisConnected = true;
                        dev.Timestamp = DateTimeHelper.CurrentUnixSeconds;
                        _socket.OnCallBack(AirMsgType.NearbyDeviceRemove, dev);
                        // RemoveAll before Add keeps a single removal record per device ID,
                        // carrying the new timestamp. The device also stays in NearbyDevices with
                        // DisConnected set.
                        _socket.RemoveNearbyDevices.RemoveAll (aa =>
                        aa.DeviceID.Compare (strDeviceId));
                        _socket.RemoveNearbyDevices.Add(dev);
                    }
                }
            } catch (Exception ex) {
                Log.Warning(ex, "removeService");
            }
		}
	}
}
