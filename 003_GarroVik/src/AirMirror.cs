using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using CoreGraphics;
using Foundation;
using Serilog;

using SeldeVia;

namespace GarroVik
{
    /// <summary>
    /// The mirroring engine of one device (AirDevice.AirMirror): the state of the mirror, virtual
    /// display or camera session the mirror window runs, its stream (AirStreamClient) and the
    /// frames that reach the window. A session is numbered by CurrentConnect and stamped by
    /// RunTimestamp, so callbacks of an older session can be told apart (GetCallbackValue).
    /// Commands go to the phone through AirSocket.GetDataFromPhone; the mirror's frames come over
    /// the device's pipe (AirDevicePipe) and its input (keys, text, mouse, touch) goes back over
    /// it as binary packets, or over the stream's data channel when the session uses the stream.
    /// </summary>
    public class AirMirror
    {
        readonly AirDevice _device;
        AirStreamClient _stream;

        public AirMirror(AirDevice device)
        {
            _device = device;
            DisplayMode = AirFeatureTypeEnum.AirMirror;
            ConnectWatch = new AirWatch(device);
            UseWatch = new AirWatch(device);
            GetTurnServerWatch = new AirWatch(device);
        }

        #region Events

        /// <summary>
        /// One frame for the mirror window.
        /// </summary>
        public event EventHandler<AirMirrorScreenshotArgs> ScreenshotCallBack;

        /// <summary>
        /// The session ended; the window closes or shows the error.
        /// </summary>
        public event EventHandler<CloseVncSocketArgs> CloseVncSocketCallBack;

        /// <summary>
        /// The phone's screen turned; the value is the new orientation.
        /// </summary>
        public event EventHandler<int> OrientationChanged;

        #endregion

        #region Session state

        public AirFeatureTypeEnum DisplayMode { get; set; }

        public AirMirrorStatusEnum Status { get; set; }

        /// <summary>
        /// The window runs a session on this device (counted against the user's mirror limit).
        /// </summary>
        public bool IsRunning { get; set; }

        public bool IsStopped { get; set; } = true;

        public AirDevice Device
        {
            get { return _device; }
        }

        public bool IsPause { get; set; }

        public bool IsClosing { get; private set; }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// The mirror's view is the one shown (not hidden behind another device).
        /// </summary>
        public bool IsActivated { get; set; }

        public bool UseStream { get; private set; }

        public int CurrentConnect { get; set; }

        public long RunTimestamp { get; private set; }

        public AirMirrorQualityEnum CurrentQuality { get; set; }

        public AirMirrorQualityEnum DefaultImageQuality { get; set; }

        public CGRect DisplayResolution { get; set; }

        public CGRect RealResolution { get; set; }

        public string SerialNumber { get; set; }

        /// <summary>
        /// The connection the mirror's frames come over, when it is not the stream.
        /// </summary>
        public object Conn { get; set; }

        public AirWatch ConnectWatch { get; private set; }

        public AirWatch UseWatch { get; private set; }

        public AirWatch GetTurnServerWatch { get; private set; }

        public long TotalFrame { get; private set; }

        public long TotalTraffic { get; private set; }

        /// <summary>
        /// The most bytes received in one second of the session.
        /// </summary>
        public long HighestSpeed { get; private set; }

        long _speedSecond;
        long _speedBytes;

        /// <summary>
        /// The session's stream, made on first use.
        /// </summary>
        public AirStreamClient Stream
        {
            get
            {
                if (_stream == null)
                {
                    _stream = new AirStreamClient(_device);
                }
                return _stream;
            }
        }

        /// <summary>
        /// The id of the stream session, or empty before there is one.
        /// </summary>
        public string Session
        {
            get { return _stream == null ? string.Empty : _stream.Session; }
        }

        #endregion

        #region Camera, virtual display and add-on state

        public CameraResultEnum CameraStatus { get; set; }

        public bool IsCameraOpen { get; set; }

        public bool IsFlashOn { get; set; }

        public bool IsSetCameraFlash { get; set; }

        public bool SetCameraFlashOpenState { get; set; }

        public bool IsSwitchCamera { get; set; }

        public bool IsSupportCameraFlash { get; set; }

        /// <summary>
        /// How many camera-destroyed events to ignore: each switch or flash change destroys and
        /// re-creates the phone's camera once.
        /// </summary>
        public int IgnoreCameraDestroy { get; set; }

        public int CameraOrientation { get; set; }

        public int CameraOriginalOrientation { get; set; }

        public int CameraCount { get; set; }

        public int CameraCurrentID { get; set; }

        public VDSResultEnum VDSStatus { get; set; }

        /// <summary>
        /// Seconds the phone's user has to accept a virtual display.
        /// </summary>
        public int WaitVDSAuthTimeout { get; set; } = 30;

        public bool HasSupportAddon { get; set; }

        public bool UseAddon { get; set; }

        public bool Addon_StatusIsOn { get; set; }

        public int AddonMatchPhoneVersion { get; set; }

        public string AddonMatchMacVersion { get; set; } = string.Empty;

        public OpenAudioPlayStatusEnum OpenAudioPlayState { get; set; }

        public bool HasOpenVoice { get; set; }

        public bool ShiftOn { get; set; }

        #endregion

        #region Session

        /// <summary>
        /// Identifies the session a callback belongs to: its mode and run stamp.
        /// </summary>
        public JsonObject GetCallbackValue()
        {
            var value = new JsonObject();
            value.Add("mode", (int)DisplayMode);
            value.Add("timestamp", RunTimestamp);
            return value;
        }

        /// <summary>
        /// Begins a session in the mode (used by remote support, which needs no window).
        /// </summary>
        public void Start(AirFeatureTypeEnum mode, bool useStream)
        {
            OnStart(mode, useStream);
            OnConnect();
        }

        /// <summary>
        /// The window starts a session: a new run stamp, counters from zero.
        /// </summary>
        public void OnStart(AirFeatureTypeEnum mode, bool useStream, bool resetQuality = true)
        {
            DisplayMode = mode;
            UseStream = useStream;
            RunTimestamp = DateTimeHelper.CurrentUnixMilliseconds;
            IsStopped = false;
            IsDisposed = false;
            IsPause = false;
            Status = AirMirrorStatusEnum.Connect;
            TotalFrame = 0;
            TotalTraffic = 0;
            HighestSpeed = 0;
            _speedSecond = 0;
            _speedBytes = 0;
            if (resetQuality)
            {
                CurrentQuality = DefaultImageQuality;
            }
            ConnectWatch.Start();
            Log.Information("AirMirror.OnStart->{0},mode={1},useStream={2}", _device.Info, mode, useStream);
        }

        /// <summary>
        /// The window connects to the phone.
        /// </summary>
        public void OnConnect()
        {
            Status = AirMirrorStatusEnum.Connect;
            UseWatch.Start();
        }

        /// <summary>
        /// A frame arrived: it is counted, and passed on only while the session runs and when it
        /// belongs to the current connection.
        /// </summary>
        public void OnScreenshotCallback(AirMirrorScreenshotArgs e)
        {
            if (IsStopped || e.CurrentConnect != CurrentConnect)
            {
                return;
            }
            if (TotalFrame == 0)
            {
                ConnectWatch.Finish();
            }
            TotalFrame++;
            TotalTraffic += e.DataLength;
            var second = DateTimeHelper.CurrentUnixSeconds;
            _speedBytes = second == _speedSecond ? _speedBytes + e.DataLength : e.DataLength;
            _speedSecond = second;
            HighestSpeed = Math.Max(HighestSpeed, _speedBytes);
            Status = AirMirrorStatusEnum.Display;
            ScreenshotCallBack?.Invoke(this, e);
        }

        public void OnOrientationChanged(int orientation)
        {
            OrientationChanged?.Invoke(this, orientation);
        }

        /// <summary>
        /// Ends the session: the stream stops, the use time is taken, and when asked the window is
        /// told why (code). isDispose also drops the stream for good.
        /// </summary>
        public void Close(string fromModule, bool closeConnect = true, bool raiseCallBack = false, int code = 0, bool forcedStop = false, bool isDispose = false)
        {
            if (IsClosing)
            {
                return;
            }
            IsClosing = true;
            try
            {
                Log.Information("AirMirror.Close->{0},from={1},code={2}", _device.Info, fromModule, code);
                IsStopped = true;
                IsRunning = false;
                Status = AirMirrorStatusEnum.None;
                unlinkWebSocket();
                if (UseWatch.IsStarted)
                {
                    UseWatch.Finish();
                }
                if (closeConnect)
                {
                    if (_stream != null)
                    {
                        _stream.Stop(forcedStop);
                    }
                    if (DisplayMode == AirFeatureTypeEnum.Camera && IsCameraOpen)
                    {
                        StopCamera(false);
                    }
                    (Conn as IDisposable)?.Dispose();
                    Conn = null;
                }
                if (raiseCallBack)
                {
                    CloseVncSocketCallBack?.Invoke(this, new CloseVncSocketArgs(false, code));
                }
                if (isDispose)
                {
                    if (_stream != null)
                    {
                        _stream.Dispose();
                        _stream = null;
                    }
                    IsDisposed = true;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirMirror.Close");
            }
            finally
            {
                IsClosing = false;
            }
        }

        #endregion

        #region Camera

        /// <summary>
        /// Prepares a camera session over the phone's camera service.
        /// </summary>
        public CameraResultEnum InitCamera()
        {
            CameraStatus = CameraResultEnum.Connecting;
            IgnoreCameraDestroy = 0;
            return CameraResultEnum.Ok;
        }

        /// <summary>
        /// Asks the phone for its camera over the stream, with the stream's servers (fetched by the
        /// caller) and the phone's device type and id, as the stream's topics name it. The phone
        /// answers a CameraResultEnum in "result"; no answer is CameraFail.
        /// </summary>
        public CameraResultEnum Init_Stream_Camera()
        {
            var code = sendForResult(streamUrl(AirPhoneInterface.URL_INIT_CAMERA_STREAM, (int)_device.DeviceType, encode(_device.DeviceID)));
            CameraStatus = code == 0 ? CameraResultEnum.CameraFail : (CameraResultEnum)code;
            return CameraStatus;
        }

        public ExecuteCameraResult StartCamera()
        {
            var ok = sendCamera(AirPhoneInterface.URL_Camera_Start);
            IsCameraOpen = ok;
            if (ok)
            {
                IsPause = false;
            }
            CameraStatus = ok ? CameraResultEnum.Ok : CameraResultEnum.CameraFail;
            return new ExecuteCameraResult(CameraStatus);
        }

        public void PauseCamera()
        {
            if (sendCamera(AirPhoneInterface.URL_Camera_Pause))
            {
                IsPause = true;
            }
        }

        public void StopCamera(bool raiseCallBack)
        {
            sendCamera(AirPhoneInterface.URL_Camera_Stop);
            IsCameraOpen = false;
            CameraStatus = CameraResultEnum.StopCamera;
            if (raiseCallBack)
            {
                CloseVncSocketCallBack?.Invoke(this, new CloseVncSocketArgs(false, 0));
            }
        }

        /// <summary>
        /// Turns to the phone's other camera; the phone re-creates its camera, so one
        /// camera-destroyed event is to be ignored.
        /// </summary>
        public ExecuteCameraResult SwitchCamera()
        {
            IsSwitchCamera = true;
            IgnoreCameraDestroy++;
            var ok = sendCamera(UseStream ? AirPhoneInterface.URL_CAMERA_STREAM_SWITCH : AirPhoneInterface.URL_Camera_Switch);
            if (!ok)
            {
                IsSwitchCamera = false;
                IgnoreCameraDestroy--;
            }
            else
            {
                CameraCurrentID = CameraCurrentID == 0 ? 1 : 0;
            }
            return new ExecuteCameraResult(ok ? CameraResultEnum.Ok : CameraResultEnum.CameraFail);
        }

        /// <summary>
        /// ison 1 turns the flash on, 0 off.
        /// </summary>
        public ExecuteCameraResult SetCameraFlash(int ison)
        {
            IsSetCameraFlash = true;
            SetCameraFlashOpenState = ison == 1;
            var url = UseStream ? string.Format(AirPhoneInterface.URL_CAMERA_STREAM_OPEN_FLASH, ison) : string.Format(AirPhoneInterface.URL_Camera_Flash, ison, string.Empty);
            var ok = sendCamera(url);
            if (!ok)
            {
                IsSetCameraFlash = false;
            }
            return new ExecuteCameraResult(ok ? CameraResultEnum.Ok : CameraResultEnum.CameraFail);
        }

        bool sendCamera(string url)
        {
            try
            {
                var result = AirSocket.Shares.GetDataFromPhone(_device, url, false);
                Log.Information("AirMirror.Camera->{0},{1}:{2}", _device.Info, url, result.Code);
                return result.IsOk;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirMirror.Camera " + url);
                return false;
            }
        }

        #endregion
    

        #region Versions and limits

        /// <summary>
        /// The version of the phone's mirror service, from its start reply (0 until then).
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// The first version of the phone's mirror service that takes the new commands.
        /// </summary>
        public int NewVersionNumber { get; set; }

        /// <summary>
        /// The phone takes gestures of several fingers (touch packets) instead of mouse events.
        /// </summary>
        public bool IsSupportMulitGesture { get; set; }

        /// <summary>
        /// The session runs as a plain mirror: no stream audio is open or opening.
        /// </summary>
        public bool IsNormal
        {
            get { return OpenAudioPlayState == OpenAudioPlayStatusEnum.None; }
        }

        /// <summary>
        /// The free account's data flow is used up (checked for WAN sessions).
        /// </summary>
        public bool CheckDataflowOvertop()
        {
            return AirSocket.Shares.CheckDataflowOvertop();
        }

        /// <summary>
        /// A failed or broken stream session is written to the streaming log: mode is 3 once frames
        /// arrived, else 0.
        /// </summary>
        public void SendStreamingLog(int mode, int code, string errorText)
        {
            var log = new JsonObject();
            log.Add("device_id", _device.DeviceID);
            log.Add("session", Session);
            log.Add("mode", mode);
            log.Add("feature_type", (int)DisplayMode);
            log.Add("code", code);
            log.Add("msg", errorText ?? string.Empty);
            AirDataCollector.Instance.SendStreamingLog(JsonParser.SaveString(log));
        }

        #endregion

        #region Start

        /// <summary>
        /// The ports of the phone's mirror service started over USB (adb).
        /// </summary>
        public NonrootParameter NonRootPara { get; private set; } = new NonrootParameter();

        /// <summary>
        /// A phone is plugged in over USB: the one with SerialNumber, else the first one found,
        /// whose serial number is then kept.
        /// </summary>
        public bool MatchUSBDevice()
        {
            string names;
            var serials = AirHelper.GetOSSystem_Profiler(out names);
            if (serials.IsEmpty())
            {
                return false;
            }
            var list = serials.Split('|');
            if (SerialNumber.IsNotEmpty())
            {
                return Array.IndexOf(list, SerialNumber) >= 0;
            }
            SerialNumber = list[0];
            return true;
        }

        /// <summary>
        /// Starts the phone's mirror service over USB (adb) with the ports the phone gives.
        /// </summary>
        public AirMirrorState StartAirMirrorWithoutRoot()
        {
            try
            {
                var result = AirSocket.Shares.GetDataFromPhone(_device, AirPhoneInterface.URL_GET_NONROOT_PARAMETER, false);
                var json = parse(result);
                if (json != null)
                {
                    NonRootPara.Timestamp = json.GetInt("timestamp");
                    NonRootPara.LocalPort = json.GetInt("localport");
                    NonRootPara.GlobalPort = json.GetInt("globalport");
                }
                if (!MatchUSBDevice())
                {
                    return AirMirrorState.USBConnectFailure;
                }
                var ok = AirHelper.StartAirMirrorWithoutRoot(SerialNumber, AirHelper.IsAndDroid8x(SerialNumber), NonRootPara.LocalPort, NonRootPara.GlobalPort, _device.Name);
                return ok ? AirMirrorState.OK : AirMirrorState.Unknow;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirMirror.StartAirMirrorWithoutRoot");
                return AirMirrorState.Unknow;
            }
        }

        /// <summary>
        /// Asks the phone to start its mirror service for the pipe (VNC over the web socket).
        /// useAddon lets a phone whose add-on is on answer Addon_On.
        /// </summary>
        public AirMirrorState StartWebAirMirror(bool useAddon)
        {
            UseAddon = useAddon;
            return startMirror(AirPhoneInterface.URL_START_WEB_AIRMIRROR);
        }

        /// <summary>
        /// Asks the phone to start its mirror over the stream, with the stream's servers.
        /// </summary>
        public AirMirrorState StartStreamMirror()
        {
            if (!Stream.GetServerConfig(AirFeatureTypeEnum.AirMirror))
            {
                return AirMirrorState.RtcGetConfigFail;
            }
            var turn = Stream.TurnNode;
            var target = Stream.TargetNode;
            var client = Stream.ClientNode;
            if (turn == null || target == null || client == null)
            {
                return AirMirrorState.RtcInvalidMqtt;
            }
            var url = string.Format(AirPhoneInterface.URL_START_STREAM, encode(turn.Uri), encode(turn.UserName), encode(turn.Password), (int)_device.DeviceType,
                encode(client.Uri), encode(target.UserName), encode(target.Password), encode(target.Client), IsSupportMulitGesture ? 1 : 0);
            return startMirror(url);
        }

        /// <summary>
        /// The phone answers a start with its result (an AirMirrorState), its service version and
        /// whether its add-on is on.
        /// </summary>
        AirMirrorState startMirror(string url)
        {
            try
            {
                var result = AirSocket.Shares.GetDataFromPhone(_device, url, false);
                Log.Information("AirMirror.Start->{0},{1}:{2}", _device.Info, url, result.Code);
                if (!result.IsOk)
                {
                    return AirMirrorState.GetUrlFailed;
                }
                var json = parse(result);
                if (json == null)
                {
                    return AirMirrorState.Unknow;
                }
                Version = json.GetInt("version");
                Addon_StatusIsOn = json.GetBool("addon");
                var state = (AirMirrorState)json.GetInt("result");
                if (Addon_StatusIsOn && UseAddon)
                {
                    return AirMirrorState.Addon_On;
                }
                return state;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirMirror.StartMirror " + url);
                return AirMirrorState.Unknow;
            }
        }

        bool _linked;

        /// <summary>
        /// The mirror's frames come over the device's pipe: it is opened when needed and its
        /// binary messages are read as frames of this session.
        /// </summary>
        public bool LinkWebSocket()
        {
            var pipe = _device.PipeWebSocket;
            if (!pipe.IsAlive && !pipe.CreateDevicePipe("AirMirror.LinkWebSocket"))
            {
                return false;
            }
            if (!_linked)
            {
                pipe.WebSocketDataReceived += pipe_DataReceived;
                _linked = true;
            }
            return true;
        }

        void unlinkWebSocket()
        {
            if (_linked)
            {
                _device.PipeWebSocket.WebSocketDataReceived -= pipe_DataReceived;
                _linked = false;
            }
        }

        void pipe_DataReceived(object sender, WebSocket4Net.DataReceivedEventArgs e)
        {
            if (IsStopped || e.Data == null || e.Data.Length == 0)
            {
                return;
            }
            var args = new AirMirrorScreenshotArgs(DisplayMode, e.Data);
            args.CurrentConnect = CurrentConnect;
            OnScreenshotCallback(args);
        }

        #endregion

        #region Virtual display

        /// <summary>
        /// Asks the phone for a virtual display of the mode; the phone's user then accepts it
        /// (VDSStatus follows the phone's events).
        /// </summary>
        public VDSResultEnum Init_VDS(AirFeatureTypeEnum mode)
        {
            VDSStatus = VDSResultEnum.Unknow;
            return sendVDS(AirPhoneInterface.URL_INIT_VDS);
        }

        /// <summary>
        /// Asks the phone for a virtual display of the mode over the stream, with its servers.
        /// </summary>
        public VDSResultEnum Init_Stream_VDS(AirFeatureTypeEnum mode)
        {
            VDSStatus = VDSResultEnum.Unknow;
            if (!Stream.GetServerConfig(mode))
            {
                return VDSResultEnum.CantConnect;
            }
            return sendVDS(streamUrl(AirPhoneInterface.URL_START_VDS_STREAM, (int)mode));
        }

        /// <summary>
        /// A remote-support session shares the phone's screen over the stream: only the stream's
        /// servers are needed.
        /// </summary>
        public VDSResultEnum Init_Stream_RemoteSupport()
        {
            return Stream.GetServerConfig(AirFeatureTypeEnum.VirtualDisplay) ? VDSResultEnum.Ok : VDSResultEnum.CantConnect;
        }

        public VDSResultEnum StartVDS()
        {
            var result = sendVDS(AirPhoneInterface.URL_START_VDS);
            if (result == VDSResultEnum.Ok)
            {
                VDSStatus = VDSResultEnum.StartVDS;
                if (!LinkWebSocket())
                {
                    return VDSResultEnum.WebsocketConnectFailed;
                }
            }
            return result;
        }

        /// <summary>
        /// The wait for the phone's user to accept ran out: the phone closes its prompt.
        /// </summary>
        public void ClosewaitVDSRectImage(string fromModule)
        {
            Log.Information("AirMirror.ClosewaitVDSRectImage->{0},from={1}", _device.Info, fromModule);
            VDSStatus = VDSResultEnum.AuthTimeout;
            sendVDS(AirPhoneInterface.Url_STOP_VDS);
        }

        /// <summary>
        /// Pauses the picture (virtual display, or the stream in mode).
        /// </summary>
        public VDSResultEnum Pause(int mode = 0)
        {
            var result = sendVDS(UseStream ? string.Format(AirPhoneInterface.URL_PAUSE_STREAM_VDS, 1, mode) : string.Format(AirPhoneInterface.URL_PAUSE_VDS, 1));
            if (result == VDSResultEnum.Ok)
            {
                IsPause = true;
            }
            return result;
        }

        public VDSResultEnum Resume()
        {
            var result = sendVDS(UseStream ? string.Format(AirPhoneInterface.URL_PAUSE_STREAM_VDS, 0, 0) : string.Format(AirPhoneInterface.URL_PAUSE_VDS, 0));
            if (result == VDSResultEnum.Ok)
            {
                IsPause = false;
            }
            return result;
        }

        /// <summary>
        /// The phone answers a virtual-display command with a VDSResultEnum in "result"; a phone
        /// that cannot be reached is CantConnect.
        /// </summary>
        VDSResultEnum sendVDS(string url)
        {
            try
            {
                var result = AirSocket.Shares.GetDataFromPhone(_device, url, false);
                Log.Information("AirMirror.VDS->{0},{1}:{2}", _device.Info, url, result.Code);
                if (!result.IsOk)
                {
                    return VDSResultEnum.CantConnect;
                }
                var json = parse(result);
                return json == null ? VDSResultEnum.Unknow : (VDSResultEnum)json.GetInt("result");
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirMirror.VDS " + url);
                return VDSResultEnum._Exception;
            }
        }

        /// <summary>
        /// A stream URL with the stream's servers: mqtt url, client, user, password, then turn url,
        /// user, password, then value (and value2, for a format with a ninth slot).
        /// </summary>
        string streamUrl(string format, object value, object value2 = null)
        {
            var turn = Stream.TurnNode;
            var client = Stream.ClientNode;
            var target = Stream.TargetNode;
            return string.Format(format, encode(client?.Uri), encode(target?.Client), encode(target?.UserName), encode(target?.Password),
                encode(turn?.Uri), encode(turn?.UserName), encode(turn?.Password), value, value2);
        }

        #endregion

        #region Quality

        /// <summary>
        /// The mirror's picture quality; the phone sends its screen at it.
        /// </summary>
        public bool SetVncQuality(AirMirrorQualityEnum quality, string fromModule)
        {
            Log.Information("AirMirror.SetVncQuality->{0},{1},from={2}", _device.Info, quality, fromModule);
            var ok = sendCommand(string.Format(AirPhoneInterface.URL_SET_VDS_QUALITY, (int)quality));
            if (ok)
            {
                CurrentQuality = quality;
            }
            return ok;
        }

        /// <summary>
        /// The virtual display's quality; saveDefault keeps it for the next sessions.
        /// </summary>
        public bool SetVDSQuality(AirMirrorQualityEnum quality, bool saveDefault)
        {
            var ok = sendCommand(string.Format(AirPhoneInterface.URL_SET_VDS_QUALITY, (int)quality));
            if (ok)
            {
                CurrentQuality = quality;
                if (saveDefault)
                {
                    DefaultImageQuality = quality;
                }
            }
            return ok;
        }

        public bool SetCameraQuality(AirMirrorQualityEnum quality)
        {
            var ok = sendCamera(string.Format(AirPhoneInterface.URL_SET_CAMERA_QUALITY, (int)quality));
            if (ok)
            {
                CurrentQuality = quality;
            }
            return ok;
        }

        #endregion

        #region Phone commands

        /// <summary>
        /// Switches the phone's input method: mode 1 to this app's, 0 back to the phone's default.
        /// </summary>
        public bool SwitchIme(int mode)
        {
            return sendCommand(string.Format(UseStream ? AirPhoneInterface.URL_STREAMING_SWITCH_IME : AirPhoneInterface.URL_SWITCH_IME, mode));
        }

        /// <summary>
        /// Darkens the phone's screen while it is mirrored.
        /// </summary>
        public bool TurnOffBrightness()
        {
            return sendCommand(AirPhoneInterface.URL_TURN_OFF_BRIGHTNESS);
        }

        /// <summary>
        /// Unlocks the phone's screen; a busy phone (-105) is asked up to three times.
        /// </summary>
        public bool DeblockingScreen()
        {
            for (int i = 1; i <= 3; i++)
            {
                var json = parse(AirSocket.Shares.GetDataFromPhone(_device, AirPhoneInterface.URL_DEBLOCKING_SCREEN, true));
                var code = json == null ? 0 : json.GetInt("result");
                if (code != -105)
                {
                    return code == 1;
                }
                Log.Information("AirMirror.DeblockingScreen -105 Retry {0}", i);
            }
            return false;
        }

        /// <summary>
        /// Has the phone's add-on do an action (back, home, volume, screen on/off...); the phone's
        /// result is returned (1 done).
        /// </summary>
        public int SetPerformAction(PerformActionEnum action)
        {
            // The add-on's addresses are set at run time; no request is built before then.
            if (AirPhoneInterface.Url_Perform_Action == null)
            {
                return 0;
            }
            return sendForResult(string.Format(AirPhoneInterface.Url_Perform_Action, (int)action));
        }

        /// <summary>
        /// Has the phone's add-on do a gesture from (x, y) to (toX, toY) in duration ms.
        /// </summary>
        public int SetPerformGesture(int type, int x, int y, int toX, int toY, int duration)
        {
            if (AirPhoneInterface.Url_Perform_Gesture == null)
            {
                return 0;
            }
            return sendForResult(string.Format(AirPhoneInterface.Url_Perform_Gesture, type, x, y, toX, toY, duration));
        }

        /// <summary>
        /// Turns on the phone's sound in this session's mode; Success means the phone asks its
        /// user, and its event moves OpenAudioPlayState on.
        /// </summary>
        public AudioPlayoutputStatusEnum OpenAudioPlayoutput()
        {
            var code = sendForResult(string.Format(AirPhoneInterface.URL_AUDIO_ENABLE, 1, (int)DisplayMode));
            var status = Enum.IsDefined(typeof(AudioPlayoutputStatusEnum), code) ? (AudioPlayoutputStatusEnum)code : AudioPlayoutputStatusEnum.Failure;
            if (status == AudioPlayoutputStatusEnum.Permissioned)
            {
                OpenAudioPlayState = OpenAudioPlayStatusEnum.Opened;
                HasOpenVoice = true;
            }
            else if (status != AudioPlayoutputStatusEnum.Success)
            {
                OpenAudioPlayState = OpenAudioPlayStatusEnum.None;
            }
            return status;
        }

        public void StopAudioPlayoutput()
        {
            sendForResult(string.Format(AirPhoneInterface.URL_AUDIO_ENABLE, 0, (int)DisplayMode));
            OpenAudioPlayState = OpenAudioPlayStatusEnum.None;
        }

        bool sendCommand(string url)
        {
            return sendForResult(url) == 1;
        }

        /// <summary>
        /// The phone's "result" for a command, or 0 when it gave none.
        /// </summary>
        int sendForResult(string url)
        {
            try
            {
                var result = AirSocket.Shares.GetDataFromPhone(_device, url, false);
                Log.Information("AirMirror.Command->{0},{1}:{2}", _device.Info, url, result.Code);
                var json = parse(result);
                return json == null ? 0 : json.GetInt("result");
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirMirror.Command " + url);
                return 0;
            }
        }

        static JsonObject parse(ExecuteResult result)
        {
            return result != null && result.IsOk ? JsonParser.ParseString(result.ToString()) : null;
        }

        static string encode(string value)
        {
            return WebHelper.Share.UrlEncode(value ?? string.Empty);
        }

        #endregion

        #region Pictures

        /// <summary>
        /// The phone's full screen at high quality: the phone puts the picture up and answers its
        /// address.
        /// </summary>
        public NSData GetHighDefinitionScreenshot()
        {
            return getPicture(UseStream ? AirPhoneInterface.URL_GET_STREAM_SCREENSHOT : AirPhoneInterface.URL_GET_SCREENSHOT_NEW);
        }

        /// <summary>
        /// The virtual display's picture, saved by the phone too.
        /// </summary>
        public NSData SaveVDSImage()
        {
            var time = DateTimeHelper.CurrentUnixMilliseconds;
            return getPicture(string.Format(UseStream ? AirPhoneInterface.URL_VDS_STREAM_SAVE_PIC : AirPhoneInterface.URL_VDS_SAVE_PIC, time, 0));
        }

        /// <summary>
        /// A picture taken by the phone's camera, turned by degrees.
        /// </summary>
        public NSData SaveCameraImage(int degrees)
        {
            if (UseStream)
            {
                return getPicture(string.Format(AirPhoneInterface.URL_CAMERA_STREAMING_TAKE_PIC, DateTimeHelper.CurrentUnixMilliseconds));
            }
            return getPicture(string.Format(AirPhoneInterface.URL_Camera_Take_Pic, degrees, DateTimeHelper.CurrentUnixMilliseconds));
        }

        /// <summary>
        /// The camera's current frame.
        /// </summary>
        public NSData GetCameraImage()
        {
            return getPicture(AirPhoneInterface.URL_Camera_Frame);
        }

        NSData getPicture(string url)
        {
            try
            {
                var json = parse(AirSocket.Shares.GetDataFromPhone(_device, url, false));
                var address = json == null ? string.Empty : json.GetString("url");
                Log.Information("AirMirror.Picture->{0},{1}:{2}", _device.Info, url, address.IsNotEmpty());
                return address.IsEmpty() ? null : WebHelper.Share.GetImageDataFromUrl(address, 30);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirMirror.Picture " + url);
                return null;
            }
        }

        #endregion

        #region Input

        /// <summary>
        /// One character typed on the Mac.
        /// </summary>
        public void SendVncKeys(char key)
        {
            sendInput(VncPacket.Key(key));
        }

        /// <summary>
        /// Text typed on the Mac, sent as it is (the phone's input method reads it).
        /// </summary>
        public void SendVncText(string text)
        {
            sendInput(VncPacket.Text(text));
        }

        /// <summary>
        /// A phone key (home, back, volume...); over the stream it is sent as the phone's key code.
        /// </summary>
        public void SendVncFunctionKeys(MouseFunctionKey key)
        {
            sendInput(UseStream ? VncPacket.FunctionKey((int)VncPacket.ToStreamKey(key)) : VncPacket.FunctionKey((int)key));
        }

        public void SendVncMouseEvent(AirMouseEventArgs e)
        {
            sendInput(VncPacket.Mouse(e));
        }

        public void SendVncTouchEvent(AirMouseEventArgs e)
        {
            sendInput(VncPacket.Touch(e));
        }

        /// <summary>
        /// A swipe of the whole screen, over the stream.
        /// </summary>
        public void SendStreamGesture(SwipeGesture gesture)
        {
            sendInput(VncPacket.Gesture(gesture));
        }

        void sendInput(byte[] packet)
        {
            try
            {
                if (UseStream)
                {
                    Stream.SendData(packet);
                }
                else
                {
                    _device.PipeWebSocket.Send(packet);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirMirror.SendInput");
            }
        }

        #endregion
    }
}
