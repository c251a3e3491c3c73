/*
 * Keeps one WebSocket connection per device and routes everything that passes over it.
 * CreateDevicePipe picks a LAN address (the device's IP, with the token as the path) or a WAN
 * relay URL from the LBS data, and openSocket replaces any earlier socket with a new one. Incoming
 * text frames are queued and then sent to the LAN or remote parser, depending on the status chosen
 * at creation; results go to the shared AirSocket through callbacks. Three timers keep the link
 * checked: the IME heartbeat, a one-shot LB heartbeat that server events reschedule, and a
 * remote-support heartbeat. Remote-support commands are encrypted JSON bodies whose replies are
 * matched by pid, so Close must reset the timers and the pid and wait maps together with the
 * socket.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using SeldeVia;
using Foundation;
using Newtonsoft.Json.Linq;
using Serilog;
using SuperSocket.ClientEngine;
using WebSocket4Net;
using Timer = System.Timers.Timer;

namespace GarroVik
{
	/// <summary>
	/// Bound to the AirDevice given to the constructor; every field below describes that device's
	/// current connection.
	/// </summary>
	public class AirDevicePipe : NSObject
	{
		/// <summary>
		/// Re-raises binary frames from the current socket only; frames from a replaced socket are
		/// filtered out in ws_DataReceived.
		/// </summary>
		public event EventHandler<DataReceivedEventArgs> WebSocketDataReceived;

		#region 成员变量

		/// <summary>
		/// Separator for splitting one LAN text frame into several JSON messages; empty pieces are
		/// dropped.
		/// </summary>
		private readonly string[] _sep = { "(][)" };

		/// <summary>
		/// Set true by any LAN message or by a "{pf}" reply, and cleared each time the IME
		/// heartbeat sends "{p}". If it is still false at the next tick, the heartbeat is treated
		/// as failed.
		/// </summary>
		private bool _hasHeartBeatSuccess = true;
		private const string HeartBeatPost = "{p}";
		private const string HeartBeatFeedback = "{pf}";

		/// <summary>
		/// Sent when the socket opens and each time the one-shot LB timer fires.
		/// </summary>
		private const string HeartLBBeatPost = "h";

		private readonly AirDevice _device;

		private WebSocket _ws;

		private readonly object _createLocker = new object();
		/// <summary>
		/// Counts reconnect attempts that ws_Closed makes through LinkDevice when ping fails;
		/// capped at 3 and reset to 0 by a non-remote-support open.
		/// </summary>
		private int _intRetryCount;
		/// <summary>
		/// Stamped at the start of every CreateDevicePipe call, including calls that return false.
		/// </summary>
		private long _runTimestamp;
		private Timer _tmrImeHeartBeat;
		private Timer _tmrLBHeart;
		private readonly object _msgsQueueLocker = new object();
		private readonly Queue<string> _msgsQueue = new Queue<string>();
		/// <summary>
		/// Values of the envelope's "ptype" field: outgoing requests use the first value and
		/// acknowledgements use the second.
		/// </summary>
		private const string cntRemoteSupport_RequestKey = "share_request";
		private const string cntRemoteSupport_ResponseKey = "share_response";
		private const string cntUrlRemoteSupportConnect = "remote_support/connect";
		private const string cntUrlRemoteSupportHeartbeat = "remote_support/heartbeat";
		private const string cntUrlRemoteSupportSetConfig = "remote_support/set_config";
		private const string cntUrlRemoteSupportRequestScreenShare = "remote_support/request_screen_share";
		private const string cntUrlRemoteSupportStreamStatus = "remote_support/webrtc_status";
		private const string cntUrlRemoteSupportSendFile = "remote_support/file";
		private const string cntUrlRemoteSupportSendText = "remote_support/text";
		private const string cntUrlRemoteSupportDisconnect = "remote_support/disconnect";
		private const string cntUrlRemoteSupportDeviceInfo = "remote_support/request_device_info";
		private const string cntUrlRemoteSupportVoip = "remote_support/voip";
		private const string cntUrlRemoteSupportBroadcast = "remote_support/broadcast";
		private const string cntUrlRemoteSupportSendTip = "remote_support/tip";
		private const string cntUrlRemoteSupportGesture = "remote_support/gesture";
		/// <summary>
		/// The status used for the current socket. It decides URL scheme, TLS options, message
		/// routing and how reconnects are made, and may differ from _device.Status.
		/// </summary>
		private AirDeviceStatus _wsStatus = AirDeviceStatus.Default;
		/// <summary>
		/// Maps a command URL to the last pid created for it, so that recvShareResponse can tell
		/// connect and heartbeat replies apart from other replies.
		/// </summary>
		private Dictionary<string, string> _dictPidKeys;
		/// <summary>
		/// Pid to the event a sending thread blocks on while it waits for that pid's reply.
		/// </summary>
		private Dictionary<string, ManualResetEvent> _waitResult;
		/// <summary>
		/// Derived encryption keys cached per rskey; initRemoteSupport does not touch this cache,
		/// only RemoveRemoteSupportKey does.
		/// </summary>
		private Dictionary<string, byte[]> _remoteSupportKeys;
		/// <summary>
		/// Replies that are not connect or heartbeat replies, stored by pid until getRecvMessage
		/// takes them.
		/// </summary>
		private Dictionary<string, JsonObject> _recvMessages;
		private System.Threading.Timer _tmrRSHeartBeat;
		/// <summary>
		/// Period in milliseconds of the remote-support heartbeat timer after a successful round.
		/// </summary>
		private int _rsheartBeatInterval = 5000;
		private bool _rsheartBeartSuccess;
		private ManualResetEvent _rsheartBeatWaitDone;

		#endregion

		public AirDevicePipe(AirDevice dev)
		{
			_device = dev;
		}


		/// <summary>
		/// Shared AirSocket instance that receives every callback, link request and forwarded
		/// message.
		/// </summary>
		private AirSocket airSocket => AirSocket.Shares;
		#region 属性
		public bool AllowStartImeHeartbeat => AirIMEManager.Shares.HasAirIME(_device) && !_device.IsLessGarroVik321();
		public long RunTimestamp => _runTimestamp;
		public AirDeviceStatus Status => _wsStatus;

		#endregion

		/// <summary>
		/// Builds the URL for the chosen status and starts opening the socket. Default status means
		/// the device's own status. LAN uses wss on WSSPort when AllowTls12 is true, otherwise ws
		/// on SocketPort, with Token7bb as the path. WAN needs non-empty LBSData; any other case
		/// reports DevicePipeBreak and returns false. True only means Open was started. The lock
		/// serializes calls that may come at once from Send, timers and error handlers.
		/// </summary>
		public bool CreateDevicePipe(string fromModule, AirDeviceStatus status = AirDeviceStatus.Default)
		{
			try
			{
				_runTimestamp = DateTimeHelper.CurrentUnixMilliseconds;
				if (_device == null) return false;
				lock (_createLocker)
				{
					Log.Information($"CreateDevicePipe->{_device.Info}, from: {fromModule}, status: {status}, ip: {_device.NetOption.IPAddress}, socketPort: {_device.NetOption.SocketPort}, 7bb set: {_device.Token7bb.IsNotEmpty()}");
					string wsurl = String.Empty;
					// Example: CreateDevicePipe("x") with a device in Wan gives _wsStatus Wan;
					// CreateDevicePipe("x", Lan) forces the LAN URL whatever the device reports.
					_wsStatus = status == AirDeviceStatus.Default ? _device.Status : status;

					//LAN状态
					if (_wsStatus == AirDeviceStatus.Lan)
					{
						if (_device.AllowTls12())
						{
							wsurl = $"wss://{_device.NetOption.IPAddress}:{_device.NetOption.WSSPort}/{_device.Token7bb}";
						}
						else
						{
							wsurl = $"ws://{_device.NetOption.IPAddress}:{_device.NetOption.SocketPort}/{_device.Token7bb}";
						}
					}
					//WAN状态
					else if (_wsStatus == AirDeviceStatus.Wan && !_device.LBSData.IsEmpty())
					{
						//如果不是远程服务连接, 并且SocketError=True时, 检测网络环境
						if (!_device.IsRemoteSupport && _device.IsSocketError)
						{
							// Refreshes the relay URL before use, only for non-remote-support
							// devices whose last socket failed.
							_device.LBSData.RealDataUrl = _device.GetRealDataUrl(_device.IsSocketError);

						}

						// Remote support connects to the relay URL unchanged; other devices get
						// basic info appended to it.
						wsurl = _device.IsRemoteSupport
							? _device.LBSData.RealDataUrl
							: WebHelper.Share.AppendBasicInfoToUrl(_device.LBSData.RealDataUrl, true, true);
					}
					else
					{
						airSocket.OnCallBack(AirMsgType.DevicePipeBreak, _device);
						return false;
					}
					return openSocket(wsurl);
				}
			}
			catch (ThreadAbortException) { }
			catch (Exception ex)
			{
				// Other failures are logged and fall through to return false; a thread abort is
				// swallowed without logging.
				Log.Warning(ex, "AirDevicePipe.CreateDevicePipe");
			}
			return false;
		}

		/// <summary>
		/// An empty URL returns false before anything is closed, so the old socket stays. Otherwise
		/// Close runs first, which also stops all heartbeats and clears the pid and wait maps.
		/// </summary>
		private bool openSocket(string url)
		{
			if (url.IsEmpty()) { return false; }
			Close("openSocket");
			_ws=new WebSocket(url, "",null,null, string.Format(AirSetting.UrlGarroVik, AirConfig.Share.FilterLanguageName),"", WebSocketVersion.None, null, System.Security.Authentication.SslProtocols.None, 0);

			// Only LAN connections accept certificate chain errors and name mismatches; WAN keeps
			// the library's default checks.
			if (_device.AllowTls12())
			{
				//目前使用的是openssl证书，需要将该参数设为true，否则会报 证书没有受到信任的提示
				//如版本升级，这里应该修改回false，后期再详细修改此处代码
				_ws.Security.AllowCertificateChainErrors = _wsStatus == AirDeviceStatus.Lan;
				_ws.Security.AllowNameMismatchCertificate = _wsStatus == AirDeviceStatus.Lan;
			}
			//解决无法收到setCookie的方法
			ServicePointManager.ServerCertificateValidationCallback +=
				 (
					 object sender,
					 System.Security.Cryptography.X509Certificates.X509Certificate certificate,
					 System.Security.Cryptography.X509Certificates.X509Chain chain,
					 SslPolicyErrors sslPolicyErrors
					) => sslPolicyErrors == SslPolicyErrors.None
						|| (sender is HttpWebRequest request && airSocket.UserDevices.Exists(d => d.NetOption.IPAddress == request.RequestUri.Host));

			if (_wsStatus == AirDeviceStatus.Wan)
			{
				// WAN connections allow TLS 1.0, 1.1 and 1.2.
				_ws.Security.EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls | System.Security.Authentication.SslProtocols.Tls11 | System.Security.Authentication.SslProtocols.Tls12;
			}

			// Handlers are attached before Open so that no Opened or Error event of this socket is
			// missed; each handler ignores events whose sender is not the current _ws.
			_ws.Opened += new EventHandler(ws_Opened);
			_ws.Closed += new EventHandler(ws_Closed);
			_ws.Error += new EventHandler<ErrorEventArgs>(ws_Error);
			_ws.MessageReceived += new EventHandler<MessageReceivedEventArgs>(ws_MessageReceived);
			_ws.DataReceived += new EventHandler<DataReceivedEventArgs>(ws_DataReceived);
			_ws.Open();
			return true;
		}


		public WebSocket WebSocket => _ws;

		/// <summary>
		/// Detaches the handlers before closing, so the Closed event of a deliberate close never
		/// reaches ws_Closed and starts a reconnect. Then it stops the LB heartbeat, the
		/// remote-support heartbeat (remote support only) and the IME heartbeat, and drops pid,
		/// wait and reply maps.
		/// </summary>
		public void Close(string fromModule)
		{
			Log.Information($"AirDevicePipe.Close->Device: {(_device == null ? "" : _device.Info)}, fromModule: {fromModule}");
			try
			{
				if (_ws != null)
				{
					// Removal works with new delegate instances because delegates compare equal by
					// target and method.
					_ws.Opened -= new EventHandler(ws_Opened);
					_ws.Closed -= new EventHandler(ws_Closed);
					_ws.Error -= new EventHandler<ErrorEventArgs>(ws_Error);
					_ws.MessageReceived -= new EventHandler<MessageReceivedEventArgs>(ws_MessageReceived);
					_ws.DataReceived -= new EventHandler<DataReceivedEventArgs>(ws_DataReceived);

					if (_ws.IsAlive())
					{
						_ws.Close();
					}
					// Dispose runs whether or not the socket was alive; _ws is nulled next, so
					// IsAlive reports false afterwards.
					_ws.Dispose();
				}
				_ws = null;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "CloseDevicePipe");
			}
			finally
			{
				if (_device != null)
				{
					// Cleared in finally so that ws_Opened can send the remote-support connect
					// command again on the next socket, even if disposal threw.
					_device.IsOpenSOSWebSocket = false;
				}
			}

			closeLBHeart();
			if (_device.IsRemoteSupport)
			{
				closeRemoteSupportHeartBeat();
			}
			CloseImeHeartBeat();
			// Any thread blocked in waitRecvMessage is not signalled here; it waits until its own
			// timeout.
			initRemoteSupport();

		}

		/// <summary>
		/// Remote support sends the connect command once per opened socket, guarded by
		/// IsOpenSOSWebSocket. Other devices clear the retry count and error flag. A WAN device in
		/// Unknow moves to NoMatch to await the server's "match" message; LAN restarts the IME
		/// heartbeat and reports the pipe connected. Every path ends by sending the LB heartbeat.
		/// </summary>
		private void ws_Opened(object sender, EventArgs e)
		{
			Log.Information($"AirDevicePipe.ws_Opened -> name: {_device?.Info}, status: {_wsStatus}");
			if (_device.IsRemoteSupport)
			{
				if (!_device.IsOpenSOSWebSocket)
				{
					_device.IsOpenSOSWebSocket = true;
					initRemoteSupport();
					sendRemoteSupportConnectCmd(cntUrlRemoteSupportConnect);
				}
			}
			else
			{
				_intRetryCount = 0;
				_device.IsSocketError = false;
				if (_wsStatus == AirDeviceStatus.Wan)
				{
					//待匹配
					if (_device.LinkState == LinkDeviceStateEnum.Unknow)
					{
						_device.LinkState = LinkDeviceStateEnum.NoMatch;
					}
				}
				else
				{
					CloseImeHeartBeat();
					StartImeHeartBeat();
					airSocket.OnCallBack(AirMsgType.DevicePipeConnected, _device);
				}
			}

			sendLBHeartbeat();
		}

		/// <summary>
		/// Reports the break, tears down and waits a second. A linked, non-remote-support device
		/// that is not battery-offline then reconnects: directly when ping succeeds, otherwise
		/// through LinkDevice, at most 3 times across consecutive closes.
		/// </summary>
		private void ws_Closed(object sender, EventArgs e)
		{
			if (!sender.Equals(_ws)) { return; }
			var fromModule = "ws_Closed";
			Log.Information($"AirDevicePipe.ws_Closed -> name: {_device?.Info}, status: {_wsStatus}");
			airSocket.OnCallBack(AirMsgType.DevicePipeBreak, _device);
			Close(fromModule);
			// The predicate is always false, so this simply waits the full 1000 ms.
			SpinWait.SpinUntil(() => { return false; }, 1000);
			if (!_device.IsRemoteSupport && !_device.IsBattery_Offline && _device.IsLinked)
			{
				if (_device.SendPing())
				{
					CreateDevicePipe(fromModule, _device.Status);
				}
				else
				{
					if (_intRetryCount < 3)
					{
						// A failed socket creation asks for a TCP relink; otherwise the device
						// status is refreshed.
						AirLinkDeviceType linkType = _device.IsSocketError
							? AirLinkDeviceType.CreateTcpSocketFailed
							: AirLinkDeviceType.RefreshStatus;
						Log.Information($"AirDevicePipe.ws_Closed -> LinkDeviceEx, name: {_device.Name}, device status: {_device.Status}, cntReconn: {_intRetryCount}, fromModule: {fromModule}, CreatePipeError: {_device.IsSocketError}");
						airSocket.LinkDevice(_device, false, linkType, $"AirDevicePipe.{fromModule}", true);
						_intRetryCount++;
					}
				}
			}
		}

		/// <summary>
		/// Marks the device as failed and, for non-remote-support devices, retries with the same
		/// status after one second. Remote-support devices are left disconnected for the caller to
		/// handle.
		/// </summary>
		private void ws_Error(object sender, ErrorEventArgs e)
		{
			if (!sender.Equals(_ws)) { return; }
			var ex = e.Exception?.ToString();
			Log.Information($"AirDevicePipe.ws_Error -> name: {_device?.Info}, status: {_wsStatus}, ErrorEventArgs: {ex}");
			_device.IsOpenSOSWebSocket = false;
			_device.IsSocketError = true;
			if (_wsStatus == AirDeviceStatus.Wan)
			{
				_device.LinkState = LinkDeviceStateEnum.ConnectToDataAddressFailed;
			}

			// Example: a LAN socket whose exception is a SocketException with ConnectionRefused
			// makes the device OffLine and clears its token before the retry.
			if (e.Exception.GetType().IsEqualOrSubclassOf<SocketException>() && _wsStatus == AirDeviceStatus.Lan && ((SocketException)e.Exception).SocketErrorCode == SocketError.ConnectionRefused)
			{
				_device.Status = AirDeviceStatus.OffLine;
				_device.SetToken7bbEmpty("AirDevicePipe.ws_error");
			}
			airSocket.OnCallBack(AirMsgType.IsSocketError, _device);

			if (!_device.IsRemoteSupport)
			{
				SpinWait.SpinUntil(() => { return false; }, 1000);
				CreateDevicePipe("ws_Closed", _wsStatus);
			}
		}

		/// <summary>
		/// Queues the frame, then drains the queue under the lock. Each message goes to the LAN or
		/// remote parser according to _wsStatus; any other status drops it.
		/// </summary>
		private void ws_MessageReceived(object sender, MessageReceivedEventArgs e)
		{
			if (!sender.Equals(_ws)) { return; }
			try
			{
				if (_device == null) { Close("ws_MessageReceived"); return; }
				Log.Debug($"AirDevicePipe.ws_MessageReceived -> name: {_device.Info}, status: {_wsStatus}, message: {e.Message}, 7bb set: {_device.Token7bb.IsNotEmpty()}");
				_msgsQueue.Enqueue(e.Message);
				while (_msgsQueue.Count > 0)
				{
					lock (_msgsQueueLocker)
					{
						// Checked again inside the lock because another thread may have emptied
						// the queue between the while test and taking the lock.
						if (_msgsQueue.Count > 0)
						{
							var message = _msgsQueue.Dequeue();
							if (_wsStatus == AirDeviceStatus.Lan)
							{
								recvLanMessage(message);
							}
							else if (_wsStatus == AirDeviceStatus.Wan)
							{
								recvRemoteMessage(message);
							}

						}
					}
				}
			}
			catch (ThreadAbortException) { }
			catch (Exception ex)
			{
				Log.Warning(ex, "AirDevicePipe.ws_MessageReceived");
			}
		}

		/// <summary>
		/// Passes binary frames on unchanged; nothing is raised when no one has subscribed.
		/// </summary>
		private void ws_DataReceived(object sender, DataReceivedEventArgs e)
		{
			if (!sender.Equals(_ws)) { return; }
			if (WebSocketDataReceived != null)
			{
				WebSocketDataReceived(sender, e);
			}
		}

		/// <summary>
		/// Any LAN frame counts as a heartbeat reply. Example: "{a}(][){b}" yields two JSON
		/// messages, each checked for an auth_failed cause, which makes the device OffLine and
		/// clears its token. Devices at or below 303 only handle SMS events; newer ones have each
		/// message stamped with this device's ID and forwarded, wrapped as {"msg": ...}.
		/// </summary>
		private void recvLanMessage(string strMessage)
		{
			var strMsgs = strMessage.Split(_sep, StringSplitOptions.RemoveEmptyEntries);
			_hasHeartBeatSuccess = true;
			bool isLessOrEqualGarroVik303 = _device.IsLessOrEqualGarroVik303();
			foreach (var msg in strMsgs)
			{
				var dictMessage = JsonParser.ParseString(msg);
				if (dictMessage != null)
				{
					if (dictMessage.ContainsKey("data"))
					{
						var dictReuslt = dictMessage.GetObject("data");
						if (dictReuslt != null && dictReuslt.GetString("cause").Compare("auth_failed"))
						{
							_device.Status = AirDeviceStatus.OffLine;
							_device.SetToken7bbEmpty("AirDevicePipe->recvLanMessage->auth_failed");
							Log.Information($"AirDevicePipe->lan7bb invalid, name: {_device.Name}, dict: {strMessage}");
						}

					}
					if (isLessOrEqualGarroVik303)
					{
						if (dictMessage.ContainsKey("event"))
						{
							var eventName = dictMessage.GetString("event");
							var data = dictMessage.GetObject("data");
							if (eventName.Equals("sms_sendresult", StringComparison.OrdinalIgnoreCase))
							{
								airSocket.RecvSMSSendResult(_device, data);
							}
							else if (eventName.Equals("sms_received", StringComparison.OrdinalIgnoreCase))
							{
								airSocket.ReceivedSMS(_device, data);
							}
							else if (eventName.Equals("sms_changed", StringComparison.OrdinalIgnoreCase))
							{
								// "sms_changed" is handled by the same call as "sms_sendresult".
								airSocket.RecvSMSSendResult(_device, data);
							}
						}
					}
					else
					{
						// Whatever deviceid the message carried, it leaves here with this device's
						// DeviceID.
						if (dictMessage.ContainsKey("deviceid"))
						{
							if (!dictMessage.GetString("deviceid").Compare(_device.DeviceID))
							{
								dictMessage.Remove("deviceid");
								dictMessage.Add("deviceid", _device.DeviceID);
							}
						}
						else
						{
							dictMessage.Add("deviceid", _device.DeviceID);
						}

						var mobj = new JsonObject
						{
							{ "msg", dictMessage }
						};
						airSocket.RecvMsg(mobj, "recvLanMessage");
					}
				}
			}
		}

		private void checkDeviceStatus(JsonObject dictMessage)
		{
			if (dictMessage == null) { return; }
			try
			{
				var body = dictMessage.GetObject("body");
				var data = body == null ? null : JsonParser.ParseString(body.GetString("data"));
				string ip = String.Empty;
				int port = 0;
				bool isChanged = false;
				bool useWiFi = false;
				if (data != null)
				{
					ip = data.GetString("ip");
					port = data.GetInt("port");
					useWiFi = data.GetBool("usewifi");
					if (ip.Compare("0.0.0.0") && _device.NetOption.IPAddress.IsEmpty()) { ip = "127.0.0.1"; }
					isChanged = !(useWiFi == _device.NetOption.UseWiFi);
					_device.EnableE2ee = data.GetBool("e2e_encrypt");
				}

				// If port is 0, sending heartbeat will disconnect the connection
				if ((port != 0 && !ip.IsEmpty()) || isChanged)
				{
					if (!_device.NetOption.IPAddress.Compare(ip))
					{
						_device.NetOption.IPAddress = ip;
						// Port is updated only together with a changed IP.
						_device.NetOption.Port = port;
						isChanged = true;
					}
					if (useWiFi != _device.NetOption.UseWiFi)
						_device.NetOption.UseWiFi = useWiFi;
					if (isChanged)
						_device.OnDeviceStatusChanged();
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "checkDeviceStatus");
			}
		}

		/// <summary>
		/// JSON messages with a ptype are logged to WsRecvMsg and dispatched by type; a bare "{pf}"
		/// is a WAN heartbeat reply; everything else is only logged.
		/// </summary>
		private void recvRemoteMessage(string strMessage)
		{
			if (strMessage.IsEmpty()) { return; }

			var dictMessage = JsonParser.ParseJson(strMessage) as JsonObject;
			if (dictMessage != null && dictMessage.ContainsKey("ptype"))
			{
				_device.WsRecvMsg.AppendLine(strMessage);
				switch (dictMessage.GetString("ptype"))
				{
					case "event":
						recvRemoteEvent(dictMessage);
						break;
					case "response":
						airSocket.RecvResponse(_device, dictMessage);
						break;
					// A match is only acted on for non-remote-support devices still in NoMatch.
					// After the network info is refreshed, a non-WAN device moves to NoCheckLogin,
					// is linked over LAN and, if it is alive and not yet in Lan, gets a
					// check-login command.
					case "match":
						//local.remote suupport don't recive match message
						if (!_device.IsRemoteSupport && _device.LinkState==LinkDeviceStateEnum.NoMatch)
						{
							Log.Information($"AirDevicePipe->receive match {_device.Info},Status={_device.Status}");
							checkDeviceStatus(dictMessage);
							if (_device.Status != AirDeviceStatus.Wan)
							{
								_device.LinkState = LinkDeviceStateEnum.NoCheckLogin;
								airSocket?.LinkLanWithoutLocker(_device, "AirDevicePipe.recvRemoteMessage");
								if (_device.Status!=AirDeviceStatus.Lan && _device.IsAlive)
								{
									airSocket.SendCheckLoginCmd(_device, out string pid, _device.IsFirstCheckLogin);
								}
								else
								{
									Log.Information($"AirDevicePipe->Token7bb is not empty or device is not alive, Status={_device.Status},IsAlive={_device.IsAlive},HasToken7bb={_device.Token7bb.IsNotEmpty()},Name={_device.Name}");
								}
							}
						}
						break;
					case cntRemoteSupport_RequestKey:
						recvShareRequest(dictMessage);
						break;
					case cntRemoteSupport_ResponseKey:
						recvShareResponse(dictMessage);
						break;
				}
			}
			else if (strMessage.Compare(HeartBeatFeedback))
			{
				Log.Debug($"AirDevicePipe.recvHeartBeat -> name: {_device.Info}, msg: {strMessage}");
				_hasHeartBeatSuccess = true;
			}
			else
			{
				if (dictMessage == null)
					Log.Debug($"AirDevicePipe.recvRemoteMessage -> dict is null, msg: {strMessage}");
				else
					Log.Debug($"AirDevicePipe.recvRemoteMessage -> dict not contains ptype, msg: {strMessage}");
			}
		}

		/// <summary>
		/// Stops and disposes the one-shot LB timer; startLBHeart then builds a fresh one.
		/// </summary>
		private void closeLBHeart()
		{
			Log.Information($"closeLBHeart->{_device.Name}");
			if (_tmrLBHeart != null)
			{
				_tmrLBHeart.Elapsed -= fireLBHeartBeat;
				_tmrLBHeart.Dispose();
			}
			_tmrLBHeart = null;
		}

		/// <summary>
		/// Arms a one-shot timer for (times - 5) seconds; for example t = 30 gives 25000 ms, and
		/// the forward-server heartbeat's 10 gives 5000 ms. The interval is fixed when the timer is
		/// first built, and later calls only restart it. Values of 5 or less give a non-positive
		/// interval, which the Timer constructor rejects; the exception is logged and no timer
		/// runs.
		/// </summary>
		private void startLBHeart(int times)
		{
			Log.Debug($"##---->startLBHeart->{times},Name={_device.Name},IsLinked={_device.IsLinked}");
			try
			{
				if (_tmrLBHeart == null)
				{
					_tmrLBHeart = new Timer((times - 5) * 1000);
					_tmrLBHeart.Elapsed += fireLBHeartBeat;
					// check device status once only
					_tmrLBHeart.AutoReset = false;
				}
				_tmrLBHeart.Start();
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "startLBHeart");
			}
		}

		/// <summary>
		/// Because AutoReset is false, another beat happens only after the server sends a new
		/// heartbeat event that restarts the timer.
		/// </summary>
		private void fireLBHeartBeat(object sender, ElapsedEventArgs e)
		{
			Log.Information($"fireLBHeartBeat->{(_device == null ? "" : _device.Info)}");
			sendLBHeartbeat();
		}

		/// <summary>
		/// Goes through Send, so a dead socket on a non-remote-support device causes a reconnect
		/// instead of a send.
		/// </summary>
		private void sendLBHeartbeat()
		{
			Send(HeartLBBeatPost);
		}

		public bool IsAlive => _ws != null && _ws.IsAlive();

		/// <summary>
		/// Handles a server event body. Heartbeat fields rearm the LB timer. "ps" carries the
		/// device's power state: 1 while NoMatch starts check-login. For remote support, 0 without
		/// a heartbeat reports DeviceOffLine. For linked devices, 0 starts a relink on a worker
		/// thread unless the device is battery-offline, and on or off is reported.
		/// </summary>
		private void recvRemoteEvent(JsonObject dict)
		{
			var body = dict.GetObject("body");
			if (body == null) { return; }
			if (body.ContainsKey("heartbeat"))
			{
				var time = body.GetInt("t");
				if (time > 0)
				{
					startLBHeart(time);
				}
			}
			if (body.GetString("command").ContainsEx("/forwardsvr/heartbeat/"))
			{
				startLBHeart(10);
			}
			if (body.ContainsKey("ps"))
			{
				int ps = body.GetInt("ps");
				Log.Information("recvRemoteEvent-> device = {0} ps = {1} LinkState = {2}, Status = {3}", _device.Info, ps, _device.LinkState, _device.Status);
				if (_device.LinkState == LinkDeviceStateEnum.NoMatch && ps == 1)
				{
					_device.LinkState = LinkDeviceStateEnum.NoCheckLogin;
					airSocket.SendCheckLoginCmd(_device, out string pid, _device.IsFirstCheckLogin);
				}
				if (_device.IsRemoteSupport)
				{
					if (ps == 0 && !body.ContainsKey("heartbeat"))
					{
						airSocket.OnCallBack(AirMsgType.DeviceOffLine, _device);
					}
				}
				else
				{
					if (_device.IsLinked)
					{
						if (ps == 0 && !_device.IsBattery_Offline)
						{
							ThreadManager.Shares.Start("recvRemoteEvent.LinkDeviceEx", () =>
							{
								airSocket.LinkDevice(_device, true, AirLinkDeviceType.PSZero, "recvRemoteEvent", false);
							});
						}
						airSocket.OnCallBack(ps == 0 ? AirMsgType.DeviceOff : AirMsgType.DeviceOn, _device);
					}
				}
			}

			// Each array item is a JSON string. Only entries lacking "event" or "data" whose ptype
			// is device_event are forwarded, wrapped as {"msg": ...}; entries with both keys are
			// not forwarded here.
			if (body.ContainsKey("eventarray"))
			{
				var msgs = body.GetArray("eventarray");

				if (msgs != null)
				{
					foreach (var item in msgs)
					{
						var dictMessage = JsonParser.ParseString(((JsonString)item).Value);
						if (dictMessage == null || !dictMessage.ContainsKey("event") ||
							!dictMessage.ContainsKey("data"))
						{
							if (dictMessage.GetString("ptype").Compare("device_event"))
							{
								var mobj = new JsonObject
								{
									{ "msg", dictMessage }
								};
								airSocket.RecvMsg(mobj, "AirDevicePipe.recvRemoteEvent");
							}
							continue;
						}
					}
				}
			}

		}

		/// <summary>
		/// sendvalue is only used for logging, so callers can log the plain body of an encrypted
		/// command. A dead socket drops remote-support text; for other devices it starts
		/// CreateDevicePipe with the device's status and the text is not sent or queued.
		/// </summary>
		public void Send(string sendtext, string sendvalue = "")
		{
			Log.Debug(
				$"AirDevicePipe.Send->{(sendvalue.IsNotEmpty() ? sendvalue : sendtext)},Device: {(_device == null ? "" : _device.Info)}, IsAlive: {IsAlive}");
			if (_device.IsRemoteSupport)
			{
				if (IsAlive)
				{
					_ws.Send(sendtext);
				}
			}
			else
			{
				if (IsAlive)
				{
					_ws.Send(sendtext);
				}
				else
				{
					CreateDevicePipe("AirDevicePipe.Send");
				}
			}

		}

		/// <summary>
		/// Binary sends reconnect using the pipe's own status when the socket is dead; those bytes
		/// are dropped.
		/// </summary>
		public void Send(byte[] bytes)
		{
			if (_ws.IsAlive())
			{
				_ws.Send(bytes, 0, bytes.Length);
			}
			else
			{
				CreateDevicePipe("AirDevicePipe.Post", _wsStatus);
			}
		}

		//websocket heartbeat
		public void StartImeHeartBeat()
		{
			if (_tmrImeHeartBeat == null && AllowStartImeHeartbeat)
			{
				Log.Information($"AirDevicePipe.StartHeartBeat -> start websocket heartbeat: {_device.Info}");
				_hasHeartBeatSuccess = true;
				_tmrImeHeartBeat = new Timer(25000);//25秒
				_tmrImeHeartBeat.Elapsed -= fireImeHeartBeat;
				_tmrImeHeartBeat.Elapsed += fireImeHeartBeat;
				_tmrImeHeartBeat.Start();
				fireImeHeartBeat(null, null);
			}
		}

		/// <summary>
		/// Safe to call repeatedly; the timer is only stopped when one exists.
		/// </summary>
		public void CloseImeHeartBeat()
		{
			if (_tmrImeHeartBeat != null)
			{
				Log.Information($"AirDevicePipe.StopHeartBeat -> stop websocket heartbeat: {_device.Info}");
				_tmrImeHeartBeat.Stop();
				_tmrImeHeartBeat.Dispose();
				_tmrImeHeartBeat = null;
			}
		}

		/// <summary>
		/// Stops only the heartbeat and reports power-saving mode; the socket itself stays open.
		/// </summary>
		public void CloseIme()
		{
			CloseImeHeartBeat();
			airSocket.OnCallBack(AirMsgType.DevicePowerSavingMode, _device);
			Log.Debug($"{_device.Name}->CloseAirIME");
		}

		/// <summary>
		/// Each tick sends "{p}" when the last one was answered, or reconnects when the socket is
		/// dead. If no reply came in 25 s, it stops and pings the phone. An empty ping result takes
		/// the device offline and retries LinkDevice up to 3 times, one second apart, while it
		/// stays offline. A ping reply instead rebuilds the LAN pipe or restarts the WAN heartbeat.
		/// </summary>
		private void fireImeHeartBeat(object sender, ElapsedEventArgs e)
		{
			try
			{
				if (_hasHeartBeatSuccess)
				{
					_hasHeartBeatSuccess = false;
					Log.Debug($"AirDevicePipe.onHeartBeat -> websocket send heartbeat: {_device.Info}");
					if (IsAlive)
					{
						_ws.Send(HeartBeatPost);
					}
					else
					{
						CloseImeHeartBeat();
						CreateDevicePipe("AirDevicePipe.onHeartBeat.1", _wsStatus);
					}
				}
				else
				{
					Log.Debug($"AirDevicePipe.onHeartBeat -> websocket heartbeat failed: {_device.Info}");
					CloseImeHeartBeat();
					// The path, the two numbers and the flags are passed to GetDataFromPhone
					// unchanged; an empty string result is what counts as failure below.
					var result = airSocket.GetDataFromPhone(_device, "/sdctl/comm/ping/", 15, 30, true, false).ToString();
					Log.Debug($"AirDevicePipe.onHeartBeat -> websocket heartbeat ping result: {result}");
					if (result.IsEmpty())
					{
						Close("fireImeHeartBeat");
						_device.Status = AirDeviceStatus.OffLine;
						_device.SetToken7bbEmpty("AirDevicePipe->fireImeHeartBeat");
						airSocket.OnCallBack(AirMsgType.DevicePipeBreak, null, _device);
						for (int i = 0; _device.Status == AirDeviceStatus.OffLine && i < 3; i++)
						{
							SpinWait.SpinUntil(() => { return false; }, 1000);
							Log.Debug($"AirDevicePipe.onHeartBeat -> websocket heartbeat reconnect: {i} {_device.Info}");
							airSocket.LinkDevice(_device, false, AirLinkDeviceType.HeartbeatFailed, "onHeartBeat", false);
						}
						Log.Debug($"AirDevicePipe.onHeartBeat -> websocket heartbeat reconnect result: {_device.Status},{_device.Info}");
						if (_device.IsLinked)
						{
							// The outcome of the retries is reported with the device as the third
							// argument and a null second argument.
							airSocket.OnCallBack(AirMsgType.DevicePipeConnected, null, _device);
						}
						else
						{
							airSocket.OnCallBack(AirMsgType.DevicePipeAutoReconnectFailed, null, _device);
						}
					}
					else
					{
						if (_wsStatus == AirDeviceStatus.Lan)
						{
							CreateDevicePipe("AirDevicePipe.onHeartBeat.2", _wsStatus);
						}
						else
						{
							StartImeHeartBeat();
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirDevicePipe.onHeartBeat");
			}
		}
		#region remote support 

		/// <summary>
		/// Created on first use; initRemoteSupport nulls it, so the next use starts empty.
		/// </summary>
		public Dictionary<string, string> PidKeys
		{
			get
			{
				if (_dictPidKeys == null)
				{
					_dictPidKeys = new Dictionary<string, string>();
				}
				return _dictPidKeys;
			}
		}

		/// <summary>
		/// Lazily created like PidKeys and rebuilt after initRemoteSupport.
		/// </summary>
		private Dictionary<string, JsonObject> recvMessages
		{
			get
			{
				if (_recvMessages == null)
				{
					_recvMessages = new Dictionary<string, JsonObject>();
				}
				return _recvMessages;
			}
		}

		private Dictionary<string, byte[]> remoteSupportKeys
		{
			get
			{
				if (_remoteSupportKeys == null)
				{
					_remoteSupportKeys = new Dictionary<string, byte[]>();
				}
				return _remoteSupportKeys;
			}
		}

		/// <summary>
		/// Lazily created; entries are added by waitRecvMessage and removed by
		/// resetWaitRecvMessage.
		/// </summary>
		private Dictionary<string, ManualResetEvent> waitResult
		{
			get
			{
				if (_waitResult == null)
				{
					_waitResult = new Dictionary<string, ManualResetEvent>();
				}
				return _waitResult;
			}
		}

		/// <summary>
		/// Returns the cached key or derives one: 16 characters sampled from rs_key and 8 from
		/// DeviceID are hex-decoded (8 and 4 bytes), and the first is XORed with the second
		/// repeated, giving an 8-byte key.
		/// </summary>
		private byte[] getRemoteSupportKey(string rs_key)
		{
			var key = remoteSupportKeys.ContainsKey(rs_key) ? remoteSupportKeys[rs_key] : null;

			if (key == null)
			{
				var key1 = makeRemoteSupportKey(rs_key, 16);
				var key2 = makeRemoteSupportKey(_device.DeviceID, 8);
				key = makeRemoteSupportKey(key1, key2);
				remoteSupportKeys[rs_key] = key;
			}
			return key;
		}

		private byte[] makeRemoteSupportKey(string key1, string key2)
		{
			// The XOR is written into number1, whose length sets the result length. Example: 8
			// bytes against 4 uses bytes 0,1,2,3,0,1,2,3 of the second.
			byte[] number1 = key1.FromHexString();
			byte[] number2 = key2.FromHexString();
			int num = 0;

			for (int i = 0; i < number1.Length; ++i)
			{
				number1[i] = (byte)(number1[i] ^ number2[num % number2.Length]);
				++num;
			}

			return number1;
		}

		/// <summary>
		/// Samples len characters at index i*size + i%size with size = token.Length / len. Example:
		/// 32 characters and len 16 give size 2 and indexes 0,3,4,7,8,11,...; len 8 gives size 4
		/// and 0,5,10,15,16,21,26,31. Tokens shorter than len make size 0 and the modulo throws
		/// DivideByZeroException.
		/// </summary>
		private string makeRemoteSupportKey(string token, int len)
		{
			var key = "";
			var size = token.Length / len;
			for (int i = 0; i < len; i++)
			{
				int index = i * size + i % size;
				key += token[index].ToString();
			}

			return key;
		}

		//处理远程请求
		private void recvShareRequest(JsonObject dictMessage)
		{
			if (dictMessage.ContainsKey("body"))
			{
				var body = dictMessage.GetString("body");
				if (body.IsNotEmpty())
				{
					var rs_key = dictMessage.GetString("rskey");
					var etype= dictMessage.GetInt("etype");
					if (etype == 4)
					{
						body = body.GetDecryptString(getRemoteSupportKey(rs_key));
					}
					else if (etype == 1)
					{
						body = body.GetDecryptString(Common.Get_New_Key);
					}
					if(etype==4 && body.Compare(dictMessage.GetString("body")))
					{
						body = body.GetDecryptString(Common.Get_New_Key);
					}
					Log.Debug($"----->recvShareRequest->{body},deviceid={_device.DeviceID}");

					var dict = JsonParser.ParseString(body);
					if (dict != null)
					{
						var cmd = dict.GetString("command");
						var pid = dict.GetString("pid");
						// Every parsed request is acknowledged with code 1 before any callback
						// runs, so a slow handler does not delay the reply.
						replyResponse(pid, cmd, rs_key);

						if (cmd.Compare(cntUrlRemoteSupportVoip))
						{
							airSocket.OnCallBack(AirMsgType.VoipState, dict.GetInt("type"), _device);
						}
						else if (cmd.Compare(cntUrlRemoteSupportDisconnect))
						{
							airSocket.OnCallBack(AirMsgType.RtcUserDisconnected, dict.GetInt("type"), _device);
						}
						else if (cmd.Compare(cntUrlRemoteSupportStreamStatus))
						{
							if (dict.GetInt("status_code") == 3)
							{
								airSocket.OnCallBack(AirMsgType.RtcUserCancelConnect, _device);
							}
						}
						else if (cmd.Compare(cntUrlRemoteSupportBroadcast))
						{
							// Codes 0 to 4 map to screenshot and screen-share callbacks, and code
							// 2 also marks the mirror paused; other codes are ignored.
							var code = dict.GetInt("code");
							switch (code)
							{
								case 0:
									airSocket.OnCallBack(AirMsgType.CloseScreenshot, _device);
									break;
								case 1:
									airSocket.OnCallBack(AirMsgType.StartScreensharing, _device);
									break;
								case 2:
									_device.AirMirror.IsPause = true;
									airSocket.OnCallBack(AirMsgType.PauseScreensharing, _device);
									break;
								case 3:
									airSocket.OnCallBack(AirMsgType.ResumeScreensharing, _device);
									break;
								case 4:
									airSocket.OnCallBack(AirMsgType.StartupPluginFail, _device);
									break;

							}
						}
						else if (cmd.Compare(cntUrlRemoteSupportSendText))
						{
							var data = dict.GetObject("data");
							if (data != null)
							{
								var deviceId = data.GetString("sender_id");
								// The callback is raised for the sending SOS device, not for this
								// pipe's device; senders not found in SOSDevices are dropped.
								var sosDev = airSocket.SOSDevices.Find(aa => aa.DeviceID.Compare(deviceId));
								if (sosDev != null)
								{
									airSocket.OnCallBack(AirMsgType.SOSReceivedText, data, sosDev);
								}
							}
						}
						else if (cmd.Compare(cntUrlRemoteSupportSendFile))
						{
							var data = dict.GetObject("data");
							if (data != null)
							{
								var deviceId = data.GetString("sender_id");
								var sosDev = airSocket.SOSDevices.Find(aa => aa.DeviceID.Compare(deviceId));
								if (sosDev != null)
								{
									airSocket.OnCallBack(AirMsgType.SOSReceivedFile, data, sosDev);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds a code 1 acknowledgement for pid. A connect request also gets the MQTT key,
		/// screen_ready and a device_info block about this computer. It is sent as a response
		/// envelope, encrypted with rs_key or the device's RS_Key.
		/// </summary>
		private void replyResponse(string pid, string cmd = "", string rs_key = "")
		{
			var body = new JObject();
			body.Add("code", 1);
			body.Add("pid", pid);

			if (cmd.Compare(cntUrlRemoteSupportConnect))
			{
				body.Add("ak", _device.MqttKey);
				body.Add("screen_ready", true);

				var data = new JObject();
				data.Add("name", Common.GetComputerName());
				data.Add("unique_id", AirSocket.Shares.DeviceID);
				data.Add("local_ip", Common.GetIPAddress());
				data.Add("manu", "Apple");
				data.Add("model", "Mac");
				data.Add("use_wifi", 1);
				data.Add("device_type", AirHelper.Device_Type);
				data.Add("app_version", Common.GetVersionNumber());
				data.Add("os_version", Common.GetSoftVersion());
				body.Add("device_info", data);
			}

			SendRemoteSupportCmd(body.ToString(Newtonsoft.Json.Formatting.None), cntRemoteSupport_ResponseKey, rs_key);
		}

		/// <summary>
		/// Decrypts like recvShareRequest but without the fixed-key fallback, then routes by pid.
		/// The connect pid is tested first: its reply goes to airSocket and, with code 1, starts
		/// the heartbeat. A heartbeat reply with code 1 releases the heartbeat thread. Any other
		/// reply is stored and its waiter released.
		/// </summary>
		private void recvShareResponse(JsonObject dictMessage)
		{
			if (dictMessage.ContainsKey("body"))
			{
				var body = dictMessage.GetString("body");
				if (body.IsNotEmpty())
				{
					var rs_key = dictMessage.GetString("rskey");
					var etype = dictMessage.GetInt("etype");
					if (etype == 4)
					{
						body = body.GetDecryptString(getRemoteSupportKey(rs_key));
					}
					else if (etype == 1)
					{
						body = body.GetDecryptString(SeldeVia.Common.Get_New_Key);
					}
					Log.Debug($"=======>recvShareResponse={body}");

					var dict = JsonParser.ParseString(body);
					if (dict != null)
					{
						var pid = dict.GetString("pid");
						if (pid.Compare(getPid(cntUrlRemoteSupportConnect)))
						{
							airSocket.RecvResponse(_device, dict);
							if (dict.GetInt("code") == 1)
							{
								startRemoteSupportHeartBeat();
							}
						}
						else if (pid.Compare(getPid(cntUrlRemoteSupportHeartbeat)))
						{
							if (dict.GetInt("code") == 1)
							{
								rsheartBeartSuccess = true;
							}
						}
						else
						{
							recvMessages[pid] = dict;
							resetWaitRecvMessage(pid);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns an empty string when no command of that kind was sent since the last reset.
		/// </summary>
		private string getPid(string key)
		{
			if (PidKeys.ContainsKey(key))
			{
				return PidKeys[key];
			}
			return "";
		}

		/// <summary>
		/// Nulls the pid, wait and reply maps so that the lazy getters rebuild them; blocked
		/// waiters are not released, and cached keys are kept.
		/// </summary>
		private void initRemoteSupport()
		{

			if (_dictPidKeys != null)
			{
				_dictPidKeys.Clear();
			}
			_dictPidKeys = null;
			if (_waitResult != null)
			{
				_waitResult.Clear();
			}
			_waitResult = null;

			if (_recvMessages != null)
			{
				_recvMessages.Clear();
			}
			_recvMessages = null;
		}

		/// <summary>
		/// Needs the device's RS_Key, or nothing is sent. The pid is recorded under the connect URL
		/// so that the reply can start the heartbeat; the body carries this computer's, the
		/// company's and the user's details.
		/// </summary>
		private void sendRemoteSupportConnectCmd(string cmd)
		{
			try
			{
				if (_device.RS_Key.IsEmpty()) { return; }
				var pid = createPid(cntUrlRemoteSupportConnect);

				var deviceInfo = new JObject();
				deviceInfo.Add("name", Common.GetComputerName());
				deviceInfo.Add("unique_id", airSocket.DeviceID);
				deviceInfo.Add("local_ip", Common.GetIPAddress());
				deviceInfo.Add("manu", "mac");
				deviceInfo.Add("model", "");
				deviceInfo.Add("use_wifi", 0);
				deviceInfo.Add("device_type", AirHelper.Device_Type);
				deviceInfo.Add("app_version", Common.GetVersionNumber());

				var companyInfo = new JObject();
				companyInfo.Add("id", airSocket.User.AccountId);
				companyInfo.Add("name", airSocket.User.CompanyName);
				companyInfo.Add("observer_name", airSocket.User.NickName);

				var userInfo = new JObject();
				userInfo.Add("account_id", airSocket.User.AccountId);
				userInfo.Add("nickname", airSocket.User.NickName);
				userInfo.Add("avater", airSocket.User.Logo_Url);
				userInfo.Add("mail", airSocket.User.Account);
				var body = new JObject();
				body.Add("command", cmd);
				body.Add("pid", pid);
				body.Add("device_info", deviceInfo);
				body.Add("company_info", companyInfo);
				body.Add("user_info", userInfo);
				SendRemoteSupportCmd(body.ToString(Newtonsoft.Json.Formatting.None), cntRemoteSupport_RequestKey);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "sendRemoteSupportConnectCmd");
			}
		}

		/// <summary>
		/// Fire-and-forget; the gesture's pid is recorded but nothing waits for its reply.
		/// </summary>
		public void SendRemoteSupportGesture(GestureTypeEnum type,int x,int y,int count=0, string rs_key = "")
		{
			var pid = createPid(cntUrlRemoteSupportGesture);
			var body = new JObject();
			body.Add("command", cntUrlRemoteSupportGesture);
			body.Add("type", (int)type);
			body.Add("pid", pid);
			body.Add("count", count);
			body.Add("x", x);
			body.Add("y", y);
			SendRemoteSupportCmd(body.ToString(Newtonsoft.Json.Formatting.None), cntRemoteSupport_RequestKey, rs_key);

		}

		/// <summary>
		/// With waitResult set, blocks up to 30 s and returns true only for a reply with code 1;
		/// without waiting it always returns false.
		/// </summary>
		public bool SendVoipState(VoipStateEnum state, bool waitResult, string rs_key = "")
		{
			var pid = createPid(cntUrlRemoteSupportVoip);
			var body = new JObject();
			body.Add("command", cntUrlRemoteSupportVoip);
			body.Add("type", (int)state);
			body.Add("pid", pid);
			SendRemoteSupportCmd(body.ToString(Newtonsoft.Json.Formatting.None), cntRemoteSupport_RequestKey, rs_key);
			if (waitResult)
			{
				waitRecvMessage(pid);
				var dict = getRecvMessage(pid);
				if (dict != null)
				{
					return dict.GetInt("code") == 1;
				}
			}

			return false;
		}

		public void SendScreenReady(string rs_key = "")
		{
			var pid = createPid(cntUrlRemoteSupportRequestScreenShare);
			var body = new JObject();
			body.Add("command", cntUrlRemoteSupportRequestScreenShare);
			body.Add("pid", pid);
			SendRemoteSupportCmd(body.ToString(Newtonsoft.Json.Formatting.None), cntRemoteSupport_RequestKey, rs_key);
			// The callback is raised right after sending, without waiting for a reply.
			airSocket.OnCallBack(AirMsgType.SendScreenReady, _device);
		}

		public void SendStreamStatus(RemoteSupportStreamStatus status, string rs_Key = "")
		{
			var pid = createPid(cntUrlRemoteSupportStreamStatus);
			var body = new JObject();
			body.Add("command", cntUrlRemoteSupportStreamStatus);
			body.Add("pid", pid);
			body.Add("status_code", (int)status);

			SendRemoteSupportCmd(body.ToString(Newtonsoft.Json.Formatting.None), cntRemoteSupport_RequestKey, rs_Key);
		}

		/// <summary>
		/// Uses the task's pid so that the reply can be tied to the task. Blocks up to 30 s and
		/// returns the reply, or null on timeout; timestamp is in milliseconds and expire in Unix
		/// seconds, both as strings.
		/// </summary>
		public JsonObject SendRemoteSupportFile(TaskInfo taskInfo)
		{
			var pid = createPid(cntUrlRemoteSupportSendFile, taskInfo.Pid.ToString());

			var preview = new JObject();
			preview.Add("height", (int)taskInfo.ImageSize.Height);
			preview.Add("width", (int)taskInfo.ImageSize.Width);

			var data = new JObject();
			data.Add("file_type", (int)taskInfo.FileType);
			data.Add("file_name", taskInfo.FileName);
			data.Add("file_hash", taskInfo.CloudHash);
			data.Add("file_size", taskInfo.FileSize);
			data.Add("duration", taskInfo.Duration);
			data.Add("timestamp", DateTimeHelper.CurrentUnixMilliseconds.ToString());
			data.Add("sender_id", airSocket.DeviceID);
			data.Add("download_url", taskInfo.Download_Url);
			data.Add("thumb_url", taskInfo.Thumb_Url);
			data.Add("expire", DateTimeHelper.ToUnixSeconds(taskInfo.ExpireTime).ToString());
			data.Add("image_size", preview);

			var body = new JObject();
			body.Add("command", cntUrlRemoteSupportSendFile);
			body.Add("pid", pid);
			body.Add("data", data);

			SendRemoteSupportCmd(body.ToString(Newtonsoft.Json.Formatting.None), cntRemoteSupport_RequestKey);

			waitRecvMessage(pid);
			return getRecvMessage(pid);
		}

		/// <summary>
		/// Fire-and-forget, like the gesture command.
		/// </summary>
		public void SendRemoteSupportTip(string tip, int tipType, string value)
		{
			var pid = createPid(cntUrlRemoteSupportSendTip);
			var data = new JObject();
			data.Add("content", tip);
			data.Add("type", tipType);
			data.Add("value", value);
			data.Add("timestamp", DateTimeHelper.CurrentUnixMilliseconds);
			data.Add("sender_id", airSocket.DeviceID);

			var body = new JObject();
			body.Add("command", cntUrlRemoteSupportSendTip);
			body.Add("pid", pid);
			body.Add("data", data);
			SendRemoteSupportCmd(body.ToString(Newtonsoft.Json.Formatting.None), cntRemoteSupport_RequestKey);
		}

		/// <summary>
		/// Same wait-and-take pattern as SendRemoteSupportFile, with the text as content.
		/// </summary>
		public JsonObject SendRemoteSupportText(TaskInfo taskInfo)
		{
			var pid = createPid(cntUrlRemoteSupportSendText, taskInfo.Pid.ToString());

			var data = new JObject();
			data.Add("content", taskInfo.Body);
			data.Add("timestamp", DateTimeHelper.CurrentUnixMilliseconds);
			data.Add("sender_id", airSocket.DeviceID);

			var body = new JObject();
			body.Add("command", cntUrlRemoteSupportSendText);
			body.Add("pid", pid);
			body.Add("data", data);
			SendRemoteSupportCmd(body.ToString(Newtonsoft.Json.Formatting.None), cntRemoteSupport_RequestKey);

			waitRecvMessage(pid);
			return getRecvMessage(pid);
		}

		//获取设备信息
		public JsonObject GetRemoteSupportDeviceInfo(long lpid, string rs_key = "")
		{
			var pid = createPid(cntUrlRemoteSupportDeviceInfo);
			var body = new JObject();
			body.Add("command", cntUrlRemoteSupportDeviceInfo);
			body.Add("pid", pid);
			SendRemoteSupportCmd(body.ToString(Newtonsoft.Json.Formatting.None), cntRemoteSupport_RequestKey, rs_key);

			waitRecvMessage(pid);
			var result = getRecvMessage(pid);
			if (result == null)
			{
				result = new JsonObject();
			}
			result.Add("load_pid", lpid);
			return result;
		}

		public void SendStopRemoteSupportCmd(string rs_key = "")
		{
			var pid = createPid(cntUrlRemoteSupportDisconnect);
			var body = new JObject();
			body.Add("command", cntUrlRemoteSupportDisconnect);
			body.Add("pid", pid);
			SendRemoteSupportCmd(body.ToString(Newtonsoft.Json.Formatting.None), cntRemoteSupport_RequestKey, rs_key);
		}

		/// <summary>
		/// Uses rs_key when given, else the device's RS_Key; an empty key is only logged. The body
		/// is encrypted with the key derived from it and wrapped in an envelope whose etype "4"
		/// tells the receiver which key to use. The plain body is passed to Send for logging;
		/// failures are logged.
		/// </summary>
		public void SendRemoteSupportCmd(string body, string ptype = cntRemoteSupport_RequestKey, string rs_key = "")
		{
			try
			{
				var rsbody = body;
				var key = rs_key.IsEmpty() ? _device.RS_Key : rs_key;
				if (key.IsEmpty())
				{
					Log.Information($"{_device.Info} rskey is empty");
				}

				body = body.GetEncryptString(getRemoteSupportKey(key));

				var dict = new JObject();
				dict.Add("from", "mac");
				dict.Add("ver", Common.GetVersionNumber());
				dict.Add("ptype", ptype);
				dict.Add("bid", DateTimeHelper.CurrentUnixMilliseconds);
				dict.Add("etype", "4");
				dict.Add("rskey", key);
				dict.Add("body", body);

				var cmd = dict.ToString(Newtonsoft.Json.Formatting.None);
				Send(cmd, rsbody);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SendRemoteSupport");
			}
		}

		/// <summary>
		/// Returns true only when a reply with code 1 arrives within 30 s.
		/// </summary>
		public bool SetRemoteSupportConfig(JObject data, string rs_key = "")
		{
			var pid = createPid(cntUrlRemoteSupportSetConfig);
			var body = new JObject();
			body.Add("command", cntUrlRemoteSupportSetConfig);
			body.Add("pid", pid);
			body.Add("data", data);
			SendRemoteSupportCmd(body.ToString(Newtonsoft.Json.Formatting.None), cntRemoteSupport_RequestKey, rs_key);

			waitRecvMessage(pid);
			var dict = getRecvMessage(pid);
			return dict != null && dict.GetInt("code") == 1;
		}

		/// <summary>
		/// Forces the next use of this rskey to derive its key again.
		/// </summary>
		public void RemoveRemoteSupportKey(string rs_key)
		{
			if (remoteSupportKeys.ContainsKey(rs_key))
			{
				remoteSupportKeys.Remove(rs_key);
			}
		}

		/// <summary>
		/// Uses vpid when given, else the device's CurrentPid, and records it as the latest pid for
		/// that command, replacing any earlier one.
		/// </summary>
		private string createPid(string key, string vpid = "")
		{
			var pid = vpid.IsNotEmpty() ? vpid : _device.CurrentPid;
			PidKeys[key] = pid;
			return pid;
		}

		/// <summary>
		/// Take-once: the reply is removed as it is returned, so a second call for the same pid
		/// gets null.
		/// </summary>
		private JsonObject getRecvMessage(string pid)
		{
			JsonObject dict = null;
            if (recvMessages.ContainsKey(pid))
            {
                dict = recvMessages[pid];
                recvMessages.Remove(pid);
            }
			return dict;
		}

		/// <summary>
		/// Registers a fresh event, then blocks up to timeout seconds. A reply that arrives before
		/// registration is still stored in recvMessages, so the waiter finds it after timing out.
		/// </summary>
		private void waitRecvMessage(string pid, int timeout = 30)
		{
			waitResult[pid] = new ManualResetEvent(false);
			waitResult[pid].Reset();
			waitResult[pid].WaitOne(timeout * 1000);
		}

		/// <summary>
		/// Signals and forgets the waiter; with no waiter registered, only the stored reply
		/// remains.
		/// </summary>
		private void resetWaitRecvMessage(string pid)
		{
            if (waitResult.ContainsKey(pid))
            {
                waitResult[pid].Set();

                waitResult.Remove(pid);
            }
		}

		/// <summary>
		/// Setting true also signals the heartbeat thread waiting on rsheartBeatWaitDone; setting
		/// false only stores the value.
		/// </summary>
		private bool rsheartBeartSuccess
		{
			get
			{
				return _rsheartBeartSuccess;
			}
			set
			{
				if (value && _rsheartBeatWaitDone != null)
				{
					_rsheartBeatWaitDone.Set();
				}
				_rsheartBeartSuccess = value;
			}
		}

		private ManualResetEvent rsheartBeatWaitDone
		{
			get
			{
				if (_rsheartBeatWaitDone == null)
				{
					_rsheartBeatWaitDone = new ManualResetEvent(false);
				}
				return _rsheartBeatWaitDone;
			}
		}

		/// <summary>
		/// Only one timer is kept: it fires at once, then every _rsheartBeatInterval ms until the
		/// fire method pauses it.
		/// </summary>
		private void startRemoteSupportHeartBeat()
		{
			if (_tmrRSHeartBeat == null)
			{
				Log.Verbose($"start remote support heartBeat -> name: {_device.Info}");
				var  callback = new TimerCallback((state) =>
				{
					tmrRSHeartBeat_FireMethod();
				});
				_tmrRSHeartBeat = new System.Threading.Timer(callback, null, 0, _rsheartBeatInterval);
			}
		}

		/// <summary>
		/// Disposing the timer makes a running fire method leave its loop at the next null check.
		/// </summary>
		private void closeRemoteSupportHeartBeat()
		{
			try
			{
				if (_tmrRSHeartBeat != null)
				{
					_tmrRSHeartBeat.Dispose();
					_tmrRSHeartBeat = null;
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirMirror.StopHeartBeat");
			}
		}

		/// <summary>
		/// Registers dev's pid as the latest heartbeat pid, so after a round the last SOS device's
		/// pid wins. The command is encrypted with dev's RS_Key but sent on this pipe's socket.
		/// </summary>
		private void sendRSHeartbeat(AirDevice dev)
		{
			var pid = createPid(cntUrlRemoteSupportHeartbeat, dev.CurrentPid);
			var body = new JObject();
			body.Add("command", cntUrlRemoteSupportHeartbeat);
			body.Add("pid", pid);
			Log.Debug($"sendRSHeartbeat->{_device.Info}");
			SendRemoteSupportCmd(body.ToString(Newtonsoft.Json.Formatting.None), cntRemoteSupport_RequestKey, dev.RS_Key);
		}

		/// <summary>
		/// Pauses the timer so that rounds never overlap, then makes up to 3 attempts, each waiting
		/// 3 s for a reply. Success restores the 5 s period; failure leaves the timer paused and
		/// reports RtcDisconnected, for example about 9 s after a silent peer.
		/// </summary>
		private void tmrRSHeartBeat_FireMethod()
		{
			try
			{
				_tmrRSHeartBeat?.Change(Timeout.Infinite, Timeout.Infinite);

				int retryCount = 0, maxRetries = 3;
				do
				{
					if (_tmrRSHeartBeat == null)
					{
						return;
					}

					rsheartBeartSuccess = false;
					sendRSHeartbeat(_device);
					foreach (var item in airSocket.SOSDevices)
					{
						sendRSHeartbeat(item);
					}
					// A reply that arrives between the sends and this Reset loses its signal but
					// not its flag, so the 3 s wait runs out and the success check below still
					// passes.
					rsheartBeatWaitDone.Reset();
					rsheartBeatWaitDone.WaitOne(3000);
					if (rsheartBeartSuccess)
					{
						break;
					}
					retryCount++;
				} while (retryCount < maxRetries);

				if (rsheartBeartSuccess)
				{
					_tmrRSHeartBeat?.Change(_rsheartBeatInterval, _rsheartBeatInterval);
				}
				else
				{
					Log.Information($"AirDevicePipe.tmrRSHeartBeat_FireMethod -> heart beat falure, Name={_device.Info}");
					airSocket?.OnCallBack(AirMsgType.RtcDisconnected, _device);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirMirror.tmrHeartBeat_FireMethod");
			}
		}

		#endregion
	}
}
