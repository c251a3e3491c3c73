/*
 * Keeps one WebSocket pipe per AirDevice, opens it over the LAN or WAN, parses what arrives and
 * watches that the link stays alive. CreateDevicePipe picks a URL from the device state and hands
 * it to WsIsEmpty. WsIsEmpty closes any earlier socket, builds a new one and wires its events.
 * Text messages are queued and drained one at a time into ProcessLanData or ProcessWanData, which
 * pass results to the shared AirSocket through callbacks. A 25-second ping timer or a one-shot
 * resend timer checks liveness. The remote-support (SOS) region sends AES-wrapped commands, waits
 * on per-pid events for replies and runs its own keep-alive loop.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Threading;
using SeldeVia;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using SuperSocket.ClientEngine;
using WebSocket4Net;
using Timer = System.Timers.Timer;

namespace GarroVik
{
    /// <summary>
    /// Most work happens on WebSocket event threads and timer threads. _status is fixed when a pipe
    /// is opened and decides both the URL and which parser handles incoming text.
    /// </summary>
    public class AirDevicePipe : NSObject
    {
        /// <summary>
        /// Holds one separator string: the character with code 5. ProcessLanData splits a LAN frame
        /// on it, because one frame can carry several JSON messages.
        /// </summary>
        private readonly string[] strDeimilter;
        private readonly AirDevice theDevice;
        private WebSocket ws;
        private int _currentReconnectCounter;
        private long _connectTimestamp;
        /// <summary>
        /// Liveness flag for the ping timer. A tick clears it and sends a ping. A LAN message or a
        /// WAN "pong" sets it again. If it is still false at the next tick, the pong was missed.
        /// </summary>
        private bool isSendingPing;
        private Timer pingSenderTimer;
        /// <summary>
        /// Serializes CreateDevicePipe, so two callers cannot build sockets at the same time.
        /// </summary>
        private readonly object locker = new object();
        /// <summary>
        /// Ensures queued messages are processed one at a time, even when MessageReceived fires on
        /// several threads.
        /// </summary>
        private readonly object lockerProcess = new object();
        private Queue<string> Queue = new Queue<string>();
        /// <summary>
        /// The mode the current pipe was opened with. Default means it has not yet been resolved
        /// from the device.
        /// </summary>
        private AirDeviceStatus _status = AirDeviceStatus.Default;
        /// <summary>
        /// One-shot timer started from pong data (retryBindTime or busy). When it fires it sends a
        /// ping.
        /// </summary>
        private Timer WsPipeMonitorTimer;
        /// <summary>
        /// Maps a remote-support command type to the pid last used for it. RecvSOSResponse uses
        /// this to recognize which reply belongs to which command.
        /// </summary>
        private Dictionary<string, string> _pidKeys;
        /// <summary>
        /// Events that callers block on while waiting for a remote-support reply with a given pid.
        /// </summary>
        private Dictionary<string, ManualResetEvent> _SosPidResultEvent;
        /// <summary>
        /// Cache of derived AES keys, indexed by the sos key string they were derived from.
        /// </summary>
        private Dictionary<string, byte[]> _SosPid2Key;
        /// <summary>
        /// Replies stored by pid until the waiting caller collects them in sos_GetJsonResult.
        /// </summary>
        private Dictionary<string, JsonObject> _SosPidResult;
        /// <summary>
        /// Remote-support keep-alive timer. Its callback stops it and reschedules it itself.
        /// </summary>
        private System.Threading.Timer heartBeatTimer0;
        /// <summary>
        /// Interval in milliseconds between remote-support keep-alive checks.
        /// </summary>
        private int CHECK_REMOTE_SUPPORT_DECIVE_STATE_TIMED = 5000;
        private bool _webSocket0HeartBeat;
        private ManualResetEvent _remoteSupportHeardBeatEvent;
        public event EventHandler<DataReceivedEventArgs> WebSocketDataReceived;
        public long RunTimestamp => _connectTimestamp;
        public AirDeviceStatus Status => _status;

        /// <summary>
        /// isSendingPing starts true, so the first heartbeat tick sends a ping instead of treating
        /// the link as silent.
        /// </summary>
        public AirDevicePipe(AirDevice dev)
        {
            isSendingPing = true;
            strDeimilter = new string[] { System.Text.Encoding.UTF8.GetString(new byte[] { 5 }) };
            theDevice = dev;
        }

        /// <summary>
        /// Every callback and forwarded message goes to the single shared AirSocket instance.
        /// </summary>
        private AirSocket csk => AirSocket.Shares;

        /// <summary>
        /// Masks a token for logs. An empty value logs as "" and anything else as six asterisks, so
        /// the log shows only whether a token exists.
        /// </summary>
        private static string HideSecret(string value)
        {
            return value.IsEmpty() ? "" : "******";
        }

        /// <summary>
        /// Returns true only when a non-empty URL was found and Open was called on a new socket.
        /// Whether the connection succeeds is reported later through Ws_Opened or Ws_Error. Returns
        /// false when there is no device, no network, no usable route, or an exception.
        /// </summary>
        public bool CreateDevicePipe(string fromModule, AirDeviceStatus status = AirDeviceStatus.Default)
        {
            try
            {
                // The timestamp is recorded before any check, so RunTimestamp reflects the last
                // attempt even when the attempt fails.
                _connectTimestamp = DateTimeHelper.CurrentUnixMilliseconds;
                if (theDevice == null || (!SCNetworkReachability.Shares.NetworkIsConnected))
                {
                    return false;
                }

                lock (locker)
                {
                    Log.Information("打开设备PIPE [ {0} ] [ {1} ] [ {2} ] [ {3} ] [ {4} ] [ {5} ]",
                        theDevice.Info,
                        fromModule,
                        status,
                        theDevice.NetOption.IPAddress,
                        theDevice.NetOption.SocketPort,
                        HideSecret(theDevice.Token7bb)
                    );
                    var url = "";
                    // An explicit status from the caller overrides the device's own status.
                    // Reconnect paths pass _status so the pipe keeps its mode.
                    _status = status == AirDeviceStatus.Default ? theDevice.Status : status;
                    if (_status == AirDeviceStatus.Lan)
                    {
                        // On the LAN, a device that allows TLS 1.2 gets the secure URL on WSSPort.
                        // Otherwise it gets the plain URL on SocketPort. Both carry Token7bb.
                        if (theDevice.AllowTls12())
                        {
                            url = string.Format(Common.WSS_URL_FORMATER, theDevice.NetOption.IPAddress, theDevice.NetOption.WSSPort,
                                theDevice.Token7bb);
                        }
                        else
                        {
                            url = string.Format(Common.WS_URL_FORMATER, theDevice.NetOption.IPAddress, theDevice.NetOption.SocketPort,
                                theDevice.Token7bb);
                        }
                    }
                    else if (_status == AirDeviceStatus.Wan && !theDevice.LBSData.IsEmpty())
                    {
                        // After a socket error on a normal (non-remote-support) device, the
                        // real-data URL is fetched again before reconnecting, rather than reusing
                        // the failed one.
                        if (!theDevice.IsRemoteSupport && theDevice.IsSocketError)
                        {
                            theDevice.LBSData.RealDataUrl = theDevice.GetRealDataUrl(theDevice.IsSocketError);
                        }

                        // Remote-support pipes use the LBS URL as it is. Normal pipes get the
                        // basic client info appended.
                        url = theDevice.IsRemoteSupport ? theDevice.LBSData.RealDataUrl : WebHelper.Share.AppendBasicInfoToUrl(theDevice.LBSData.RealDataUrl, true, true);
                    }
                    else
                    {
                        // Neither a LAN route nor WAN LBS data exists, so the pipe is reported
                        // broken instead of opened.
                        csk.OnCallBack(AirMsgType.DevicePipeBreak, theDevice);
                        return false;
                    }

                    return WsIsEmpty(url);
                }
            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception e)
            {
                Log.Warning(e, "打开设备PIPE错误");
            }

            return false;
        }


        /// <summary>
        /// Returns false for an empty URL without touching the current socket. Otherwise it returns
        /// true once Open has been issued.
        /// </summary>
        private bool WsIsEmpty(string url)
        {

            if (url.IsEmpty())
            {
                return false;
            }

            // The earlier socket must be torn down first. Close also stops the timers and clears
            // the SOS pid maps, so every new pipe starts with clean remote-support state.
            Close("重新建立PIPE");
            ws = new WebSocket(url, "", null, null, string.Format(AirSetting.UrlGarroVik, AirConfig.Shares.FilterLanguageName), "", WebSocketVersion.None, null,
                SslProtocols.None, 0);

            if (theDevice.AllowTls12())
            {
                // Certificate chain and host-name errors are accepted only on the LAN. A device
                // reached by local IP address cannot present a certificate that matches it.
                ws.Security.AllowCertificateChainErrors = _status == AirDeviceStatus.Lan;
                ws.Security.AllowNameMismatchCertificate = _status == AirDeviceStatus.Lan;
            }
            if(_status == AirDeviceStatus.Wan)
            {
                // WAN connections are limited to TLS 1.0 through 1.2.
                ws.Security.EnabledSslProtocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
            }

            ws.Opened += Ws_Opened;
            ws.Closed += Ws_Closed;
            ws.Error += Ws_Error;
            ws.MessageReceived += Ws_MessageReceived;
            ws.DataReceived += Ws_DataReceived;
            // Open returns before the connection is made. The result arrives through the handlers
            // attached above.
            ws.Open();
            return true;
        }

        public WebSocket WebSocket => ws;

        /// <summary>
        ///     关闭连接通道
        ///     只是关闭PIPE通道，业务逻辑在UI这一层
        ///     这里不做任何跟UI相关的操作
        ///     所有PIPE的行为影响都认为是其UI设备方面的主动行为，pipe中不做任何UI修改，业务逻辑流完全由UI方面的行为引导
        /// </summary>
        public void Close(string fromModule)
        {
            Log.Information("关闭设备PIPE [ {0} ] [ {1} ]", theDevice == null ? "" : theDevice.Info, fromModule);
            try
            {
                if (ws != null)
                {
                    // Handlers are detached before Close and Dispose. Otherwise the socket's own
                    // Closed event would reach Ws_Closed, which calls Close again.
                    ws.Opened -= Ws_Opened;
                    ws.Closed -= Ws_Closed;
                    ws.Error -= Ws_Error;
                    ws.MessageReceived -= Ws_MessageReceived;
                    ws.DataReceived -= Ws_DataReceived;
                    if (ws.IsAlive())
                    {
                        ws.Close();
                    }

                    ws.Dispose();
                    ws = null;
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "关闭设备PIPE错误");
            }
            finally
            {
                // Runs even if closing the socket threw, so the device never stays marked as
                // having an open SOS socket.
                if (theDevice != null)
                {
                    theDevice.IsOpenSOSWebSocket = false;
                }
            }

            // Every timer tied to this pipe is stopped, and the pid maps are cleared. The
            // derived-key cache in dictEncryptKey is kept.
            StopResendTimer();
            if (theDevice.IsRemoteSupport)
            {
                CloseRemoteSupportHeartBeat();
            }

            CloseImeHeartBeat();
            ResetSOSPageKey();
        }

        /// <summary>
        /// For a remote-support device, only the first open after a close reports the session
        /// ("1"). IsOpenSOSWebSocket blocks repeats until Close or Ws_Error clears it.
        /// </summary>
        private void Ws_Opened(object sender, EventArgs e)
        {
            Log.Information("工作线程 打开设备PIPE", theDevice?.Info, _status);

            if (theDevice.IsRemoteSupport)
            {
                if (!theDevice.IsOpenSOSWebSocket)
                {
                    theDevice.IsOpenSOSWebSocket = true;
                    ResetSOSPageKey();
                    StartSOSByReport("1");
                }
            }
            else
            {
                // A normal device resets its reconnect state. On the WAN, an unknown link becomes
                // NoMatch, which device_login_response and the pong onLine check wait for. On the
                // LAN, the ping timer is restarted and the pipe is reported connected.
                _currentReconnectCounter = 0;
                theDevice.IsSocketError = false;
                if (_status == AirDeviceStatus.Wan)
                {
                    if (theDevice.LinkState == LinkDeviceStateEnum.Unknow)
                    {
                        theDevice.LinkState = LinkDeviceStateEnum.NoMatch;
                    }
                }
                else
                {
                    CloseImeHeartBeat();
                    StartImeHeartBeat();
                    csk.OnCallBack(AirMsgType.DevicePipeConnected, theDevice);
                }
            }

            // Every open ends with a ping, so the peer answers and the liveness flag is refreshed.
            SendPing();
        }

        private void Ws_Closed(object sender, EventArgs e)
        {
            // Events from a socket that is no longer current are ignored. This check and the ones
            // like it rely on Close setting ws to null.
            if (!sender.Equals(ws))
            {
                return;
            }

            var act = "WS关闭事件";
            Log.Information("工作线程 关闭设备PIPE", theDevice?.Info, _status);
            // The break is reported before Close. After Close, the device is marked offline.
            csk.OnCallBack(AirMsgType.DevicePipeBreak, theDevice);
            Close(act);
            theDevice.Status = AirDeviceStatus.OffLine;
        }

        private void Ws_Error(object sender, ErrorEventArgs e)
        {
            if (!sender.Equals(ws))
            {
                return;
            }

            var emsg = e.Exception?.ToString();
            Log.Information("工作线程发生异常，准备关闭设备PIPE", theDevice?.Info, _status, emsg);
            theDevice.IsOpenSOSWebSocket = false;
            theDevice.IsSocketError = true;
            if (_status == AirDeviceStatus.Wan)
            {
                theDevice.LinkState = LinkDeviceStateEnum.ConnectToDataAddressFailed;
            }

            // A refused connection on the LAN means nothing is listening at the stored address.
            // The device goes offline and its token is cleared, so the next attempt does not reuse
            // it.
            if (e.Exception.GetType().IsEqualOrSubclassOf<SocketException>() &&
                _status == AirDeviceStatus.Lan &&
                ((SocketException)e.Exception).SocketErrorCode == SocketError.ConnectionRefused)
            {
                theDevice.Status = AirDeviceStatus.OffLine;
                theDevice.SetToken7bbEmpty("出现在Ws_Error");
            }

            csk.OnCallBack(AirMsgType.IsSocketError, theDevice);
            // Normal devices reconnect by themselves after a one-second pause. Remote-support
            // pipes do not reconnect here.
            if (!theDevice.IsRemoteSupport)
            {
                //延时1000毫秒打开 websocket ，直接打开websocket会报异常
                SpinWait.SpinUntil(() =>
                {
                    return false;
                }, 1000);
                // Only while this is still the device's pipe: a pipe closed in the meantime (the device
                // disposed, or another pipe opened) is not opened again.
                if (sender.Equals(ws))
                    CreateDevicePipe("Ws_Error", _status);
            }
        }

        /// <summary>
        ///     处理接收到的文本消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Ws_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // Each message is enqueued and then drained under lockerProcess. If another thread is
            // already draining, this thread may find the queue empty and do nothing.
            if (!sender.Equals(ws))
            {
                return;
            }

            try
            {
                // A pipe without a device cannot route messages, so it is closed.
                if (theDevice == null)
                {
                    Close("O_wsMessageReceived");
                    return;
                }

                Log.Debug("[PING] [{0}] [{1}] 工作线程收到PIPE推送消息 [{2}] [{3}]", theDevice.Info, _status, e.Message, HideSecret(theDevice.Token7bb));
                Queue.Enqueue(e.Message);
                while (Queue.Count > 0)
                {
                    lock (lockerProcess)
                    {
                        if (Queue.Count > 0)
                        {
                            var peekString = Queue.Dequeue();
                            // Only LAN and WAN pipes process messages. A message that arrives
                            // while _status is any other value is dequeued and dropped.
                            if (_status == AirDeviceStatus.Lan)
                            {
                                ProcessLanData(peekString);
                            }
                            else if (_status == AirDeviceStatus.Wan)
                            {
                                ProcessWanData(peekString);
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
                Log.Warning(ex, "工作线程出错");
            }
        }

        /// <summary>
        ///     处理接收到的二进制消息
        ///     主要是接收同屏和远程桌面的数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Ws_DataReceived(object sender, DataReceivedEventArgs e)
        {
            // Binary frames are not parsed here. They are passed unchanged to
            // WebSocketDataReceived subscribers.
            if (!sender.Equals(ws))
            {
                return;
            }

            WebSocketDataReceived?.Invoke(sender, e);
        }

        /// <summary>
        ///     内网消息处理代码
        /// </summary>
        /// <param name="result"></param>
        private void ProcessLanData(string result)
        {
            // Any LAN text counts as proof that the link is alive for the ping timer, even if it
            // fails to parse.
            isSendingPing = true;
            // Decides between the two LAN message formats. When true, messages are routed by "pid"
            // to SMS handlers. When false, each message is tagged with devID and forwarded as
            // appPayload.
            var ver = theDevice.IsLessOrEqualGarroVik303();
            // Splitting on the separator and dropping empty pieces lets a frame that holds two
            // messages joined by the character with code 5 yield two JSON strings. Pieces that do
            // not parse are skipped.
            var resultStrings = result.Split(strDeimilter, StringSplitOptions.RemoveEmptyEntries);
            foreach (var resultString in resultStrings)
            {
                var jsonMsg = JsonParser.ParseString(resultString);
                if (jsonMsg == null)
                {
                    continue;
                }

                if (jsonMsg.ContainsKey("head"))
                {
                    var head = jsonMsg.GetObject("head");
                    // A kickout head takes the device offline and clears its token. Processing of
                    // the same message continues afterwards.
                    if (head != null && head.GetString("Action", false).Compare("kickout"))
                    {
                        theDevice.Status = AirDeviceStatus.OffLine;
                        theDevice.SetToken7bbEmpty("head.Action:kickout");
                        Log.Information("[ {0} ] [ {1} ] 被踢掉了！", theDevice.Name, result, HideSecret(theDevice.CheckLoginKey));
                    }
                }

                if (ver)
                {
                    if (jsonMsg.ContainsKey("pid"))
                    {
                        var msgType = jsonMsg.GetString("pid", false);
                        var msgHead = jsonMsg.GetObject("head");
                        if (msgType.Equals("sms_send_result", StringComparison.OrdinalIgnoreCase))
                        {
                            csk.RecvSMSSendResult(theDevice, msgHead);
                        }
                        else if (msgType.Equals("sms_received", StringComparison.OrdinalIgnoreCase))
                        {
                            csk.ReceivedSMS(theDevice, msgHead);
                        }
                        else if (msgType.Equals("mms_send_result", StringComparison.OrdinalIgnoreCase))
                        {
                            csk.RecvSMSSendResult(theDevice, msgHead);
                        }
                    }
                }
                else
                {
                    if (jsonMsg.ContainsKey("devID"))
                    {
                        // Whatever devID the message carried, it is replaced with this device's
                        // DeviceID, so the receiver always sees this device as the sender.
                        if (!jsonMsg.GetString("devID", false).Compare(theDevice.DeviceID))
                        {
                            jsonMsg.Remove("devID");
                            jsonMsg.Add("devID", theDevice.DeviceID);
                        }
                    }
                    else
                    {
                        jsonMsg.Add("devID", theDevice.DeviceID);
                    }

                    var msgBody = new JsonObject
                    {
                        { "appPayload", jsonMsg }
                    };
                    csk.RecvMsg(msgBody, "from pc");
                }
            }
        }

        /// <summary>
        /// Reads the peer address the server reports. "peerIp" holds an object whose "msg" string
        /// is itself JSON with peerIp, peerport, useWifi and enableE2ee. A changed IP address or a
        /// change of the Wi-Fi flag updates NetOption and raises a status change.
        /// </summary>
        private void LawProcessPeerRespond(JsonObject jsonMsg)
        {
            if (jsonMsg == null) return;
            try
            {
                var peerObj = jsonMsg.GetObject("peerIp");
                var peerMes = peerObj == null ? null : JsonParser.ParseString(peerObj.GetString("msg", false));
                var peerIp = string.Empty;
                var peerPort = 0;
                var isUseWiFi = false;
                var isPortChanged = false;
                if (peerMes != null)
                {
                    peerIp = peerMes.GetString("peerIp", false);
                    peerPort = peerMes.GetInt("peerport");
                    isUseWiFi = peerMes.GetBool("useWifi");

                    // If the peer address equals the cloud address and this device has no LAN
                    // address yet, localhost is used instead.
                    if (peerIp.Compare(LocalAddresses.GarroVikCloudAddress) && theDevice.NetOption.IPAddress.IsEmpty())
                    {
                        peerIp = @"localhost";
                    }

                    isPortChanged = !(isUseWiFi == theDevice.NetOption.UseWiFi);
                    theDevice.EnableE2ee = peerMes.GetBool("enableE2ee");
                }

                // The non-short-circuit | evaluates both sides. Either a usable IP address with a
                // nonzero port, or a Wi-Fi flag change, is enough to enter.
                if ((peerPort != 0 && peerIp.IsNotEmpty()) | isPortChanged)
                {
                    // Port is only updated together with a new IP address. For example, an IP
                    // address equal to the stored one with a different port changes nothing,
                    // unless the Wi-Fi flag also differs.
                    if (!theDevice.NetOption.IPAddress.Compare(peerIp))
                    {
                        theDevice.NetOption.IPAddress = peerIp;
                        theDevice.NetOption.Port = peerPort;
                        isPortChanged = true;
                    }

                    if (isUseWiFi != theDevice.NetOption.UseWiFi)
                    {
                        theDevice.NetOption.UseWiFi = isUseWiFi;
                    }

                    if (isPortChanged)
                    {
                        // Default status means the device has to resolve its state again with the
                        // new network details.
                        theDevice.OnDeviceStatusChanged(AirDeviceStatus.Default);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "解析peerIp出错");
            }
        }

        /// <summary>
        ///     外网消息处理代码
        /// </summary>
        /// <param name="result"></param>
        private void ProcessWanData(string result)
        {
            // Text that is not JSON, or JSON without "cmd", is only logged, except for the bare
            // "pong" that answers the ping timer.
            if (result.IsEmpty())
            {
                return;
            }

            var tempJson = JsonParser.ParseJson(result) as JsonObject;
            if (tempJson == null || !tempJson.ContainsKey("cmd"))
            {
                if (result.Compare("pong"))
                {
                    Log.Debug("[PING] {0} 服务器响应PING {1}", theDevice.Info, result);
                    isSendingPing = true;
                    return;
                }

                if (tempJson == null)
                {
                    Log.Debug("所有未处理的命令: {0}", result);
                }
                else
                {
                    Log.Debug("所有JSON命令中除CMD的: {0}", result);
                }

                return;
            }

            // Every message that has a cmd is appended to the device's receive log before it is
            // dispatched.
            theDevice.WsRecvMsg.AppendLine(result);
            var cmd = tempJson.GetString("cmd", false);
            switch (cmd)
            {
                case "device_login_response":
                    // The login response is only relevant to a normal device that is still waiting
                    // in NoMatch. Remote-support devices and links that already moved on ignore
                    // it.
                    if (theDevice.IsRemoteSupport || theDevice.LinkState != LinkDeviceStateEnum.NoMatch)
                    {
                        return;
                    }

                    //解析pc端返回的peer数据
                    Log.Information("设备是PC端 已收到 返回Data消息 设备信息 开始解析 {0} {1}", theDevice.Info, theDevice.Status);
                    LawProcessPeerRespond(tempJson);
                    // After the peer data is applied, a device already on the WAN stops here.
                    // Otherwise the link moves to NoCheckLogin and the LAN is tried.
                    if (theDevice.Status == AirDeviceStatus.Wan)
                    {
                        return;
                    }

                    theDevice.LinkState = LinkDeviceStateEnum.NoCheckLogin;
                    csk?.LinkLanWithoutLocker(theDevice, "set No Check Login State");
                    // CheckLogin is sent over the WAN only when the device has not reached the LAN
                    // and is alive. A LAN device is expected to answer CheckLogin itself.
                    if (theDevice.Status != AirDeviceStatus.Lan && theDevice.IsAlive)
                    {
                        csk.SendCheckLoginCmd(theDevice, out _, theDevice.IsFirstCheckLogin);
                    }
                    else
                    {
                        Log.Information("解析设备返回后设置CHECKLOGIN状态 不需要发送CheckLogin 等待设备响应CheckLogin OK，或者设备已经/正在内网 {1} {2} {0} {3}", 
                            theDevice.Status, theDevice.IsAlive, HideSecret(theDevice.Token7bb), theDevice.Name);
                    }

                    break;
                case "data":
                    csk.RecvResponse(theDevice, tempJson);
                    break;
                case "pong":
                    ProcessPongData(tempJson);
                    break;
                case "share_response":
                    RecvSOSResponse(tempJson);
                    break;
                default:
                    // Share requests are matched against a constant that is not a plain string
                    // literal, so they fall to the default branch. Any other unknown cmd is
                    // ignored.
                    if (cmd == RemoteSupportServerNoticeCmd.Response_Share_Request)
                    {
                        RecvSOSRequest(tempJson);
                    }

                    break;
            }
        }

        /// <summary>
        /// 处理服务器返回的pong消息
        /// </summary>
        /// <param name="tempJson"></param>
        private void ProcessPongData(JsonObject tempJson)
        {
            // Pong messages without a body carry nothing to act on.
            var pongBody = tempJson.GetObject("body");
            if (pongBody == null)
            {
                return;
            }

            if (pongBody.ContainsKey("retryBindTime"))
            {
                var resendLinkDeviceTime = pongBody.GetInt("retryBindTime");
                // The server asks for a retry after retryBindTime seconds. StartResendTimer
                // subtracts 5 seconds, so a value of 30 gives a 25000 ms timer.
                if (resendLinkDeviceTime > 0)
                {
                    StartResendTimer(resendLinkDeviceTime);
                }
            }

            var isBusy = pongBody.GetString("busy", false);
            // A busy value containing "junkM" schedules a retry after 10 seconds, which becomes
            // 5000 ms. A value containing "unSafe" raises the SMS risk-control callback instead.
            if (isBusy.ContainsEx("junkM", false))
            {
                StartResendTimer(10);
            }
            else if (isBusy.ContainsEx("unSafe", false))
            {
                csk.OnCallBack(AirMsgType.SmsRiskControl, theDevice);
            }

            if (pongBody.ContainsKey("onLine"))
            {
                var state = pongBody.GetInt("onLine");
                Log.Information("设备端判断用户登陆 设备名 {0} 设备在线情况 {1} LinkState {2} 设备状态 {3}", 
                    theDevice.Info, state, theDevice.LinkState, theDevice.Status);
                // onLine 1 while the link is in NoMatch means the device is reachable. The link
                // moves to NoCheckLogin and CheckLogin is sent.
                if (theDevice.LinkState == LinkDeviceStateEnum.NoMatch && state == 1)
                {
                    theDevice.LinkState = LinkDeviceStateEnum.NoCheckLogin;
                    csk.SendCheckLoginCmd(theDevice, out _, theDevice.IsFirstCheckLogin);
                }

                if (theDevice.IsRemoteSupport)
                {
                    // A remote-support device is reported offline only when the server says it is
                    // offline and has not also offered a retry time.
                    if (state == 0 && !pongBody.ContainsKey("retryBindTime"))
                    {
                        csk.OnCallBack(AirMsgType.DeviceOffLine, theDevice);
                    }
                }
            }

            if (!pongBody.ContainsKey("idx"))
            {
                return;
            }

            var idxArray = pongBody.GetArray("idx");
            if (idxArray == null)
            {
                return;
            }

            // Each idx entry is a JSON string. If an entry is not a string, the cast throws, which
            // ends the loop, and Ws_MessageReceived logs the error. Entries with both pid and type
            // are skipped. Entries without them are forwarded only when their cmd is "data".
            foreach (var idxStringObj in idxArray)
            {
                var idxJson = JsonParser.ParseString(((JsonString) idxStringObj).Value);
                if (idxJson == null)
                {
                    continue;
                }

                if (idxJson.ContainsKey("pid") == false || idxJson.ContainsKey("type") == false)
                {
                    if (idxJson.GetString("cmd", false).Compare("data"))
                    {
                        var tinyJsonMsg = new JsonObject
                        {
                            { "data", idxJson }
                        };
                        csk.RecvMsg(tinyJsonMsg, "从IDX读出的data并推送主屏");
                    }
                }
            }
        }

        /// <summary>
        /// 开启定时重新发送LinkDevice的Timer
        /// </summary>
        /// <param name="seconds"></param>
        private void StartResendTimer(int seconds)
        {
            Log.Debug("[通用重试机制] [{0}]秒后重试开始", seconds, theDevice.Name, theDevice.IsLinked);
            try
            {
                if (WsPipeMonitorTimer == null)
                {
                    WsPipeMonitorTimer = new Timer(seconds * 1000 - 5 * 1000);
                    WsPipeMonitorTimer.Elapsed += WsPipeMonitorTimer_Elapsed;
                    //时间到只执行一次，重新开始执行必须先Stop
                    WsPipeMonitorTimer.AutoReset = false;
                }

                WsPipeMonitorTimer.Start();
            }
            catch (Exception e)
            {
                Log.Warning(e, "[通用重试机制] 重试开启出异常");
            }
        }

        /// <summary>
        /// 关闭定时重新发送的Timer
        /// </summary>
        private void StopResendTimer()
        {
            // Disposing the timer and setting it to null makes the next StartResendTimer build a
            // new one with the new interval.
            Log.Debug("[通用重试机制] [{0}]的重试定时器停止", theDevice.Name);
            if (WsPipeMonitorTimer != null)
            {
                WsPipeMonitorTimer.Elapsed -= WsPipeMonitorTimer_Elapsed;
                WsPipeMonitorTimer.Dispose();
            }

            WsPipeMonitorTimer = null;
        }

        /// <summary>
        /// 定时重新发送LinkDevice数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WsPipeMonitorTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Log.Information("[通用重试机制] 定时器计时到达发需要重新连接设备 [{0}]", theDevice == null ? "" : theDevice.Info);
            SendPing();
        }

        /// <summary>
        /// 重新发送LinkDevice数据
        /// </summary>
        private void SendPing()
        {
            Send(@"ping");
        }

        public bool IsAlive => ws != null && ws.IsAlive();

        /// <summary>
        /// sendvalue only changes what is logged. Remote-support pipes drop the text when the
        /// socket is down. Normal pipes reopen the pipe instead, and this text is not sent.
        /// </summary>
        public void Send(string sendtext, string sendvalue = "")
        {
            Log.Debug("[WebSocket发送] [{0}] [{1}]", sendvalue.IsNotEmpty() ? sendvalue : sendtext,  IsAlive, theDevice == null ? "" : theDevice.Info);
            if (theDevice.IsRemoteSupport)
            {
                if (IsAlive)
                {
                    ws.Send(sendtext);
                }
            }
            else
            {
                if (IsAlive)
                {
                    ws.Send(sendtext);
                }
                else
                {
                    CreateDevicePipe("send", AirDeviceStatus.Default);
                }
            }
        }

        /// <summary>
        /// Reopens the pipe with its current mode when the socket is not alive. The bytes are not
        /// sent in that case.
        /// </summary>
        public void Send(byte[] bytes)
        {
            if (ws.IsAlive())
            {
                ws.Send(bytes, 0, bytes.Length);
            }
            else
            {
                CreateDevicePipe("send", _status);
            }
        }

        /// <summary>
        /// Does nothing while a timer already exists or when the device does not allow the
        /// heartbeat. The 25-second timer repeats, and the first tick runs at once on the calling
        /// thread.
        /// </summary>
        public void StartImeHeartBeat()
        {
            if (pingSenderTimer == null && theDevice.AllowStartImeHeartbeat)
            {
                Log.Information("设备[{0}]开始Client Ping", theDevice.Info);
                isSendingPing = true;

                pingSenderTimer = new Timer(25000);
                pingSenderTimer.Elapsed -= PingsendTimer_Elapsed;
                pingSenderTimer.Elapsed += PingsendTimer_Elapsed;
                pingSenderTimer.Start();
                PingsendTimer_Elapsed(null, null);
            }
        }

        public void CloseImeHeartBeat()
        {
            if (pingSenderTimer != null)
            {
                Log.Information("设备[{0}]停止Client Ping", theDevice.Info);
                pingSenderTimer.Stop();
                pingSenderTimer.Dispose();
                pingSenderTimer = null;
            }
        }

        /// <summary>
        /// Stops the ping timer and tells the UI the device entered power-saving mode.
        /// </summary>
        public void CloseIme()
        {
            CloseImeHeartBeat();
            csk.OnCallBack(AirMsgType.DevicePowerSavingMode, theDevice);
            Log.Debug("[{0}]节电模式关闭,暂停CLIENT PING", theDevice.Name);
        }

        /// <summary>
        /// Each tick checks whether anything arrived since the last ping. If something did, it
        /// clears the flag and pings, or reopens a dead socket. If nothing did, it falls back to a
        /// "/ping" request to the phone.
        /// </summary>
        private void PingsendTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (isSendingPing)
                {
                    isSendingPing = false;
                    Log.Debug("[PING&PONG_SENDER]PING [{0}]", theDevice.Info);

                    if (IsAlive)
                    {
                        ws.Send("ping");
                    }
                    else
                    {
                        CloseImeHeartBeat();
                        CreateDevicePipe("execute ping&pong", _status);
                    }
                }
                else
                {
                    Log.Debug("[PING&PONG_SENDER]PING失败 [{0}]", theDevice.Info);
                    CloseImeHeartBeat();
                    // The heartbeat is stopped first, so no tick runs while this request waits for
                    // the phone.
                    var strReceiveFromPhone = csk.GetDataFromPhone(theDevice, "/ping", 15, 30, true, false, null, "", "", true).ToString();
                    Log.Debug("[PING&PONG_SENDER]设备返回 [{0}]", strReceiveFromPhone);

                    // No answer from the phone is treated as a lost device: the pipe is closed,
                    // the token cleared and a break reported. Then up to three link attempts are
                    // made, one second apart, until the status leaves OffLine.
                    if (strReceiveFromPhone.IsEmpty())
                    {
                        Close("check login and wait response failed");
                        theDevice.Status = AirDeviceStatus.OffLine;
                        theDevice.SetToken7bbEmpty("A1");
                        csk.OnCallBack(AirMsgType.DevicePipeBreak, null, theDevice);
                        for (var i = 0; theDevice.Status == AirDeviceStatus.OffLine && i < 3; i++)
                        {
                            SpinWait.SpinUntil(() => false, 1000);
                            Log.Debug("发送绑定请求TRY [ {0} ] [ {1} ]", i, theDevice.Info);
                            csk.LinkDevice(theDevice, false, AirLinkDeviceType.HeartbeatFailed, "PkcLoseConnect1", false);
                        }

                        Log.Debug("B1 [{0}] [{1}]", theDevice.Status, theDevice.Info);

                        // The outcome of the reconnect attempts is reported as connected or as
                        // auto-reconnect failed.
                        if (theDevice.IsLinked)
                        {
                            csk.OnCallBack(AirMsgType.DevicePipeConnected, null, theDevice);
                        }
                        else
                        {
                            csk.OnCallBack(AirMsgType.DevicePipeAutoReconnectFailed, null, theDevice);
                        }
                    }
                    else
                    {
                        // The phone answered, so only the pipe was stale. A LAN pipe is rebuilt. A
                        // WAN pipe just restarts the ping timer.
                        if(_status == AirDeviceStatus.Lan)
                        {
                            CreateDevicePipe("LAN to LAN PING -> CreateDevicePipe", _status);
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
                Log.Warning(ex, "[PING&PONG_SENDER]出错");
            }
        }


        #region SOS 和 有人求助 维护接口

        /// <summary>
        ///     映射的PID空间
        /// </summary>
        public Dictionary<string, string> PidKeys => _pidKeys ?? (_pidKeys = new Dictionary<string, string>());



        /// <summary>
        /// The three SOS maps are created lazily on first use and set to null by ResetSOSPageKey.
        /// </summary>
        private Dictionary<string, JsonObject> dictJsonCommand => _SosPidResult ?? (_SosPidResult = new Dictionary<string, JsonObject>());

        private Dictionary<string, byte[]> dictEncryptKey => _SosPid2Key ?? (_SosPid2Key = new Dictionary<string, byte[]>());

        private Dictionary<string, ManualResetEvent> dictWaitResultPid =>
            _SosPidResultEvent ?? (_SosPidResultEvent = new Dictionary<string, ManualResetEvent>());

        /// <summary>
        ///     获取request得到key
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        private byte[] GetAESRsKey(string pid)
        {
            var key = dictEncryptKey.ContainsKey(pid) ? dictEncryptKey[pid] : null;
            if (key == null)
            {
                // Samples 16 characters from the key string and 8 from the DeviceID, then XORs
                // their hex-decoded bytes to form the AES key.
                var pidPrex = GetHexString(pid, 16);
                var did = GetHexString(theDevice.DeviceID, 8);
                key = GetSOSKey(pidPrex, did);
                dictEncryptKey[pid] = key;
            }

            return key;
        }

        /// <summary>
        /// XORs each byte of the first array with the second array, cycling through the second.
        /// With 4 bytes in the second array, byte 5 of the first uses index 1 (5 % 4). The first
        /// array is modified and returned.
        /// </summary>
        private byte[] GetSOSKey(string str1, string str2)
        {
            var strBytes = SeldeVia.Common.FromHexString(str1);
            var str2Bytes = SeldeVia.Common.FromHexString(str2);
            //遍历数组，与遍历的到的值异或
            var keyIndex = 0;
            for (var i = 0; i < strBytes.Length; i++)
            {
                strBytes[i] = (byte)(strBytes[i] ^ str2Bytes[keyIndex % str2Bytes.Length]);
                keyIndex = keyIndex + 1;
            }

            return strBytes;
        }

        /// <summary>
        /// Picks count characters spread across str. charStep is str.Length / count, and index i
        /// takes i*charStep + i%charStep. For a 32-character string and count 16, charStep is 2 and
        /// indices run 0, 3, 4, 7, 8 and so on. str needs at least count characters, or charStep is
        /// 0 and the modulo throws.
        /// </summary>
        private string GetHexString(string str, int count)
        {
            var strResult = "";
            var charStep = str.Length / count;
            for (var i = 0; i < count; i++)
            {
                var sub = i * charStep + i % charStep;
                strResult = strResult + str[sub];
            }

            return strResult;
        }

        /// <summary>
        ///     处理对端发来的SOS命令
        /// </summary>
        /// <param name="jsonMsg"></param>
        private void RecvSOSRequest(JsonObject jsonMsg)
        {
            if (jsonMsg.ContainsKey("body"))
            {
                var msgBody = jsonMsg.GetString("body", false);

                if (msgBody.IsNotEmpty())
                {
                    //获取sos_key
                    var encryptKey = jsonMsg.GetString("sos_key", false);

                    var bodyDecryType = jsonMsg.GetInt("body_encryption_type");
                    // Encryption type 4 uses the key derived from sos_key. Type 1 uses the fixed
                    // Common.Get_New_Key. Any other type is parsed as plain text.
                    if (bodyDecryType == 4)
                    {
                        msgBody = AirHelper.GetDecryptString(msgBody, GetAESRsKey(encryptKey));
                    }
                    else if (bodyDecryType == 1) //非安全支持桌面共享，body加密方式
                    {
                        msgBody = AirHelper.GetDecryptString(msgBody, Common.Get_New_Key);
                    }

                    if (bodyDecryType == 4)
                    {
                        // When decryption with the derived key leaves the body unchanged, the
                        // fixed key is tried next.
                        if (msgBody.Compare(jsonMsg.GetString("body", false)))
                        {
                            msgBody = AirHelper.GetDecryptString(msgBody, Common.Get_New_Key);
                        }
                    }

                    Log.Debug("[SOS_CLIENT_RECV] [{0}] [{1}]", msgBody, theDevice.DeviceID);

                    var jsonBody = JsonParser.ParseString(msgBody);
                    if (jsonBody != null)
                    {
                        var type = jsonBody.GetString("type", false);
                        var pid = jsonBody.GetString("pid", false);

                        // The acknowledgement is sent before the type is examined, so every
                        // request that parses is acknowledged, including types handled nowhere
                        // below.
                        sos_ResponseOperations(pid, type, encryptKey);

                        if (type.Compare(RemoteSupportServerNoticeCmd.Respone_VoipState))
                        {
                            csk.OnCallBack(AirMsgType.VoipState, jsonBody.GetInt("state"), theDevice);
                            return;
                        }

                        if (type.Compare(RemoteSupportServerNoticeCmd.Response_Stream_End))
                        {
                            csk.OnCallBack(AirMsgType.RtcUserDisconnected, jsonBody.GetInt("state"), theDevice);
                            return;
                        }

                        if (type.Compare(RemoteSupportServerNoticeCmd.Response_Stream_Status))
                        {
                            // Only cancel_mode 3 is reported. Other stream-status values are
                            // consumed silently.
                            if (jsonBody.GetInt("cancel_mode") == 3) //PC端取消
                            {
                                csk.OnCallBack(AirMsgType.RtcUserCancelConnect, theDevice);
                            }

                            return;
                        }

                        if (type.Compare("SOS_screenshot"))
                        {
                            // Modes 0 to 4 map to close, start, pause, resume and plugin failure.
                            // Pause also sets the mirror's IsPause flag. Other modes do nothing.
                            switch (jsonBody.GetInt("mode"))
                            {
                                case 0:
                                    csk.OnCallBack(AirMsgType.CloseScreenshot, theDevice);
                                    break;
                                case 1:
                                    csk.OnCallBack(AirMsgType.StartScreensharing, theDevice);
                                    break;
                                case 2:
                                    theDevice.AirMirror.IsPause = true;
                                    csk.OnCallBack(AirMsgType.PauseScreensharing, theDevice);
                                    break;
                                case 3:
                                    csk.OnCallBack(AirMsgType.ResumeScreensharing, theDevice);
                                    break;
                                case 4:
                                    csk.OnCallBack(AirMsgType.StartupPluginFail, theDevice);
                                    break;
                            }

                            return;
                        }

                        if (type.Compare(RemoteSupportServerNoticeCmd.Response_Text))
                        {
                            var objData = jsonBody.GetObject("data");
                            if (objData != null)
                            {
                                var deviceId = objData.GetString("device_id", false);
                                var sosDevice = csk.SOSDevices.Find(item => item.DeviceID.Compare(deviceId));
                                if (sosDevice != null)
                                {
                                    csk.OnCallBack(AirMsgType.SOSReceivedText, objData, sosDevice);
                                }
                            }

                            return;
                        }

                        if (type.Compare(RemoteSupportServerNoticeCmd.Response_File))
                        {
                            var objData = jsonBody.GetObject("data");
                            if (objData != null)
                            {
                                var deviceId = objData.GetString("device_id", false);
                                var sosDevice = csk.SOSDevices.Find(item => item.DeviceID.Compare(deviceId));
                                if (sosDevice != null)
                                {
                                    csk.OnCallBack(AirMsgType.SOSReceivedFile, objData, sosDevice);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     告知对端已收到命令
        /// </summary>
        private void sos_ResponseOperations(string pid, string type = "", string rs_key = "")
        {
            var msgBody = new JObject
            {
                { "state", 1 },
                { "pid", pid }
            };
            if (type.Compare(RemoteSupportServerNoticeCmd.Response_Share_Request))
            {
                msgBody.Add("mqtt_key", theDevice.MqttKey);
                msgBody.Add("is_support", true);
                var sosMsg = new JObject
                {
                    { "did", Common.GetComputerName() },
                    { "android_DID", AirSocket.Shares.DeviceID },
                    { "android_lan_ip", Common.GetIPAddress() },
                    { "win_identify", "mac_identify" },
                    { "state", "1" },
                    { "is_busy", 1 },
                    { "type", AirHelper.Device_Type },
                    { "V", Common.GetVersionNumber() },
                    { "soft_version", Common.GetSoftVersion() }
                };
                msgBody.Add("android_did", sosMsg);
            }

            SendRemoteSupportCmd(msgBody.ToString(Formatting.None), "share_response", rs_key);
        }

        /// <summary>
        ///     处理对端对SOS命令的响应
        /// </summary>
        /// <param name="jsonMsg"></param>
        private void RecvSOSResponse(JsonObject jsonMsg)
        {
            if (jsonMsg.ContainsKey("body"))
            {
                var msgBody = jsonMsg.GetString("body", false);

                if (msgBody.IsNotEmpty())
                {
                    var encryptKey = jsonMsg.GetString("sos_key", false);

                    var bodyDecryType = jsonMsg.GetInt("body_encryption_type");
                    if (bodyDecryType == 4)
                    {
                        msgBody = AirHelper.GetDecryptString(msgBody, GetAESRsKey(encryptKey));
                    }
                    else if (bodyDecryType == 1)
                    {
                        msgBody = AirHelper.GetDecryptString(msgBody, Common.Get_New_Key);
                    }

                    Log.Debug("[SOS_CLIENT_RECV_RESPONSE] [{0}]", msgBody);

                    var jsonBody = JsonParser.ParseString(msgBody);
                    if (jsonBody != null)
                    {
                        var pid = jsonBody.GetString("pid", false);
                        if (pid.Compare(GetPidKey(RemoteSupportServerNoticeCmd.Response_Share_Request)))
                        {
                            csk.RecvResponse(theDevice, jsonBody);
                            if (jsonBody.GetInt("state") == 1)
                            {
                                StartRemoteSupportHeartBeat();
                            }
                        }
                        else if (pid.Compare(GetPidKey(RemoteSupportServerNoticeCmd.Response_Keep_Alive)))
                        {
                            if (jsonBody.GetInt("state") == 1)
                            {
                                // Setting the property also signals RemoteSupportHeardBeatEvent,
                                // so SosCheckHeartBeatMethod stops waiting early.
                                webSocket0HeartBeat = true;
                            }
                        }
                        else
                        {
                            dictJsonCommand[pid] = jsonBody;
                            SendResponseEvent(pid);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the pid last recorded for a command type, or "" when none was recorded since the
        /// last reset.
        /// </summary>
        private string GetPidKey(string key)
        {
            if (PidKeys.ContainsKey(key))
            {
                return PidKeys[key];
            }

            return "";
        }

        /// <summary>
        /// Discards pid mappings, pending waits and stored replies. The maps are set to null, so
        /// the lazy properties create empty ones on next use. Cached derived keys are left in
        /// place.
        /// </summary>
        private void ResetSOSPageKey()
        {
            if (_pidKeys != null)
            {
                _pidKeys.Clear();
            }

            _pidKeys = null;
            if (_SosPidResultEvent != null)
            {
                _SosPidResultEvent.Clear();
            }

            _SosPidResultEvent = null;
            if (_SosPidResult != null)
            {
                _SosPidResult.Clear();
            }

            _SosPidResult = null;
        }

        /// <summary>
        ///     开始和结束，上报的数据
        /// </summary>
        private void StartSOSByReport(string state)
        {
            try
            {
                if (theDevice.RS_Key.IsEmpty())
                {
                    return;
                }

                var pid = sos_GetLpidOrRpid_for_cmd_body(RemoteSupportServerNoticeCmd.Response_Share_Request, "");
                var sosMsg = new JObject
                {
                    { "did", Common.GetComputerName() },
                    { "android_DID", csk.DeviceID },
                    { "android_lan_ip", Common.GetIPAddress() },
                    { "win_identify", LocalAddresses.WindowsIdentify },
                    { "state", "" },
                    { "is_busy", 0 },
                    { "type", AirHelper.Device_Type },
                    { "V", Common.GetVersionNumber() }
                };
                var coopUserInfo = new JObject
                {
                    { "account_id", csk.User.AccountId },
                    { "company_name", csk.User.CompanyName },
                    { "nick_name", csk.User.NickName }
                };
                var cloudUserInfo = new JObject
                {
                    { "account_id", csk.User.AccountId },
                    { "nick_name", csk.User.NickName },
                    { "logo_url", csk.User.Logo_Url },
                    { "account", csk.User.Account }
                };
                var msgBody = new JObject
                {
                    { "type", state },
                    { "pid", pid },
                    { "android_did", sosMsg },
                    { "coop_user_info", coopUserInfo },
                    { "cloud_user_info", cloudUserInfo }
                };
                SendRemoteSupportCmd(msgBody.ToString(Formatting.None), RemoteSupportServerNoticeCmd.Response_Share_Request);
            }
            catch (Exception e)
            {
                Log.Warning(e, "SOS初始化上报出错");
            }
        }

        /// <summary>
        ///     发送SOS手势数据
        /// </summary>
        public void SendRemoteSupportGesture(GestureTypeEnum type, int x, int y, int count = 0, string rs_key = "")
        {
            var pid = sos_GetLpidOrRpid_for_cmd_body(RemoteSupportServerNoticeCmd.Response_Mouse_State, "");
            var msgBody = new JObject
            {
                { "type", RemoteSupportServerNoticeCmd.Response_Mouse_State },
                { "action", (int)type },
                { "pid", pid },
                { "click_count", count },
                { "x", x },
                { "y", y }
            };
            SendRemoteSupportCmd(msgBody.ToString(Formatting.None), RemoteSupportServerNoticeCmd.Response_Share_Request, rs_key);
        }

        /// <summary>
        ///     发送语音状态，是否进入语音
        /// </summary>
        /// <param name="state"></param>
        /// <param name="waitResult"></param>
        public bool SendVoipState(VoipStateEnum state, bool waitResult, string rs_key = "")
        {
            var pid = sos_GetLpidOrRpid_for_cmd_body(RemoteSupportServerNoticeCmd.Respone_VoipState, "");
            var msgBody = new JObject
            {
                { "type", RemoteSupportServerNoticeCmd.Respone_VoipState },
                { "state", (int)state },
                { "pid", pid }
            };
            SendRemoteSupportCmd(msgBody.ToString(Formatting.None), RemoteSupportServerNoticeCmd.Response_Share_Request, rs_key);
            // With waitResult, blocks up to 30 seconds for the reply. Returns true only for a
            // reply with state 1. Without waitResult, or on timeout, it returns false.
            if (waitResult)
            {
                sos_BeforeGetResult(pid, 30);
                var result = sos_GetJsonResult(pid);
                if (result != null)
                {
                    return result.GetInt("state") == 1;
                }
            }

            return false;
        }

        /// <summary>
        ///     表示ANDROID端收到 share_ready
        /// </summary>
        public void SendScreenReady(string rs_key = "")
        {
            var pid = sos_GetLpidOrRpid_for_cmd_body(RemoteSupportServerNoticeCmd.Response_Screen_Ready, "");
            var msgBody = new JObject
            {
                { "type", RemoteSupportServerNoticeCmd.Response_Screen_Ready },
                { "pid", pid }
            };
            SendRemoteSupportCmd(msgBody.ToString(Formatting.None), RemoteSupportServerNoticeCmd.Response_Share_Request, rs_key);
            csk.OnCallBack(AirMsgType.SendScreenReady, theDevice);
        }

        /// <summary>
        ///     告知对方，手机收到状态
        /// </summary>
        /// <param name="status"></param>
        public void SendStreamStatus(RemoteSupportStreamStatus status, string rs_Key = "")
        {
            var pid = sos_GetLpidOrRpid_for_cmd_body(RemoteSupportServerNoticeCmd.Response_Stream_Status, "");
            var msgBody = new JObject
            {
                { "type", RemoteSupportServerNoticeCmd.Response_Stream_Status },
                { "pid", pid },
                { "status", (int)status }
            };
            SendRemoteSupportCmd(msgBody.ToString(Formatting.None), RemoteSupportServerNoticeCmd.Response_Share_Request, rs_Key);
        }

        /// <summary>
        ///     发送文件
        /// </summary>
        /// <param name="taskInfo"></param>
        public JsonObject SendRemoteSupportFile(TaskInfo taskInfo)
        {
            var pid = sos_GetLpidOrRpid_for_cmd_body(RemoteSupportServerNoticeCmd.Response_File, taskInfo.Pid.ToString());
            var fileThumb = new JObject
            {
                { "h", (int)taskInfo.ImageSize.Height },
                { "w", (int)taskInfo.ImageSize.Width }
            };
            var fileBody = new JObject
            {
                { "file_type", (int)taskInfo.FileType },
                { "file_name", taskInfo.FileName },
                { "s_hash_code", taskInfo.CloudHash },
                { "size", taskInfo.FileSize },
                { "duration", taskInfo.Duration },
                { "live_time", DateTimeHelper.CurrentUnixMilliseconds.ToString() },
                { "device_id", csk.DeviceID },
                { "file_path", taskInfo.Download_Url },
                { "preview_url", taskInfo.Thumb_Url },
                { "expire_time", DateTimeHelper.ToUnixSeconds(taskInfo.ExpireTime).ToString() },
                { "file_thumb", fileThumb }
            };
            var msgBody = new JObject
            {
                { "type", RemoteSupportServerNoticeCmd.Response_File },
                { "pid", pid },
                { "body", fileBody }
            };
            SendRemoteSupportCmd(msgBody.ToString(Formatting.None), RemoteSupportServerNoticeCmd.Response_Share_Request);
            sos_BeforeGetResult(pid, 30);
            return sos_GetJsonResult(pid);
        }

        /// <summary>
        /// 发送Tip
        /// </summary>
        /// <param name="tip">提示</param>
        /// <param name="tipType">提示类型 ：0-file文件、1-text或者url(初始都是url),如果是file，数据块下有file_type</param>
        public void SendRemoteSupportTip(string tip, int tipType, string value)
        {
            var pid = sos_GetLpidOrRpid_for_cmd_body(RemoteSupportServerNoticeCmd.Response_Tip, "");
            var json = new JObject
            {
                { "tip", tip },
                { "tip_type", tipType },
                { "value", value },
                { "live_time", DateTimeHelper.CurrentUnixMilliseconds },
                { "from_did", csk.DeviceID }
            };
            var msgBody = new JObject
            {
                { "type", RemoteSupportServerNoticeCmd.Response_Tip },
                { "pid", pid },
                { "body", json }
            };
            SendRemoteSupportCmd(msgBody.ToString(Formatting.None), RemoteSupportServerNoticeCmd.Response_Share_Request);
        }

        /// <summary>
        ///     SOS发送剪切板文本
        /// </summary>
        public JsonObject SendRemoteSupportText(TaskInfo taskInfo)
        {
            var pid = sos_GetLpidOrRpid_for_cmd_body(RemoteSupportServerNoticeCmd.Response_Text, taskInfo.Pid.ToString());
            var clipboard = new JObject
            {
                { "text", taskInfo.Body },
                { "live_time", DateTimeHelper.CurrentUnixMilliseconds },
                { "from_did", csk.DeviceID }
            };
            var msgBody = new JObject
            {
                { "type", RemoteSupportServerNoticeCmd.Response_Text },
                { "pid", pid },
                { "clipboard", clipboard }
            };
            SendRemoteSupportCmd(msgBody.ToString(Formatting.None), RemoteSupportServerNoticeCmd.Response_Share_Request);
            sos_BeforeGetResult(pid, 30);
            return sos_GetJsonResult(pid);
        }

        /// <summary>
        /// On timeout an empty object is returned, so the result always carries client_lpid, even
        /// when the device did not answer.
        /// </summary>
        public JsonObject GetRemoteSupportDeviceInfo(long lpid, string rs_key = "")
        {
            var pid = sos_GetLpidOrRpid_for_cmd_body(RemoteSupportServerNoticeCmd.Response_Device_Info, "");
            var msgBody = new JObject
            {
                { "type", RemoteSupportServerNoticeCmd.Response_Device_Info },
                { "pid", pid }
            };
            SendRemoteSupportCmd(msgBody.ToString(Formatting.None), RemoteSupportServerNoticeCmd.Response_Share_Request, rs_key);
            sos_BeforeGetResult(pid, 30);
            var json = sos_GetJsonResult(pid);
            if (json == null)
            {
                json = new JsonObject();
            }
            json.Add("client_lpid", lpid);
            return json;
        }

        public void SendStopRemoteSupportCmd(string rs_key = "")
        {
            var pid = sos_GetLpidOrRpid_for_cmd_body(RemoteSupportServerNoticeCmd.Response_Stream_End, "");
            var msgBody = new JObject
            {
                { "type", RemoteSupportServerNoticeCmd.Response_Stream_End },
                { "pid", pid }
            };
            SendRemoteSupportCmd(msgBody.ToString(Formatting.None), RemoteSupportServerNoticeCmd.Response_Share_Request, rs_key);
        }

        /// <summary>
        /// Every remote-support command goes through here. The plaintext body is AES-encrypted with
        /// the key derived from rs_Key, or from the device's RS_Key if rs_Key is empty. It is then
        /// wrapped in an envelope that tells the peer the encryption type and the sos key. An empty
        /// key is logged, but the send still goes ahead.
        /// </summary>
        public void SendRemoteSupportCmd(string body, string ptype = "share_request", string rs_Key = "")
        {
            try
            {
                var msg = body;

                var encryptKey = rs_Key.IsEmpty() ? theDevice.RS_Key : rs_Key;
                if (encryptKey.IsEmpty())
                {
                    Log.Information("设备[{0}]SOS非法KEY", theDevice.Info);
                }

                body = AirHelper.GetEncryptString(body, GetAESRsKey(encryptKey));
                var json = new JObject
                {
                    { "device_type", AirHelper.Device_Type },
                    { "V", Common.GetVersionNumber() },
                    { "type", ptype },
                    { "time", DateTimeHelper.CurrentUnixMilliseconds },
                    { "body_encryption_type", "4" },
                    { "sos_key", encryptKey },
                    { "body", body }
                };

                var msgSend = json.ToString(Formatting.None);

                // The plaintext is passed as sendvalue, so the log shows the command before
                // encryption.
                Send(msgSend, msg);
            }
            catch (Exception e)
            {
                Log.Warning(e, "SOS命令执行出错");
            }
        }

        public  bool SetRemoteSupportConfig(JObject data, string rs_key = "")
        {
            var pid = sos_GetLpidOrRpid_for_cmd_body(RemoteSupportServerNoticeCmd.Response_Set_Config, "");
            var msgBody = new JObject
            {
                { "type", RemoteSupportServerNoticeCmd.Response_Set_Config },
                { "pid", pid },
                { "body", data }
            };
            SendRemoteSupportCmd(msgBody.ToString(Formatting.None), RemoteSupportServerNoticeCmd.Response_Share_Request, rs_key);
            sos_BeforeGetResult(pid, 30);
            var json = sos_GetJsonResult(pid);
            // True only when a reply with state 1 arrives within 30 seconds.
            return json != null && json.GetInt("state") == 1;
        }

        /// <summary>
        /// Drops the cached derived key, so the next use of this key string derives it again.
        /// </summary>
        public void RemoveRemoteSupportKey(string rs_key)
        {
            if (dictEncryptKey.ContainsKey(rs_key))
            {
                dictEncryptKey.Remove(rs_key);
            }
        }

        /// <summary>
        /// Uses the given pid, or the device's CurrentPid when none is given, and records it as the
        /// latest pid for this command type.
        /// </summary>
        private string sos_GetLpidOrRpid_for_cmd_body(string key, string pid = "")
        {
            var tempPid = pid.IsNotEmpty() ? pid : theDevice.CurrentPid;
            PidKeys[key] = tempPid;
            return tempPid;
        }

        /// <summary>
        /// Takes the stored reply out of the map, so each reply is returned once. Returns null when
        /// none arrived.
        /// </summary>
        private JsonObject sos_GetJsonResult(string key)
        {
            JsonObject jsonMsg = null;
            if (dictJsonCommand.ContainsKey(key))
            {
                jsonMsg = dictJsonCommand[key];
                dictJsonCommand.Remove(key);
            }

            return jsonMsg;
        }

        /// <summary>
        /// Registers a fresh event for the pid and blocks the calling thread until
        /// SendResponseEvent sets it or the timeout passes. A 30-second timeout means 30000 ms.
        /// </summary>
        private void sos_BeforeGetResult(string key, int seconds = 30)
        {
            dictWaitResultPid[key] = new ManualResetEvent(false);
            dictWaitResultPid[key].Reset();
            dictWaitResultPid[key].WaitOne(seconds * 1000);
        }

        /// <summary>
        /// Wakes the caller waiting on this pid and removes the event. Replies that nobody waits
        /// for are still kept in dictJsonCommand.
        /// </summary>
        private void SendResponseEvent(string key)
        {
            if (dictWaitResultPid.ContainsKey(key))
            {
                dictWaitResultPid[key].Set();
                dictWaitResultPid.Remove(key);
            }
        }

        #endregion

        #region 远程桌面维护WebSocket连接关闭代码

        /// <summary>
        ///     借助Socket是否交换了任意数据来判断SOS的连接存活情况
        /// </summary>
        private bool webSocket0HeartBeat
        {
            get
            {
                return _webSocket0HeartBeat;
            }
            set
            {
                if (value && _remoteSupportHeardBeatEvent != null)
                {
                    _remoteSupportHeardBeatEvent.Set();
                }

                _webSocket0HeartBeat = value;
            }
        }

        /// <summary>
        /// Created lazily and reused. The setter above only signals it after it exists.
        /// </summary>
        private ManualResetEvent RemoteSupportHeardBeatEvent =>
            _remoteSupportHeardBeatEvent ?? (_remoteSupportHeardBeatEvent = new ManualResetEvent(false));

        /// <summary>
        /// 初始化同屏连接测试
        /// </summary>
        private void StartRemoteSupportHeartBeat()
        {
            if (heartBeatTimer0 == null)
            {
                Log.Verbose("远程支持 [{0}] 发送了请求 1分钟维护symbian埋点策略", theDevice.Info);
                heartBeatTimer0 = new System.Threading.Timer(SosCheckHeartBeatMethod, null, 0, CHECK_REMOTE_SUPPORT_DECIVE_STATE_TIMED);
            }
        }

        /// <summary>
        /// 关闭同屏connection Monitor Timer
        /// </summary>
        private void CloseRemoteSupportHeartBeat()
        {
            try
            {
                if (heartBeatTimer0 != null)
                {
                    heartBeatTimer0.Dispose();
                    heartBeatTimer0 = null;
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "SOS HeartBeatTimer定时器关闭出错");
            }
        }

        private void SosDoHeartBeat(AirDevice device)
        {
            // Each keep-alive uses the pid of the device it is sent for, but it is recorded under
            // the same command type. The last device sent to decides which keep-alive reply
            // RecvSOSResponse recognizes.
            var pid = sos_GetLpidOrRpid_for_cmd_body(RemoteSupportServerNoticeCmd.Response_Keep_Alive, device.CurrentPid);
            var msgBody =  new JObject
            {
                { "type", RemoteSupportServerNoticeCmd.Response_Keep_Alive },
                { "pid", pid }
            };
            Log.Debug("[SOS_CLIENT_SEND] [心跳检查]", theDevice.Info);
            SendRemoteSupportCmd(msgBody.ToString(Formatting.None), RemoteSupportServerNoticeCmd.Response_Share_Request, device.RS_Key);
        }

        // 检查所有设备的心跳情况 CHECK_REMOTE_SUPPORT_DECIVE_STATE_TIMED 一次
        private void SosCheckHeartBeatMethod(object stateInfo)
        {
            // Runs up to three rounds. Each round sends keep-alives for this device and every SOS
            // device, then waits up to 3 seconds for an acknowledgement, so the worst case is
            // about 9 seconds. On success the timer is rescheduled. Otherwise a disconnect is
            // reported and the timer stays stopped.
            try
            {
                // Stops the timer while the check runs, so a slow check cannot overlap the next
                // tick.
                heartBeatTimer0?.Change(-1, -1);
                webSocket0HeartBeat = false;

                var retryCount = 0;
                var CheckCounter = 3;
                do
                {
                    // CloseRemoteSupportHeartBeat sets the timer to null, which ends the check
                    // between rounds.
                    if (heartBeatTimer0 == null)
                    {
                        return;
                    }

                    SosDoHeartBeat(theDevice);
                    foreach (var sosDevice in csk.SOSDevices)
                    {
                        SosDoHeartBeat(sosDevice);
                    }

                    // The event is reset after the keep-alives are sent. An acknowledgement that
                    // sets it before this reset is lost for this round, but webSocket0HeartBeat
                    // stays true and the check below still sees it.
                    RemoteSupportHeardBeatEvent.Reset();
                    RemoteSupportHeardBeatEvent.WaitOne(3000);

                    if (webSocket0HeartBeat)
                    {
                        break;
                    }

                    retryCount++;
                } while (retryCount < CheckCounter);

                if (webSocket0HeartBeat)
                {
                    heartBeatTimer0?.Change(CHECK_REMOTE_SUPPORT_DECIVE_STATE_TIMED, CHECK_REMOTE_SUPPORT_DECIVE_STATE_TIMED);
                }
                else
                {
                    Log.Information("[SOSHeartBeat] [设备信息] [{0}] 达到心跳超时（假如对端在非安全登陆接持状态，可能为操作导致）",  theDevice.Info);
                    csk?.OnCallBack(AirMsgType.RtcDisconnected, theDevice);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "SOS设备状态检测点异常");
            }
        }
        #endregion
    }
}
