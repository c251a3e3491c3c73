/*
 * Starts and supervises a device mirroring session for this view controller, then reacts to what
 * the session reports back. A start request either goes down the accessibility / virtual-display
 * path, reconnects an existing VNC link, or maps the returned state to a failure view. The
 * non-root path may detour through a USB guide that polls once per second and then restarts both
 * the non-root setup and the mirror start. Socket callbacks are accepted only when they belong to
 * this device and carry the current run timestamp and display mode. Screenshot frames go into
 * _queueOfScreenshot and are drained by one worker thread, which sleeps until it is interrupted.
 * Loops and callbacks all return early once _isWhenClose is set.
 */
using Foundation;
using System;
using AppKit;
using System.Collections.Concurrent;
using System.Threading;
using System.Diagnostics;
using ObjCRuntime;
using System.Text;
using Serilog;
using SeldeVia;
using CoreGraphics;

namespace GarroVik
{
    public partial class AirMirrorViewController : NSViewController

    {
        #region "Propertys"
        /// <summary>
        /// Blocks the calling thread until stopWaitVDSAuth sets the event or the timeout passes,
        /// whichever comes first. The timeout is WaitVDSAuthTimeout in seconds, so a value of 30
        /// gives WaitOne(30000 ms). One event is created lazily and then reused by every later
        /// call.
        /// </summary>
        private void waitVDSAuth()
        {
            if (_waitVDSAuth == null)
            {
                _waitVDSAuth = new ManualResetEvent(false);
            }
            else
            {
                // Resetting the reused event stops a Set left over from an earlier wait from
                // releasing this wait at once.
                _waitVDSAuth?.Reset();
            }
            _waitVDSAuth?.WaitOne(Device.AirMirror.WaitVDSAuthTimeout * 1000);
        }
        /// <summary>
        /// Releases a thread blocked in waitVDSAuth; if no wait has ever created the event, this
        /// does nothing.
        /// </summary>
        private void stopWaitVDSAuth()
        {
            if (_waitVDSAuth != null) _waitVDSAuth.Set();
        }
        /// <summary>
        /// Shows the authorization view: it sizes and places the title label, fills the prompt with
        /// the remaining seconds and starts a one-second countdown. Every step touches views, so a
        /// call from a background thread re-queues itself on the main thread and returns.
        /// </summary>
        private void showviewVDSAuth()
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(showviewVDSAuth);
                return;
            }
            // Upper bound on the height used when measuring the title text; taller text is
            // truncated at its last visible line.
            nfloat dyMinHeight = 200;

           // Measures the title at 5 points narrower than the label, so the wrapped height has a
           // little margin to spare.
           var size =  lblScreenshotAuthTitle.AttributedStringValue.BoundingRectWithSize(new CGSize(lblScreenshotAuthTitle.Frame.Width - 5, dyMinHeight), NSStringDrawingOptions.UsesLineFragmentOrigin|NSStringDrawingOptions.TruncatesLastVisibleLine);

            lblScreenshotAuthTitle.SetFrameSize(new CGSize(lblScreenshotAuthTitle.Frame.Width, size.Height).ToInt());
            // Places the label 50 points below the authorization image's origin on the Y axis,
            // after its height has been adjusted.
            lblScreenshotAuthTitle.SetFrameOrigin(new CGPoint(lblScreenshotAuthTitle.Frame.X, imgScreenshotAuth.Frame.Y - 50));
            var temp = txtScreenshotAuthPromp.ToObject<tbTextView>();

            // OriginalValue is a format template with a {0} slot for the seconds; with a timeout
            // of 30, a template like "wait {0}s" becomes "wait 30s".
            var value = string.Format(temp.OriginalValue, Device.AirMirror.WaitVDSAuthTimeout);
            temp.Value = value;
            // Despite its name, length holds the start index of the seconds text. With "wait 30s"
            // the index is 5 and endIndex is 7, giving a blue range of (5, 2). When the number is
            // not found the index is -1, and the first check skips the coloring.
            var length = value.IndexOf(Device.AirMirror.WaitVDSAuthTimeout.ToString(), StringComparison.OrdinalIgnoreCase);
            var endIndex = length + Device.AirMirror.WaitVDSAuthTimeout.ToString().Length;
            if (length >= 0 && endIndex > 0)
                temp.SetTextColor(ThemeColor.LightBlueColor, new NSRange(length, endIndex - length));

            // Seeds the countdown that vdsAuthCountRefresh decrements on each tick of the
            // repeating timer.
            _vdsAuthCount = Device.AirMirror.WaitVDSAuthTimeout;
            // A repeating one-second timer on the current (main) run loop. It invokes the method
            // by selector name, so the string must match the Export attribute below.
            _tmrWaitVDSAuth = NSTimer.CreateScheduledTimer(1d, this, new Selector("vdsAuthCountRefresh"), null, true);
            CurrentView = viewVDSAuth;
        }

        /// <summary>
        /// Timer target for the countdown; the exported name is what the Selector in
        /// showviewVDSAuth looks up.
        /// </summary>
        [Export("vdsAuthCountRefresh")]
        private void vdsAuthCountRefresh()
        {
            // Decrements before showing, so with a timeout of 30 the first tick displays 29. On
            // the 30th tick the count reaches 0, which stops the timer and closes the wait.
            _vdsAuthCount--;
            if (_vdsAuthCount == 0)
            {
                stopWaitVDSAuthTimer();
                Device.AirMirror.ClosewaitVDSRectImage("vdsAuthCountRefresh");
                return;
            }

            var temp = txtScreenshotAuthPromp.ToObject<tbTextView>();
            var value = string.Format(temp.OriginalValue, _vdsAuthCount);
            txtScreenshotAuthPromp.Value = value;

            // Highlights the current number the same way showviewVDSAuth does: the start index
            // plus the digit count gives the end of the range.
            var index = value.IndexOf(_vdsAuthCount.ToString());
            var length = index + _vdsAuthCount.ToString().Length;
            if (index >= 0 && length > 0)
                txtScreenshotAuthPromp.SetTextColor(ThemeColor.LightBlueColor, new NSRange(index, length - index));
        }

        /// <summary>
        /// Shows a sheet asking the user to connect over USB, then blocks the calling thread,
        /// polling once per second for a matching USB device. On a match it closes the sheet, sets
        /// the non-root flag and restarts startNonRoot and startAirMirrorForWebSocket. Cancelling
        /// ends polling with a failure view, and closing the controller ends it silently.
        /// </summary>
        private void showUSBGuid(string fromModule)
        {
            // Captured by the alert callback; cancelling sets it to false, so the do/while stops
            // after its current pass.
            var redo = true;
            // Assigned later on the main thread, so the polling loop below can still see null and
            // checks for it before closing.
            AirMirrorAlertController alertController = null;
            try
            {
                BeginInvokeOnMainThread(() =>
                {
                    // Code 1 is cancel: it closes the alert, shows NotRootCancel and stops
                    // polling. Code 0 opens the guide window and records a collect event, but
                    // polling continues.
                    alertController = new AirMirrorAlertController((sender, code) =>
                    {
                        try
                        {
                            //取消
                            if (code == 1)
                            {
                                alertController.Close();
                                setViewFail(AirMirrorError.NotRootCancel, fromModule);
                                redo = false;
                            }
                            else if (code == 0)
                            {
                                AirMirrorGuidController.ShareGuid.ShowWindow(null);
                                TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorShowGuide,FunctionSucceed.None);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, "startAirMirrorForWebSocket");
                        }
                    });
                    // Ending the sheet here keeps the parent window usable, and clearing the
                    // shared reference keeps the polling loop from closing an alert that is
                    // already closed.
                    alertController.Window.WillClose += (sender, e) =>
                    {
                        Log.Information("AirMirrorWindowControll.startAirMirrorForWebSocket.alertController.endSheet");
                        AppDelegate.Share.EndSheet(alertController.Window);
                        alertController = null;
                    };
                    Log.Information("AirMirrorWindowControll.startAirMirrorForWebSocket.alertController.beginSheet");
                    // The sheet is attached only when this view has a window; otherwise the alert
                    // is created but never shown.
                    if (View.Window != null)
                        NSApplication.SharedApplication.BeginSheet(alertController.Window, View.Window);
                });

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirMirrorWindowControll.startAirMirrorForWebSocket.alertController");
            }

            // Runs at least once and leaves on close, on a USB match, or after cancel has cleared
            // redo.
            do
            {
                if (_isWhenClose) break;
                if (Device.AirMirror.MatchUSBDevice())
                {
                    if (alertController != null) BeginInvokeOnMainThread(alertController.Close);
                    // startNonRoot does nothing unless this flag is set, and it clears the flag
                    // itself, so the flag must be set right before the call.
                    _isUseNotRoot = true;
                    startNonRoot(false);
                    startAirMirrorForWebSocket(false);
                    break;
                }
                // SpinUntil with a predicate that is never true simply waits the full 1000 ms.
                SpinWait.SpinUntil(() => false, 1000);
            } while (redo);


        }

        /// <summary>
        /// Runs one non-root start per request: it returns at once unless _isUseNotRoot is set, and
        /// clears the flag before doing any work. One branch calls StartAirMirrorWithoutRoot
        /// directly and handles its failures. The other kills adb, sends the parameters over the
        /// socket, then polls every second until the mirror or stream reports open before selecting
        /// the device.
        /// </summary>
        private void startNonRoot(bool useStream)
        {
            var module = "startNonRoot";
            if (_isUseNotRoot)
            {
                _isUseNotRoot = false;
                if (Common.IsLessMacOS10x08())
                {
                    AirMirrorState state = Device.AirMirror.StartAirMirrorWithoutRoot();
                    // Tags the log module with the method and the resulting state, for example
                    // "StartAirMirrorWithoutRoot.USBConnectFailure".
                    module = $"{nameof(Device.AirMirror.StartAirMirrorWithoutRoot)}.{state}";
                    // USB failure hands off to the polling guide, which may call back into
                    // startNonRoot. Unknow shows a failure view, and any other state simply
                    // continues.
                    if (state == AirMirrorState.USBConnectFailure)
                    {
                        showUSBGuid(module);
                        return;
                    }
                    else if (state == AirMirrorState.Unknow)
                    {
                        setViewFail(AirMirrorError.StartServerFromADBFailure, module);
                        return;
                    }
                }
                else
                {
                    AirHelper.KillAdb();

                    // Payload for the UseNonRoot message: device identity, the non-root local and
                    // global ports, and whether stream mode is requested.
                    var jsonObject = new JsonObject
                    {
                        { "id", Device.AirMirror.SerialNumber },
                        { "name", Device.Name },
                        { "deviceid", Device.DeviceID },
                        { "localport", Device.AirMirror.NonRootPara.LocalPort },
                        { "globalport", Device.AirMirror.NonRootPara.GlobalPort },
                        { "usestream", useStream }
                    };
                    _socket.OnCallBack(AirMsgType.UseNonRoot, jsonObject, Device);

                    var adroid8x = AirHelper.IsAndDroid8x(Device.AirMirror.SerialNumber);
                    var originalSerialNumber = Device.AirMirror.SerialNumber;
                    // Typed as object but always holds a bool, which the loop condition casts
                    // back.
                    object waitResult = false;
                    do
                    {
                        // This loop has no timeout of its own; closing the controller is the only
                        // way out besides the mirror reporting open.
                        if (_isWhenClose)
                        {
                            return;
                        }
                        SpinWait.SpinUntil(() => false, 1000);
                        waitResult = false;
                        var sn = Device.AirMirror.SerialNumber;
                        // The serial number can change while waiting. Once it differs from the
                        // original, the Android 8 check is redone against the new serial on each
                        // pass.
                        if (!sn.Compare(originalSerialNumber))
                        {
                            adroid8x = AirHelper.IsAndDroid8x(sn);
                        }
                        if (useStream)
                        {
                            waitResult = AirHelper.HasOpenStreamMirror(sn, adroid8x);
                        }
                        else waitResult = AirHelper.HasOpenAirMirror(sn, adroid8x);

                    } while (!(bool)waitResult);
                    // One more second of waiting after the mirror reports open, before
                    // SelectedItem is sent over the socket.
                    SpinWait.SpinUntil(() => false, 1000);
                    _socket.OnCallBack(AirMsgType.SelectedItem, Device);
                }
            }
        }
        /// <summary>
        /// Starts either the stream mirror or the web mirror and routes on the result. Addon_On
        /// goes to the accessibility / virtual-display path and then VDS initialization, and
        /// Vnc_alive reconnects through connectDevice. Every other state goes to setAirMirrorState.
        /// </summary>
        private void startAirMirrorForWebSocket(bool useStream)
        {
            var state = AirMirrorState.Unknow;
            if (useStream)
            {
                state = Device.AirMirror.StartStreamMirror();
            }
            else
            {
                state = Device.AirMirror.StartWebAirMirror(true);
            }
            if (state == AirMirrorState.Addon_On)
            {
                Log.Information("StartAirMirror->Addon_On:{0},useStream:{1},Device:{2}", Device.AirMirror.Addon_StatusIsOn, useStream, Device.Info);
                // connectWithAccessibility marshals synchronously onto the main thread, so its
                // setup is finished before initVDSService runs.
                connectWithAccessibility(useStream);

                initVDSService(VDSResultEnum.InitVDS);
                return;
            }
            else if (state == AirMirrorState.Vnc_alive)
            {
                connectDevice(AirFeatureTypeEnum.AirMirror, false, true, false, "Vnc_alive");
                return;
            }

            setAirMirrorState(state, useStream);
        }
        /// <summary>
        /// Switches the controller into virtual-display mode and prepares the controls. It uses the
        /// blocking InvokeOnMainThread, so a background caller waits here until the UI work is
        /// done.
        /// </summary>
        private void connectWithAccessibility(bool useStream)
        {
            if (!NSThread.IsMain)
            {
                InvokeOnMainThread(() =>
                {
                    connectWithAccessibility(useStream);
                });
                return;
            }
            // airMirror_ScreenshotCallBack drops frames whose ImageMode differs from _displayMode,
            // so this setting decides which frames are displayed from now on.
            _displayMode = AirFeatureTypeEnum.VirtualDisplay;
            Device.AirMirror.OnStart(AirFeatureTypeEnum.VirtualDisplay, useStream, false);
            // Gestures on the image view are enabled only when the device lacks multi-gesture
            // support.
            if (!Device.AirMirror.IsSupportMulitGesture)
            {
                displayImageView.CanGestures = true;
            }
            initControlsTitles(false);
        }

        /// <summary>
        /// Turns a start result into the next UI step. For OK in web (non-stream) mode it links the
        /// WebSocket and may set VNC quality; OK in stream mode needs nothing more. NoRemoteAccess
        /// gets its own view, and every other state shows a failure view, in some cases after
        /// reporting a statistic. Nothing happens if the controller is closing or the mirror has
        /// already stopped.
        /// </summary>
        private void setAirMirrorState(AirMirrorState state, bool useStream)
        {
            string module = $"startAirMirrorForWebSocket.{state.ToString()}";

            if (_isWhenClose || Device.AirMirror.IsStopped) return;
            switch (state)
            {
                case AirMirrorState.OK:
                    {
                        if (!useStream)
                        {
                            // A failed WebSocket link ends this path with a failure view, and the
                            // quality is then not set.
                            if (!Device.AirMirror.LinkWebSocket())
                            {
                                setViewFail(AirMirrorError.WebSocketCreateFail, module);
                                break;
                            }
                            if (isRealVncMode)
                            {
                                Device.AirMirror.SetVncQuality(AirConfig.Share.NormalImageQuality, "setAirMirrorState");
                            }
                        }
                    }
                    break;
                // These four RTC failures all show ConnectFail, passing the numeric state as the
                // error code.
                case AirMirrorState.RtcRootFail:
                case AirMirrorState.RtcInvalidMqtt:
                case AirMirrorState.RtcConnectFail:
                case AirMirrorState.RtcGetConfigFail:
                    {
                        setViewFail(AirMirrorError.ConnectFail, module, "", true, (int)state);
                    }
                    break;
                // The two root outcomes choose between RootNoAllow and RootBreak and show it
                // without the extra code arguments that the other cases pass.
                case AirMirrorState.RtcRootNoAllow:
                case AirMirrorState.RtcRootBreak:
                    {
                        var errorType = AirMirrorError.RootNoAllow;
                        if (state == AirMirrorState.RtcRootBreak)
                            errorType = AirMirrorError.RootBreak;
                        setViewFail(errorType, module);
                    }
                    break;
                case AirMirrorState.RtcUseByOtherClient:
                    {
                        setViewFail(AirMirrorError.UsebyOtherClient, module, "", true, (int)state);
                    }
                    break;
                case AirMirrorState.Addon_Uninstall:
                    {
                        setViewFail(AirMirrorError.Addon_Uninstall, module, "", true, (int)state);
                        break;
                    }
                case AirMirrorState.Addon_UnPermission:
                    {
                        setViewFail(AirMirrorError.Addon_UnPermission, module, "", true, (int)state);
                        break;
                    }
                case AirMirrorState.Unsupport:
                    {
                        // Cases that call sendVncStat report an error statistic before showing the
                        // failure view.
                        sendVncStat(MCSErrorEnum.Unsupported);
                        setViewFail(AirMirrorError.StartServerFromADBFailure, module, "", true, (int)state);
                    }
                    break;
                case AirMirrorState.NoRoot:
                    {
                        setViewFail(AirMirrorError.NotRoot, module, "", true, (int)state);
                    }
                    break;
                case AirMirrorState.RootDeny:
                    {
                        sendVncStat(MCSErrorEnum.GetRootRootDeny);
                        setViewFail(AirMirrorError.RootNoAllow, module, "", true, (int)state);
                    }
                    break;
                case AirMirrorState.RootTimeout:
                    {
                        sendVncStat(MCSErrorEnum.GetRootTimeout);
                        setViewFail(AirMirrorError.RootNoAllow, module, "", true, (int)state);
                    }
                    break;
                case AirMirrorState.InitTimeoutButLinked:
                    {
                        sendVncStat(MCSErrorEnum.InitTimeoutButLinked);
                        setViewFail(AirMirrorError.RootNoAllow, module, "", true, (int)state);
                    }
                    break;
                case AirMirrorState.InitTimeOutToNoRoot:
                    {
                        sendVncStat(MCSErrorEnum.InitTimeOutToNoRoot);
                        setViewFail(AirMirrorError.StartAirMirrorTimeoutToNoRoot, module, "", true, (int)state);
                    }
                    break;
                case AirMirrorState.InitTimeoutButUnlinked:
                    {
                        sendVncStat(MCSErrorEnum.InitTimeoutButUnlinked);
                        setViewFail(AirMirrorError.ConnectFail, module, "", true, (int)state);
                    }
                    break;
                case AirMirrorState.KillFailure:
                    {
                        sendVncStat(MCSErrorEnum.KillAirMirrorFail);
                        setViewFail(AirMirrorError.CantKillService, module, "", true, (int)state);
                    }
                    break;
                case AirMirrorState.StartFailure:
                    {
                        sendVncStat(MCSErrorEnum.StartWithoutNoRootAirMirrorFail);
                        setViewFail(AirMirrorError.RootBreak, module, "", true, (int)state);
                    }

                    break;
                case AirMirrorState.NonRootFailure:
                    {
                        sendVncStat(MCSErrorEnum.StartWithoutNoRootAirMirrorFail);
                        setViewFail(AirMirrorError.CannotStartNotRoot, module, "", true, (int)state);
                    }
                    break;
                case AirMirrorState.NoRemoteAccess:
                    {
                        // Missing remote access is shown through its own view instead of
                        // setViewFail.
                        onShowNoRemoteAccess(AirFeatureTypeEnum.AirMirror);
                    }
                    break;
                // Any state not listed above, Unknow included, is shown as a generic connection
                // failure.
                default:
                    setViewFail(AirMirrorError.ConnectFail, module, "", true, (int)state);
                    break;
            }
        }

        /// <summary>
        /// Builds a payload with the same "timestamp" and "mode" keys that airSocket_CallBack
        /// compares against the current run.
        /// </summary>
        private JsonObject getCallbackValue()
        {
            var jsonObject = new JsonObject();
            jsonObject.Add("timestamp", Device.AirMirror.RunTimestamp);
            jsonObject.Add("mode", (int)Device.AirMirror.DisplayMode);
            return jsonObject;
        }

        /// <summary>
        /// Entry point for socket events. An event is dropped when the controller is closing, when
        /// it names another device, or when its JSON payload carries a timestamp or mode that
        /// differs from the current run. An event with a null Device is not filtered by device. The
        /// rest are dispatched by type, and any exception is logged rather than thrown.
        /// </summary>
        private void airSocket_CallBack(object sender, AirEventArgs e)
        {
            try
            {
                if (_isWhenClose)
                {
                    return;
                }
                if (e.Device != null && !Device.Equals(e.Device))
                {
                    return;
                }
                string module = $"airSocket_CallBack.{e.Type}";
                // Only a JsonObject payload (or a subclass) is read for matching. Other payloads,
                // such as the numeric value of AudioPlayState, leave the current values in place
                // and so always pass the check.
                var jsonObject = e.Value != null && e.Value.IsEqualOrSubclassOf<JsonObject>() ? e.Value.ToObject<JsonObject>() : null;
                var timestamp = Device.AirMirror.RunTimestamp;
                var displayMode = (int)Device.AirMirror.DisplayMode;
                if (jsonObject != null)
                {
                    if (jsonObject.ContainsKey("timestamp"))
                    {
                        timestamp = jsonObject.GetLong("timestamp");
                    }
                    if (jsonObject.ContainsKey("mode"))
                    {
                        displayMode = jsonObject.GetInt("mode");
                    }
                }
                // A missing key defaults to the current value, so only keys that are present can
                // reject an event. For example, with RunTimestamp 1000, a payload of {timestamp:
                // 999} is dropped, while {mode: …} alone is compared on mode only.
                if ((int)Device.AirMirror.DisplayMode != displayMode || timestamp != Device.AirMirror.RunTimestamp)
                {
                    Log.Debug("Device.AirMirror.DisplayMode:{0},mode:{1},runtimestamp:{2},Device.AirMirror.RunTimestamp:{3}", Device.AirMirror.DisplayMode, displayMode, timestamp, Device.AirMirror.RunTimestamp);
                    return;
                }
                Log.Information("AirMirrorViewController.airSocket_CallBack->{0},Device:{1}}", e.Type.ToString(), Device.Info);
                switch (e.Type)
                {
                    case AirMsgType.DeviceStatusChange:
                        {
                            deviceStatusChangesCallBack(e.Device);
                        }
                        break;
                    case AirMsgType.DeviceNameChanged:
                        {
                            refreshWindowTitle();
                        }
                        break;
                    case AirMsgType.AudioPlayState:
                        {
                            // Acted on only while audio output is still Opening. A value of 1
                            // (audio routed to the phone) sets Closed; any other value sets
                            // Opened.
                            if (e.Value != null && Device.AirMirror.OpenAudioPlayState == OpenAudioPlayStatusEnum.Opening)
                            {
                                var isOpenAudioToPhone = Convert.ToInt32(e.Value) == 1;
                                if (!isOpenAudioToPhone)
                                {
                                    setOpenAudioPlayState(AudioPlayoutputStatusEnum.Opened);
                                }
                                else
                                {
                                    setOpenAudioPlayState(AudioPlayoutputStatusEnum.Closed);
                                }
                            }
                        }
                        break;
                    case AirMsgType.CameraSwitched:
                        {
                            hideGuidTip(module);
                        }
                        break;
                    // Unlike most failures below, these pass the event type through to
                    // setViewFail.
                    case AirMsgType.RtcIceConnectFail:
                    case AirMsgType.RtcGetConfigFail:
                        {
                            setViewFail(AirMirrorError.ConnectFail, module, "", true, 0, e.Type, false);
                        }
                        break;
                    case AirMsgType.RtcConnectFail:
                        {
                            // RtcConnectFail without a JSON payload changes nothing; with one, its
                            // error code and text are passed to the failure view.
                            if (jsonObject != null)
                            {
                                var errorcode = jsonObject.GetInt("errorcode");
                                var errorText = jsonObject.GetString("errortext");
                                setViewFail(AirMirrorError.ConnectFail, module, errorText, true, errorcode, e.Type, false);
                            }

                        }
                        break;
                    case AirMsgType.RtcIceDisconnected:
                        {
                            showViewOperateTip(LocalizationExtensions.LocalString("Common_airmirror_waitconnect_tip"));
                        }
                        break;
                    case AirMsgType.RtcIceConnected:
                        {
                            hideviewOperateTip(module);
                        }
                        break;
                    case AirMsgType.RtcDisconnected:
                        {

                            // Whether any screenshot has arrived decides the message: none yet
                            // means the connection failed, otherwise the image stream broke.
                            if (imgScreenshotObj == null)
                            {
                                setViewFail(AirMirrorError.ConnectFail, module, "", true, 0, AirMsgType.Unknown, false);
                            }
                            else
                            {
                                setViewFail(AirMirrorError.RecvImageBreak, module, "", true, 0, AirMsgType.Unknown, false);
                            }
                        }
                        break;
                    case AirMsgType.RtcDisconnectedBySelf:
                        {
                            setViewFail(AirMirrorError.ConnectFailBySelf, module, "", true, 0, AirMsgType.Unknown, false);
                        }
                        break;
                    case AirMsgType.RtcCantRecvImage:
                        {
                            setViewFail(AirMirrorError.CantRecvImage, module, "", true, 0, e.Type, false);
                        }
                        break;
                    case AirMsgType.ChangedQuality:
                        {
                            hideviewOperateTip(module);
                            // e.Device.IsGreaterGarroVik419 decides which button shows the new
                            // quality, btnQuality or btnResolution.
                            if (e.Device.IsGreaterGarroVik419())
                            {
                                setbtnQualityStyle(btnQuality, e.Device.AirMirror.CurrentQuality);
                            }
                            else
                            {
                                setbtnQualityStyle(btnResolution, e.Device.AirMirror.CurrentQuality);
                            }
                        }
                        break;
                    case AirMsgType.CameraFlashFail:
                        {
                            showViewOperateTip(ResourcesHelper.GetString("AirMorror_StartCameraFlash_Fail"), 3);
                        }
                        break;
                    case AirMsgType.CameraDestroyed:
                        {
                            // Marks the camera destroyed before stopping it, then shows the camera
                            // failure view.
                            Device.AirMirror.CameraStatus = CameraResultEnum.CameraDestroyed;
                            Device.AirMirror.StopCamera(true);
                            setViewFail(AirMirrorError.CameraOpenFail, module, "", true, 0, AirMsgType.Unknown, false);

                        }
                        break;
                    case AirMsgType.CameraPasuse:
                        {
                            hideGuidTip(module);
                            setCameraButtonState(true, e.Type.ToString());
                            setPasueButtonImage(true);
                        }
                        break;
                    case AirMsgType.CameraResume:
                        {
                            hideGuidTip(module);
                            setCameraButtonState(true, e.Type.ToString());
                            setPasueButtonImage(false);
                        }
                        break;
                    case AirMsgType.CameraFlashOff:
                    case AirMsgType.CameraFlashOn:
                        {
                            setCameraFlashButtonState();
                        }
                        break;
                    case AirMsgType.ImeChange:
                        {
                            // "ime_show" or "select_airime" turns the input method on,
                            // "select_otherime" turns it off, and any other message leaves it
                            // unchanged.
                            var e_msg = e.Msg as string;
                            Log.Debug("AirMirror.recv ime event: {0}", e_msg);
                            if (e_msg.Compare("ime_show") || e_msg.Compare("select_airime"))
                                changeImeState(true);
                            else if (e_msg.Compare("select_otherime"))
                                changeImeState(false);
                            break;
                        }
                    case AirMsgType.VDSInit:
                        {
                            // Msg is unboxed as an int; 1 means the VDS was started, and any other
                            // value is recorded as Denied.
                            var isVDSInit = (int)e.Msg;
                            Log.Information("VDSInit->Device={0},VDSInit={1},VDSStatus={2}", Device.Info, isVDSInit, Device.AirMirror.VDSStatus);
                            // Only the first result counts while VDS mode is running; once the
                            // status is StartVDS, later VDSInit events are ignored.
                            if (isVdsMode && !Device.AirMirror.IsStopped && Device.AirMirror.VDSStatus != VDSResultEnum.StartVDS)
                            {
                                if (isVDSInit == 1)
                                {
                                    Device.AirMirror.VDSStatus = VDSResultEnum.StartVDS;
                                }
                                else
                                {
                                    Device.AirMirror.VDSStatus = VDSResultEnum.Denied;
                                }
                                setwaitVDSAuth(false);
                            }
                        }
                        break;
                    case AirMsgType.PSIsZero:
                        {
                            setViewFail(AirMirrorError.ForwardServiceFail, module, "", true, 0, AirMsgType.Unknown, false);
                        }
                        break;
                    case AirMsgType.DeviceGetSocketAddressFaild:
                    case AirMsgType.IsSocketError:
                        {
                            setViewFail(AirMirrorError.CreatePipeFail, module, "", true, 0, AirMsgType.Unknown, false);
                        }
                        break;
                    case AirMsgType.DevicePipeBreak:
                        {
                            // IsRunning tells a break during streaming apart from one during
                            // setup; the mirror watch is closed in either case.
                            if (Device.AirMirror.IsRunning)
                                setViewFail(AirMirrorError.RecvImageBreak, module, "", true, 0, AirMsgType.Unknown, false);
                            else
                                setViewFail(AirMirrorError.ForwardServiceFail, module, "", true, 0, AirMsgType.Unknown, false);
                            closeMirrorWatch(false);
                        }
                        break;
                    case AirMsgType.CloseScreenshot:
                        {
                            // The screen-stopped view appears only if mirroring was running.
                            if (Device.AirMirror.IsRunning)
                            {
                                showViewFail(AirMirrorError.RS_ScreenIsStop, module);
                            }
                        }
                        break;
                    case AirMsgType.StartScreensharing:
                        {
                            // Switches to the screenshot view using the current display rectangle,
                            // unless that view is already showing.
                            if (CurrentView != viewScreenshot)
                            {
                                showviewScreenshot(_rtDisplay, "", true);
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "airSocket_Callback");
            }
        }

        /// <summary>
        /// Closes the session, passing isDispose through to Close.
        /// </summary>
        private void stopAirMirror(bool isDispose = false)
        {
            Device.AirMirror.Close("stopAirMirror", true, false, 0, false, isDispose);
        }
        #endregion "Propertys"

        /// <summary>
        /// Handles rotation reports, but only from this controller's device. The new rotation is
        /// stored only once a display rectangle exists, and then the first-screenshot status is
        /// reset. While the rectangle is empty the value is not kept, so the same rotation reported
        /// later still counts as a change.
        /// </summary>
        private void airMirror_OrientationChanged(object sender, int e)
        {
            if (_isWhenClose)
            {
                return;
            }
            if (sender.ToObject<AirMirror>().Device.Equals(Device))
            {
                var rotation = (ScreenRotationEnum)e;
                if (currentRotation != rotation)
                {
                    if (!_rtDisplay.IsEmpty)
                    {
                        currentRotation = rotation;
                        setFirstScreenshotStatus(null);
                    }
                }
            }
        }

        /// <summary>
        /// Handles the end of the session on the main thread, using a blocking hop when called from
        /// elsewhere. It marks the mirror as not running, closes the pipe socket, resets the
        /// resolution button and ends recording. It then leaves full screen, or in windowed mode
        /// restores the saved window size. Only a socket close and a heartbeat timeout produce a
        /// failure view; any other code leaves the current view.
        /// </summary>
        private void closeAirMirror_CallBack(object sender, CloseVncSocketArgs e)
        {

            if (!NSThread.IsMain)
            {
                InvokeOnMainThread(() =>
                {
                    closeAirMirror_CallBack(sender, e);
                });
                return;
            }
            if (_isWhenClose)
            {
                return;
            }
            try
            {
                Device.AirMirror.IsRunning = false;
                Device.PipeWebSocket.Close("closeAirMirror_CallBack");
                btnResolution.State = 0;

                endRecording();
                if (_isFullScreen)
                {
                    // Full screen is toggled off only for a standalone controller attached to a
                    // window.
                    if (!IsInline && View.Window != null)
                    {
                        View.Window.ToggleFullScreen(this);
                    }
                }
                else if (View != null)
                {
                    var location = View.Frame.Location;
                    var width = _windowSize.Width;
                    var height = _windowSize.Height;
                    nfloat titleHeight = 0;
                    if (!IsInline)
                    {
                        titleHeight = viewTitle.Frame.Height;
                    }

                    var displayImageWidth = width;
                    // The title bar height is added back only when not inline. A saved 360×640
                    // with a 28-point title gives a 360×668 frame.
                    var DisplayImageHeight = height + titleHeight;
                    setWindowFrame(new CGRect(location, new CGSize(displayImageWidth, DisplayImageHeight)), false);
                }
                switch (e.ErrorCode)
                {
                    case (int)SocketErrorEnum.Close:
                        {
                            setViewFail(AirMirrorError.SocketError, "closeAirMirror_CallBack");
                        }
                        break;
                    case (int)SocketErrorEnum.HearbeatTimeOut:
                        {
                            setViewFail(AirMirrorError.CantRecvHeadbeat, "closeAirMirror_CallBack");
                        }
                        break;
                }

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "closeAirMirror_CallBack");
            }
        }

        private ScreenRotationEnum manualRotation
        {
            get { return _manualRotation; }
            set
            {
                if (_manualRotation != value)
                {
                    _manualRotation = value;
                }
            }
        }

        private ScreenRotationEnum currentRotation
        {
            get { return _currentRotation; }
            set
            {
                if (_currentRotation != value)
                {
                    _currentRotation = value;
                }
            }
        }

        /// <summary>
        /// Wraps _rtDisplay, which other methods in this file also read directly.
        /// </summary>
        private CGRect currentDisplay
        {
            get { return _rtDisplay; }
            set
            {
                if (_rtDisplay != value)
                {
                    _rtDisplay = value;
                }
            }
        }

        private ScreenRotationEnum screenRotation
        {
            get { return _screenRotation; }
            set { _screenRotation = value; }
        }

        /// <summary>
        /// Unknow and the two ScreenshotDiff values count as no error. Any other _currError stops
        /// both frame intake and the worker loop.
        /// </summary>
        private bool hasError
        {
            get
            {
                switch (_currError)
                {
                    case AirMirrorError.Unknow:
                    case AirMirrorError.ScreenshotDiffX:
                    case AirMirrorError.ScreenshotDiffY:
                        return false;
                    default:
                        return true;
                }
            }
        }
        /// <summary>
        /// Producer side of the frame pipeline. A frame is dropped on error, while closed, stopped
        /// or paused, when stream mode receives a non-stream frame, or when the frame's mode
        /// differs from _displayMode. Otherwise it is queued, and the worker for this mode and
        /// device is started, or woken if it is blocked.
        /// </summary>
        private void airMirror_ScreenshotCallBack(object sender, AirMirrorScreenshotArgs e)
        {
            if (hasError)
            {
                Log.Information("airMirror_ScreenshotCallBack->hasError:{0}", _currError);
                return;
            }
            else if (Device == null || _isWhenClose || Device.AirMirror.IsStopped || Device.AirMirror.IsPause)
            {
                Log.Information("airMirror_ScreenshotCallBack->Device:{0},IsStopped:{1},IsPause:{2}", Device == null ? "is null" : Device.Info, Device?.AirMirror.IsStopped, Device?.AirMirror.IsPause);
                return;
            }
            else if (Device.AirMirror.UseStream)
            {
                if (!e.FromStream)
                {
                    Log.Information("airMirror_ScreenshotCallBack->UseStream:{0},FromStream:{1}", Device.AirMirror.UseStream, e.FromStream);
                    return;
                }
            }
            if (e.ImageMode != _displayMode)
            {
                Log.Information("airMirror_ScreenshotCallBack->e.ImageMode:{0},_displayMode:{1},Device:{2}", e.ImageMode, _displayMode, Device?.Info);
                return;
            }
            // Only in stream mode, a backlog of 5 or more is disposed and emptied entirely, so the
            // queue restarts with just the newest frame. In web mode the queue is not trimmed.
            if (Device.AirMirror.UseStream && _queueOfScreenshot.Count >= 5)
            {
                while (_queueOfScreenshot.Count > 0)
                {
                    if (_queueOfScreenshot.Dequeue() is AirMirrorScreenshotArgs e1)
                    {
                        e1.Dispose();
                    }


                }
            }
            _queueOfScreenshot.Enqueue(e);

            // The key combines the display mode and device ID, so a change of mode maps to a
            // different worker entry.
            var key = doAirMirrorScreenshotThreadKey;
            var thread = ThreadManager.Shares.GetItem(key);
            if (thread == null)
            {
                ThreadManager.Shares.Add(key, true, doAirMirrorScreenshot);
            }
            else if (thread.Thread.ThreadState.HasFlag(System.Threading.ThreadState.WaitSleepJoin))
            {
                thread.Thread.Interrupt();
            }
        }

        /// <summary>
        /// Empties the pending frames without disposing them, then aborts the worker. The key
        /// depends on the current DisplayMode, so this reaches the worker registered under the mode
        /// in effect now.
        /// </summary>
        private void abortTransAirMirrorScreenshotThread()
        {
            if (_queueOfScreenshot != null && _queueOfScreenshot.Count > 0)
            {
                _queueOfScreenshot?.Clear();
            }
            string key = doAirMirrorScreenshotThreadKey;
            ThreadManager.Shares.Abort(key);
        }

        private string doAirMirrorScreenshotThreadKey
        {
            get
            {
                var item = string.Format("airmirror.{0}.{1}", Device.AirMirror.DisplayMode, Device.DeviceID);
                return item;
            }
        }

        /// <summary>
        /// Consumer loop run by the ThreadManager worker. It exits on close, on error, or on a
        /// remote-support device whose screen sharing has not started. It takes one frame only when
        /// no transfer is in flight and isProgressing is 0; otherwise it sleeps until interrupted.
        /// </summary>
        private void doAirMirrorScreenshot()
        {
            AirMirrorScreenshotArgs item = default(AirMirrorScreenshotArgs);
            try
            {
                while (true)
                {
                    if (_isWhenClose || hasError)
                    {
                        return;
                    }
                    if (Device != null && Device.IsRemoteSupport && !_startScreensharing)
                    {
                        return;
                    }
                    try
                    {
                        if (_queueOfScreenshot.Count > 0 && !_isTransScreenshot && isProgressing == 0)
                        {
                            item = _queueOfScreenshot.Dequeue();
                            if (item != null)
                            {
                                doTransAirMirrorScreenshot(item);
                            }
                        }
                        else
                        {
                            // Sleeps with no timeout; only the Interrupt sent when a new frame
                            // arrives (or an abort) wakes it. A change to _isTransScreenshot or
                            // isProgressing on its own does not resume the loop.
                            Thread.Sleep(Timeout.Infinite);
                        }
                    }
                    catch (ThreadInterruptedException)
                    {
                    }
                    catch (ThreadAbortException)
                    {

                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "doAirMirrorScreenshot");
                    }
                }
            }
            catch (ThreadInterruptedException)
            {

            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "doAirMirrorScreenshot");

            }
        }



    }
}
