/*
 * Drives a WebRTC screen-mirroring session with one remote device through the native LibStreamDll
 * library. GetServerConfig fetches and decrypts the signalling and TURN settings. StartStream then
 * resets session state and, on a worker thread, builds three JSON configs and hands them to
 * DoStreams along with a block of native callbacks. Each native callback carries a target id,
 * which getDevice resolves to an AirDevice; the callback is then forwarded to that device's
 * AirMirror.Stream, which tracks ICE state, turns frames into CGImages and parses stats and
 * orientation messages. NSTimers created on the main thread watch for the first frame, silent
 * periods, ICE reconnection and periodic stats, and report outcomes through the shared AirSocket's
 * OnCallBack. Stop disposes the native session, stops the timers and aborts the worker, and
 * Dispose drops the callback delegates.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using SeldeVia;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using static SeldeVia.Common;

namespace GarroVik
{
    /// <summary>
    /// Holds the state of a stream to one AirDevice. Native callbacks are looked up by target id
    /// and forwarded to device.AirMirror.Stream, so the state that matters for a device lives on
    /// that instance, which is not necessarily the one whose delegate native code called.
    /// </summary>
    public class AirStreamClient : NSObject
    {
        /// <summary>
        /// Timer intervals in seconds, the unit NSTimer takes. A frame gap of 30 s counts as lost,
        /// the first frame gets 60 s, an ICE drop gets a 30 s grace period, and stats are polled
        /// every 3 s; that 3 is also the divisor in the frame-rate estimate.
        /// </summary>
        private const int _cntDisConnectedTime = 30;
        private const int _cntFirstRectImageTime = 60;
        private const int _cntIceConnectTime = 30;
        private const int _cntStatReportTime = 3;

        /// <summary>
        /// Static, so every instance shares one AirSocket; both the constructor and currSocket fill
        /// it from AirSocket.Shares.
        /// </summary>
        private static AirSocket _socket = null;
        private AirDevice _device = null;
        private bool _hasRecvImage = false;
        string _guid = "";
        bool _isFirstImage = true;
        CGSize _layoutSize = CGSize.Empty;
        NSTimer tmrFirstImage = null;
        NSTimer tmrDisConnected = null;
        NSTimer tmrICEConnect = null;
        NSTimer tmrStatReport = null;
        /// <summary>
        /// Time of the latest frame callback, read by the disconnect timer to measure how long the
        /// stream has been silent.
        /// </summary>
        DateTime _lastRecvImage = DateTime.Now;
        bool _isStoped = false;
        bool _isOverState = false;
        string _deviceid = "";
        /// <summary>
        /// Key under which ThreadManager runs the streaming worker. initParams gives it a new value
        /// on each start, and releaseHandler aborts that worker and clears the key.
        /// </summary>
        string _threadID = "";
        public bool HasStartStream = false;
        /// <summary>
        /// Three states: null until ICE first connects in a session, true while connected, and
        /// false after dropping from a connected state. The ICE handler branches on which one
        /// holds.
        /// </summary>
        public bool? IceConnected = null;
        public string Local_CandidateType = null;
        public string Remote_CandidateType = null;
        /// <summary>
        /// Stays -1 until the first stats report is parsed.
        /// </summary>
        public long BytesRecv = -1;
        int _orientation = 0;
        bool _isRemoteSupport = false;
        public bool IsRetryConnect = false;
        public StreamQualityEnum StreamQuality { get; set; }
        private AirFeatureTypeEnum _airFeaturetype = AirFeatureTypeEnum.AirMirror;
        public int Status = -1;
        private string _mqttKey = "";
        string _clientId = "";
        uint _frames_received = 0;

        //webrtc回调委托
        LibStreamDll.multimedia_callback_t OnRenderRemoteCallback;
        /// <summary>
        /// Delegates are kept in fields so they stay reachable while native code holds them through
        /// the WorkStructs block. getNewInstance creates any that are null, and releaseCallback
        /// clears them.
        /// </summary>
        LibStreamDll.mqtt_failture_callback_t OnFailtureCallback;
        LibStreamDll.iceconnectionchange_callback_t OnIceConnectionChangeCallback;
        LibStreamDll.statcomplete_callback_t OnStatsCompleteCallback;
        LibStreamDll.resolution_callback_t OnGetResolutionCallback;
        LibStreamDll.audiotrack_callback_t OnRenderRemoteAudioCallback;
        LibStreamDll.full_over_callback_t OnFullOverCallback;
        LibStreamDll.datamessage_callback_t OnDataMessageCallback;
        /// <summary>
        /// Filled by GetServerConfig: _clientNode carries the signalling host and credentials,
        /// _turnNode the relay servers and _targetNode the source credentials. startStreamThread
        /// reads the client and turn nodes.
        /// </summary>
        AirStreamServerNode _clientNode = null;
        AirStreamServerNode _targetNode = null;
        AirStreamServerNode _turnNode = null;

        /// <summary>
        /// Cumulative frame count from the previous stats report; onStreamStatsReport subtracts it
        /// from the new total to estimate frames per interval.
        /// </summary>
        public uint Frames_received
        {
            get { return _frames_received; }
            set { _frames_received = value; }
        }

        /// <summary>
        /// The numeric values are sent as the quality argument of SetResolution; OnWebrtResolution
        /// picks one from the configured image quality.
        /// </summary>
        public enum StreamQualityEnum
        {
            Default = 0,
            BestQuality = 1,
            AutoSelect = 2,
            BestSpeed = 3
        }

        /// <summary>
        /// Mirrors the integer ICE state passed by the native iceconnectionchange callback, which
        /// onStreamCandidateConnectedStatedChanged casts straight to this enum.
        /// </summary>
        public enum IceConnectionState
        {
            kIceConnectionNew = 0,
            kIceConnectionChecking = 1,
            kIceConnectionConnected = 2,
            kIceConnectionCompleted = 3,
            kIceConnectionFailed = 4,
            kIceConnectionDisconnected = 5,
            kIceConnectionClosed = 6,
            kIceConnectionMax = 7,
        }
        public enum LogEnum
        {
            LOG_VERBOSE = 0,
            LOG_INFO = 1,
            LOG_NONE = 2,
        }

        /// <summary>
        /// Caches the device and its id and copies IsRemoteSupport, which later decides where
        /// onRecvImage takes its orientation from. dev must be non-null, since IsRemoteSupport is
        /// read without a check. Nothing starts until StartStream.
        /// </summary>
        public AirStreamClient(AirDevice dev)
        {
            _socket = AirSocket.Shares;
            _device = dev;
            _deviceid = dev?.DeviceID;
            _isRemoteSupport = dev.IsRemoteSupport;
            HasStartStream = false;
        }
        /// <summary>
        /// Identifier created by each StartStream and sent to native code as statisticSession.
        /// </summary>
        public string Session
        {
            get { return _guid; }
        }

        /// <summary>
        /// Returns the cached device when one is set. Otherwise it searches the socket's
        /// UserDevices for _deviceid and caches the match; it returns null when nothing matches or
        /// the lookup throws.
        /// </summary>
        AirDevice currDevice
        {
            get
            {
                try
                {
                    if (_device != null)
                    {
                        return _device;
                    }

                    _device = currSocket.UserDevices.Find((aa) => {
                        return aa.DeviceID.Compare(_deviceid); });
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "currDevice");
                }

                return _device;
            }
        }

        /// <summary>
        /// Creates each callback delegate only if its field is null, so repeated starts reuse the
        /// same delegates. It also clears the full-over flag.
        /// </summary>
        private void getNewInstance()
        {
            _isOverState = false;
            if (this.OnFailtureCallback == null)
            {
                OnFailtureCallback = new LibStreamDll.mqtt_failture_callback_t(onStreamFailed);
            }
            if (this.OnIceConnectionChangeCallback == null)
            {
                OnIceConnectionChangeCallback = new LibStreamDll.iceconnectionchange_callback_t(this.onTotalCandidateConnectedStatedChanged);
            }
            if (this.OnStatsCompleteCallback == null)
            {
                OnStatsCompleteCallback = new LibStreamDll.statcomplete_callback_t(onStreamStatsReport);
            }
            if (this.OnGetResolutionCallback == null)
            {
                OnGetResolutionCallback = new LibStreamDll.resolution_callback_t(onTotalStreamResolution);
            }
            if (this.OnRenderRemoteCallback == null)
            {
                OnRenderRemoteCallback = new LibStreamDll.multimedia_callback_t(onTotalStreamRenderRemote);
            }
            if (this.OnDataMessageCallback == null)
            {
                OnDataMessageCallback = new LibStreamDll.datamessage_callback_t(onDataMessage);
            }
            if (this.OnFullOverCallback == null)
            {
                OnFullOverCallback = new LibStreamDll.full_over_callback_t(onTotalFull_over);
            }
        }

        /// <summary>
        /// Native full-over callback: resolves the device by id and forwards the state to that
        /// device's stream. Then, if this instance has started but ICE has never connected
        /// (IceConnected is null), the session is reported to the socket as RtcConnectFail.
        /// </summary>
        private void onTotalFull_over(string targetId, int overstate)
        {
            try
            {
                Log.Information("1.onTotalFull_over->targetId:{0},overstate:{1}", targetId, overstate);
                var dev = getDevice(targetId);
                if (dev != null)
                {
                    dev.AirMirror.Stream?.onFull_Over(dev, overstate);
                    Log.Information("2.onFull_over->targetId={0},overstate={1},IceConnected={2},HasStartStream={3}", dev.Info, overstate, dev.AirMirror.Stream?.IceConnected, dev.AirMirror.Stream?.HasStartStream);

                    if (!IceConnected.HasValue && HasStartStream)
                    {
                        var jobj = dev.AirMirror.GetCallbackValue();
                        _socket?.OnCallBack(AirMsgType.RtcConnectFail, dev, "", jobj);
                    }
                }
                else
                {
                    Log.Information("onTotalFull_over dev is null");
                }
                Log.Information("3.onTotalFull_over->targetId:{0},overstate:{1}", targetId, overstate);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "onTotalFull_over");
            }
        }

        /// <summary>
        /// Only state 0 sets the flag. Any other value leaves it as it was until initParams or
        /// getNewInstance clears it.
        /// </summary>
        void onFull_Over(AirDevice device, int overState)
        {
            if (overState == 0)
            {
                _isOverState = true;
            }
        }

        /// <summary>
        /// Invalidates all four timers and aborts the worker thread if one is registered. Clearing
        /// _threadID keeps a second call from aborting again.
        /// </summary>
        private void releaseHandler()
        {
            stopFirstRecvImageTimer();
            stopDisconnectTimer();
            stopStatReportTimer();
            stopIceConnectTimer();

            if (_threadID.IsNotEmpty())
            {
                ThreadManager.Shares.Abort(_threadID, "releaseHandler");
                _threadID = "";
            }
        }

        /// <summary>
        /// Acts only once per start, since it needs HasStartStream set and IsStoped clear. The
        /// flags change before disposal, so frame, data and timer callbacks that arrive meanwhile
        /// see IsStoped and return early. Native disposal comes first, then timers and thread.
        /// </summary>
        public void Stop(bool forcedStop = false)
        {
            Log.Information("StopStream->{0},HasStartStream:{1},IceConnected={2},IsStoped={3}", this._device.Info, HasStartStream, this.IceConnected, this.IsStoped);
            if (HasStartStream && !IsStoped)
            {
                _isStoped = true;
                HasStartStream = false;
                IceConnected = null;

                disposeInstance(forcedStop);
                releaseHandler();
            }
        }

        /// <summary>
        /// 连接成功后有无接收到图片
        /// </summary>
        public bool HasRecvImage
        {
            get { return _hasRecvImage; }
        }

        /// <summary>
        /// Asks the native library to dispose the session for the current target, then blocks the
        /// calling thread for 2 seconds. SpinUntil with a condition that is never true always runs
        /// to its timeout.
        /// </summary>
        private void disposeInstance(bool forcedStop)
        {
            var id = currTargetId;
            if (id != null)
            {
                Log.Debug("LibStreamDll.DoDispose->{0}", id);
                LibStreamDll.DoDispose(currTargetId);
                SpinWait.SpinUntil(() => false, 2000);
            }
            else
            {
                Console.WriteLine("deviceId is null");
            }
        }
        /// <summary>
        /// Only clears the callback delegates; it does not stop the stream.
        /// </summary>
        public void Dispose()
        {
            releaseCallback();
        }
        private void releaseCallback()
        {
            Log.Debug("---->releaseCallback->{0}", this._device?.Info);
            OnFailtureCallback = null;
            OnIceConnectionChangeCallback = null;
            OnStatsCompleteCallback = null;
            OnGetResolutionCallback = null;
            OnRenderRemoteCallback = null;
            OnRenderRemoteAudioCallback = null;
            OnRenderRemoteAudioCallback = null;
            OnDataMessageCallback = null;
            OnFullOverCallback = null;
        }

        /// <summary>
        /// Handles an ICE state change on the device's stream instance. Disconnected, Closed and
        /// Failed reset the first-image latch and stop stats polling. What gets reported depends on
        /// IceConnected. A drop from connected becomes RtcIceDisconnected followed by a 30 s check,
        /// or RtcDisconnectedBySelf at once when the network is down. A failure before any
        /// connection becomes RtcIceConnectFail. Connected marks this instance connected and
        /// reports RtcIceConnected.
        /// </summary>
        private void onStreamCandidateConnectedStatedChanged(AirDevice device, int state)
        {
            try
            {
                IceConnectionState cState = (IceConnectionState)state;

                Log.Debug("onStreamCandidateConnectedStatedChanged->{0},targetId={1},iceState={2}", device?.Name, device?.DeviceID, cState);
                var jobj = device.AirMirror.GetCallbackValue();
                var Stream = device.AirMirror.Stream;
                if (cState == IceConnectionState.kIceConnectionDisconnected ||
                    cState == IceConnectionState.kIceConnectionClosed ||
                    cState == IceConnectionState.kIceConnectionFailed)
                {
                    // Makes the next frame after a reconnect carry IsFirst again.
                    _isFirstImage = true;
                    stopStatReportTimer();
                    if (Stream.IceConnected == true)
                    {
                        Stream.IceConnected = false;
                        if (Stream.HasStartStream)
                        {
                            if (SCNetworkReachability.Shares.NetworkIsConnected)
                            {
                                _socket?.OnCallBack(AirMsgType.RtcIceDisconnected, device, "", jobj);
                                // A scheduled NSTimer attaches to the run loop of the thread that
                                // creates it, so it is built on the main thread, whose run loop
                                // runs; the other timers follow the same rule.
                                BeginInvokeOnMainThread(() =>
                                {
                                    tmrICEConnect = NSTimer.CreateScheduledTimer(_cntIceConnectTime, (obj) =>
                                    {
                                        // stopIceConnectTimer nulls the field, so a tick that
                                        // fires after a reconnect does nothing.
                                        if (tmrICEConnect == null)
                                        {
                                            return;
                                        }
                                        Log.Information("ice disconnect 30 ->{0},IceConnected:{1},HasStartStream:{2}", device.Info, Stream.IceConnected, Stream.HasStartStream);
                                        // Still not reconnected after 30 s: reports
                                        // RtcDisconnected when the network is reachable and
                                        // RtcDisconnectedBySelf when it is not.
                                        if (Stream.IceConnected == false && Stream.HasStartStream)
                                        {
                                            if (SCNetworkReachability.Shares.NetworkIsConnected)
                                            {
                                                _socket?.OnCallBack(AirMsgType.RtcDisconnected, device, "", jobj);
                                            }
                                            else
                                            {
                                                _socket?.OnCallBack(AirMsgType.RtcDisconnectedBySelf, device, "", jobj);
                                            }
                                        }
                                        stopIceConnectTimer();
                                    });
                                });
                            }
                            else
                            {
                                _socket?.OnCallBack(AirMsgType.RtcDisconnectedBySelf, device, "", jobj);
                            }
                        }
                    }
                    else if ((Stream.IceConnected == null) && Stream.HasStartStream)//连接过程中失败
                    {
                        _socket?.OnCallBack(AirMsgType.RtcIceConnectFail, device, "", jobj);
                    }
                }
                else if (cState == IceConnectionState.kIceConnectionConnected)
                {
                    // A repeated Connected event while IceConnected is already true is ignored, so
                    // RtcIceConnected is reported once per connection.
                    if (Stream.HasStartStream && (Stream.IceConnected != true))
                    {
                        IceConnected = true;
                        stopIceConnectTimer();
                        //disconnect后连接成功的处理
                        if ((!_hasRecvImage) && device.IsRemoteSupport)
                        {
                            // For remote-support devices, reaching ICE before any frame has come
                            // also stops the first-frame timer.
                            stopFirstRecvImageTimer();
                        }
                        _socket?.OnCallBack(AirMsgType.RtcIceConnected, device, "", jobj);
                    }
                    else
                    {
                        Console.WriteLine("HasStartStream");
                    }
                }
                Log.Debug($"onStreamCandidateConnectedStatedChanged: device: {device?.Info}, icestate: {cState}");
            }
            catch (NullReferenceException ex)
            {
                Log.Warning(ex, "onStreamCandidateConnectedStatedChanged");
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "onStreamCandidateConnectedStatedChanged");
            }
        }

        /// <summary>
        /// Native ICE callback entry: resolves the device by target id and forwards to that
        /// device's stream, so the handler runs on the instance attached to the device.
        /// </summary>
        private void onTotalCandidateConnectedStatedChanged(string targetId, int state)
        {
            try
            {
                var dev = getDevice(targetId);
                if (dev != null)
                {
                    dev.AirMirror.Stream.onStreamCandidateConnectedStatedChanged(dev, state);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "onTotalCandidateConnectedStatedChanged");
            }
        }

        /// <summary>
        /// Applies only to devices without remote support. It is a repeating 30 s check that
        /// reports RtcIceConnectFail once no frame has arrived for 30 s or more. Ticks are skipped
        /// while the mirror is stopped, paused, disposed or not running. The outer null check
        /// avoids posting while a timer exists; the inner one covers posts already queued before
        /// the first created it.
        /// </summary>
        private void startDisconnectedTimer()
        {
            var jobj = _device.AirMirror.GetCallbackValue();
            if ((tmrDisConnected == null) && HasStartStream && !_device.IsRemoteSupport)
            {
                BeginInvokeOnMainThread(() =>
                {
                    if (tmrDisConnected != null)
                    {
                        Console.WriteLine("_tmrDisConnected is not null");
                        return;
                    }
                    tmrDisConnected = NSTimer.CreateRepeatingScheduledTimer(_cntDisConnectedTime, (obj) =>
                    {
                        if (tmrDisConnected == null)
                        {
                            return;
                        }

                        if ((_device == null) || _device.AirMirror.Stream.IsStoped || !_device.AirMirror.IsRunning || _device.AirMirror.IsStopped || _device.AirMirror.IsDisposed || _device.AirMirror.IsPause)
                        {
                            return;
                        }
                        // Example: a last frame 35 s ago gives 35 ≥ 30, so the timer is
                        // invalidated and the failure reported. At 20 s the tick passes without
                        // action.
                        if (DateTimeHelper.CurrentTotalSeconds(_lastRecvImage) >= _cntDisConnectedTime)
                        {
                            tmrDisConnected?.Invalidate();
                            _socket?.OnCallBack(AirMsgType.RtcIceConnectFail, _device, "", jobj);
                        }
                    });
                });
            }
        }

        /// <summary>
        /// One-shot 60 s timer that StartStream starts for devices without remote support. When it
        /// fires, it reports RtcIceConnectFail if a remote-support device never reached ICE;
        /// otherwise it reports RtcCantRecvImage if no frame came. setFirstRecvImage stops it on
        /// the first frame. The callback payload is captured when the timer is set up.
        /// </summary>
        private void startFirstRecvImageTimer()
        {
            var jobj = _device.AirMirror.GetCallbackValue();
            if (tmrFirstImage == null)
            {
                BeginInvokeOnMainThread(() =>
                {
                    tmrFirstImage = NSTimer.CreateScheduledTimer(_cntFirstRectImageTime, (obj) =>
                    {
                        if (tmrFirstImage == null)
                        {
                            return;
                        }

                        Log.Information("startFirstRecvImageTimer->Device:{0},IceConnected:{1},hasRecvImage:{2}", _device.Info, IceConnected, _hasRecvImage);
                        if (_device.IsRemoteSupport && IceConnected == null)
                        {
                            _socket?.OnCallBack(AirMsgType.RtcIceConnectFail, _device, "", jobj);
                            return;
                        }
                        if (!_hasRecvImage)
                        {
                            _socket?.OnCallBack(AirMsgType.RtcCantRecvImage, _device, "", jobj);
                        }
                    });
                });
            }
        }
        /// <summary>
        /// Each stop method invalidates its timer and nulls the field. The null is what the timer
        /// callbacks test, so a tick already queued becomes a no-op.
        /// </summary>
        private void stopIceConnectTimer()
        {
            Log.Debug("stopIceConnectTimer->_tmrICEConnect is null({0}),{1}", tmrICEConnect == null ? "true" : "false", _device?.Info);
            if (tmrICEConnect != null)
            {
                tmrICEConnect?.Invalidate();
                tmrICEConnect = null;
            }
        }

        private void stopDisconnectTimer()
        {
            Log.Debug("stopDisconnectTimer->_tmrDisConnected is null({0}),{1}", tmrDisConnected == null ? "true" : "false", _device?.Info);
            if (tmrDisConnected != null)
            {
                tmrDisConnected?.Invalidate();
                tmrDisConnected = null;
            }
        }
        private void stopStatReportTimer()
        {
            Log.Debug("stopStatReportTimer->_tmrStatReport is null({0}),{1}", tmrStatReport == null ? "true" : "false", _device?.Info);
            if (tmrStatReport != null)
            {
                tmrStatReport?.Invalidate();
                tmrStatReport = null;
            }
        }
        private void stopFirstRecvImageTimer()
        {
            if (tmrFirstImage != null)
            {
                tmrFirstImage?.Invalidate();
                tmrFirstImage = null;
            }
        }
        /// <summary>
        /// Parses the stats block that DoStats requests, but only when the target id matches this
        /// instance's target. The block has a fixed layout: integers are read with BitConverter, in
        /// the machine's byte order, at fixed offsets, followed by NUL-padded UTF-8 text fields.
        /// </summary>
        private void onStreamStatsReport(string targetId, IntPtr report, int length)
        {
            try
            {
                var rids = currTargetId;
                if (rids != null && rids.Equals(targetId))
                {
                    byte[] data = new byte[length];
                    // Copies the native buffer into managed memory one byte at a time; length
                    // comes from native code.
                    for (int i = 0; i < length; i++)
                    {
                        data[i] = Marshal.ReadByte(report, i);
                    }
                    #region 解析流量
                    // The last field read spans offsets 138 to 154, so shorter blocks are ignored
                    // rather than read past their end.
                    if (length < 154)
                    {
                        return;
                    }
                    long connect_timestamp = BitConverter.ToInt64(data, 0);
                    UInt64 conn_checking_duration_ms = BitConverter.ToUInt64(data, 8);
                    UInt64 bytesRecv = BitConverter.ToUInt64(data, 16);
                    int connection_type = BitConverter.ToInt32(data, 24);
                    uint conn_checking_round_trip_time_ms = BitConverter.ToUInt32(data, 28);
                    uint rtc_round_trip_time_ms = BitConverter.ToUInt32(data, 32);
                    uint rtc_fraction_lost = BitConverter.ToUInt32(data, 36);
                    uint total_frames_received = BitConverter.ToUInt32(data, 40);
                    uint rtc_jitter_buffer = BitConverter.ToUInt32(data, 44);
                    uint fec_nan1 = BitConverter.ToUInt32(data, 48);

                    string local_ip = System.Text.Encoding.UTF8.GetString(data, 52, 6).TrimEnd('\0');
                    string remote_ip = System.Text.Encoding.UTF8.GetString(data, 74, 16).TrimEnd('\0');

                    string localCandidateType = System.Text.Encoding.UTF8.GetString(data, 90, 16);
                    localCandidateType = localCandidateType.TrimEnd('\0');
                    string currnetProtocol = System.Text.Encoding.UTF8.GetString(data, 106, 16).TrimEnd('\0');

                    string remoteCandidateType = System.Text.Encoding.UTF8.GetString(data, 122, 16);
                    remoteCandidateType = remoteCandidateType.TrimEnd('\0');
                    string currnetRelayProtocol = System.Text.Encoding.UTF8.GetString(data, 138, 16).TrimEnd('\0');
                    // Results are stored on the device's stream instance, which may differ from
                    // this one.
                    var dev = getDevice(targetId);
                    if (dev != null)
                    {
                        dev.AirMirror.Stream.Local_CandidateType = localCandidateType ?? "";
                        dev.AirMirror.Stream.Remote_CandidateType = remoteCandidateType ?? "";
                        dev.AirMirror.Stream.BytesRecv = (long)bytesRecv;
                        if (total_frames_received > 0)
                        {
                            // Frames since the previous report are divided by the 3 s poll
                            // interval in unsigned integer math, before the float cast. For
                            // example, 300 now and 210 before gives 90 / 3 = 30. Values of 1 or
                            // less are logged as 1.
                            var cfps = (float)((total_frames_received - dev.AirMirror.Stream.Frames_received) / 3);
                            Log.Debug("device:{0},frames={1}", dev.Info, cfps <= 1 ? 1 : cfps);
                            dev.AirMirror.Stream.Frames_received = total_frames_received;
                        }
                    }
                    #endregion
                }
            }
            catch (NullReferenceException ex)
            {
                Log.Warning(ex, "onStreamStatsReport");
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "onStreamStatsReport");
            }
        }
        public uint TotalFrames
        {
            get { return _frames_received; }
        }
        /// <summary>
        /// Pins buf so its address stays fixed for the native call. buf must hold at least one
        /// byte, since &amp;buf[0] on an empty array throws.
        /// </summary>
        public void SendData(byte[] buf)
        {
            unsafe
            {
                fixed (byte* data = &buf[0])
                {
                    LibStreamDll.DoSendDataChannel(currTargetId, data, buf.Length);
                }
            }
        }

        /// <summary>
        /// Packs the callback delegates into a WorkStructs value and copies it into unmanaged
        /// memory from AllocHGlobal. It then passes that pointer to DoStreams together with the
        /// three JSON strings and the configured log level.
        /// </summary>
        private void doStreaming(string topicJson, string rtcJsons, string mqttJsons)
        {
            Log.Debug($"---->DoStreaming.topicJson : device: {currDevice.Info} , length: {topicJson?.Length}");
            Log.Debug($"---->DoStreaming.rtcJsons : device: {currDevice.Info} , length: {rtcJsons?.Length}");
            Log.Debug($"---->DoStreaming.mqttJsons : device: {currDevice.Info} , length: {mqttJsons?.Length}");

            WorkStructs st;
            st.remote_video_cbk = this.OnRenderRemoteCallback;
            st.data_msg_cbk = this.OnDataMessageCallback;
            st.stat_cbk = this.OnStatsCompleteCallback;
            st.failure_cbk = this.OnFailtureCallback;
            st.icechange_cbk = this.OnIceConnectionChangeCallback;
            st.frame_cbk = this.OnGetResolutionCallback;
            st.remote_audio_cbk = this.OnRenderRemoteAudioCallback;
            st.over_cbk = this.OnFullOverCallback;

            //这个方法必须有，不然会崩溃，原因还不清楚
            IntPtr BarPtr = Marshal.AllocHGlobal(Marshal.SizeOf(st));
            Marshal.StructureToPtr(st, BarPtr, false);
            LibStreamDll.DoStreams(currTargetId, topicJson, mqttJsons, rtcJsons, AirConfig.Share.StreamLogLevel, BarPtr);
        }

        /// <summary>
        /// Starts the stream.
        /// </summary>
        /// <param name="dev">Device.</param>
        public void StartStream(AirDevice dev)
        {
            // A new session id for each start, sent to native code as statisticSession.
            _guid = Common.NewGuid();
            _device = dev;
            // initParams must run before the worker is queued. It sets HasStartStream, which the
            // timers and setters check, and the new thread id used just below.
            initParams();
            Log.Information("StartStream->{0},HasStartStream={1},Mode={2}", _device?.Info, HasStartStream, _device?.AirMirror.DisplayMode);
            ThreadManager.Shares.Add(_threadID, () =>
            {
                if (!dev.IsRemoteSupport)
                {
                    startFirstRecvImageTimer();
                }
                // The device's IsRemoteSupport is passed on as the audiocapture flag.
                startStreamThread(dev.IsRemoteSupport);
            }, null);
        }

        /// <summary>
        /// Resets every per-session flag: ICE back to null, the first-image latch set, no frame
        /// seen and an empty layout.
        /// </summary>
        private void initParams()
        {
            getNewInstance();
            _isStoped = false;
            _isOverState = false;
            _threadID = "AirStream." + Common.NewGuid();
            _hasRecvImage = false;
            _isFirstImage = true;
            _layoutSize = CGSize.Empty;
            IceConnected = null;

            HasStartStream = true;
        }

        /// <summary>
        /// Runs on the worker thread. It reports RtcGetConfigFail and returns unless
        /// GetServerConfig produced a client node with State true; _turnNode is read as well, so
        /// GetServerConfig must have filled it. It builds the signalling (mqttJsons), relay
        /// (rtcJsons) and topic (topicJson) configs and hands them to doStreaming.
        /// </summary>
        void startStreamThread(bool audioCapture)
        {
            try
            {
                var ccbk = _device.AirMirror.GetCallbackValue();
                if (_clientNode?.State != true)
                {
                    currSocket.OnCallBack(AirMsgType.RtcGetConfigFail, _device, "", ccbk);
                    return;
                }
                JObject jq = new JObject();
                jq.Add("target", currTargetId);
                jq.Add("local", currClientId);
                jq.Add("host", _clientNode.Uri);
                jq.Add("qos", 2);
                jq.Add("clientid", _clientNode.Client);
                jq.Add("username", _clientNode.UserName);
                jq.Add("password", _clientNode.Password);
                // Topics join ids and enum numbers with slashes. With target T, client C, device
                // type 1 and feature 2, the toClient topic is T/C/1/2/toClient and the broadcast
                // topic is T/1/2/broadcast.
                jq.Add("broadcast", string.Format("{0}/{1}/{2}/broadcast", currTargetId, (int)currDevice.DeviceType, (int)_clientNode.Featuretype));
                jq.Add("topic", string.Format("{0}/{1}/{2}/{3}/toClient", currTargetId, currClientId, (int)currDevice.DeviceType, (int)_clientNode.Featuretype));
                jq.Add("rtckey", _mqttKey);
                var mqttJsons = jq.ToString(Newtonsoft.Json.Formatting.None);
                JObject jt = new JObject();
                jt.Add("password", _turnNode.Password);
                jt.Add("username", _turnNode.UserName);
                JArray ja = new JArray();
                foreach (var uri in _turnNode.Uris)
                {
                    ja.Add(uri);
                }
                jt.Add("servers", ja);
                jt.Add("audiocapture", audioCapture);
                var rtcJsons = jt.ToString(Newtonsoft.Json.Formatting.None);

                var logFile = $"{DefaultLogFile}.log";
                JObject jm = new JObject();
                jm.Add("target", currTargetId);
                jm.Add("local", currClientId);
                jm.Add("rtckey", _mqttKey);
                jm.Add("icePolicy", _device.Status == AirDeviceStatus.Lan ? 3 : 0);
                jm.Add("statisticSession", Session);
                jm.Add("logfile", logFile);
                jm.Add("registertopic", string.Format("{0}/{1}/{2}/register", currTargetId, (int)currDevice.DeviceType, (int)_clientNode.Featuretype));
                jm.Add("commandtopic", string.Format("{0}/{1}/{2}/{3}/toTarget", currTargetId, currClientId, (int)currDevice.DeviceType, (int)_clientNode.Featuretype));
                var topicJson = jm.ToString(Newtonsoft.Json.Formatting.None);
                doStreaming(topicJson, rtcJsons, mqttJsons);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "startStreamThread");
            }
        }

        /// <summary>
        /// Daily log file path for the stream library
        /// </summary>
        public static string DefaultLogFile
        {
            // Path in the logs folder named Stream plus the current year, month and day as eight
            // digits, with no extension. startStreamThread appends .log, so each day gets its own
            // native log file.
            get
            {
                var filename = "Stream" + DateTime.Now.ToString("yyyyMMdd");
                return Path.Combine(Folder.LogsFolder, filename);
            }
        }

        private void onDataBinaryMessage(string targetId, string msg, long size)
        {
            Console.WriteLine("targetId={0},msg={1}", targetId, msg);
        }
        /// <summary>
        /// Data-channel message handler. Messages are ignored once the device's stream is stopped.
        /// For JSON whose method is notify.orientation, the first params element is read as a
        /// number, stored in _orientation and passed to the mirror.
        /// </summary>
        private void onDataMessage(string targetId, string msg)
        {
            try
            {
                var dev = getDevice(targetId);
                if (dev != null)
                {
                    if (dev.AirMirror.Stream.IsStoped)
                    {
                        return;
                    }
                    var obj = JsonParser.ParseString(msg);
                    var method = obj?.GetString("method");
                    if ((method != null) && method.Compare("notify.orientation"))
                    {
                        var Value = obj?.GetArray("params");
                        if (Value != null)
                        {
                            _orientation = (int)Value[0].ToObject<JsonNumber>().Value;
                            dev.AirMirror.OnOrientationChanged(_orientation);
                        }
                    }
                }
            }
            catch (NullReferenceException ex)
            {
                Log.Warning(ex, "onDataMessage");
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "onDataMessage");
            }
        }
        /// <summary>
        /// Native frame callback: forwards the frame buffer and its size and rotation to the
        /// device's stream unless that stream is stopped.
        /// </summary>
        private void onTotalStreamRenderRemote(string targetId, IntPtr bmp_buffer, int width, int height, int video_rotation)
        {
            try
            {
                var dev = getDevice(targetId);
                if (dev != null)
                {
                    if (dev.AirMirror.Stream.IsStoped)
                    {
                        return;
                    }
                    dev.AirMirror.Stream.OnStreamRenderRemote(dev, bmp_buffer, width, height, video_rotation);
                }
            }
            catch (NullReferenceException ex)
            {
                Log.Warning(ex, "onTotalStreamRenderRemote");
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "onTotalStreamRenderRemote");
            }
        }

        /// <summary>
        /// Read-once latch: the first read after a reset returns true and clears it, and every
        /// later read returns false. Reading it has a side effect, so onRecvImage reads it once per
        /// frame.
        /// </summary>
        bool isFirstImage
        {
            get
            {
                if (_isFirstImage)
                {
                    _isFirstImage = false;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Records the first frame once and stops the 60 s first-frame timer.
        /// </summary>
        private void setFirstRecvImage()
        {
            if (!_hasRecvImage)
            {
                _hasRecvImage = true;
                stopFirstRecvImageTimer();
            }
        }
        /// <summary>
        /// Frame entry point on the device's stream. _lastRecvImage is updated before the stop
        /// check, so the disconnect timer sees every frame. The first frame stops the first-frame
        /// timer and starts stats polling; each frame is then converted and handed to the mirror.
        /// </summary>
        public void OnStreamRenderRemote(AirDevice device, IntPtr bmp_buffer, int width, int height, int video_rotation)//OnFrameReceived
        {
            try
            {
                _lastRecvImage = DateTime.Now;
                if ((device.AirMirror.Stream.IsStoped) || !device.AirMirror.Stream.HasStartStream)
                {
                    return;
                }

                setFirstRecvImage();
                startStatReport();

                onRecvImage(device, bmp_buffer, width, height, video_rotation);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "OnStreamRenderRemote");
            }
        }

        public bool IsStoped { get { return _isStoped; } }

        /// <summary>
        /// Starts the 3 s repeating stats poll once per session. Each tick stops the timer when the
        /// mirror is stopped, paused, disposed or not running, and otherwise calls statsReport. The
        /// double null check works as in startDisconnectedTimer.
        /// </summary>
        private void startStatReport()
        {
            if ((tmrStatReport == null) && HasStartStream)
            {
                Log.Debug("startStatReport->{0}", _device?.Info);
                BeginInvokeOnMainThread(() =>
                {
                    if (tmrStatReport != null)
                    {
                        Console.WriteLine("_tmrStatReport is not null");
                        return;
                    }
                    tmrStatReport = NSTimer.CreateRepeatingScheduledTimer(_cntStatReportTime, (obj) =>
                    {
                        if (tmrStatReport == null)
                        {
                            return;
                        }
                        Log.Debug("startStatReport->2.{0}", _device?.Info);
                        if (_device.AirMirror.Stream.IsStoped || !_device.AirMirror.IsRunning || _device.AirMirror.IsStopped || _device.AirMirror.IsDisposed || _device.AirMirror.IsPause)
                        {
                            stopStatReportTimer();
                            return;
                        }
                        Log.Debug("startStatReport->3.{0}", _device?.Info);
                        statsReport();
                    });
                });
            }
        }

        /// <summary>
        /// Requests stats from native code; the result comes back through the stat callback,
        /// onStreamStatsReport.
        /// </summary>
        void statsReport()
        {
            try
            {
                if ((_device == null) || _device.AirMirror.Stream.IsStoped || !_device.AirMirror.IsRunning || _device.AirMirror.IsStopped || _device.AirMirror.IsDisposed || _device.AirMirror.IsPause)
                {
                    stopStatReportTimer();
                    return;
                }
                Log.Debug("StatsReport->{0}", BytesRecv);
                LibStreamDll.DoStats(currTargetId);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "StatsReport");
            }
        }

        /// <summary>
        /// Wraps the native buffer as a 32-bit-per-pixel bitmap (8 bits per component,
        /// little-endian byte order, first component skipped) and snapshots it into a CGImage. It
        /// then works out the display rectangle and rotation and passes the screenshot to the
        /// mirror. The autorelease pool drains the Objective-C objects created for each frame.
        /// </summary>
        private void onRecvImage(AirDevice device, IntPtr bmp_buffer, int width, int height, int video_rotation)
        {
            try
            {
                using (new NSAutoreleasePool())
                {
                    int bytesPerPixel = 4;
                    // Example: a 1080 by 1920 frame gives 1080 × 1920 × 4 = 8,294,400 bytes, with
                    // a row stride of 4320.
                    int dataLength = width * height * bytesPerPixel;
                    var space = CGColorSpace.CreateDeviceRGB();
                    var cgBit = new CGBitmapContext(bmp_buffer, width, height, 8, width * bytesPerPixel, space, CGBitmapFlags.ByteOrder32Little | CGBitmapFlags.NoneSkipFirst);
                    var cgImage = cgBit.ToImage();
                    cgBit.Dispose();
                    space.Dispose();

                    CGRect layout = device.AirMirror.DisplayResolution;
                    // The first frame sets the display rect to the frame size. Later, if the
                    // stored rect and the frame disagree in orientation, width and height are
                    // swapped: a stored 1920×1080 with a 1080×1920 frame becomes 1080×1920. Square
                    // sizes never trigger a swap.
                    if (layout.IsEmpty)
                    {
                        layout = new CGRect(CGPoint.Empty, new CGSize(width, height));
                        device.AirMirror.DisplayResolution = layout;
                    }
                    else
                    {
                        //横屏
                        if (((layout.Width > layout.Height) && (width < height)) ||
                            ((layout.Width < layout.Height) && (width > height)))
                        {
                            layout = new CGRect(0, 0, layout.Height, layout.Width);
                            device.AirMirror.DisplayResolution = layout;
                        }
                    }

                    var orientation = _orientation;
                    // Orientation normally comes from the notify.orientation data message. For
                    // devices without remote support that use the addon or VirtualDisplay mode, it
                    // comes from the frame's rotation instead: 90, 180 and 270 map to 1, 2 and 3,
                    // and anything else to 0.
                    if (!_isRemoteSupport)
                    {
                        if (device.AirMirror.Addon_StatusIsOn || (device.AirMirror.DisplayMode == AirFeatureTypeEnum.VirtualDisplay))
                        {
                            switch (video_rotation)
                            {
                                case 90:
                                    orientation = 1;
                                    break;
                                case 180:
                                    orientation = 2;
                                    break;
                                case 270:
                                    orientation = 3;
                                    break;
                                default:
                                    orientation = 0;
                                    break;
                            }
                        }
                    }
                    // ImageMode is the feature type recorded by the latest GetServerConfig.
                    var cc = new AirMirrorScreenshotArgs()
                    {
                        CGImage = cgImage,
                        DisplayRect = layout,
                        RealScreenRect = device.AirMirror.RealResolution,
                        IsFirst = this.isFirstImage,
                        DataLength = dataLength,
                        Rotation = (ScreenRotationEnum)orientation,
                        FromStream = true,
                        ScreenRotation = (ScreenRotationEnum)orientation,
                        ImageMode = _airFeaturetype,
                        CurrentConnect = device.AirMirror.CurrentConnect
                    };
                    device.AirMirror.OnScreenshotCallback(cc);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirStreamClient.onRecvImage");
            }
        }
        /// <summary>
        /// Native resolution callback; forwards to the device's stream.
        /// </summary>
        private void onTotalStreamResolution(string target, int width, int height, int halfWidth, int halfHeight)
        {
            try
            {
                var dev = getDevice(target);
                if (dev != null)
                {
                    dev.AirMirror.Stream.OnWebrtResolution(target, width, height, halfWidth, halfHeight);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "onTotalStreamResolution");
            }
        }

        /// <summary>
        /// Looks up the device for a native target id. It tries SOS devices first, then the user's
        /// devices when the socket is valid, and last this instance's own device if it equals the
        /// id. It returns null when nothing matches or a lookup throws.
        /// </summary>
        AirDevice getDevice(string targetId)
        {
            AirDevice dev = null;
            try
            {
                dev = currSocket.SOSDevices.Find((aa) =>
                {
                    return aa.DeviceID.Compare(targetId);
                });
                if ((dev == null) && currSocket.IsValid())
                {
                    dev = currSocket.UserDevices.Find((aa) =>
                    {
                        return aa.DeviceID.Compare(targetId);
                    });
                }
                if ((dev == null) && (_device != null) && _device.Equals(targetId))
                {
                    dev = _device;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirStreamClient.getDevice");
            }
            return dev;
        }

        /// <summary>
        /// Stores the full size as RealResolution and the half values as DisplayResolution. It maps
        /// the configured image quality to a StreamQualityEnum: HD to BestQuality, SD to AutoSelect
        /// and LD to BestSpeed, each with its D_ variant, else Default. It then asks native code
        /// for the half size at the configured frame rate; SetResolution does nothing unless the
        /// stream has started.
        /// </summary>
        private void OnWebrtResolution(string targetId, int width, int height, int halfWidth, int halfHeight)
        {
            var dev = getDevice(targetId);
            if (dev != null)
            {
                dev.AirMirror.RealResolution = new CGRect(CGPoint.Empty, new CGSize(width, height));
                dev.AirMirror.DisplayResolution = new CGRect(CGPoint.Empty, new CGSize(halfWidth, halfHeight));

                var quality = StreamQualityEnum.Default;
                switch (AirConfig.Share.DynamicImageQuality)
                {
                    case AirMirrorQualityEnum.HD:
                    case AirMirrorQualityEnum.D_HD:
                        quality = StreamQualityEnum.BestQuality;
                        break;
                    case AirMirrorQualityEnum.SD:
                    case AirMirrorQualityEnum.D_SD:
                        quality = StreamQualityEnum.AutoSelect;
                        break;
                    case AirMirrorQualityEnum.LD:
                    case AirMirrorQualityEnum.D_LD:
                        quality = StreamQualityEnum.BestSpeed;
                        break;
                    default:
                        quality = StreamQualityEnum.Default;
                        break;
                }
                SetResolution(halfWidth, halfHeight, AirConfig.Share.StreamFPS, (int)quality); //根据服务器返回的分辨路发送控制命令,不能全屏发送(不必管是否真全屏, 全屏未知还是会发宽和高)
            }
        }

        /// <summary>
        /// Maps native failure codes to text. Only -2000, -2002 through -2008 and -2010 have one,
        /// and only those are reported as RtcConnectFail with errorcode and errortext added to the
        /// payload. Any other code, such as -2001 or -2009, is logged and dropped.
        /// </summary>
        private void onStreamFailed(string target, int status, string error)
        {
            string description = "";
            switch (status)
            {
                case -2000:
                    description = "Registration failed";
                    break;
                case -2002:
                    description = "Error passing in external JSON parameter";
                    break;
                case -2003:
                    description = "MQTT Connection creation error";
                    break;
                case -2004:
                    description = "MQT Connection error 5 or more times";
                    break;
                case -2005:
                    description = "MQTT entire workflow does not exist when connecting";
                    break;
                case -2007:
                case -2006:
                    description = "MQTT subscribe error";
                    break;
                case -2008:
                    description = "MQTT link fail";
                    break;
                case -2010:
                    description = "MQTT subscribe callback failed";
                    break;
            }
            try
            {
                Log.Information("onStreamFailed->target:{2},error:{0},status:{1},descript:{3}", error, status, target, description);
                if (description.IsNotEmpty())
                {
                    var dev = getDevice(target);
                    if (dev != null)
                    {
                        var jobj = dev.AirMirror.GetCallbackValue();
                        jobj.Add("errorcode", status);
                        jobj.Add("errortext", description);
                        _socket?.OnCallBack(AirMsgType.RtcConnectFail, dev, "", jobj);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "onStreamFailed");
            }
        }
        public string MqttKey
        {
            get
            {
                return _mqttKey;
            }
            set
            {
                _mqttKey = value;
            }
        }
        public bool IsOverState { get { return _isOverState; } }
        public AirStreamServerNode TurnNode { get { return _turnNode; } }
        public AirStreamServerNode TargetNode { get { return _targetNode; } }
        public AirStreamServerNode ClientNode { get { return _clientNode; } }
        /// <summary>
        /// Fills _deviceid from currDevice on first use and then returns it. It returns an empty
        /// string when the lookup throws or no id is known.
        /// </summary>
        string currTargetId
        {
            get
            {
                try
                {
                    if (_deviceid.IsEmpty() && (currDevice != null))
                    {
                        _deviceid = currDevice.DeviceID;
                    }
                }
                catch
                {
                    return "";
                }
                return _deviceid ?? "";
            }
        }
        /// <summary>
        /// Same pattern for the local client id, taken from the socket's DeviceID.
        /// </summary>
        string currClientId
        {
            get
            {
                try
                {
                    if (_clientId.IsEmpty() && (currSocket != null))
                    {
                        _clientId = currSocket.DeviceID;
                    }
                }
                catch
                {
                    return "";
                }
                return _clientId;
            }
        }
        /// <summary>
        /// Fills the shared static socket on first use.
        /// </summary>
        static AirSocket currSocket
        {
            get
            {
                if (_socket == null)
                {
                    _socket = AirSocket.Shares;
                }
                return _socket;
            }
        }

        /// <summary>
        /// This setter and the two after it send a 1 or 0 flag to native code and do nothing until
        /// a stream has started.
        /// </summary>
        public void SetVoip(bool state)
        {
            if (HasStartStream)
            {
                LibStreamDll.DoPlayChange(currTargetId, state ? 1 : 0);
            }
        }
        public void SetMicrophone(bool open)
        {
            if (HasStartStream)
            {
                LibStreamDll.DoSetMicrophoneMute(currTargetId, open ? 1 : 0);
            }
        }
        public void SetSpeaker(bool open)
        {
            if (HasStartStream)
            {
                LibStreamDll.DoSetAudioPlayout(currTargetId, open ? 1 : 0);
            }
        }

        /// <summary>
        /// width, height and rate pass through unchanged; quality is a StreamQualityEnum value
        /// passed as an int.
        /// </summary>
        public void SetResolution(int width, int height, int rate, int quality)
        {
            if (HasStartStream)
            {
                Log.Debug("SetResolutionFrame->width={0},height={1},rate={2},quality={3}", width, height, rate, quality);
                LibStreamDll.DoSetResolutionFrame(currTargetId, width, height, rate, quality);
            }
        }
        /// <summary>
        /// Fetches signalling and relay settings for a feature type and must run before
        /// StartStream. The request JSON is encrypted and sent as a GET; the reply is decrypted and
        /// accepted only with code 1. Returns true only when both the client node and the turn node
        /// exist with State true. Fields are overwritten only for sections present in the reply, so
        /// nodes from an earlier call remain when a section is missing. GetTurnServerWatch brackets
        /// the call, finishing in finally even on exception.
        /// </summary>
        public bool GetServerConfig(AirFeatureTypeEnum featuretype)
        {
            bool rst = false;
            // Recorded before the request, so onRecvImage tags frames with it even if the fetch
            // fails.
            _airFeaturetype = featuretype;
            try
            {
                _device.AirMirror.GetTurnServerWatch.Start();
                JObject jp = new JObject();
                jp.Add("account_id", currSocket.User.AccountId);
                jp.Add("device_type", 3);
                jp.Add("feature_type", (int)featuretype);
                jp.Add("target_device_id", currTargetId);
                jp.Add("target_device_type", (int)currDevice.DeviceType);
                jp.Add("device_id", currClientId);
                var packageparams = jp.ToString(Newtonsoft.Json.Formatting.None);
                // The same AirCommon.Get_New_Key encrypts the request and decrypts the reply.
                var params2 = AirHelper.GetEncryptString(packageparams, AirCommon.Get_New_Key);
                var xrst = WebHelper.Share.GetString(string.Format(AirSetting.UrlTurnServer, params2));
                if (xrst.NoError)
                {
                    Log.Debug("getServerConfig -> {0}", xrst);
                    var str = AirHelper.GetDecryptString(xrst.ToString(), AirCommon.Get_New_Key);
                    if (str.IsNotEmpty())
                    {
                        var jsonnd = JsonParser.ParseString(str);
                        if ((jsonnd != null) && (jsonnd.GetInt("code") == 1))
                        {
                            var rslt = jsonnd.GetObject("data");
                            if (rslt != null)
                            {
                                var clnt = rslt.GetObject("signal");
                                if (clnt != null)
                                {
                                    _clientNode = new AirStreamServerNode(false, featuretype);
                                    // Data keeps a copy of the whole data object. State becomes
                                    // true only when the signal section also has a node entry.
                                    _clientNode = new AirStreamServerNode(true, featuretype)
                                    {
                                        Uri = clnt.GetString("tcp"),
                                        Data = Newtonsoft.Json.Linq.JObject.Parse(JsonParser.SaveString(rslt))
                                    };
                                    var clntnd = clnt.GetObject("node");
                                    if (clntnd != null)
                                    {
                                        _clientNode.UserName = clntnd.GetString("username");
                                        _clientNode.Password = clntnd.GetString("password");
                                        _clientNode.Client = clntnd.GetString("client");
                                        _clientNode.State = true;
                                    }

                                    _targetNode = new AirStreamServerNode(false, featuretype);
                                    var targetnd = clnt.GetObject("source");
                                    if (targetnd != null)
                                    {
                                        _targetNode.UserName = targetnd.GetString("username");
                                        _targetNode.Password = targetnd.GetString("password");
                                        _targetNode.Client = targetnd.GetString("client");
                                        _targetNode.State = true;
                                    }
                                }

                                var turn = rslt.GetObject("turn");
                                if (turn != null)
                                {
                                    // Uri is the first entry and Uris holds all of them; State
                                    // needs at least one URI.
                                    _turnNode = new AirStreamServerNode(false, featuretype)
                                    {
                                        UserName = turn.GetString("username"),
                                        Password = turn.GetString("password")
                                    };
                                    var uris = turn.GetArray("uris");
                                    if ((uris != null) && (uris.Count > 0))
                                    {
                                        _turnNode.Uri = uris[0].ToString();
                                        _turnNode.Uris = new string[uris.Count];
                                        for (int i = 0; i < uris.Count; i++)
                                        {
                                            _turnNode.Uris[i] = uris[i].ToString();
                                        }
                                        _turnNode.State = true;
                                    }
                                }
                            }
                        }
                    }
                }

                rst = (_clientNode != null) && (_turnNode != null) && _clientNode.State && _turnNode.State;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetServerConfig");
            }
            finally
            {
                _device.AirMirror.GetTurnServerWatch.Finish();
            }
            return rst;
        }
    }
}
