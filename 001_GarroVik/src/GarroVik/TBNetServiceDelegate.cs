/*
 * Receives the result of a Bonjour resolve started by TBNetServiceBrowserDelegate and turns it
 * into a nearby-device event on the shared AirSocket. AddressResolved reads the TXT record and
 * addresses, builds a fresh AirDevice, then runs CheckNearbyConnectStatus on a ThreadManager
 * thread. Only when that check passes does it update any existing NearbyDevices entry, raise
 * NearbyDeviceFound and clear the device's record in RemoveNearbyDevices. The browser delegate
 * fills that list on removal, and its timestamps hold back events for devices removed up to 5
 * seconds earlier.
 */
using System;
using Foundation;
using System.Net.Sockets;
using System.Net;
using System.IO;
namespace GarroVik
{
	/// <summary>
	/// Turns a resolved Bonjour service into a nearby AirDevice built from its TXT record and first
	/// IPv4 address.
	/// </summary>
	public class TBNetServiceDelegate : Foundation.NSNetServiceDelegate
	{
        AirSocket _socket;
        public TBNetServiceDelegate(AirSocket socket)
        {
            _socket = socket;
        }
		public TBNetServiceDelegate (IntPtr handle) : base (handle)
		{
		}
		public override void Published (Foundation.NSNetService sender)
		{
		}

		public override void PublishFailure (Foundation.NSNetService sender, Foundation.NSDictionary errors)
		{
		}
		/// <summary>
		/// Only an IPv4 socket address (family byte 2) is read; any other gives null. Bytes 0 and 1
		/// of the socket address stay as SocketAddress initialised them. Bytes from index 2 on,
		/// which hold the port and address, are copied over.
		/// </summary>
		IPAddress getIpAddressFromNSData(NSData data)
		{
			byte[] result=null;
			using(var ms=new MemoryStream())
			{
				data.AsStream().CopyTo(ms);
				result = ms.ToArray();
			}
			// In the Darwin sockaddr layout byte 0 is the length and byte 1 the family, so data
			// shorter than 2 bytes is rejected before the family is read.
			if (result.Length < 2 || result[1] != 2)
				return null;
			var socketAddress=new SocketAddress(AddressFamily.InterNetwork,result.Length);
			for (var i = 2; i < result.Length; i++) {
				socketAddress[i]=result[i];
			}
			// IPEndPoint.Create decodes the port and address from the filled SocketAddress, but
			// only the address is returned, so the port carried in the data is dropped.
			var endPoint=new IPEndPoint(IPAddress.Any,0);
			var ep=endPoint.Create(socketAddress) as IPEndPoint;
			return ep.Address;
		}
		public override void AddressResolved (Foundation.NSNetService sender)
        {
            try
			{
                if (_socket.Invalid()) {
                    return;
                }
			// Every TXT key is optional. A missing key leaves its field empty, or Unknow for
			// deviceType, and defaults below fill in the port and PC app version.
			NSDictionary dict = NSNetService.DictionaryFromTxtRecord (sender.GetTxtRecordData ());
				string strDeviceId = string.Empty;
				string strAccount = string.Empty;
				string strName = string.Empty;
				string strModel = string.Empty;
				string strVersion = string.Empty;
				string strIpAddress = string.Empty;
				string strPort = string.Empty;
				string strMail = string.Empty;
				string nickName = string.Empty;
				AirDeviceType deviceType = AirDeviceType.Unknow;
				// The first resolved IPv4 address takes precedence. The local_ip entry in the TXT
				// record is used only when no IPv4 address was resolved.
				foreach (var address in sender.Addresses) {
					var ip = getIpAddressFromNSData(address);
					if (ip != null) {
						strIpAddress = ip.ToString();
						break;
					}
				}
                if (dict.ContainsKey (new NSString ("device_type"))) {
                    deviceType = (AirDeviceType)((NSObject)dict.ValueForKey (new NSString ("device_type"))).ToString ().ToInt32 ();
                }
                if (dict.ContainsKey (new NSString ("unique_device_id"))) {
                    strDeviceId = ((NSObject)dict.ValueForKey (new NSString ("unique_device_id"))).ToString ();
                }
                if (dict.ContainsKey(new NSString("account_id"))) {
                    strAccount = ((NSObject)dict.ValueForKey(new NSString("account_id"))).ToString();
                }
                if (dict.ContainsKey(new NSString("name"))) {
                    strName = ((NSObject)dict.ValueForKey(new NSString("name"))).ToString().GetDecryptString();
                }
                if (dict.ContainsKey(new NSString("model"))) {
                    strModel = ((NSObject)dict.ValueForKey(new NSString("model"))).ToString();
                }
                if (dict.ContainsKey(new NSString("app_version"))) {
                    strVersion = ((NSObject)dict.ValueForKey(new NSString("app_version"))).ToString();
                }
                if (dict.ContainsKey(new NSString("local_ip")) && strIpAddress.IsEmpty()) {
                    strIpAddress = ((NSObject)dict.ValueForKey(new NSString("local_ip"))).ToString();
                }
                if (dict.ContainsKey(new NSString("local_port"))) {
                    strPort = ((NSObject)dict.ValueForKey(new NSString("local_port"))).ToString();
                }
				if (dict.ContainsKey(new NSString("mail"))) {
					strMail = ((NSObject)dict.ValueForKey(new NSString("mail"))).ToString();
				}
				if (dict.ContainsKey(new NSString("nick_name"))) {
					nickName = ((NSObject)dict.ValueForKey(new NSString("nick_name"))).ToString().GetDecryptString();
				}
				// When nick_name is missing or empty, a nickname is derived from mail with
				// GetNickName. With neither present, NickName stays empty.
				if (nickName.IsEmpty() && !strMail.IsEmpty()) {
					nickName = strMail.GetNickName ();
				}
                // A record without unique_device_id, or one that Compare matches to the socket's
                // own DeviceID, is dropped before any device is built.
                if (strDeviceId.IsEmpty() || strDeviceId.Compare(_socket.DeviceID))
                    return;
				AirDevice dev = new AirDevice(strDeviceId) { 
                        TransferFrom = AirTransferFrom.Nearby,
						DeviceID=strDeviceId,
						DeviceType=deviceType,
						Name=strName,
						Model=strModel
					};
				dev.AppVersion = dev.IsPC ? "9999" : strVersion;
				dev.AccountId = strAccount;
				dev.Mail = strMail;
				dev.NickName = nickName;
				// The file port defaults to 30001 for a PC and 8765 otherwise, and PCs report
				// AppVersion 9999. A local_port that parses as an int replaces the default port,
				// so "9000" gives 9000, while an empty or non-numeric value keeps the default.
				dev.NetOption = new AirNetOption () {
					IPAddress = strIpAddress,
					FilePort = dev.IsPC ? 30001: 8765
				};
				int port;
				if (int.TryParse (strPort, out port))
					dev.NetOption.FilePort = port;
				dev.Status = AirDeviceStatus.Lan;
				// The connectivity check and everything after it run on the thread ThreadManager
				// starts, with dev and strDeviceId captured by the lambda.
				ThreadManager.Shares.Start ("CheckNearbyConnectStatus", () => {
                    if (dev.CheckNearbyConnectStatus("TBNetServiceDelegate.AddressResolved")) {
                        long timestamp = DateTimeHelper.CurrentUnixSeconds;
                        // A removal record up to 5 seconds old suppresses the event. For a device
                        // removed at T, a check passing at T+4 returns here, while one passing at
                        // T+6 goes on.
                        AirDevice dev1 = _socket.RemoveNearbyDevices.Find (aa => aa.DeviceID.Compare (strDeviceId));
                        if (dev1 != null) {
                            if ((timestamp - dev1.Timestamp) <= 5) {
                                return;
                            }
                        }
                        AirDevice dev2 = _socket.NearbyDevices.Find(aa => aa.DeviceID.Compare(strDeviceId));
                        // An existing entry is refreshed in place and marked connected, but the
                        // event below carries the new dev object, not dev2.
                        if (dev2 != null) {
									dev2.Name = dev.Name;
									dev2.Mail = dev.Mail;
									dev2.NickName = dev.NickName;
									dev2.DeviceType = dev.DeviceType;
                                    dev2.DisConnected = false;
									dev2.NetOption.IPAddress = dev.NetOption.IPAddress;
									dev2.NetOption.FilePort = dev.NetOption.FilePort;
						}
						_socket.OnCallBack (AirMsgType.NearbyDeviceFound, dev);
                        // Once the event is raised the removal record is cleared, so FoundService
                        // no longer finds this ID in RemoveNearbyDevices.
                        _socket.RemoveNearbyDevices.RemoveAll (aa =>
                            aa.DeviceID.Compare (dev.DeviceID));
					}
				});
			}
			catch(Exception ex)
			{
				Log.Warning(ex,"addressResolved");
			}
		}
	}
}
