/*
 * Bonjour service callbacks that turn a resolved service into an AirDevice for the nearby-device
 * list. AddressResolved takes the first IPv4 address from the resolved addresses, reads device
 * details from the TXT record and fills in defaults, then passes the device to a background
 * thread. There, CheckNearbyConnectStatus must pass, and devices removed within the last 5 seconds
 * are ignored. A listed device is updated in place, or a new one is added, before the socket is
 * notified. The class shares NearbyDevices and RemoveNearbyDevices with
 * TBNetServiceBrowserDelegate, which starts the resolves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Foundation;
using Serilog;
namespace GarroVik
{
    public class TBNetServiceDelegate : NSNetServiceDelegate
    {
        private AirSocket _socket;

        public TBNetServiceDelegate(AirSocket socket)
        {
            _socket = socket;
        }

        public TBNetServiceDelegate(IntPtr handle) : base(handle)
        {
        }

        public override void Published(NSNetService sender)
        {
        }

        public override void PublishFailure(NSNetService sender, NSDictionary errors)
        {
        }

        /// <summary>
        /// Converts one resolved address, given as a raw BSD sockaddr, to an IPAddress, and returns
        /// null for anything that is not IPv4.
        /// </summary>
        private IPAddress _bytesToIP(NSData a)
        {
            byte[] data = null;
            using (MemoryStream ms = new MemoryStream())
            {
                a.AsStream().CopyTo(ms);
                data = ms.ToArray();
            }
            // In the BSD sockaddr layout, byte 0 is the length and byte 1 the family, where 2 is
            // AF_INET; IPv6 and too-short entries give null.
            if (data.Length < 2 || data[1] != 2)
                return null;
            var socketAddress = new SocketAddress(System.Net.Sockets.AddressFamily.InterNetwork, data.Length);
            // The .NET SocketAddress already holds the family in its first two bytes, so only
            // bytes from index 2 on are copied. For a 16-byte sockaddr_in, bytes 2-3 are the port
            // and bytes 4-7 the IPv4 address.
            for (int i = 2; i < data.Length; i++)
            {
                socketAddress[i] = data[i];
            }

            return (new IPEndPoint(IPAddress.Any, 0).Create(socketAddress) as IPEndPoint).Address;
        }

        public override void AddressResolved(NSNetService sender)
        {
            try
            {
                if (_socket.Invalid())
                    return;

                var data = NSNetService.DictionaryFromTxtRecord(sender.GetTxtRecordData());
                var strDeviceId = string.Empty;
                string strAccountId = string.Empty;
                string strName = string.Empty;
                string modle = string.Empty;
                string strIp = string.Empty;
                string strPort = string.Empty;
                string strVer = string.Empty;
                string strMail = string.Empty;
                string strNickName = string.Empty;
                AirDeviceType devType = AirDeviceType.Unknow;

                // The first address that converts wins; the TXT record's ip entry below is used
                // only when no resolved address was IPv4.
                foreach (var address in sender.Addresses)
                {
                    var ip = _bytesToIP(address);
                    if (ip != null)
                    {
                        strIp = ip.ToString();
                        break;
                    }
                }
                if (data.ContainsKey(new NSString("deviceType")))
                    devType = (AirDeviceType)data.ValueForKey(new NSString("deviceType")).ToString().ToInt32();
                if (data.ContainsKey(new NSString("deviceId")))
                    strDeviceId = data.ValueForKey(new NSString("deviceId")).ToString();
                if (data.ContainsKey(new NSString("accountId")))
                    strAccountId = data.ValueForKey(new NSString("accountId")).ToString();
                if (data.ContainsKey(new NSString("name")))
                    strName = AirHelper.GetDecryptString(data.ValueForKey(new NSString("name")).ToString());
                if (data.ContainsKey(new NSString("model")))
                    modle = data.ValueForKey(new NSString("model")).ToString();
                if (data.ContainsKey(new NSString("agentVersion")))
                    strVer = data.ValueForKey(new NSString("agentVersion")).ToString();
                if (data.ContainsKey(new NSString("serverPort")))
                    strPort = data.ValueForKey(new NSString("serverPort")).ToString();
                if (data.ContainsKey(new NSString("ip")) && strIp.IsEmpty())
                    strIp = data.ValueForKey(new NSString("ip")).ToString();
                if (data.ContainsKey(new NSString("email")))
                    strMail = data.ValueForKey(new NSString("email")).ToString();
                if (data.ContainsKey(new NSString("NN")))
                    strNickName = AirHelper.GetDecryptString(data.ValueForKey(new NSString("NN")).ToString());
                // Without an NN entry, a nickname is derived from the email when one was
                // advertised.
                if(strNickName.IsEmpty() && !strMail.IsEmpty())
                    strNickName = AirHelper.GetNickName(strMail);

                // Services without a device ID are ignored, and so is this machine's own
                // advertisement.
                if (strDeviceId.IsEmpty() || LocalizationExtensions.Compare(strDeviceId, _socket.DeviceID))
                    return;

                AirDevice dev = new AirDevice(strDeviceId)
                {
                    TransferFrom = AirTransferFrom.Nearby,
                    DeviceID = strDeviceId,
                    DeviceType = devType,
                    Name = strName,
                    Model = modle
                };
                // PC devices get a fixed AppVersion instead of the advertised agentVersion.
                dev.AppVersion = dev.IsPC ? "4.0.6.4" : strVer;
                dev.AccountId = strAccountId;
                dev.Mail = strMail;
                dev.NickName = strNickName;
                dev.NetOption = new AirNetOption()
                {
                    IPAddress = strIp,
                    FilePort = dev.IsPC ? 30001 : 8765
                };
                // serverPort overrides the default file port only when it parses: "9000" gives
                // 9000, while a missing or non-numeric value keeps 30001 for PCs or 8765
                // otherwise.
                int filePort;
                if (int.TryParse(strPort, out filePort))
                    dev.NetOption.FilePort = filePort;
                dev.Status = AirDeviceStatus.Lan;

                ThreadManager.Shares.Start("OnNearbyDeviceFound", () =>
                {
                    // Nothing is listed or reported unless dev.CheckNearbyConnectStatus returns
                    // true.
                    if (dev.CheckNearbyConnectStatus("TBNetServiceDelegate:AddressResolved"))
                    {
                        long lastTimestamp = DateTimeHelper.CurrentUnixSeconds;
                        var remove = _socket.RemoveNearbyDevices.Find(aa => LocalizationExtensions.Compare(aa.DeviceID, strDeviceId));
                        // A device removed at 100 and checked at 104 is skipped, while one checked
                        // at 106 goes on; this pairs with the 5-second wait the browser applies
                        // before resolving.
                        if (remove != null && lastTimestamp - remove.Timestamp <= 5)
                            return;

                        var find = _socket.NearbyDevices.Find(aa => LocalizationExtensions.Compare(aa.DeviceID, strDeviceId));
                        // An existing entry is updated in place and marked connected again, and a new
                        // one is listed. The callback still receives the newly built dev object.
                        if (find != null)
                        {
                            find.Name = dev.Name;
                            find.Mail = dev.Mail;
                            find.NickName = dev.NickName;
                            find.DeviceType = dev.DeviceType;
                            find.DisConnected = false;

                            find.NetOption.IPAddress = dev.NetOption.IPAddress;
                            find.NetOption.FilePort = dev.NetOption.FilePort;
                        }
                        else
                            _socket.NearbyDevices.Add(dev);

                        _socket.OnCallBack(AirMsgType.NearbyDeviceFound, dev);

                        // Once reported, the device is dropped from the removed list, so the
                        // 5-second check above no longer applies to it.
                        _socket.RemoveNearbyDevices.RemoveAll(aa => LocalizationExtensions.Compare(aa.DeviceID, dev.DeviceID));
                    }
                });
            }
            catch (Exception e)
            {
                Log.Warning(e, "OnNearbyDeviceFound");
            }
        }
    }
}
