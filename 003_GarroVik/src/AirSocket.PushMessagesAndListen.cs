/*
 * Handles messages that arrive over the push connection and keeps that connection and the
 * desktop's network presence up to date. Incoming JSON is routed by type: phone notifications,
 * call states, call action results, SMS results, web pushes and internal pushes. Notifications are
 * stamped with sender data from the message base and then stored, collected and raised through
 * OnCallBack. Web alerts must pass AnalyseAlertNotify's platform, beta, version, language and
 * channel filters. RestartPushListen blocks the calling thread while it retries with growing
 * random delays until the connection state reads Connected. Other members fetch remote settings in
 * two steps, report this PC to the server and announce it on the local network over Bonjour.
 */
using System;
using System.Net.Sockets;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SeldeVia;
using Serilog;
using quameVik.Android;

namespace GarroVik
{
    public partial class AirSocket : NSObject
	{
        /// <summary>
        /// Only acts on type "message". A null device is logged but does not stop processing; it
        /// only skips the device filter and the final hand-off.
        /// </summary>
        private void HandleNotifyMessage(JsonObject json, string type, 
            AirDevice dev, AirMsgBase msgBase, int pushChannel)
        {
            try
            {
                if(dev == null)
                {
                    Log.Information
						(
                        "dev is null, jsonstr:"
						);
                }
                
                if(type == "message")
                {
                    AirNotify notify = AirNotify.Convert
						(
                        this,
                        json,
                        ""
						);
                    
                    // Returning early here means an unparseable notification is never stored or
                    // counted.
                    if(notify == null) { return; }
                    
                    // The sender fields are copied before the filter check, so the stored
                    // notification always carries the base's Device, From and PType.
                    SetMsgBase(msgBase, notify);
                    
                    if(
						dev != null &&
                        AirConfig.Shares.IsFileNotifyFiltered
						(
                            dev.DeviceID, 
                            notify.Content
						))
					{
                        return;
                    }
                    
                    // Storage and collection happen before the empty-content check, so a
                    // notification with no title and blank content is still saved and counted but
                    // never raised to listeners.
                    AirNotifyDB
						.Instance
						.InsertNotify(notify);
                    AirNotifyCollector
						.GetInstance()
						.AddNotify(
							notify,
							pushChannel
						);
                    
                    // Content is trimmed first, so whitespace-only content counts as empty.
                    if(
                        string.IsNullOrEmpty(notify.Title) &&
                        string.IsNullOrEmpty(
                            notify.Content.Trim()
                            )
						) 
                    {
                        return; // 过滤空通知
                    }
                    
                    // 增加接收通知后的处理
                    if(notify != null && dev != null)
                    {
                        // These flags are set only on notifications that reach a device. Each
                        // accepted notification is appended to that device's list, so a repeated
                        // message appears there twice.
                        notify.NotifyType = AirNotifyType.Phone;
                        notify.IsUnread = true;
                        dev.Notifys.Add(notify);
                        OnCallBack(
							AirMsgType.SocketNotify,
							notify,
							dev
						);
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Warning
					(
						ex, 
						"WebSocket, OnReceiveMessage"
					);
            }
        }
        
        /// <summary>
        /// Copies Device, From and PType from the message base onto any IAirMsg. With a null base
        /// only a warning is logged and the message keeps whatever Convert set.
        /// </summary>
        private void SetMsgBase(AirMsgBase msgBase, IAirMsg msg)
        {
            if (msgBase != null)
            {
				msg.Device = msgBase.Device;
				msg.From = msgBase.From;
				msg.PType = msgBase.PType;
            }
            else
            {
                Log.Warning(
                    "SetMsgBase null !!!"
                    );
            }
        }
        
        /// <summary>
        /// Only acts on type "call_state". The state is stored in the device's CallStates under its
        /// PID, replacing any earlier state with the same PID. HandleCallActionResult later looks
        /// states up by that PID key.
        /// </summary>
        private void HandleCallState(JsonObject json, string type, 
            AirDevice dev, AirMsgBase msgBase)
        {
            try
            {
                if(type == "call_state")
                {
                    AirCallState callState = AirCallState.Convert
						(
                        json
						);
                    SetMsgBase(msgBase, callState);
                    if(callState.Device != null)
                    {
                        // The identifier is taken from the device copied in by SetMsgBase, not
                        // from the JSON.
                        callState.Identifier = callState.Device.DeviceID;
                    }
                    if(callState != null)
                    {
                        dev.CallStates[callState.PID] = callState;
                        OnCallBack(
							AirMsgType.CallState,
							callState,
							dev
						);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(
						ex,
						"WebSocket, OnReceiveMessage"
					);
            }
        }
        
        /// <summary>
        /// Dispatches SMS events by type. Both "sms_to_device_result" and "sms_send_fail" go to
        /// RecvSMSSendResult, which is left to tell them apart from the JSON. Any other type is
        /// ignored.
        /// </summary>
        private void HandleSmsResult(JsonObject json, string type, AirDevice dev, AirMsgBase msgBase)
        {
            try
            {
                if (type == "sms_send_success")
                {
                    ReceivedSMS(dev, json);
                }
				else if (type == "sms_to_device_result")
                {
                    RecvSMSSendResult(dev, json);
                }
                else if(type == "sms_send_fail")
                {
                    RecvSMSSendResult(dev, json);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(
                    ex, 
                    "WebSocket, OnReceiveMessage"
                    );
            }
        }

        /// <summary>
        /// Needs a device and all three keys pid, body and action. Actions are matched by prefix,
        /// ignoring case: "call_incoming…" is ignored, "call_end…" and "call_mute…" update the
        /// stored call state, and anything else does nothing.
        /// </summary>
        private void HandleCallActionResult(JsonObject json, 
            AirDevice dev, AirMsgBase msgBase)
        {
            try 
            {
				if(
                        dev != null &&
                        json.ContainsKey("pid") &&
                        json.ContainsKey("body") &&
                        json.ContainsKey("action")
						)
				{
					string action = (json["action"] as JsonString).Value;
					string pid = "";
					AirCallState callState = null;
					JsonObject body = null;
                        
					if(!action.StartsWith("call_incoming", StringComparison.OrdinalIgnoreCase))
					{
						if (action.StartsWith("call_end", StringComparison.OrdinalIgnoreCase))
						{
							// The numeric pid is turned into a whole-number string so it matches
							// the string keys written by HandleCallState, e.g. a JSON value of 42
							// gives the key "42".
							pid = Convert.ToInt64((json["pid"] as JsonNumber).Value).ToString();
							
							if(dev.CallStates.ContainsKey(pid))
							{
                                callState = dev.CallStates[pid];
                                callState.CallStateType = AirCallStateType.EndcallResult;
							}
							
							body = json.GetObject("body");
							
							if(body != null && body.ContainsKey("result"))
							{
								// Decline success is true only when the body's result compares
								// equal to "ok".
								callState.IsDeclineSuccess = 
									LocalizationExtensions.Compare(
									body["result"].ToString(),
									"ok"
									);
							}
							
							OnCallBack(
								AirMsgType.CallState,
								callState,
								dev
							);
						}
						else if(action.StartsWith("call_mute", StringComparison.OrdinalIgnoreCase))
						{
							// The same pid-to-key conversion as the call_end branch, so both find
							// the state HandleCallState stored.
							pid = Convert.ToInt64(
								(json["pid"] as JsonNumber).Value).
                                ToString();
							
							if(dev.CallStates.ContainsKey(pid))
							{
								callState = dev.CallStates[pid];
                                callState.CallStateType = AirCallStateType.MuteResult;
							}
							
							body = json.GetObject("body");
							
							if(body != null && body.ContainsKey("result"))
							{
								// Mute success follows the same "ok" comparison as decline
								// success.
								callState.IsMuteSuccess = 
                                    LocalizationExtensions.Compare(
								        body["result"].ToString(),
								        "ok"
								        );
							}
							
							OnCallBack(
								AirMsgType.CallState,
								callState,
								dev
							);                            
						}
					}
				}                
            }
            catch(Exception ex)
            {
                Log.Warning(
                    ex,
                    "WebSocket, OnReceiveMessage"
                    );
            }
        }
        
        /// <summary>
        /// The message base's PType picks the branch. "alert" carries one notification under
        /// "body", and "pullmsg" carries a list under "items". Any other PType is ignored. Accepted
        /// notifications are raised without a device.
        /// </summary>
        private void HandleWebPush(JsonObject json, AirMsgBase msgBase)  // analyse, 处理web push
        {
            string pushType = msgBase.PType;
			//"alert"   web推送的报警消息
			//"pullmsg" web推送拉取到的消息
            
            if(pushType == "alert")
            {
                if (json == null || !json.ContainsKey("body"))
				{
                    return;
                }
                
                JsonObject body = json.GetObject("body");
                AirNotify alertNotify = 
					AnalyseAlertNotify
					(
                    body, 
                    pushType
					);
                
                if (alertNotify != null)
                {
					if(
							AirConfig.Shares.Ann_Collect
							// 首先判断是否要先收集统计
						)
					{
						// The "show" statistic for a single alert is sent only when the global
						// Ann_Collect setting is on.
						AirDataCollector.Instance.SendPushClickStat(
								alertNotify.MsgID, 
								User.AccountId, 
								DeviceID, 
								"show"
						);
					}
                    
                    // The notification's storage flag is copied back onto the message base so the
                    // caller can see whether to save it.
                    msgBase.NeedInsertToDb = alertNotify.NeedInsertToDb;
                    OnCallBack(
						AirMsgType.SocketNotify,
						alertNotify
						);
                }
            }
            else if(pushType == "pullmsg")
            {
                if(json == null || !json.ContainsKey("items"))
				{
                    return;
                }
                
                JsonArray items = json.GetArray("items");
                
                if(items == null || items.Count == 0) { return; }
                
                // Each item is filtered on its own, so some items in a pull may be raised while
                // others are dropped.
                foreach(IJsonType item in items)
                {
                    JsonObject jItem = item as JsonObject;
                    
                    AirNotify itemNotify = AnalyseAlertNotify
						(
                        jItem,
                        pushType
                        );
                    
                    if(itemNotify != null)
                    {
                        // For pulled items the per-item IsCollect flag decides the statistic, not
                        // the global setting used for single alerts.
                        if(itemNotify.IsCollect)
                        {
                            AirDataCollector.Instance.SendPushClickStat(
								itemNotify.MsgID, 
								User.AccountId, 
								DeviceID, 
								"show"
								);
                        }

                        // This is overwritten for each accepted item, so after the loop the base
                        // holds the flag of the last accepted item.
                        msgBase.NeedInsertToDb = itemNotify.NeedInsertToDb;
                        OnCallBack(AirMsgType.SocketNotify, itemNotify);
                    }
                }
            }
		}
        
        /// <summary>
        /// Converts an alert and returns null when any targeting rule excludes this app. The checks
        /// run in order: device type, beta-only, version window, language, then channel. An empty
        /// value, "all" or (for language and channel) "*" means no restriction.
        /// </summary>
        public AirNotify AnalyseAlertNotify(
            JsonObject content, 
            string alertType
            )
        {
			AirNotify notify = null;
			
            try 
            {
                notify = 
					AirNotify.Convert
					(
                    this, 
                    content, 
                    alertType
					);
                
				// Every notification built here is marked as an alert for this app's SKU, whatever
				// the JSON says.
				notify.NotifyType = AirNotifyType.Alert;
				notify.ApkID = AirHelper.GarroVikSku;

                // Device type passes when it is empty, "all", or contains "Mac" in any case, e.g.
                // "iOS,Mac".
                if (
					!notify.AlertDeviceType.IsEmpty() &&
					!LocalizationExtensions.Compare(notify.AlertDeviceType, "all") &&
					!notify.AlertDeviceType.ContainsEx(
                        "Mac",
                        StringComparison.OrdinalIgnoreCase
						))
				{
					return null;
				}
                
                if(notify.AlertOnlyBete && 
                SeldeVia.Common.IsBeta == false)
                {
                    return null;
                }
                
                bool afterStart = true;
                bool beforeEnd = true;
                int versionNumber = SeldeVia.Common.GetVersionNumber();
                
                // A bound of 0 means that side of the window is open. With start 300 and end 0,
                // version 250 is rejected and 310 passes. With start 0 and end 400, version 410 is
                // rejected.
                if(notify.AlertAppVerStart != 0 && 
                    versionNumber < notify.AlertAppVerStart)
                {
                    afterStart = false;
                }

                if(notify.AlertAppVerEnd != 0 && 
                    versionNumber > notify.AlertAppVerEnd)
                {
                    beforeEnd = false;
                }
                
                if(!(afterStart && beforeEnd))
                {
                    Log.Information(
                        "1AlertAppVer invalid {AlertAppVerStart}:{AlertAppVerEnd}",
                            notify.AlertAppVerStart,
                            notify.AlertAppVerEnd
						);
                    
                    return null;
                }
                
                // AlertLanguage
                if(
					!notify.AlertLanguage.IsEmpty() &&
					!LocalizationExtensions.Compare(notify.AlertLanguage, "all") &&
					!LocalizationExtensions.Compare(notify.AlertLanguage, "*") &&
					!notify.AlertLanguage.ContainsEx(
						"," + AirConfig.Shares.CLanguageName + ",",
						StringComparison.CurrentCultureIgnoreCase)
						)
                {
                    return null;
                }
                
                // The channel check uses the same comma-wrapped matching as the language check,
                // against this build's channel ID.
                if (
					!notify.AlertChannel.IsEmpty() &&
					!LocalizationExtensions.Compare(notify.AlertChannel, "all") &&
					!LocalizationExtensions.Compare(notify.AlertChannel, "*") &&
					!notify.AlertChannel.ContainsEx(
						"," + SeldeVia.Common.GetChannelID() + ",",
						StringComparison.CurrentCultureIgnoreCase)
				)
                {
                    return null;
                }
            }
            catch(Exception ex)
            {
                Log.Warning(
                    ex,
                    "WebSocket.AnalyseAlertNotify"
                    );
            }
            return notify;
        }
        
        /// <summary>
        /// Acts only when "reset_pushwebsocket" is present and true. The URLs are reset first, then
        /// the call blocks in RestartPushListen until the connection comes back or retrying stops.
        /// </summary>
        private void HandleInnerPush(JsonObject json) // 处理内部推送
        {
            if(json.ContainsKey(
				"reset_pushwebsocket"
					) == true && 
                json.GetBool(
				"reset_pushwebsocket"
					) == true)
            {
                AirSetting.ResetPushAndPostUrl();
                RestartPushListen(
					false,
					"reset_pushwebsocket"
					);
            }
        }
        
        /// <summary>
        /// Does nothing unless needStat is set. Otherwise it records one receive statistic marked
        /// as a decrypt success or a decrypt failure, together with the push channel.
        /// </summary>
        private void AddDecryptPushStat(bool needStat, bool decryptSuccess, 
            JsonObject json, JsonObject body, int pushChannel)
        {
            if (needStat)
            {
                if (decryptSuccess)
                {
                    AirDataCollector.Instance.AddReceiveMsgPushStat(
                        json, 
                        body,
                        AirPushState.DecryptSuccess, 
                        "",
                        pushChannel
                        );
                }
                else
                {
                    AirDataCollector.Instance.AddReceiveMsgPushStat(
                        json, 
                        body,
                        AirPushState.DecryptFail, 
                        "",
                        pushChannel
                        );
                }
            }
        }
        
        /// <summary>
        /// Fetches settings in two steps and returns true only when the second step delivered
        /// non-empty decrypted JSON that was parsed into AirConfig. With no user it does nothing
        /// and returns false.
        /// </summary>
        private bool UpdateRemoteConfig(object state)
        {
            bool updated = false;
            
            if(user != null)
            {
                try
                {
                    // This default config id is used whenever the version lookup fails or yields
                    // nothing.
                    string configId = "_8426d0ff";
                    
                    ExecuteResult result = WebHelper.Share.GetCommonConfig(
						"mac-guide-version",
						""
						); //从独立文件获取更新版本号
                    // Both downloads are decrypted with the same key before parsing. If this first
                    // step fails, the second step still runs with the default id.
                    if(result != null && result.NoError)
                    {
                        string json = AirHelper.GetDecryptString(
							result.Value.ToString(),
							AirCommon.Get_New_Key
							);
                        
                        if(json.IsNotEmpty())
                        {
                            JsonObject root = JsonParser.ParseString(json);
                            
                            if(
								root != null &&
								root.ContainsKey("body")
								)
                            {
                                JsonObject body = 
									root.GetObject("body");
                                
                                if(body != null)
                                {
                                    // The body maps software versions to config ids. An entry for
                                    // the exact running version wins, otherwise the "normal" entry
                                    // is used.
                                    if(body.ContainsKey(
											SeldeVia.
											Common.
											GetSoftVersion()
											))
                                    {
                                        configId = body.GetString(
											SeldeVia.
											Common.
											GetSoftVersion(),
											false
											);
                                    }
                                    else
                                    {
                                        configId = body.GetString(
											"normal", 
											false
											);
                                    }
                                }
                            }
                        }
                    }
                    
                    if(configId.IsEmpty())
                    {
						configId = "_8426d0ff";
                    }
                    
                    // The id is prefixed to the config name, e.g. id "abc" requests
                    // "abcmac-guide-settings".
                    result = 
						WebHelper.Share.GetCommonConfig(
						string.Format(
						"{0}mac-guide-settings",
						configId
						), "" //从独立文件获取全局配置
						);
                    
                    if(result != null && result.NoError)
                    {
                        string json = AirHelper.GetDecryptString(
							result.Value.ToString(),
							AirCommon.Get_New_Key
							);
                        
                        if(json.IsNotEmpty())
                        {
                            AirConfig.Shares.Parse(json);   // 更新设置项
							
							// The image cache is cleared only when the newly parsed settings say
							// the server has icon updates, so stale icons are not reused.
							if(AirConfig.Shares.ServerHasIconUpdate)
							{
								//清空图片缓存
								Folder.ClearFolder(
								Folder.
								AppImageCacheFolder
								);
							}
                            
                            updated = true;
                        }
                    }
                    else
                    {
                        Log.Information(
                            "{ReturnCode}:{Message}",
							result?.ReturnCode,
							result?.Message
							);
                    }
                }
                catch(Exception ex)
                {
                    Log.Warning(
                        ex,
                        "GetRemoteUrl"
                        );
                }
            }
            
            return updated;
        }
        
        /// <summary>
        /// Re-entry is refused while a reconnect is already running, so only one caller drives the
        /// loop. Each pass closes the socket and waits a growing random delay. It then resets the
        /// server URLs, starts the push server again and waits up to the connecting timeout. The
        /// loop ends when the state becomes Connected or no logged-in account remains.
        /// </summary>
        public void RestartPushListen(
					bool useUrlPushBack = false,
					string fromModule = ""
					)
        {
            if (PushConnectState == AirPushConnectState.ReConnecting)
            {
                Log.Information(
                    "ReConnecting canceled by {PushConnectState}, module:{FromModule}",
                    PushConnectState,
                    fromModule
                );
                return;
            }
            
            // This state is set before the loop so that concurrent callers hit the guard above.
            PushConnectState = AirPushConnectState.ReConnecting;
            
            Log.Information(
                "ReConnecting by module:{FromModule}, state:{PushConnectState}",
					fromModule,
					PushConnectState
				);

            try
            {
                while(PushConnectState != AirPushConnectState.Connected)
                {
                    if(user == null || user.AccountId.IsEmpty())
                    {
                        break;
                    }

                    OnCallBack(AirMsgType.PushReconnecting);
                    StopPushListen();
                    // reconnectCount is a field and is not reset here, so the delay keeps growing
                    // across passes, and it drives the one-off failure notice below.
                    reconnectCount++;
                    isReconnecting = true;

                    Log.Information(
						"Try reconect {RetryCount} by \"{FromModule}\" state:{PushConnectState}",
						reconnectCount,
						fromModule,
						PushConnectState
						);

                    // The delay grows linearly with the retry count plus a random part; see
                    // GetReconnectDelay.
                    SeldeVia.Utility.WaitSeconds
						(
						GetReconnectDelay(reconnectCount)
						);
                    
                    AirSetting.ResetPushAndPostUrl();

                    // 重新取host，并且使用新的服务器信息获取新的服务器
                    StartPushServer(true, useUrlPushBack);
                    // PushConfig.ConnectingTimeout is in seconds and is scaled to milliseconds
                    // here, e.g. 10 gives a wait of 10000.
                    AirWatch.StartWait(
						                             PushConfig.ConnectingTimeout * 1000,
						                             "ConnectingTimeout"
					                             );

					// 自定义失败通知
					if(
							reconnectCount == PushConfig.BatchRetryCount &&
							!AirConfig.Shares.NotShowPushFailure
					)
                    {
                        AirNotify notify = 
							new AirNotify
							{
								ApkID = AirHelper.GarroVikSku,
								Content = ResourcesHelper.GetString(
								"MacGuide/Src/MG0000_0492"),
								Identifier = AirHelper.CustomPushIdentifier,
								Date = DateTime.Now,
								Title = ResourcesHelper.GetString(
						"MacGuide/Src/MG0000_0493" 
							),
								AppInfo = 
									new AppInfo(){
										Name = SeldeVia.Common.GetApplicationName()
									},
								NotifyType = AirNotifyType.Custom,
								IgnoreAutoClose = true,
								NotShowAgain = true
							};

						OnCallBack(
							AirMsgType.SocketNotify, notify
							);

						TDConnector.Shares.Collect(null, AirModelKey.Login,
							AirModelKey.AirSocketReConnecting, "", FunctionSucceed.None
							);
					}
                }
            }
            catch(Exception ex)
            {
                Log.Warning(
                    ex,
                    "WebSocket, RestartPushListen"
				);
            }
            
            // Listeners get a failure callback whenever the loop ends without a connection,
            // including when it stopped because no account remains or because an exception was
            // thrown.
            if(PushConnectState != AirPushConnectState.Connected)
            {
                Log.Information(
                "Retry apply notice by {FromModule}",
						fromModule
				);
                
                OnCallBack(AirMsgType.WebSocketListenFail);
            }
        }
        
        /// <summary>
        /// The getter reads the backing field, while the setter goes through the PushConnectState
        /// property. Any state other than Connected, such as ReConnecting, reads as false.
        /// </summary>
        public bool IsPushConnected
        {
            get
            {
                return pushConnectState == 
					AirPushConnectState.Connected;
            }
            set
            {
                if(value)
                {
                    PushConnectState = AirPushConnectState.Connected;
                }
                else
                {
                    PushConnectState = AirPushConnectState.NotConnected;
                }
            }
        }
        
        /// <summary>
        /// Closes the socket first and then stops the ping manager. Exceptions are logged and not
        /// rethrown, so the reconnect loop that calls this keeps going.
        /// </summary>
        public void StopPushListen()
        {
            try
            {
                ClosePushSocket();
                if(PushPingMgr != null)
                {
                    PushPingMgr.Stop();
                }
            }
            catch(Exception ex)
            {
                Log.Warning(
					ex, 
					"WebSocket Close exception"
					);
            }
        }
        
        /// <summary>
        /// Does the same as StopPushListen: it closes the socket and stops pinging. The
        /// network-disconnect flag does not change what happens.
        /// </summary>
        public void StopRemoteListen(bool isNetworkDisconnect)
        {
            try
            {
                ClosePushSocket();
                if(PushPingMgr != null)
                {
                    PushPingMgr.Stop();
                }
            }
            catch(Exception ex)
            {
                Log.Warning(
					ex, 
					"WebSocket Close exception"
					);
            }
        }
        
        private void ClosePushSocket()
        {
            if(xSocket != null)
            {
                SafeCloseWebSocket(xSocket);
            }
        }
        
        /// <summary>
        /// Sums two independent draws from 0 to maxRandSecs−1, so the result ranges from 0 to
        /// 2·(maxRandSecs−1). With 5 the range is 0 to 8. Random.Next(0) returns 0.
        /// </summary>
        private int GetRandomDelay(int maxRandSecs)
        {
            Random rand = new Random();
            return rand.Next(maxRandSecs) + 
                rand.Next(maxRandSecs);
        }
        /// <summary>
        /// With CnnInterval 5 and retry 3, the delay is 0–8 random plus 15, giving 15 to 23.
        /// </summary>
        private int GetReconnectDelay(int addValue)
        {
            int cInterval = PushConfig.CnnInterval;
            return GetRandomDelay(cInterval) + 
				addValue * cInterval;
        }
        
        // 获取此设备的通知权限
        public bool SendDevInfoRequest(
						AirDevice dev
						)
        {
            // An expiry of 0 is passed on to the two-argument overload.
            return SendDevInfoRequest(dev, 0);
        }
        
        /// <summary>
        /// Without a logged-in user it returns true without sending anything. Otherwise it asks the
        /// device for its notification info, using the current Unix seconds as the pid and
        /// including this app's public key.
        /// </summary>
        public bool SendDevInfoRequest(
            AirDevice dev, 
            int intExpire)
        {
            if(user == null)
            {
                return true;
            }
            
            string action = "notify";
            
            JObject jSonPara = 
                new JObject();
				jSonPara.Add("pid", DateTimeHelper.CurrentUnixSeconds);
				jSonPara.Add("action", action);
				jSonPara.Add("id_udid", user?.AccountId??"");
				jSonPara.Add("pub_key", AirEncryption.Shares.PublicKey);
                        
            return SendDeviceRequest(
                dev, 
                jSonPara, 
                "notification_info?",
                intExpire, 
                false
                );
        }

        /// <summary>
        /// Sends two GET requests: one through the push-to-device URL asking devices to refresh
        /// this PC's state, and one updating the PC record with its MAC address, IP and file-server
        /// port. Without a user it does nothing. An exception in the first request skips the
        /// second.
        /// </summary>
        public void PushPCInfo()
		{
			if(user == null) { return; }
			
			try
			{
				JObject data = new JObject();
				data.Add("name", SeldeVia.Common.GetComputerName());
				data.Add("ip", SeldeVia.Common.GetIPAddress());
				data.Add("port", AirFileServer.FILE_SERVER_PORT);
				data.Add("id_udid", user?.AccountId??"");
				
				JObject para = new JObject();
				para.Add("pid", AirCommon.CreatePid());
				para.Add("action", "get_notify_pc");
				para.Add("body", data);
				
				//通知资源服务器修改推送PC连通状态
				string url = string.Format(AirSetting.UrlPushToDevice, 
					AirSetting.UrlPostNoPrivate(user?.AccountId??""),
				    	AirConfig.Shares.AppType, 
				    	user?.AccountId??"",
				    	"mail",
				    	WebHelper.Share.UrlEncode(para.ToString()),
				    	"ok",
				    	GetAccountSign(user?.AccountId??""));
				url = WebHelper.Share.AppendBasicInfoToUrl(
				    url, true, true);
				WebHelper.Share.GetString(url, token);
				
				// 简单粗暴地通知服务器修改此PC状态
				string url2 = string.Format(AirSetting.UrlUpdatePC,
				    	KGarroVikID,
				    	SeldeVia.Common.GetMacAddress(),
				    	SeldeVia.Common.GetIPAddress(),
				    	AirFileServer.FILE_SERVER_PORT);
				url2 = WebHelper.Share.AppendBasicInfoToUrl(
				    url2, true, true);
				WebHelper.Share.GetString(url2, token);
			}
			catch(Exception ex)
			{
				Log.Warning(
					ex, 
					"WebSocket, PushPCInfo"
					);
			}
        }
        
		/// <summary>
		/// NSNetService work must run on the main thread, so calls from other threads are re-queued
		/// there and then return. The service name is the device ID, and the TXT record carries the
		/// device's details for peers to read.
		/// </summary>
		public void CreateBonjourPublish()
		{
			if(!NSThread.IsMain)
			{
				invoker.BeginInvokeOnMainThread(
				    CreateBonjourPublish);
				
				return;
			}
			
			string uid = string.Empty;
			string deviceId = DeviceID;
			string account = string.Empty;
			string nickname = string.Empty;
			string computerName = SeldeVia.Common.GetComputerName();
			int port = 30001;
			
			// If FILE_SERVER_PORT does not parse, TryParse sets port to 0.
			Int32.TryParse(AirFileServer.FILE_SERVER_PORT, out port);
			
			// Account id, account and nickname stay empty when Invalid() reports true for this
			// socket.
			if (!this.Invalid())
			{
				uid = user?.AccountId??"";
				account = user?.Account??"";
				nickname = user?.NickName??"";
			}

			// An empty domain string means the default domain.
			PublishedNetService = new NSNetService(
					"", "_garrovikdesktop._tcp.", deviceId, port);
			PublishedNetService.Delegate = 
				new TBNetServiceDelegate(this);
			
			// Values and keys are matched by position, so both arrays must keep the same order and
			// length. Device name and nickname are encrypted before they are published.
			NSDictionary dict = NSDictionary.FromObjectsAndKeys(
				new object[] { deviceId,
					   AirHelper.GetEncryptString(
						computerName, (byte[])null), //devicename
					   "desktopmac", //devicetype
					   SeldeVia.Common.GetVersionNumber().ToString(), //versionnumber
					   3.ToString(), //osplatform
					   SeldeVia.Common.GetIPAddress(),//wlanip
					   AirFileServer.FILE_SERVER_PORT,//filestransferport
					   uid,//accountid
					   AirHelper.GetEncryptString(nickname, (byte[])null),//nickname
					   account,//account
					   DateTimeHelper.CurrentUnixMilliseconds.ToString()//updatetime
				},
				new object[] { "deviceid", 
					"devicename", 
					"devicetype",
					"versionnumber", 
					"osplatform",
					"wlanip",
					"filestransferport", 
					"accountid",
					"nickname",
					"account",
					"updatetime"
				});
				
			PublishedNetService.SetTxtRecordData(
				NSNetService.DataFromTxtRecord(dict)
				);
				
			// The service is scheduled on the current run loop in common modes before Publish, so
			// its delegate callbacks are delivered on the main thread.
			PublishedNetService.Schedule(NSRunLoop.Current, 
			    NSRunLoopMode.Common.ToString()
				);
			#pragma warning disable CS0618
			PublishedNetService.Publish();
			#pragma warning restore CS0618
		}
	}
}
