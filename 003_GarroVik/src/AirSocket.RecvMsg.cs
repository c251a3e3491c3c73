using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Timers;
using Foundation;
using Mono.Zeroconf;
using Newtonsoft.Json;
using Serilog;
using Ude;

namespace GarroVik
{
	public partial class AirSocket : NSObject
	{
        /// <summary>
        /// Handles one incoming push. Order of steps: resolve the sending device, report status and
        /// answer the sender, then drop duplicates, reject other accounts, and only then dispatch
        /// on the message type or the "ack" value. Any exception is logged and swallowed, so a bad
        /// message never reaches the caller.
        /// </summary>
        public void RecvMsg(JsonObject dict, string fromModule)
		{
			try
			{
				AirDevice device = null;
				JsonObject head = null;
				int length = 0;
				string module = string.Empty;
				JsonObject data = null;

                JsonObject root = null;
                // "appPayload" may come as a JSON string or as an object. For any other type root
                // stays null and the ContainsKey call below throws, which the outer catch logs.
                switch (dict["appPayload"].JsonTypeCode)
				{
					case JsonTypeCode.String:
                        root = JsonParser.ParseJson(dict.GetString("appPayload")) as JsonObject;
						break;
                    case JsonTypeCode.Object:
                        root = dict.GetObject("appPayload");
                        break;
				}
                #region GetDevice

                device = null;
                if (root.ContainsKey("devID"))
				{
					string devID = root.GetString("devID");
					if (devID.IsNotEmpty() && UserManager != null)
					{
						// Devices known to the user manager are looked up first. The SOS list is
						// only a fallback, so a device ID in both lists resolves to the
						// user-manager entry.
						device = UserManager?.GetDevice(devID);
                        if (device == null)
                        {
                            device = SOSDevices?.Find(x => x.DeviceID.Compare(devID));
                        }
					}
				}
				
				string appVersion = "";
				if (root.ContainsKey("appVersion"))
				{
					appVersion = root.GetString("appVersion");
					// The stored app version is refreshed only when the device is known and the
					// reported version is non-empty and differs, so a repeated push causes no
					// refresh.
					if (device != null && appVersion.IsNotEmpty() && !device.AppVersion.Compare(appVersion))
					{
						device.RefreshAppVersion(appVersion);
					}
				}

                #endregion

				// The length of the re-serialized payload, not of the raw input, is what gets
				// passed to the response and the receive statistics.
				length = root.ToSaveString().Length;

                bool bIsCurTime;
                bool bIsOfflinePush;
                int offlineType;
                HandleDeviceStatus(root, device, out bIsOfflinePush, out bIsCurTime, out offlineType);

                // The response goes out before the duplicate check, so a resent message is
                // answered again even though it is not processed twice.
                ReturnResponse(bIsCurTime, bIsOfflinePush, dict, root, length);

                //是否存在head节点
                if (root.ContainsKey("head"))
				{
                    head = root.GetObject("head");
				}

				//head节点存在
				if (head != null)
				{
                    module = head.GetString("module");

					// The payload is read from "data" and, if that is missing, from a nested
					// "head". When neither exists, data stays null and the branches below must
					// allow for that.
					if (head.ContainsKey("data"))
					{
                        data = head.GetObject("data");
					}
					else if (head.ContainsKey("head"))
					{
                        data = head.GetObject("head");
					}
                }

                AirDataCollector.Instance.AddReceiveMsgPushStat(dict, root, AirPushState.RecvSuceess, "", length);

                string msgid = "";
                string controlMode = "";
				// Fallback order for controlMode, which becomes part of the duplicate key: root
				// "controlMode", then data "controlMode", then the STR_220 number in data, then
				// "createTime" from the outer dictionary. If none is present it stays empty, and
				// all such messages for one device and module share a single key.
				if (root.ContainsKey("controlMode"))
				{
					controlMode = root["controlMode"].ToString();
				}
				else if (data != null)
                {
                    if (data.ContainsKey("controlMode"))
                    {
                        controlMode = data.GetString("controlMode");
                    }
                    else if (data.ContainsKey("STR_220"))
                    {
                        controlMode = ((JsonNumber)data["STR_220"]).Value.ToString("STR_363640");
                    }
                    else if (dict.ContainsKey("createTime"))
                    {
                        controlMode = ((JsonNumber)dict["createTime"]).Value.ToString("STR_363640");
                    }
				}
				else
				{
                    if (dict.ContainsKey("createTime"))
                    {
                        controlMode = ((JsonNumber)dict["createTime"]).Value.ToString("STR_363640");
                    }
                }

				// The duplicate key is the device ID plus module plus controlMode. Without a known
				// device the key drops the ID, so identical messages from different unknown
				// senders collapse into one.
				if (device != null)
				{
					msgid = device.DeviceID + module + controlMode;
				}
				else
				{
					msgid = module + controlMode;
                }

				if (RecvMsgIds.Contains(msgid))
				{
					return;
				}

				// Keeps a bounded history. Once it grows past 500 entries the oldest 200 are
				// dropped, leaving 301, so a very old message can be accepted again.
				RecvMsgIds.Add(msgid);

                if (RecvMsgIds.Count > 500)
				{
					RecvMsgIds.RemoveRange(0, 200);
				}


                var msg = new AirMsgBase(device);
				if (root.ContainsKey("from"))
				{
					msg.From = root.GetString("from");
				}

				if (root.ContainsKey("type"))
				{
                	msg.PType = root.GetString("type").ToLower();
				}

				string accountID = "";
				if (root.ContainsKey("account"))
				{
					accountID = root.GetString("account");
				}

                // 如果是json消息 并且不是当前账户发送的
                if (msg.From.Compare("jsonCmd") && !accountID.IsEmpty() && UserManager != null && !accountID.Compare(UserManager.AccountId))
                {
                    var id = head.GetString("id");
                    int errorCode = -1210001;
                    AirDataCollector.Instance.AddTask(AirDataCollector.Instance.SendErrorStat, new string[]
                    {
                        "STR_39972",
                        "STR_40548",
                        UserManager.AccountId,
                        mDeviceID,
                        mDeviceName,
                        UserManager.Account,
                        errorCode.ToString(),
                        id,
                        accountID
                    });

                    return;
				}

				// 如果是账户没有变化 那么处理消息
				try
				{
                    // A message without "head" or "from" is only looked at for battery info
                    // ("eeraser") and is otherwise ignored.
                    if (!root.ContainsKey("head") || !root.ContainsKey("from"))
					{
						switch (msg.PType)
						{
							case "eeraser":
								ParseBatteryInfo(head);
								break;
						}
                        return;
					}

                    // A head with both "module" and "ack" goes to the module dispatch at the end.
                    // Every other case is handled in this block and returns.
                    if (head == null || !head.ContainsKey("module") || !head.ContainsKey("ack"))
					{
						if (head == null)
						{
							//如果收到的是response消息 
							if (root.ContainsKey("type") && root.GetString("type").Compare("response"))
							{
								HandleResponse(root.GetString("head", true));
							}
						}
						else if (!head.ContainsKey("ack"))
						{
							// With no "ack" the message is routed by its type. Unknown types get
							// the root "data" copied into head before the generic response, so the
							// handler sees both.
							switch (msg.PType)
							{
								case "STR_457854":
								case "response":
									HandleResponse(root.GetString("head", true));
									break;
								case "STR_457904":
									ParsePayload(root);
									break;
								case "notice":
									ParseNotice(head, device, msg);
									break;
								case "ldesc":
								case "desc_insert":
									ParseDescInsert(head, msg);
									break;
								case "STR_447560":
									ParseHeadMessage(head);
									break;
								default:
									if (root.ContainsKey("data"))
                                        head.Add("data", root["data"]);
									ResponseMsg(head, device);
									break;
							}

							// Only jsonCmd messages of these types are stored, after routing. The
							// stored content is the whole root, and the account falls back to the
							// message's own account when no user manager exists.
							if (msg.From.Compare("jsonCmd"))
							{
								switch (msg.PType)
								{
                                    case "desc_insert":
                                    case "ldesc":
                                    case "bdetail":
										{
											msg.Content = JsonParser.SaveString(root);
                                            msg.AccountID = UserManager == null ? accountID : UserManager.AccountId;
                                            if (msg.NeedInsertToDb)
											{
												AirMsgDB.Instance.InsertMsg(msg);
											}
											break;
										}
									case "STR_40898":
										ParseCmdMessage(head);
										break;
								}
                            }
                        }
						else
						{
							// An offline notice closes the device's pipe and its input-method
							// channel and marks it offline. Two of the reasons also flag
							// battery-offline. Only STR_458094 removes the device from the user
							// list and raises DeviceChanged.
							if (msg.PType == "STR_420550" && data != null && data.ContainsKey("result"))
							{
								string reason = data.GetString("result");
								if (reason.Compare("STR_458094") || reason.Compare("STR_458110") || reason.Compare("STR_458140"))
								{
									if (device != null)
									{
										if (reason.Compare("STR_458110") || reason.Compare("STR_458140"))
										{
											device.IsBattery_Offline = true;
											Log.Debug("STR_458174", device.Name);
										}

										device.PipeWebSocket.Close("STR_420550");
										device.PipeWebSocket.CloseIme();
										device.Status = AirDeviceStatus.OffLine;

										if (reason.Compare("STR_458094"))
										{
											UserDevices.Remove(device);
											OnCallBack(AirMsgType.DeviceChanged, UserDevices, "");
										}
									}
								}
							}

                            var state = head.GetString("ack");
							Log.Debug("收到response消息:ack=", state);

                            switch (state)
                            {
                                case "pageLayout":
                                    if (device == null)
                                    {
                                        return;
                                    }
                                    // The orientation is applied only while the camera view is
                                    // open. Otherwise the value is discarded.
                                    if (device.AirMirror.DisplayMode == AirFeatureTypeEnum.Camera && device.AirMirror.IsCameraOpen)
                                    {
                                        device.AirMirror.CameraOrientation = data.GetInt("result");
                                    }

                                    break;

								case "cameraFlashSetSuccess":
									if (device != null && device.AirMirror.DisplayMode == AirFeatureTypeEnum.Camera && device.AirMirror.IsCameraOpen) 
									{
                                        // Clearing IsSetCameraFlash ends the pending flash
                                        // request, so a later cameraDestroyed event is not read as
                                        // the flash result.
                                        device.AirMirror.IsSetCameraFlash = false;
                                        var result = data.GetString("result");
                                        device.AirMirror.IsFlashOn = !result.Compare("off");

                                        if (device.AirMirror.IsFlashOn)
										{
                                            OnCallBack(AirMsgType.CameraFlashOn, device);
                                        }
										else
										{
                                            OnCallBack(AirMsgType.CameraFlashFail, device);
                                        }
									}
									break;
								
                                case "cameraFlashSetFail":
                                    if (device != null && device.AirMirror.DisplayMode == AirFeatureTypeEnum.Camera && device.AirMirror.IsCameraOpen)
									{
										device.AirMirror.IsSetCameraFlash = false;
                                        device.AirMirror.IsFlashOn = false;
                                        OnCallBack(AirMsgType.CameraFlashOff, device);
									}
									break;

								case "cameraCreated":
                                    // The guard requires an open, running camera view. A nonzero
                                    // IgnoreCameraDestroy means a camera restart was started
                                    // locally, so the event leaves state untouched and the whole
                                    // call returns.
                                    if (device != null && device.AirMirror.DisplayMode == AirFeatureTypeEnum.Camera && device.AirMirror.IsCameraOpen && device.AirMirror.IsRunning)
									{
                                        Log.Information("ws-->cameraCreated:{0},ignore:{1}", state, device.AirMirror.IgnoreCameraDestroy);

                                        if (device.AirMirror.IgnoreCameraDestroy != 0)
                                        {
											return;
										}

                                        device.AirMirror.IsCameraOpen = false;
                                        OnCallBack(AirMsgType.CameraDestroyed, device);
									}
									break;
								
                                case "cameraDestroyed":
									if (device == null || device.AirMirror.DisplayMode != AirFeatureTypeEnum.Camera)
                                    {
                                        return;
                                    }

                                    string result1 = data.GetString("result");
									Log.Information("ws-->cameraDestroyed:{0}, result:{1},ignore:{2},switch:{3}, setflash:{4}", state, result1,
										device.AirMirror.IgnoreCameraDestroy, device.AirMirror.IsSwitchCamera, device.AirMirror.IsSetCameraFlash);
                                    // The ignore counter is lowered on every cameraDestroyed
                                    // event, whatever the result, and nothing here stops it from
                                    // going below zero.
                                    device.AirMirror.IgnoreCameraDestroy--;

                                    // On success the pending request decides which event fires: a
                                    // camera switch takes priority over a flash change. A failure
                                    // always reports CameraDestroyed.
                                    if (result1.Compare("success"))
									{
                                        device.AirMirror.IsCameraOpen = true;
                                        if (device.AirMirror.IsSwitchCamera)
                                        {
                                            device.AirMirror.IsSwitchCamera = false;
                                            OnCallBack(AirMsgType.CameraSwitched, device);
                                        }
                                        else if (device.AirMirror.IsSetCameraFlash)
                                        {
											if (device.AirMirror.SetCameraFlashOpenState)
                                            {
                                                device.AirMirror.IsFlashOn = true;
                                            }
                                            else
											{
                                                device.AirMirror.IsFlashOn = false;
                                            }

											device.AirMirror.IsSetCameraFlash = false;
                                            OnCallBack(device.AirMirror.IsFlashOn ? AirMsgType.CameraFlashOn : AirMsgType.CameraFlashOff, device);
                                        }
                                    }
									else
                                    {
                                        device.AirMirror.IsCameraOpen = false;
                                        OnCallBack(AirMsgType.CameraDestroyed, device);
                                    }
                                    break;

								case "imeChanged":
								case "STR_458538":
								case "STR_458558":
								case "STR_458592":
									OnCallBack(AirMsgType.ImeChange, state, device);
									break;
								
								case "imeForegroundProcessChanged":
                                    Log.Information("收到前台程序变化state:{0}", head.ToString());
                                    OnCallBack(AirMsgType.ImeForegroundProcessChange, 
                                        data == null ? "" : data.GetString("imePkgName"), device);
									break;

								case "cloudAdmitMessage":
                                    // Cloud admit and cancel are acted on only when the source
                                    // device ID equals this desktop's own ID.
                                    if (DeviceID.Compare(head.GetString("srcDeviceID")))
									{
										CloudStart?.Invoke(device, head.GetLong("startTime"), head.GetLong("dur"), head.GetInt("type"));
									}
									break;
                                case "cloudCancelAdmitMessage":
                                    if (DeviceID.Compare(head.GetString("srcDeviceID")))
                                    {
                                        CloudCancel?.Invoke(device, head.GetInt("type"));
                                    }
                                    break;

                                case "smsChanged":
                                    var sms = AirSMS.Parse(data);
                                    // Only inbox SMS from a known device are handled, on a worker
                                    // thread so receiving is not blocked.
                                    if (device != null && sms != null && sms.SMSType == SMSTypeEnum.Inbox)
                                    {
                                        ThreadManager.Shares.Start(@"smsChanged", () =>
                                        {
                                            var dev = device;
                                            // When the sending device is a SIM device, the first
                                            // non-SIM device of the user gets the code instead. If
                                            // there is none, dev is null and the websocket path
                                            // below is taken.
                                            if (device.IsSim)
                                            {
                                                dev = null;
                                                foreach (var item in UserManager.Devices)
                                                {
                                                    if (item.IsSim)
                                                        continue;

                                                    dev = item;
                                                    break;
                                                }
                                            }

                                            if (dev != null)
                                            {
                                                var list = sms.GetPhones();
                                                string phone = "";
                                                string code = "";
                                                // The first phone number with a stored verify item
                                                // of exactly two comma-separated parts wins, and its
                                                // first part is used as the code.
                                                foreach (string s in list)
                                                {
                                                    var ss = SqliteDb.GetInstance().FindVerifyItem(s);
                                                    if (ss == null)
                                                        continue;

                                                    var st = ss.Split(',');
                                                    if (st.Length != 2)
                                                        continue;
                                                    phone = s;
                                                    code = st[0];

                                                    break;
                                                }

                                                if (!string.IsNullOrEmpty(phone))
                                                {
                                                    JsonObject message = new JsonObject();
                                                    // The message ID is the current UTC timestamp
                                                    // written in hexadecimal.
                                                    message.Add("id", $"{DateTime.UtcNow.ToTimeStamp():X}");
                                                    message.Add("module", "verifyMessage");
                                                    message.Add("code", code);
                                                    message.Add("phone", phone);

                                                    JsonObject inboxContent = new JsonObject();
                                                    inboxContent.Add("pkgName", sms.AddrPackage);
                                                    message.Add("inboxContent", JsonParser.SaveString(inboxContent));
                                                    message.Add("srcDeviceID", DeviceID);

                                                    string deviceID = dev.DeviceID;

                                                    string unimsg = JsonParser.SaveString(message);
                                                    var json = new JsonObject();
                                                    json.Add("type", "sendMsg");
                                                    json.Add("desDeviceID", deviceID);
                                                    json.Add("msg", unimsg);

                                                    string js = JsonParser.SaveString(json);

                                                    uint packetID = PacketID;
                                                    // The envelope is encrypted with the account public
                                                    // key and sent actively straight to the target
                                                    // device's IP and port. The return skips the
                                                    // websocket fallback.
                                                    var envelope = JsonConnection.CreateEnvelope(packetID, EnumCMD.CMD_NA, true, 11);
                                                    envelope.Content = Encoding.UTF8.GetBytes(js);
                                                    envelope.JsonContent = js;
                                                    string deviceIp = dev.Ip;

                                                    int port = dev.Port;
                                                    string pk = UserManager.PublicKey;

                                                    AirSocket.Send(new AirSendMsgModel
                                                    {
                                                        PacketID = packetID,
                                                        Ip = deviceIp,
                                                        Port = port,
                                                        ECString = pk,
                                                        Triger = EnumTrigger.ACTIVE,
                                                        UseEncrypt = true,
                                                        Envelope = envelope
                                                    });
                                                    return;
                                                }
                                            }

                                            // Fallback used when no code could be matched or no
                                            // target device exists: the request goes over the
                                            // mirror websocket with an empty code and phone.
                                            if (device.AirMirror.Conn is CometWebSocket websocket)
                                            {
                                                JsonObject message = new JsonObject();
                                                message.Add("id", $"{DateTime.UtcNow.ToTimeStamp():X}");
                                                message.Add("module", "verifyMessage");
                                                message.Add("code", "");
                                                message.Add("phone", "");

                                                JsonObject inboxContent = new JsonObject();
                                                inboxContent.Add("pkgName", sms.AddrPackage);
                                                message.Add("inboxContent", JsonParser.SaveString(inboxContent));

                                                websocket.SendMsg(message, response =>
                                                {
                                                    Logger.Info($"response:{response}");
                                                    Logger.Info($"大验证码解析失败");
                                                });
                                            }
                                        });
                                    }
                                    break;
                            }
						}
                        return;
                    }

                    // Module messages need a known device and a non-empty ack and module. Anything
                    // else is dropped without being logged.
                    if (device == null)
                    {
                        return;
                    }

                    string value = head.GetString("ack");
                    if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(module))
					{
                        return;
                    }

                    switch (module)
                    {
                        case "STR_459172":
                            HandleModuleStatus(data, value, device, msg, offlineType);
                            break;
                        case "STR_459184":
                            HandleModuleEvent(data, value, device, msg);
                            break;
                        case "STR_459194":
                            HandleModuleNotify(data, value, device, msg);
                            break;
                        case "STR_446072":
                            ResponseMsg(data, device);
                            break;
                        case "STR_168910":
                            HandleModuleData(data);
                            break;
                        case "STR_459206":
                            HandleModuleValue(data, value, device);
                            break;
                        case "STR_459238":
                            HandleModuleDevice(data, device);
                            break;
                    }
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "解析收到的json异常");
				}

            }
			catch (Exception ex)
			{
				Log.Warning(ex, "ReceiveMsg 异常");
			}
		}

		static int packetIDSeed;

		/// <summary>
		/// The id of the next packet sent straight to a device; each read gives a new one.
		/// </summary>
		uint PacketID
		{
			get { return (uint)System.Threading.Interlocked.Increment(ref packetIDSeed); }
		}

		/// <summary>
		/// Sends a packet straight to a device's IP and port over TCP; with UseEncrypt and a key the
		/// content is encrypted with the key (AirEncryption.EncryptData), else sent as it is.
		/// </summary>
		public static bool Send(AirSendMsgModel model)
		{
			try
			{
				byte[] content = model.Envelope.Content;
				if (model.UseEncrypt && !string.IsNullOrEmpty(model.ECString))
				{
					content = Encoding.UTF8.GetBytes(AirEncryption.Shares.EncryptData(model.Envelope.JsonContent, model.ECString));
				}
				using (var client = new TcpClient(model.Ip, model.Port))
				{
					client.GetStream().Write(content, 0, content.Length);
				}
				return true;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirSocket Send {0}:{1}", model.Ip, model.Port);
				return false;
			}
		}
	}
}
