using System;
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
    /// Camera commands go to the phone through AirSocket.GetDataFromPhone.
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

        public bool IsRunning
        {
            get { return !IsStopped && (Status == AirMirrorStatusEnum.Connect || Status == AirMirrorStatusEnum.Display); }
        }

        public bool IsStopped { get; private set; } = true;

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
                Status = AirMirrorStatusEnum.None;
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
        /// Prepares a camera session over the stream: the stream's servers must be known.
        /// </summary>
        public CameraResultEnum Init_Stream_Camera()
        {
            CameraStatus = CameraResultEnum.Connecting;
            return Stream.GetServerConfig(AirFeatureTypeEnum.Camera) ? CameraResultEnum.Ok : CameraResultEnum.CameraFail;
        }

        public CameraResultEnum StartCamera()
        {
            var ok = sendCamera(AirPhoneInterface.URL_Camera_Start);
            IsCameraOpen = ok;
            if (ok)
            {
                IsPause = false;
            }
            CameraStatus = ok ? CameraResultEnum.Ok : CameraResultEnum.CameraFail;
            return CameraStatus;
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
    }
}
