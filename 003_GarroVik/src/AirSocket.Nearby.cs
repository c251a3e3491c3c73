/*
 * Discovers other devices on the local network and from a server, builds an AirDevice for each one
 * and reports it through OnCallBack as found or removed. CreateBonjour publishes this machine's
 * service, starts an NSNetServiceBrowser search on the main thread, drops earlier Nearby entries
 * from NearbyDevices and starts a hotspot gateway probe on a worker thread. Results come in along
 * separate paths: Zeroconf resolve and remove handlers, Bonjour TXT-record handlers, the gateway
 * JSON probe and the server query parsed by ParseNearbyDevices. The Zeroconf and server paths
 * share nearbyDeviceCount and isNearbyDeviceCountScheduled, so the first device found on either
 * path schedules one count report for later. StopBoujour invalidates the timer, then stops and
 * disposes the published service and the browser.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;
using System.Text;
using Foundation;
using AppKit;
using CoreFoundation;
using SeldeVia;

namespace GarroVik
{
	public partial class AirSocket : NSObject
	{
		#region Service

        /// <summary>
        /// Starts a Bonjour browse and arms a one-shot timer that restarts it after 10 seconds.
        /// </summary>
        public void CreateBonjourSearch()
        {
            // The browser and the NSTimer attach to the current run loop, so a call from another
            // thread posts itself to the main thread and returns at once; the search then starts
            // later, not before this call returns.
            if (!NSThread.IsMain)
            {
                invoker.BeginInvokeOnMainThread(CreateBonjourSearch);
                return;
            }

            // A new browser and delegate are made on each call, and the delegate is given this
            // AirSocket.
            MyBrowser = new NSNetServiceBrowser
            {
                Delegate = new TBNetServiceBrowserDelegate(this)
            };

            // Scheduling in the common modes keeps browser events delivered while the main run
            // loop is in a mode other than the default, such as during event tracking.
            MyBrowser.Schedule(NSRunLoop.Current, NSRunLoopMode.Common.ToString());
            MyBrowser.SearchForServices(BonjourServerType, DomainType);

            // Invalidating the earlier timer means repeated calls leave only one restart pending.
            if (BonjourTimer != null)
            {
                BonjourTimer.Invalidate();
            }

            // After 10 seconds the one-shot timer calls the method exported below, which restarts
            // the search; CheckTask then schedules each next check itself.
            BonjourTimer = NSTimer.CreateScheduledTimer(10, OnBonjourTimer);
        }

        /// <summary>
        /// Adapts the NSTimer callback signature; the timer argument is not used.
        /// </summary>
        void OnBonjourTimer(NSTimer timer)
        {
            CheckNearbyDeviceConnect();
        }

        /// <summary>
        /// The Export attribute makes this method reachable from Objective-C under that selector
        /// name. It reuses MyBrowser, so it must not run after StopBoujour has set MyBrowser to
        /// null.
        /// </summary>
        [Export("tmrCheckNearbyDeviceConnect")]
        void CheckNearbyDeviceConnect()
        {
            // The running browse is stopped first, so the new search with the same type and domain
            // does not clash with the active one.
            MyBrowser.Stop();
            MyBrowser.SearchForServices(BonjourServerType, DomainType);
            // CheckTask runs on a named worker thread, so the timer callback on the main thread
            // returns at once.
            ThreadManager.Shares.Start("NearbyDeviceCheck", CheckTask);
        }

        /// <summary>
        /// Entry point that resets nearby discovery and starts every local discovery path; like
        /// CreateBonjourSearch, it moves itself to the main thread.
        /// </summary>
        public void CreateBonjour()
        {
            if (!NSThread.IsMain)
            {
                invoker.BeginInvokeOnMainThread(CreateBonjour);
                return;
            }

            try
            {
                // The existing list is emptied and kept rather than replaced, so any holder of the
                // same reference sees the cleared list.
                if (RemoveNearbyDevices != null)
                {
                    RemoveNearbyDevices.Clear();
                }
                else
                {
                    RemoveNearbyDevices = new List<AirDevice>();
                }

                // This machine's service is published before browsing begins, so other devices can
                // see this one while it searches.
                CreateBonjourPublish();
                CreateBonjourSearch();

                // Every device whose source is Nearby is dropped, so devices resolved after this
                // point pass the Exists checks in the handlers below and are reported as new;
                // devices from other sources stay in the list.
                NearbyDevices.RemoveAll(a =>
                {
                    if (a.TransferFrom == AirTransferFrom.Nearby)
                    {
                        return true;
                    }
                    return false;
                });

                // The gateway probe makes a synchronous HTTP request, so it runs on its own worker
                // thread and does not block the main thread.
                ThreadManager.Shares.Start("SearchNearbyDevicesOfHot", SearchNearbyDevicesOfHot);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "CreateBonjour");
            }
        }

        /// <summary>
        /// Probes the default gateway, which may be a hotspot run by another device, and reports
        /// that device as found. It does not check NearbyDevices and does not change
        /// nearbyDeviceCount.
        /// </summary>
        public void SearchNearbyDevicesOfHot()
        {
            var strHotspotGateways = "HOTSPOT_GATEWAYS";
            var strGatewayAddress = Common.GetIPGatewayAddress;
            if (strHotspotGateways.ContainsEx(string.Format("boot4{0}", Common.GetIPGatewayAddress)))
            {
                var strWegbrand = string.Format("http://{0}:8765/wegbrand.json", strGatewayAddress);
                var result = WebHelper.Share.SendSynchronousRequest(strWegbrand);
                // A null response, an empty decrypted string or JSON that fails to parse each end
                // the probe quietly, with no callback.
                if (result != null)
                {
                    var strJson = AirHelper.GetDecryptString(result.ToString());
                    if (strJson.IsNotEmpty())
                    {
                        var json = JsonParser.ParseString(strJson);
                        if (json != null)
                        {
                            // The device address is the gateway itself, not a value from the JSON;
                            // deviceType is cast straight from the integer, so unknown numbers
                            // stay as raw enum values.
                            var airDevice = new AirDevice(json.GetString("deviceID"))
                            {
                                AccountId = json.GetString("accountId"),
                                NetOption = new AirNetOption { IPAddress = strGatewayAddress, FilePort = json.GetInt("filePort") },
                                NickName = json.GetString("nickName"),
                                Name = json.GetString("deviceName"),
                                Status = AirDeviceStatus.Lan,
                                TransferFrom = AirTransferFrom.Nearby,
                                AppVersion = json.GetString("appVersion"),
                                DeviceType = (AirDeviceType)json.GetInt("deviceType"),
                                Model = json.GetString("deviceModel")
                            };

                            OnCallBack(AirMsgType.NearbyDeviceFound, airDevice);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tears down publishing and browsing. The autorelease pool drains Objective-C objects
        /// released here when the caller's thread has no pool of its own.
        /// </summary>
        public void StopBoujour()
        {
            using (NSAutoreleasePool pool = new NSAutoreleasePool())
            {
                try
                {
                    // The timer is stopped first, so a pending restart cannot fire against a
                    // browser that is being disposed.
                    if (BonjourTimer != null)
                    {
                        BonjourTimer.Invalidate();
                    }
                    // With the field null, the next CreateBonjourSearch skips its Invalidate step.
                    BonjourTimer = null;

                    if (PublishedNetService != null)
                    {
                        // Stop ends the Bonjour activity before Dispose releases the managed
                        // wrapper.
                        PublishedNetService.Stop();
                        PublishedNetService.Dispose();
                    }
                    PublishedNetService = null;

                    if (MyBrowser != null)
                    {
                        MyBrowser.Stop();
                        MyBrowser.Dispose();
                    }
                    MyBrowser = null;
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "StopBoujour");
                }
            }
        }

        #endregion

        #region Zeroconf

        /// <summary>
        /// Handles a Zeroconf service-added event by resolving it. The Resolved handler is attached
        /// before Resolve is called, so a result that arrives at once is not missed.
        /// </summary>
        void ServiceBrowser_ServiceAdded(object sender, Mono.Zeroconf.ServiceBrowseEventArgs e)
        {
            try
            {
                e.Service.Resolved += ServiceResolved;
                e.Service.Resolve();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ServiceAdded");
            }
        }

        /// <summary>
        /// Handles a Zeroconf service-removed event by matching the service name against the
        /// DeviceID of devices with Lan status. It reports the removal and lowers the count but
        /// does not remove the device from NearbyDevices here.
        /// </summary>
        void ServiceBrowser_ServiceRemoved(object sender, Mono.Zeroconf.ServiceBrowseEventArgs e)
        {


            try
            { 
                var strSrvName = e.Service.Name;
                if (!strSrvName.IsEmpty())
                {
                    var mDevice = NearbyDevices.Find(a =>
                    {
                        if (a.Status == AirDeviceStatus.Lan && a.DeviceID == strSrvName)
                        {
                            return true;
                        }

                        return false;
                    });

                    if (mDevice != null)
                    {
                        OnCallBack(AirMsgType.NearbyDeviceRemove, mDevice);
                        // The count is read later by CollectNearbyDeviceCount, so a removal
                        // cancels out an earlier find in the reported total.
                        nearbyDeviceCount--;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ZeroconfServiceRemoved");
            }
            
        }

        /// <summary>
        /// Turns a resolved Zeroconf service's TXT record into an AirDevice, then reports it as
        /// found or removed depending on whether it is already known and whether its connect check
        /// passes.
        /// </summary>
        void ServiceResolved(object sender, Mono.Zeroconf.ServiceResolvedEventArgs e)
        {
            try
            {
                if (this.Invalid())
                {
                    return;
                }

                var service = sender as Mono.Zeroconf.IResolvableService;
                var record = service.TxtRecord;
                // With a null record the null-conditional comparison is false, so a missing record
                // and an empty record are both skipped.
                if (record?.Count > 0)
                {
                    var json = new JsonObject();
                    // Every TXT entry is copied into a JsonObject under its own key, so the fields
                    // below are read by name.
                    for (int i = 0, cnt = record.Count; i < cnt; i++)
                    {
                        var rc = record.GetItemAt(i);
                        json.Add(rc.Key, rc.ValueString);
                    }

                    // deviceType arrives as text and is parsed to an integer before the cast.
                    var wifiType = (AirDeviceType)json.GetString("deviceType").ToInt32();
                    var strDeviceId = json.GetString("deviceID");
                    var strEmail = json.GetString("deviceEmail");
                    // The nickname is sent encrypted; when it decrypts to empty, a nickname is
                    // taken from the email if one exists.
                    var strNickName = AirHelper.GetDecryptString(json.GetString("nickName"));
                    if (strNickName.IsEmpty() && !strEmail.IsEmpty())
                    {
                        strNickName = AirHelper.GetNickName(strEmail);
                    }

                    // Services without an id are ignored, and so is this instance's own
                    // advertisement, which carries its own DeviceID.
                    if (strDeviceId.IsEmpty() || strDeviceId.Compare(DeviceID))
                    {
                        return;
                    }

                    // An existing entry with the same id is reused, so the updates below apply to
                    // the object already held in NearbyDevices.
                    var bbDevice = NearbyDevices.Find(a =>
                    {
                        if (a.DeviceID == strDeviceId)
                        {
                            return true;
                        } return false;
                    });

                    if (bbDevice == null)
                    {
                        bbDevice = new AirDevice(strDeviceId);
                    }

                    bbDevice.TransferFrom = AirTransferFrom.Nearby;
                    bbDevice.DeviceType = wifiType;
                    bbDevice.Name = AirHelper.GetDecryptString(json.GetString("deviceName"));
                    bbDevice.Model = json.GetString("deviceModel");
                    // PC devices get Key.OriKey as their version instead of the advertised value.
                    bbDevice.AppVersion = bbDevice.IsPC ? Key.OriKey : json.GetString("appVersion");
                    bbDevice.AccountId = json.GetString("accountId");
                    bbDevice.Mail = strEmail;
                    bbDevice.NickName = strNickName;
                    // The first resolved host address is used; an empty address list throws and
                    // ends in the catch below.
                    bbDevice.NetOption.IPAddress = service.HostEntry.AddressList[0].ToString();
                    bbDevice.NetOption.FilePort = json.GetString("filePort").ToInt32();
                    bbDevice.Status = AirDeviceStatus.Lan;

                    Log.Verbose("Zeroconf search found a device,device name: {name}, mail: {mail}, device ip: {ip}, device port: {port}, device id: {id}", bbDevice.Name, bbDevice.Mail, bbDevice.NetOption.IPAddress, bbDevice.NetOption.FilePort, strDeviceId);

                    // A device not yet in the list is reported only when its mDNS connect check
                    // passes. A device already in the list is reported removed when the check
                    // fails, and nothing is reported when it passes.
                    if (!NearbyDevices.Exists(a =>
                    {
                        if (a.DeviceID == strDeviceId)
                        {
                            return true;
                        }
                        return false;
                    }))
                    {
                        if (bbDevice.CheckNearbyConnectStatus("mDNS"))
                        {
                            Log.Information("Search found a device that can be connected. , device name: {name}, mail: {mail}, device ip: {ip}, device port: {port}, device id: {id}", bbDevice.Name, bbDevice.Mail, bbDevice.NetOption.IPAddress, bbDevice.NetOption.FilePort, strDeviceId);
                            OnCallBack(AirMsgType.NearbyDeviceFound, bbDevice);
                            nearbyDeviceCount++;

                            // The flag is set before the main-thread call, so later finds on
                            // either path do not schedule a second report.
                            if (!isNearbyDeviceCountScheduled)
                            {
                                isNearbyDeviceCountScheduled = true;
                                invoker.InvokeOnMainThread(ScheduleNearbyDeviceCount);
                            }
                        }
                    }
                    else
                    {
                        if (!bbDevice.CheckNearbyConnectStatus("mDNS"))
                        {
                            OnCallBack(AirMsgType.NearbyDeviceRemove, bbDevice);
                            nearbyDeviceCount--;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "mDNS");
            }
        }

        #endregion

        #region Bonjour

        /// <summary>
        /// Handles a Bonjour service that was found without a TXT record by resolving it to get
        /// that record. Services whose name already matches a Nearby device are not resolved again.
        /// </summary>
        void ServiceBrowser_ResolvedNoRecord(object sender, NSNetServiceEventArgs e)
        {
            try
            {
                var strDeviceId = e.Service.Name;
                if (!strDeviceId.IsEmpty() && !NearbyDevices.Exists(a => { if (a.TransferFrom == AirTransferFrom.Nearby && a.DeviceID == strDeviceId) { return true; } return false; }))
                {
                    // The handler is attached before Resolve with a 20-second timeout, so the
                    // result reaches OnServicePublishResolved.
                    e.Service.AddressResolved += new EventHandler(OnServicePublishResolved);
                    e.Service.Resolve(20);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ResolvedNoRecord");
            }
        }

        /// <summary>
        /// Reads a resolved Bonjour service's TXT record into an AirDevice using the Bonjour key
        /// names. Any key that is missing leaves its empty default, and the type stays Unknow.
        /// </summary>
        void OnServicePublishResolved(object sender, EventArgs e)
        {
            try
            {
                var dic = NSNetService.DictionaryFromTxtRecord((sender as NSNetService).GetTxtRecordData());
				var strDeviceId = string.Empty;
                var strAccountId = string.Empty;
                var strDeviceName = string.Empty;
                var strModel = string.Empty;
                var strVersion = string.Empty;
                var strEmail = string.Empty;
                var strIpAddress = string.Empty;
                var strPort = string.Empty;
                var strNickName = string.Empty;
                AirDeviceType wifitype = AirDeviceType.Unknow;
                if (dic.ContainsKey(new NSString(BonjourDeviceType)))
                {
                    wifitype = (AirDeviceType)dic.ValueForKey(new NSString(BonjourDeviceType)).ToString().ToInt32();
                }
                if (dic.ContainsKey(new NSString(BonjourDeviceID)))
                {
                    strDeviceId = dic.ValueForKey(new NSString(BonjourDeviceID)).ToString();
                }
                if (dic.ContainsKey(new NSString(BonjourAccountId)))
                {
                    strAccountId = dic.ValueForKey(new NSString(BonjourAccountId)).ToString();
                }
                if (dic.ContainsKey(new NSString(BonjourDeviceName)))
                {
                    strDeviceName = AirHelper.GetDecryptString(dic.ValueForKey(new NSString(BonjourDeviceName)).ToString());
                }
                if (dic.ContainsKey(new NSString(BonjourModel)))
                {
                    strModel = dic.ValueForKey(new NSString(BonjourModel)).ToString();
                }
                if (dic.ContainsKey(new NSString(BonjourVersion)))
                {
                    strVersion = dic.ValueForKey(new NSString(BonjourVersion)).ToString();
                }
                if (dic.ContainsKey(new NSString(BonjourDeviceIp)))
                {
                    strIpAddress = dic.ValueForKey(new NSString(BonjourDeviceIp)).ToString();
                }
                if (dic.ContainsKey(new NSString(BonjourPort)))
                {
                    strPort = dic.ValueForKey(new NSString(BonjourPort)).ToString();
                }
                if (dic.ContainsKey(new NSString(BonjourEmail)))
                {
                    strEmail = dic.ValueForKey(new NSString(BonjourEmail)).ToString();
                }
                if (dic.ContainsKey(new NSString(BonjourNickName)))
                {
                    strNickName = AirHelper.GetDecryptString(dic.ValueForKey(new NSString(BonjourNickName)).ToString());
                }
                if (strNickName.IsEmpty() && !strEmail.IsEmpty())
                {
                    strNickName = AirHelper.GetNickName(strEmail);
                }

                // The id and duplicate checks run again here because NearbyDevices may have
                // changed while the resolve was pending.
                if (!strDeviceId.IsEmpty() && !strDeviceId.Compare(DeviceID) && !NearbyDevices.Exists(a => { if (a.TransferFrom == AirTransferFrom.Nearby && a.DeviceID == strDeviceId) { return true; } return false; }))
                {
                    var tmpDevice = new AirDevice() { TransferFrom = AirTransferFrom.Nearby, DeviceID = strDeviceId, DeviceType = wifitype, Name = strDeviceName, Model = strModel };
                    tmpDevice.AppVersion = tmpDevice.IsPC ? Key.OriKey : strVersion;
                    tmpDevice.AccountId = strAccountId;
                    tmpDevice.Mail = strEmail;
                    tmpDevice.NickName = strNickName;
                    // The default port depends on IsPC, which uses the DeviceType set just above:
                    // 30001 for a PC, otherwise 8765. An advertised port of "30002" replaces that
                    // default, while an empty or non-numeric one leaves it.
                    tmpDevice.NetOption = new AirNetOption() { IPAddress = strIpAddress, FilePort = tmpDevice.IsPC ? 30001 : 8765 };
                    if (int.TryParse(strPort, out var nPort)) tmpDevice.NetOption.FilePort = nPort;
                    tmpDevice.Status = AirDeviceStatus.Lan;
                    // This path neither runs the connect check nor changes nearbyDeviceCount.
                    OnCallBack(AirMsgType.NearbyDeviceFound, tmpDevice);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ServicePublishResolved");
            }
        }

        /// <summary>
        /// Handles Bonjour service removal by matching the service name against Nearby devices and
        /// reporting the match; the count is not changed here.
        /// </summary>
        void ServiceBrowser_ServiceRemoved(object sender, NSNetServiceEventArgs e)
        {
            try
            {
                var strDeviceId = e.Service.Name;
                if (!strDeviceId.IsEmpty())
                {
                    var mDevice = NearbyDevices.Find(a => { if (a.TransferFrom == AirTransferFrom.Nearby && a.DeviceID == strDeviceId) { return true; } return false; });
                    if (mDevice != null)
                    {
                        OnCallBack(AirMsgType.NearbyDeviceRemove, mDevice);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "BonjourServiceRemoved");
            }
        }
        #endregion

        /* >>>>>> □ TD平台相关接口 <<<<<< */

        /// <summary>
        /// Runs on the main thread when the first nearby device is found: the found-device count
        /// is reported once, 120 seconds later, so it includes every device found in that time.
        /// </summary>
        void ScheduleNearbyDeviceCount()
        {
            // The timer fires once, and the count is read only when it fires, so finds and
            // removals in the 120 seconds are all counted.
            NSTimer.CreateScheduledTimer(120, (NSTimer timer) => CollectNearbyDeviceCount());
        }

        void CollectNearbyDeviceCount()
        {
           // Sends the current count as text; it is finds minus removals on the Zeroconf and
           // server paths.
           TDConnector.Shares.Collect(null, AirModelKey.NoActionEvent, AirModelKey.NearbyDeviceCount, nearbyDeviceCount.ToString());
        }

        #region 附近设备

        /// <summary>
        /// 从服务器获取附近的设备
        /// </summary>
        public void GetNearbyDevicesFromService()
        {
            // The request describes this machine; the server's reply lists devices, which
            // ParseNearbyDevices turns into callbacks.
            try
            {
                string strUserID = string.Empty;
                string strUserName = string.Empty;
                string strUserEmail = string.Empty;
                string strDeviceID;

                strDeviceID = DeviceID;
                // With no signed-in user, the id, name and email stay empty.
                if (user != null)
                {
                    strUserID = user?.AccountId ?? "";
                    strUserName = user?.NickName ?? "";
                    strUserEmail = user?.Account ?? "";
                }
                Newtonsoft.Json.Linq.JObject json = new Newtonsoft.Json.Linq.JObject();
                json.Add("device_ip", Common.GetIPAddress());
                json.Add("device_port", 80);
                json.Add("fs_port", AirFileServer.FILE_SERVER_PORT.ToInt32());
                json.Add("device_ipv6", string.Empty);
                json.Add("device_ipv6_port", string.Empty);
                json.Add("network_adapter", Common.GetMacAddress());
    
                // This machine always describes itself with the madroid device type.
                json.Add(BonjourDeviceType, (int)AirDeviceType.madroid);
                json.Add("device_name", Common.GetComputerName());
                json.Add("device_uuid", DeviceID);
                json.Add(BonjourAccountId, strUserID.ToInt32());
                json.Add("username", strUserName);
                json.Add(BonjourEmail, strUserEmail);
                json.Add(BonjourVersion, Key.OriKey);
                json.Add(BonjourDeviceID, strDeviceID);
             
                // The whole JSON is encrypted with the key from Get_New_Key and put into the
                // request URL; the reply is decrypted with the same key.
                var strParam1 = AirHelper.GetEncryptString(json.ToString(), AirCommon.Get_New_Key);
                var result = WebHelper.Share.GetString(string.Format(AirSetting.UrlGetFindDevice, strParam1));
                if (result.NoError)
                {
                    var strJson = AirHelper.GetDecryptString(result.ToString(), AirCommon.Get_New_Key);
                    ParseNearbyDevices(strJson);
                }
                else
                {
                    // On failure only the return code and message are logged; no callback is made.
                    Log.Information("Get nearby devices from service failed code: {code}, msg: {msg}", result.ReturnCode, result.Message);
                }
            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetNearbyDevicesFromService");
            }
        }

        /// <summary>
        /// Reads the "device_list" array from the server reply. Entries that are not objects are
        /// skipped, and each entry has its own try, so one bad entry does not stop the rest.
        /// </summary>
        private void ParseNearbyDevices(string strJson)
        {
            try
            {
                // 解析数据
                if (!string.IsNullOrEmpty(strJson))
                {

                    var json = JsonParser.ParseString(strJson);
                    if (json != null && json.TryGetValue("device_list", out var type) && type.JsonTypeCode == JsonTypeCode.Array)
                    {
                        foreach (IJsonType branddjsons in (JsonArray)type)
                        {
                            try
                            {
                                if (branddjsons.JsonTypeCode == JsonTypeCode.Object)
                                {
                                    var devicejson = (JsonObject)branddjsons;
                                    
                                    var device_type = (AirDeviceType)devicejson.GetInt(BonjourDeviceType);

                                    // When the Bonjour id key is empty, device_uuid is used as the
                                    // id.
                                    var strDeviceId = devicejson.GetString(BonjourDeviceID);
                                    if (strDeviceId.IsEmpty())
                                    {
                                        strDeviceId = devicejson.GetString("device_uuid");
                                    }

                                    var strEmail = devicejson.GetString(BonjourEmail);
                                    var strNickName = devicejson.GetString("username");
                                    if (strNickName.IsEmpty() && !strEmail.IsEmpty())
                                    {
                                        strNickName = AirHelper.GetNickName(strEmail);
                                    }
                                    
                                    // Ids already present from any source are skipped, so the
                                    // server cannot report a device found twice.
                                    if (!NearbyDevices.Exists(a => { if (a.DeviceID == strDeviceId) { return true; } return false; }))
                                    {
                                        var airDevice = new AirDevice()
                                        {
                                            TransferFrom = AirTransferFrom.Nearby,
                                            DeviceID = strDeviceId,
                                            DeviceType = device_type,
                                            Name = devicejson.GetString("device_name"),
                                            Model = devicejson.GetString("model")
                                        };
                                        airDevice.AppVersion = airDevice.IsPC ? Key.OriKey : devicejson.GetString(BonjourVersion);
                                        airDevice.AccountId = devicejson.GetString(BonjourAccountId);
                                        airDevice.Mail = strEmail;
                                        airDevice.NickName = strNickName;
                                        airDevice.NetOption = new AirNetOption() { IPAddress = devicejson.GetString("device_ip"), FilePort = devicejson.GetInt("fs_port") };
                                        airDevice.Status = AirDeviceStatus.Lan;

                                        // The connect check is labelled "Gateway" here. Only
                                        // devices that pass it are reported and counted, and the
                                        // first one schedules the count report as the Zeroconf
                                        // path does.
                                        if (airDevice.CheckNearbyConnectStatus("Gateway"))
                                        {
                                            Log.Information("Search found a device that can be connected. , device name: {name}, mail: {mail}, device ip: {ip}, device port: {port}, device id: {id}", airDevice.Name, airDevice.Mail, airDevice.NetOption.IPAddress, airDevice.NetOption.FilePort, strDeviceId);
                                            OnCallBack(AirMsgType.NearbyDeviceFound, airDevice);
                                            nearbyDeviceCount++;

                                            if (!isNearbyDeviceCountScheduled)
                                            {
                                                isNearbyDeviceCountScheduled = true;
                                                invoker.InvokeOnMainThread(ScheduleNearbyDeviceCount);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Warning(ex, "ParseNearbyDevice");
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Gateway");
            }
        }

        #endregion
    }
}
