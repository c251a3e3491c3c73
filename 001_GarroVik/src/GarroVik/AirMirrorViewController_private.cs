/*
 * Runs the connect sequence for one device's remote view. connectDevice resets the per-session
 * fields and toolbar, shows the initial view on the main thread, and checks local limits. It then
 * hands off to startConnectThread on a separate thread. That thread links the device and gates the
 * attempt on online state, the web connect status (WAN only), the concurrent-use limit, a
 * free-user camera prompt and the data-flow limit. It then starts one of three paths: virtual
 * display, camera or websocket mirroring. Each failed gate calls setViewFail and then throws, so
 * the catch block ends the attempt. The virtual-display path is a recursive state machine in
 * setVDSState that blocks on ManualResetEvent fields while waiting for the device to answer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web;

using Foundation;
using System.Drawing;
using System.Collections;
using AppKit;
using CoreGraphics;
using Newtonsoft.Json.Linq;
using SuperSocket.ClientEngine.Proxy;

namespace GarroVik
{
    public partial class AirMirrorViewController : NSViewController
    {
        /// <summary>
        /// Returns the per-connection fields to their starting values; connectDevice calls it
        /// before showviewInit so that each attempt starts from the same state.
        /// </summary>
        void initVariants()
        {
            _currError = AirMirrorError.Unknow;

            _realResolution = CGRect.Empty;
            _rtDisplay = CGRect.Empty;

            _isProgressing = 0;

            _isTransScreenshot = false;
            _doResizeWindowFrame = false;
            _isLockScreen = false;
            _isScreenshot = false;
            _isFullScreen = false;

            _isSOSEdit = false;
            _currMsgType = AirMsgType.Unknown;

            _manualRotation = ScreenRotationEnum.Normal;
            _recordsRotation = ScreenRotationEnum.Normal;

            _iemState = null;

            // An existing screenshot queue is emptied in place rather than replaced, so any other
            // holder of that queue reference sees it cleared instead of keeping stale items.
            if (_queueOfScreenshot != null)
            {
                _queueOfScreenshot?.Clear();
            }
            else
            {
                _queueOfScreenshot = new Queue<AirMirrorScreenshotArgs>();
            }

            imgScreenshotObj = null;
        }

        /// <summary>
        /// Only the direct subviews of viewTools are visited, so a tbSpecialButton nested inside
        /// another subview is not reset here; matches include subclasses of tbSpecialButton.
        /// </summary>
        void resetButtons()
        {
            foreach (NSView view in viewTools.Subviews)
            {
                if (view.IsEqualOrSubclassOf<tbSpecialButton>())
                {
                    (view.ToObject<tbSpecialButton>()).Reset();
                }
            }
        }

        /// <summary>
        /// Subscribes the text view's modifier-flag, key-equivalent and key-down events to this
        /// controller's handlers, and attaches a TBTextViewDelegate that reports text changes to
        /// txtContent_TextChange.
        /// </summary>
        void inittxtContent()
        {
            // The `as` cast gives null when txtContent is not a tbTextView, and the next line
            // dereferences it, so txtContent must be that type.
            tbTextView textview = txtContent as tbTextView;
            textview.FlagsChangedEventHandler += new EventHandler<NSEvent>(txtContent_FlagsChanged);

            textview.KeyEquivalentEvent += new KeyEquivalentEventhandler(txtContent_KeyEquivalent);
            textview.KeyDownEvent += new EventHandler<tbNSEventArgs>(txtContent_KeyDown);
            textview.AllowsDrawInsertionPoint = false;

            TBTextViewDelegate txtcontent_Delegate = new TBTextViewDelegate(txtContent, txtContent_TextChange);
            txtcontent_Delegate.AllowsNotReturn = true;
        }

        /// <summary>
        /// Applies styles, images and tooltips to the toolbar; apart from the two flat buttons
        /// styled inline, each setbtn call configures the button it names.
        /// </summary>
        void initButtons()
        {
            (btnExitFullScreen as tbFlatButton).SetStyle(null, ThemeColor.White, true, false, true);

            (btnNotRootGuid as tbFlatButton).SetStyle(null, ThemeColor.LinkUrlColor, isNotUnderLine: true, isBoldTitle: false, isNoFocus: true);

            (btnNotRootGuid as tbFlatButton).WordWrap = true;

            setbtnMoreNormalImage();

            btnRecordMore.Image = NSImage_Extension.LocalImage("btn_pen_close_nor.png");

            btnScreenshotMore.Image = NSImage_Extension.LocalImage("btn_pen_close_nor.png");

            setbtnRecordImage();

            // The localized text goes through GetValueFromArray with '|' and index 0, so only one
            // segment of the resource string becomes the tooltip.
            btnRecord.ToolTip = "Common_AirMirror_Recording_Tip".LocalString().GetValueFromArray('|', 0);

            setbtnSwitch();

            setbtnHome();

            setbtnPause();

            setbtnSwitchCamera();

            setbtnIme();

            setbtnScreenshot();

            setbtnVolumn();

            setbtnLockScreen();

            setbtnScrollScreenUp();

            setbtnScrollScreenDown();

            setbtnExitFull();

            setbtnZoomIn();

            setbtnZoomOut();

            setbtnFitScreen();

            setbtnResolution();

            setbtnQuality();

            setbtnFullScreen();

            setbtnTurnLeft();

            setbtnCameraFlash();

            setbtnMenu();
        }

        /// <summary>
        /// Touches views, so a call from a background thread re-enters itself through
        /// InvokeOnMainThread, which blocks the caller until the main-thread run finishes;
        /// connectDevice therefore continues only after the view is reset.
        /// </summary>
        void showviewInit(AirFeatureTypeEnum mode, bool useStream)
        {
            if (!NSThread.IsMain)
            {
                this.InvokeOnMainThread(() => { showviewInit(mode, useStream); });
                return;
            }

            try
            {
                hideGuidTip();

                hideviewOperateTip();

                _displayMode = mode;

                resetButtons();

                View.ClearSubView();

                // Audio is switched off and the displayed image cleared so that nothing from the
                // previous session shows while the new connection starts.
                setbtnOpenAudioState(false);
                displayImageView.Clear();

                btnResolution.State = NSCellStateValue.Off;

                // Stream mode uses DynamicImageQuality and other modes use NormalImageQuality; the
                // value is stored on Device.AirMirror before the connect thread starts.
                Device.AirMirror.DefaultImageQuality = useStream ? AirConfig.Share.DynamicImageQuality : AirConfig.Share.NormalImageQuality;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so connectDevice goes on to its checks
                // even if resetting the view failed.
                Log.Warning(ex, "showviewInit");
            }
            finally
            {
                // Runs even after an exception. Setting null first means the assignment of
                // viewInit is a change from null, even when viewInit was already the current view.
                CurrentView = null;
                CurrentView = viewInit;
            }
        }

        tbScreenshotImageView _imgView;
        /// <summary>
        /// Casts imgScreenshot to tbScreenshotImageView once, on first access, and keeps the result
        /// in _imgView for every later access.
        /// </summary>
        tbScreenshotImageView displayImageView
        {
            get
            {
                if (_imgView == null)
                {
                    _imgView = imgScreenshot.ToObject<tbScreenshotImageView>();
                }
                return _imgView;
            }
        }

        /// <summary>
        /// Starts one connection attempt. CurrentConnect goes up only when connectCount is true and
        /// isFirst is false. The order is OnConnect, field reset, initial view, local checks, then
        /// the background thread. A failed local check shows its error, then throws into the catch
        /// block, which only logs, so no thread is started.
        /// </summary>
        void connectDevice(AirFeatureTypeEnum mode, bool useStream, bool connectCount = true, bool isFirst = false, string fromModule = "")
        {
            try
            {
                if (connectCount && !isFirst)
                {
                    Device.AirMirror.CurrentConnect++;
                }

                Device.AirMirror.OnConnect();

                initVariants();

                showviewInit(mode, useStream);

                Log.Debug("----->connectDevice ConnectCount={0},Device={1},fromModule={2}", Device.AirMirror.CurrentConnect, Device.Info, fromModule);

                // Remote-support devices skip the limit and Android version checks here;
                // startConnectThread repeats the limit check for every device after linking.
                if (!Device.IsRemoteSupport)
                {
                    // Counts the user's devices whose AirMirror is running. For example, with
                    // MaxUseAirMirrorCount 2 and two running, 2 >= 2 fails the attempt.
                    if (_socket.UserDevices.Count(aa => aa.AirMirror.IsRunning) >= _socket.User.MaxUseAirMirrorCount)
                    {
                        setViewFail(AirMirrorError.MaxUseAirMirrorCount, "connectDevice", "", true, 0, AirMsgType.Unknown, true);
                        throw new Exception(String.Format("AirMirror_UseMaxCount_Prompt".LocalString(), _socket.User.MaxUseAirMirrorCount));
                    }

                    // Virtual display needs Android 5 or later; every other mode only rejects
                    // devices below Android 4.1.
                    if (mode == AirFeatureTypeEnum.VirtualDisplay)
                    {
                        if (!(Device.IsEqualOrGreaterAndroid5x()))
                        {
                            setViewFail(AirMirrorError.VDSVersionNotSupport);
                            throw new Exception(string.Format("Device :{0} IsAndDroidEqualOrGreater5x", Device.Info));
                        }
                    }
                    else
                    {
                        if (Device.IsLessAndroid4x1())
                        {
                            setViewFail(AirMirrorError.Unsupported);
                            throw new Exception(string.Format("Device :{0} IsAndDroid4x1Less", Device.Info));
                        }
                    }
                }

                // The thread key is "air.conn." + DeviceID + "." + CurrentConnect, so each attempt
                // counted by CurrentConnect gets a distinct key.
                string deviceId = getDeviceId("air.conn.", Device.AirMirror.CurrentConnect.ToString());

                // The rest of the flow, including the blocking network and wait calls, runs in
                // startConnectThread on the thread started here.
                ThreadManager.Shares.Start(deviceId, () =>
                 {
                     startConnectThread(mode, useStream);
                 }, null);
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "connectDevice");
            }
        }

        /// <summary>
        /// Joins key, DeviceID and count, adding "." only when count is not empty. For example, key
        /// "air.conn.", DeviceID "D1" and count "3" give "air.conn.D1.3"; an empty count gives
        /// "air.conn.D1".
        /// </summary>
        string getDeviceId(string key, string count = "")
        {
            return key + Device.DeviceID + (count.IsNotEmpty() ? "." : "") + count;
        }

        /// <summary>
        /// Posts itself asynchronously to the main thread when called elsewhere, so the connect
        /// thread does not wait for it. It records an analytics event, then shows an upgrade alert
        /// with upgrade, cancel and an optional third button.
        /// </summary>
        void showUpdateToAdvancedAlert(EventHandler handler, AirModelKey fromKey, AirPayFromType payFrom, string title = "", string msg = "AirMirror_UpdateToAdvanced_Title", string iconName = "")
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() => { showUpdateToAdvancedAlert(handler, fromKey, payFrom, title, msg, iconName); });
                return;
            }

            TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, fromKey);

            // RemoteCamera uses the Camera_Exchange flag and every other payFrom uses
            // Listen_Exchange. When the flag is false, the third button's title is an empty
            // string.
            bool showExchangeButton = payFrom == AirPayFromType.RemoteCamera ? AirConfig.Share.Camera_Exchange : AirConfig.Share.Listen_Exchange;

            // Only msg is localized here; title is passed through as given, so callers localize it
            // themselves.
            _alertController = new AlertController(title, "Transfer_Upgrade_Button".LocalString(), "Common_Cancel".LocalString(), showExchangeButton ? "commom_get_free_premium".LocalString() : "", msg.LocalString(), iconName)
            {
                Action = (code) =>
                {
                    if (code == AirAlert.DefaultButton)
                    {
                        AirHelper.GoGarroVikPremium(payFrom);
                        // The analytics key is the int value of a base enum member plus that of
                        // fromKey; with base value B and fromKey 7 the key is B+7, cast back to
                        // AirModelKey, and fromKey's number is also sent as text.
                        TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, (AirModelKey)((int)AirModelKey.BuyGarroVikPremium + (int)fromKey), ((int)fromKey).ToString());
                    }
                    else if (code == AirAlert.OtherButton)
                    {
                        AirHelper.GotoExchange(payFrom);
                        TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, (AirModelKey)((int)AirModelKey.GetFreePremium + (int)fromKey), ((int)fromKey).ToString());
                    }
                    else
                    {
                        TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, (AirModelKey)((int)AirModelKey.ClickCancelButton + (int)fromKey), ((int)fromKey).ToString());
                    }

                    // The handler runs after any button, cancel included; startConnectThread
                    // passes GoBack, so that runs whatever the user picks.
                    handler?.Invoke(this, EventArgs.Empty);
                    _alertController = null;
                },
                Configuration = (code, buttontitle) =>
                {
                    // Supplies a link-styled flat button only for the third button; returning null
                    // for other codes leaves those to the alert's own buttons.
                    if (code == AirAlert.OtherButton)
                    {
                        tbFlatButton btn_other_cancel = new tbFlatButton();

                        btn_other_cancel.SetStyle(ThemeColor.LinkUrlColor, ThemeColor.LinkUrlColor, false, true, true);

                        btn_other_cancel.AutoresizingMask = NSViewResizingMask.MaxXMargin | NSViewResizingMask.MaxYMargin;
                        btn_other_cancel.Title = buttontitle;
                        btn_other_cancel.FocusRingType = NSFocusRingType.None;
                        btn_other_cancel.SizeToFit();
                        return btn_other_cancel;
                    }
                    else
                    {
                        return null;
                    }
                }
            };

            // Ties the alert to this view's window before _socket presents it.
            _alertController.Window.DocWindow = View.Window;

            _socket.ShowAlert(_alertController);
        }

        /// <summary>
        /// Posts asynchronously to the main thread. It shows nothing once the view is closing or
        /// the mirror has stopped, so late errors do not raise alerts after teardown.
        /// </summary>
        void showAlert(string title, string msg, string defaultButton)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() => { showAlert(title, msg, defaultButton); });
                return;
            }

            if (_isWhenClose || Device.AirMirror.IsStopped) return;

            _alert = new AirAlert(title, defaultButton, msg)
            {
                DocWindow = View.Window
            };

            _socket.ShowAlert(_alert);
        }

        /// <summary>
        /// Asks the web service whether this mode may connect. It encrypts a JSON request into the
        /// URL and makes a blocking GET, so it must stay off the main thread. It returns -999 when
        /// the request fails, 0 when the decrypted reply is empty, and otherwise the server's code.
        /// The one exception is -3, which becomes -1 or -2 per max_concurrence_type.
        /// </summary>
        int getConnectStatus(AirFeatureTypeEnum mode)
        {
            int rtCode = 0;

            string url = AirSetting.UrlGetConnectStatus;

            JObject getconnect = new JObject();
            getconnect.Add("account_id", _socket.User.AccountId);
            getconnect.Add("device_type", AirHelper.Device_Type);

            getconnect.Add("target_device_id", Device.DeviceID);
            getconnect.Add("target_device_type", (int)Device.DeviceType);

            getconnect.Add("device_id", _socket.User.DeviceID);

            // Camera maps to CameraByWeb and AirMirror to VncByWeb; every other mode, virtual
            // display included, maps to VdsByWeb.
            getconnect.Add("mode_type", mode == AirFeatureTypeEnum.Camera ? (int)ProxyModeEnum.CameraByWeb : (mode == AirFeatureTypeEnum.AirMirror ? (int)ProxyModeEnum.VncByWeb : (int)ProxyModeEnum.VdsByWeb));

            string jsonText = AirHelper.GetEncryptString(getconnect.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_New_Key);

            url = string.Format(url, jsonText);

            ExecuteResult result = WebHelper.Share.GetString(url);
            if (result.Code == 1)
            {
                string resultText = AirHelper.GetDecryptString(result.ToString());

                if (resultText.IsNotEmpty())
                {
                    JsonObject us = JsonParser.ParseString(resultText);

                    rtCode = us.GetInt("code");

                    // For example, code -3 with max_concurrence_type 2 returns -2. If data or the
                    // key is missing, or the type is any other value, -3 is returned unchanged.
                    if (rtCode == -3)
                    {
                        JsonObject data = us.GetObject("data");

                        if (data != null)
                        {
                            if (data.ContainsKey("max_concurrence_type"))
                            {
                                int maxConnect = data.GetInt("max_concurrence_type");

                                if (maxConnect == 1)
                                {
                                    rtCode = -1;
                                }
                                else if (maxConnect == 2)
                                {
                                    rtCode = -2;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                rtCode = -999;
            }

            return rtCode;
        }

        /// <summary>
        /// Runs on the connect thread. The gates run in order, and each failure calls setViewFail
        /// then throws so the outer catch ends the attempt and logs it. ThreadAbortException is
        /// swallowed without logging.
        /// </summary>
        void startConnectThread(AirFeatureTypeEnum mode, bool useStream)
        {
            try
            {
                Device.AirMirror.OnStart(mode, useStream);

                // In real VNC mode, startNonRoot runs before the device is linked.
                if (isRealVncMode)
                {
                    startNonRoot(Device.AirMirror.UseStream);
                }

                Log.Information("startConnectThread -> start connect device:{1},ConnectCount={0},mode={2},useStream={3}", Device.AirMirror.CurrentConnect, Device.Info, mode, useStream);

                // The device is linked first because the Status and LinkState read below are only
                // checked after this call.
                _socket.LinkDevice(Device, false, AirLinkDeviceType.Interface, "startConnectThread");

                if (Device.Status == AirDeviceStatus.OffLine)
                {
                    Log.Information("startConnectThread -> device offline!,Name={0}", Device.Info);

                    // Remote-support devices get an error specific to their link state, with
                    // RS_ConnectFail as the fallback; other devices get the generic ConnectFail.
                    if (Device.IsRemoteSupport)
                    {
                        if (Device.LinkState == LinkDeviceStateEnum.UseRejectAuth)
                        {
                            setViewFail(AirMirrorError.RS_ConnectRefused);
                        }
                        else if (Device.LinkState == LinkDeviceStateEnum.ConnectTakeup)
                        {
                            setViewFail(AirMirrorError.RS_ConnectTakeup);
                        }
                        else if (Device.LinkState == LinkDeviceStateEnum.ConnectTimeout)
                        {
                            setViewFail(AirMirrorError.RS_ConnectTimeout);
                        }
                        else
                        {
                            setViewFail(AirMirrorError.RS_ConnectFail);
                        }
                    }
                    else
                    {
                        setViewFail(AirMirrorError.ConnectFail);
                    }

                    throw new Exception(string.Format("Device:{0} is offline.", Device.Info));
                }

                // Only WAN devices call the web service, and only status 1 passes. For example, -2
                // shows UsebyOtherClient; a status with no mapping, such as -3, throws without
                // showing any error.
                if (Device.IsWan())
                {
                    int status = getConnectStatus(mode);
                    if (status == -999)
                    {
                        setViewFail(AirMirrorError.CreatePipeFail);
                    }
                    else if (status == 0)
                    {
                        setViewFail(AirMirrorError.ConnectFail);
                    }
                    else if (status == -2)
                    {
                        setViewFail(AirMirrorError.UsebyOtherClient);
                    }
                    else if (status == -1)
                    {
                        setViewFail(AirMirrorError.MoreThanMaxConnect);
                    }

                    if (status != 1)
                    {
                        throw new Exception(string.Format("{0}->{1}->{2}->{3}", Device.Info, mode, "UsebyOtherClient", status));
                    }
                }

                // This check runs for every device, including remote-support ones that skipped the
                // earlier one in connectDevice.
                if (_socket.UserDevices.Count(aa => aa.AirMirror.IsRunning) >= _socket.User.MaxUseAirMirrorCount)
                {
                    Log.Information("startConnectThread -> MaxUseAirMirrorCount! name={0}", Device.Info);

                    setViewFail(AirMirrorError.MaxUseAirMirrorCount, "startConnectThread", "", true, 0, AirMsgType.Unknown, true);
                    throw new Exception("MaxUseAirMirrorCount");
                }

                // Free users opening the camera over WAN, outside App Store mode, get the upgrade
                // alert; the throw stops the connection while the alert shows asynchronously.
                if (isCameraMode && Device.IsWan() && _socket.IsValid() && _socket.User.IsFree && !AirConfig.Share.IsAppStoreMode)
                {
                    showUpdateToAdvancedAlert(GoBack, AirModelKey.FreeUserUseCameraPopupUpgrade, AirPayFromType.RemoteCamera, "common_UpdateToAdvanced_title".LocalString(), "AirMirror_UpdateToAdvanced_Title", "ic_premium_camera.png");

                    throw new Exception("UpdateToAdvanced");
                }

                if (Device.IsWan() && Device.AirMirror.CheckDataflowOvertop())
                {
                    Log.Information("startConnectThread -> dataflow overtop,name={0}", Device.Info);

                    setViewFail(AirMirrorError.DataflowOvertop);

                    throw new Exception(string.Format("Device:{0} is DataflowOver.", Device.Info));
                }

                // If the view began closing during the checks above, the attempt ends here without
                // starting any service or showing an error.
                if (_isWhenClose) return;

                // Virtual display uses the VDS state machine and camera mode the camera service;
                // every other mode goes to websocket mirroring with the stored UseStream flag.
                if (isVdsMode)
                {
                    initVDSService(VDSResultEnum.InitVDS);
                }
                else if (mode == AirFeatureTypeEnum.Camera)
                {
                    // The returned Task is not awaited, so this thread returns once
                    // initCameraService reaches its first await; later camera results arrive on
                    // its continuation.
                    initCameraService();
                }
                else
                {
                    startAirMirrorForWebSocket(Device.AirMirror.UseStream);
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "startConnectThread");
            }
        }

        /// <summary>
        /// Resets VDSStatus to Unknow and releases any pending waits before starting.
        /// Remote-support devices use stream init and start streaming on Ok; other results go to
        /// setVDSState. All other devices go through init_VDS, whose status is mapped onto
        /// setVDSState.
        /// </summary>
        void initVDSService(VDSResultEnum vdsState)
        {
            Log.Debug("-------->initVDSService->ConnectCount={0}", Device.AirMirror.CurrentConnect);

            Device.AirMirror.VDSStatus = VDSResultEnum.Unknow;

            setwaitVDSAuth();

            setPasueButtonImage(false);

            VDSResultEnum result = VDSResultEnum.Unknow;

            if (Device.IsRemoteSupport)
            {
                result = Device.AirMirror.Init_Stream_RemoteSupport();
                if (result == VDSResultEnum.Ok)
                {
                    Device.AirMirror.Stream.StartStream(Device);
                }
                else
                {
                    setVDSState(result, vdsState, "initVDSService");
                }
                // The remote-support path never reaches init_VDS or its retry logic.
                return;
            }

            result = init_VDS();

            Log.Information("init_VDS->result:{0},VDSStatus:{2},{1}", result, Device.Info, Device.AirMirror.VDSStatus);

            if (result == VDSResultEnum.Ok)
            {
                switch (Device.AirMirror.VDSStatus)
                {
                    // A status still Unknow enters the _StillAsk branch of setVDSState, which
                    // blocks in waitVDSAuth until the device answers.
                    case VDSResultEnum.Unknow:
                        setVDSState(VDSResultEnum._StillAsk, VDSResultEnum.AuthVDS, "initVDSService");
                        break;
                    case VDSResultEnum.StartVDS:
                        setVDSState(VDSResultEnum.StartVDS, VDSResultEnum.None, "initVDSService");
                        break;
                    case VDSResultEnum.Denied:
                        setVDSState(VDSResultEnum.Denied, VDSResultEnum.None, "initVDSService");
                        break;
                    // Any other status, such as one set to Denied by init_VDS, takes its own case;
                    // anything unlisted is handled as Unknow and shows the VDS error.
                    default:
                        setVDSState(VDSResultEnum.Unknow, VDSResultEnum.None, "initVDSService");
                        break;
                }
            }
            else
            {
                setVDSState(result, vdsState, "initVDSService");
            }
        }

        /// <summary>
        /// Chooses RealVirtualDisplay when isRealVdsMode is set, otherwise VirtualDisplay, then
        /// calls the stream or non-stream init based on UseStream; despite its name, oldState holds
        /// this call's result.
        /// </summary>
        VDSResultEnum do_Init_VDS()
        {
            VDSResultEnum oldState = VDSResultEnum.Unknow;

            AirFeatureTypeEnum mode = isRealVdsMode ? AirFeatureTypeEnum.RealVirtualDisplay : AirFeatureTypeEnum.VirtualDisplay;

            if (Device.AirMirror.UseStream)
            {
                oldState = Device.AirMirror.Init_Stream_VDS(mode);
            }
            else
            {
                oldState = Device.AirMirror.Init_VDS(mode);
            }

            return oldState;
        }

        /// <summary>
        /// Makes up to two init attempts, each followed by a wait of up to 3000 ms for VDSStatus to
        /// leave Unknow. For example, both inits return Ok and no status arrives: after about 6
        /// seconds VDSStatus is forced to Denied and Ok is returned. If the second init fails, its
        /// result is returned and the status stays Unknow.
        /// </summary>
        VDSResultEnum init_VDS()
        {
            VDSResultEnum result = VDSResultEnum.Unknow;

            result = do_Init_VDS();
            if (result == VDSResultEnum.Ok && Device.AirMirror.VDSStatus == VDSResultEnum.Unknow)
            {
                // The wait can end early when setwaitVDSAuth signals _waitVDSStillAsk; the status
                // re-read below decides the next step either way.
                waitVDSStillAsk();
                if (Device.AirMirror.VDSStatus == VDSResultEnum.Unknow)
                {
                    result = do_Init_VDS();
                    if (result == VDSResultEnum.Ok)
                    {
                        waitVDSStillAsk();
                        if (Device.AirMirror.VDSStatus == VDSResultEnum.Unknow)
                        {
                            Device.AirMirror.VDSStatus = VDSResultEnum.Denied;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The stream path checks the server config, then initializes the stream camera, and
        /// reports only results other than Ok. The other path calls InitCamera and, on Ok, marks
        /// Connecting and runs StartCamera on the thread pool.
        /// </summary>
        async System.Threading.Tasks.Task initCameraService()
        {
            setPasueButtonImage(false);

            this.Device.AirMirror.CameraStatus = CameraResultEnum.Unknow;

            if (Device.AirMirror.UseStream)
            {
                if (Device.AirMirror.Stream.GetServerConfig(AirFeatureTypeEnum.Camera))
                {
                    CameraResultEnum state = Device.AirMirror.Init_Stream_Camera();

                    if (state != CameraResultEnum.Ok)
                    {
                        setCameraState(state);
                    }
                }
                else
                {
                    setCameraState(CameraResultEnum.WebsocketConnectFailed);
                }

                return;
            }

            CameraResultEnum _state = this.Device.AirMirror.InitCamera();

            Console.WriteLine("initCameraService->{0}", _state);

            if (_state == CameraResultEnum.Ok)
            {
                this.Device.AirMirror.CameraStatus = CameraResultEnum.Connecting;

                // StartCamera runs on a thread-pool thread through Task.Run, and the code after
                // the await may resume on a different thread from the caller.
                var rtAction = await System.Threading.Tasks.Task.Run(() =>
                {
                   return this.Device.AirMirror.StartCamera();
                });

                _state = rtAction.Code;
            }
           
            // Only these results are reported. CantRecvImage and UseByOtherClient from StartCamera
            // therefore get no error view here, and RecvImage only updates CameraStatus inside
            // setCameraState.
            switch (_state)
            {
                case CameraResultEnum.Unknow:
                case CameraResultEnum.RecvImage:
                case CameraResultEnum.CameraFail:
                case CameraResultEnum.UnPermission:
                case CameraResultEnum.WebsocketConnectFailed:
                case CameraResultEnum.NoRemoteAccess:
                    setCameraState(_state);
                    break;
            }            
        }

        /// <summary>
        /// Does nothing once the mirror has stopped, the view is closing or the mode is not camera.
        /// Otherwise it stores the state on CameraStatus and maps failures to error views.
        /// </summary>
        void setCameraState(CameraResultEnum state)
        {
            if (Device.AirMirror.IsStopped || _isWhenClose || !isCameraMode) return;

            string fromModule = "setCameraState";

            this.Device.AirMirror.CameraStatus = state;

            Log.Debug("----->setCameraState={0}", state);

            switch (state)
            {
                // Progress and normal states only update CameraStatus and show no error.
                case CameraResultEnum.Ok:
                case CameraResultEnum.Connecting:
                case CameraResultEnum.StopCamera:
                case CameraResultEnum.RecvImage:
                case CameraResultEnum.CameraDestroyed:
                case CameraResultEnum.None:
                    break;

                case CameraResultEnum.CameraFail:
                case CameraResultEnum.CantRecvImage:
                    setViewFail(AirMirrorError.CameraOpenFail, fromModule);
                    break;

                // Unknow and WebsocketConnectFailed both show WebSocketCreateFail.
                case CameraResultEnum.Unknow:
                case CameraResultEnum.WebsocketConnectFailed:
                    setViewFail(AirMirrorError.WebSocketCreateFail, fromModule);
                    break;

                case CameraResultEnum.UnPermission:
                    setViewFail(AirMirrorError.CameraUnPermission, fromModule);
                    break;

                // NoRemoteAccess shows no error view; it reports the stat and raises the
                // ShowNoRemoteAccess event.
                case CameraResultEnum.NoRemoteAccess:
                    onShowNoRemoteAccess(AirFeatureTypeEnum.Camera);
                    break;

                case CameraResultEnum.UseByOtherClient:
                    setViewFail(AirMirrorError.UsebyOtherClient, fromModule);
                    break;
            }
        }

        /// <summary>
        /// Reports UnPermission on the stat channel for the mode, then raises ShowNoRemoteAccess
        /// with the device; any mode other than AirMirror or Camera is reported as VDS.
        /// </summary>
        void onShowNoRemoteAccess(AirFeatureTypeEnum mode)
        {
            if (mode == AirFeatureTypeEnum.AirMirror)
            {
                sendVncStat(MCSErrorEnum.UnPermission);
            }
            else if (mode == AirFeatureTypeEnum.Camera)
            {
                sendCameraStat(MCSErrorEnum.UnPermission);
            }
            else
            {
                sendVDSStat(MCSErrorEnum.UnPermission);
            }

            ShowNoRemoteAccess?.Invoke(this, Device);
        }

        /// <summary>
        /// Signals both wait events so that any thread blocked on them returns. A ManualResetEvent
        /// stays signaled until Reset, which is why waitVDSStillAsk resets it before waiting. With
        /// setNull the references are dropped after signaling, and the next waitVDSStillAsk creates
        /// a fresh event.
        /// </summary>
        void setwaitVDSAuth(bool setNull = false)
        {
            if (_waitVDSAuth != null)
            {
                _waitVDSAuth?.Set();
            }

            if (_waitVDSStillAsk != null)
            {
                _waitVDSStillAsk?.Set();
            }

            if (setNull)
            {
                _waitVDSAuth = null;
                _waitVDSStillAsk = null;
            }
        }

        /// <summary>
        /// Invalidates the timer before disposing it; clearing the field makes repeated calls do
        /// nothing.
        /// </summary>
        void stopWaitVDSAuthTimer()
        {
            if (_tmrWaitVDSAuth != null)
            {
                _tmrWaitVDSAuth.Invalidate();
                _tmrWaitVDSAuth.Dispose();
                _tmrWaitVDSAuth = null;
            }
        }

        /// <summary>
        /// Acts as the VDS state machine. vdsState names the step that led here and is only tested
        /// for _StillAsk. Follow-up states are handled by recursive calls, for example StartVDS →
        /// RecvImage without streaming. The timer is stopped even when the method returns early for
        /// a closing view.
        /// </summary>
        void setVDSState(VDSResultEnum newState, VDSResultEnum vdsState, string fromModule)
        {
            string fromTag = String.Format("{0}->{1}", fromModule, "setVDSState");

            stopWaitVDSAuthTimer();

            if (_isWhenClose || Device.AirMirror.IsStopped) return;

            VDSResultEnum oldState = Device.AirMirror.VDSStatus;

            Log.Debug("----->setVDSState: newState={0},vdsState={1},AirMirror.VDSStatus={2},ConnectCount={3},Device={4},fromModule={5}",
                newState, vdsState, oldState,
                Device.AirMirror.CurrentConnect,
                Device.Info,
                fromModule);

            // The new state is stored before the switch, so a thread blocked in waitVDSAuth
            // re-reads this value once it is released.
            Device.AirMirror.VDSStatus = newState;

            // Leaving _StillAsk, or arriving from that branch, releases any thread waiting for
            // authorization so it does not sit out its full timeout.
            if (oldState == VDSResultEnum._StillAsk || vdsState == VDSResultEnum._StillAsk)
            {
                setwaitVDSAuth();
            }

            switch (newState)
            {
                case VDSResultEnum.NoRemoteAccess:
                    onShowNoRemoteAccess(AirFeatureTypeEnum.VirtualDisplay);
                    break;

                case VDSResultEnum.Denied:
                    stopWaitVDSAuth();
                    sendVDSStat(MCSErrorEnum.Denied);
                    setViewFail(AirMirrorError.VDSUserCancel, fromTag);
                    break;

                case VDSResultEnum.Unknow:
                case VDSResultEnum.WebsocketConnectFailed:
                    setViewFail(AirMirrorError.VDSUnknow, fromTag);
                    if (newState == VDSResultEnum.WebsocketConnectFailed)
                    {
                        sendVDSStat(MCSErrorEnum.WebsocketConnectFailed);
                    }
                    else if (newState == VDSResultEnum.Unknow)
                    {
                        sendVDSStat(MCSErrorEnum.LinkDeviceFail);
                    }
                    break;

                // Shows the authorization view only while the init or auth view is current, then
                // blocks in waitVDSAuth. It re-reads the status afterwards: still _StillAsk means
                // timeout, while StartVDS or Denied recurse with _StillAsk as the source step;
                // other values end here.
                case VDSResultEnum._StillAsk:

                    if (CurrentView == viewInit || CurrentView == viewVDSAuth)
                    {
                        showviewVDSAuth();
                    }

                    waitVDSAuth();

                    Log.Debug("setVDSState->StillAsk->{0}", Device.AirMirror.VDSStatus);

                    // The view may have closed or the mirror stopped while this thread was
                    // blocked, so the result is dropped in that case.
                    if (Device.AirMirror.IsStopped || _isWhenClose) return;

                    switch (Device.AirMirror.VDSStatus)
                    {
                        case VDSResultEnum._StillAsk:
                            {
                                Device.AirMirror.VDSStatus = VDSResultEnum.AuthTimeout;
                                sendVDSStat(MCSErrorEnum.AuthTimeout);
                                setViewFail(AirMirrorError.VDSAuthTimeOut, fromTag);
                                break;
                            }
                        case VDSResultEnum.StartVDS:
                            setVDSState(VDSResultEnum.StartVDS, VDSResultEnum._StillAsk, fromTag);
                            break;

                        case VDSResultEnum.Denied:
                            setVDSState(VDSResultEnum.Denied, VDSResultEnum._StillAsk, fromTag);
                            break;
                    }
                    break;

                case VDSResultEnum.InitVDSFail:
                    sendVDSStat(MCSErrorEnum.InitVDSFail);
                    setViewFail(AirMirrorError.VDSUnknow, fromTag);
                    break;

                case VDSResultEnum._CanNotConnect:
                    sendVDSStat(MCSErrorEnum.CantConnect);
                    setViewFail(AirMirrorError.VDSCantConnect, fromTag);
                    break;

                case VDSResultEnum._VersionNotSupport:
                    sendVDSStat(MCSErrorEnum.VersionNotSupport);
                    setViewFail(AirMirrorError.VDSVersionNotSupport, fromTag);
                    break;

                case VDSResultEnum._Exception:
                    sendVDSStat(MCSErrorEnum.Exception);
                    setViewFail(AirMirrorError.VDSException, fromTag);
                    break;

                case VDSResultEnum._ServiceStateNotCorrect:
                    sendVDSStat(MCSErrorEnum.ServiceStateNotCorrect);
                    setViewFail(AirMirrorError.VDSServiceStateNotCorrect, fromTag);
                    break;

                case VDSResultEnum._UseByOtherClient:
                    setViewFail(AirMirrorError.UsebyOtherClient, fromTag);
                    break;

                case VDSResultEnum._Screen_Locked:
                    setViewFail(AirMirrorError.VDSScreenLocked, fromTag);
                    break;

                case VDSResultEnum.CantRecvImage:
                    sendVDSStat(MCSErrorEnum.CantRecvImage);
                    setViewFail(AirMirrorError.VDSCantRecvImage, fromTag);
                    break;

                // Shows the init view, then either starts the stream or calls StartVDS and feeds
                // its result back in. For example, RecvImage switches to the screenshot view and a
                // failure code shows its error.
                case VDSResultEnum.StartVDS:
                    if (CurrentView != viewInit)
                    {
                        CurrentView = viewInit;
                    }

                    if (Device.AirMirror.UseStream)
                    {
                        Device.AirMirror.Stream.StartStream(Device);
                    }
                    else
                    {
                        VDSResultEnum ret = Device.AirMirror.StartVDS();

                        setVDSState(ret, VDSResultEnum.StartVDS, fromTag);
                    }
                    break;

                // The first image releases any pending waits and switches to the screenshot view
                // if it is not already showing.
                case VDSResultEnum.RecvImage:
                    setwaitVDSAuth();
                    if (CurrentView != viewScreenshot)
                    {
                        CurrentView = viewScreenshot;
                    }

                    break;
            }
        }

        /// <summary>
        /// Creates the event on first use or resets it, then blocks for up to times*1000 ms; the
        /// default of 3 gives 3000 ms. WaitOne's result is ignored because callers check VDSStatus
        /// instead. A times of 0 makes the wait end immediately.
        /// </summary>
        void waitVDSStillAsk(int times = 3)
        {
            if (_waitVDSStillAsk == null)
            {
                _waitVDSStillAsk = new ManualResetEvent(false);
            }
            else
            {
                _waitVDSStillAsk.Reset();
            }

            _waitVDSStillAsk.WaitOne(times * 1000);
        }
    }
}
