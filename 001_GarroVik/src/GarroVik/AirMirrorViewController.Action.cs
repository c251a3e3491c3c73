/*
 * Handles screenshots, copy to pasteboard, frame refresh, screen recording, the move to a separate
 * window with full-screen handling, and small button and tip helpers for the mirror view
 * controller. A capture starts in doScreenshotSave, which reads the image on a worker through
 * ThreadManager and tags the request with the current connect count. saveImage then runs on the
 * main thread and either copies the data to the pasteboard, replaces the displayed frame or writes
 * a file, and reports the outcome through showViewOperateTip. OnMoveToOuterWindow wires window
 * full-screen events that maintain _isFullScreen and isProgressing, which showGuidTip,
 * beginRecording and endRecording also read. beginRecording creates _videoRecoder, addRecordsImage
 * feeds it frames and endRecording finishes and clears it, while refreshWindowTitle shows the
 * recorder's ticker for as long as it exists.
 */
using System;
using System.IO;
using SeldeVia;
using Foundation;
using AppKit;
using CoreGraphics;
using CoreAnimation;
using ObjCRuntime;
using System.Threading;

namespace GarroVik
{
    public partial class AirMirrorViewController
    {
        /// <summary>
        /// Completes a capture started by doScreenshotSave. imgData may be an error reply rather
        /// than an image, so it is checked as text first, and connectCount lets a result from an
        /// earlier connection be dropped.
        /// </summary>
        private void saveImage(NSData imgData, string path, int connectCount, bool isPasteboard = false, bool isRefresh = false)
        {
            // Views and the pasteboard are touched below, so a call from a worker thread posts
            // itself to the main thread and returns at once.
            if (!NSThread.IsMain)
            {
                base.BeginInvokeOnMainThread(() =>
                {
                    saveImage(imgData, path, connectCount, isPasteboard, isRefresh);
                });

                return;
            }

            // tipMsg holds a resource key, not display text. It stays empty when no tip should be
            // shown, and the final value also decides the tip's action code.
            string tipMsg = string.Empty;

            AirMirrorTipActionCodeEnum code = AirMirrorTipActionCodeEnum.None;

            try
            {
                // The return exits before the tail of the method, so a stale result (device gone,
                // or CurrentConnect changed since capture began) shows no tip and leaves
                // isScreenshotOperate unchanged.
                if (Device == null || Device.AirMirror.CurrentConnect != connectCount)
                {
                    return;
                }

                // A refresh only updates the displayed frame, so it is discarded once the
                // controller is closing or mirroring has stopped. Explicit saves and copies still
                // go through.
                if ((_isWhenClose || Device.AirMirror.IsStopped) && isRefresh)
                {
                    return;
                }

                if (imgData != null)
                {
                    // The data's string form is searched for result markers. A match is treated as
                    // an error reply and is never written or decoded as an image.
                    string result = imgData.ToString();

                    // A result of -4 fails the screenshot and also posts a notification linking
                    // AirSetting.UrlDevice6xAuthorizeHelp. Its apkId is "AirMirror", so repeated
                    // failures reuse one notification id.
                    if (result.ContainsEx("\"result\":-4", true))
                    {
                        tipMsg = "AirMirror_Screenshot_Fail";

                        showNotify(LocalizationExtensions.LocalString("Common_Device_Authorize_For6x"), AirSetting.UrlDevice6xAuthorizeHelp, "AirMirror");

                        Log.Information("saveImage->{0}", result);
                    }
                    else if (result.ContainsEx("\"result\":0", true) || result.ContainsEx("request phone create channel: timeout", true))
                    {
                        tipMsg = "AirMirror_Screenshot_Fail";

                        Log.Information("saveImage->{0}", result);
                    }
                    else
                    {
                        // Pasteboard path: the raw bytes are placed as TIFF without conversion.
                        // DeclareTypes has to come before SetDataForType, because it resets the
                        // pasteboard contents and declares this controller as owner.
                        if (isPasteboard)
                        {
                            try
                            {
                                var pasteboard = NSPasteboard.GeneralPasteboard;

                                pasteboard.DeclareTypes(new string[]{NSPasteboard.NSTiffType.ToString()}, this);

                                pasteboard.SetDataForType(imgData, NSPasteboard.NSTiffType.ToString());

                                tipMsg = "AirMirror_CopytoPaste_Succ";
                            }
                            catch (Exception ex)
                            {
                                Log.Warning("doCopytoPaste.Pasteboard->" + ex.ToString());

                                tipMsg = "AirMirror_Screenshot_Fail";
                            }
                        }
                        else if (isRefresh)
                        {
                            // Refresh path: a valid decoded image becomes the displayed
                            // screenshot. No tip is set, and the tail suppresses tips for
                            // refreshes anyway.
                            var img = NSImage_Extension.ToImage(imgData, "saveImage");

                            if (img.IsValid())
                            {
                                // The rect sits at the origin and is sized to the image, e.g. a
                                // 1080x2340 frame gives (0,0,1080,2340), which
                                // setDisplayResolution compares with _rtDisplay.
                                var rt = new CGRect(0, 0, img.Size.Width, img.Size.Height);

                                imgScreenshotObject = img;

                                if (isRealVdsMode)
                                {
                                    setDisplayResolution(rt);
                                }

                                displayImage(RealRotation, true, true);
                            }
                        }
                        else
                        {
                            // File path: decoding here only validates the data. The original bytes
                            // are written, not a re-encoded image. Save's true argument requests
                            // an atomic write through an auxiliary file.
                            var img = NSImage_Extension.ToImage(imgData, "saveImage");

                            if (img != null && img.IsValid)
                            {
                                NSError error;
                                imgData.Save(path, true, out error);
                                // Only a write that returns no NSError yields the success key,
                                // which the tail turns into an OpenFile tip.
                                if (error == null)
                                {
                                    tipMsg = "AirMirror_Screenshot_Save";
                                }
                                else
                                {
                                    tipMsg = "AirMirror_Screenshot_SaveFail";
                                }
                            }
                            else
                            {
                                tipMsg = "AirMirror_Screenshot_Fail";
                            }
                        }
                    }
                }
                else
                {
                    // Null data, for example when the capture call returned nothing, is reported
                    // as a failure.
                    tipMsg = "AirMirror_Screenshot_Fail";
                }
            }
            catch (Exception ex)
            {
                // An exception is only logged. The tail below still runs, so the flag is cleared
                // and any key set before the throw is still shown.
                Log.Warning(ex.ToString(), "saveImage");
            }

            // Every path that gets here clears the flag that doScreenshotSave set before starting
            // the worker.
            isScreenshotOperate = false;

            // Only a saved file gets the OpenFile action. The path it refers to was stored in
            // _strScreenshotFile by doScreenshotSave.
            if (tipMsg.Compare("AirMirror_Screenshot_Save"))
            {
                code = AirMirrorTipActionCodeEnum.OpenFile;
            }

            // Refreshes never show a tip. Others pass 5 as the duration argument, against 60 for
            // the "saving" tip, which this call replaces.
            if (tipMsg.IsNotEmpty() && !isRefresh)
            {
                showViewOperateTip(ResourcesHelper.GetString(tipMsg), 5, code);
            }
        }

        /// <summary>
        /// Acts only when the frame size changes, so repeated refreshes with same-size frames do
        /// nothing. When not streaming, it also pushes the size to
        /// Device.AirMirror.DisplayResolution, then calls setFirstScreenshotStatus.
        /// </summary>
        private void setDisplayResolution(CGRect newRect)
        {
            if (!newRect.Equals(_rtDisplay))
            {
                Log.Debug("setDisplayResolution->newRect={0},_rtDisplay={1}", newRect, _rtDisplay);

                _rtDisplay = newRect;

                if (!Device.AirMirror.UseStream)
                {
                    Device.AirMirror.DisplayResolution = newRect;
                }

                setFirstScreenshotStatus(null, "");
            }
        }

        /// <summary>
        /// Starts a file save (with a path), a pasteboard copy (isPasteboard) or a silent frame
        /// refresh (isRefresh). It captures on a worker and hands the data to saveImage, and does
        /// nothing when Device is null.
        /// </summary>
        private void doScreenshotSave(string path, bool isPasteboard = false, bool isRefresh = false)
        {
            try
            {
                if (Device != null)
                {
                    if (!isPasteboard && !isRefresh)
                    {
                        // Only real file saves record the path, so a copy or refresh never
                        // replaces the file that a later OpenFile tip refers to.
                        _strScreenshotFile = path;
                    }

                    if (!isRefresh)
                    {
                        showViewOperateTip(ResourcesHelper.GetString("AirMirror_Screenshot_Saving"), 60, AirMirrorTipActionCodeEnum.None);
                    }

                    // Cleared by saveImage once the result is handled.
                    isScreenshotOperate = true;

                    NSData imagedata = null;

                    // Snapshot of the connection generation. saveImage compares it with
                    // CurrentConnect to discard results that arrive after a reconnect.
                    int connectCount = Device.AirMirror.CurrentConnect;

                    // imagedata is shared by the two delegates: the first fills it on the worker,
                    // and the second passes it to saveImage, which moves itself to the main thread
                    // if needed.
                    ThreadManager.Shares.Start("doScreenshotSave", () =>
                    {
                        // The capture source depends on mode: VDS image, camera (streaming or
                        // not), or otherwise a high-definition screenshot.
                        if (isVdsMode)
                        {
                            imagedata = Device.AirMirror.SaveVDSImage();
                        }
                        else if (isCameraMode)
                        {
                            if (Device.AirMirror.UseStream)
                            {
                                // With an empty path and no pasteboard, a streaming camera
                                // captures no data here. It resumes the stream until a new frame
                                // arrives, and imagedata stays null, so saveImage takes its null
                                // branch.
                                if (path.IsEmpty() && !isPasteboard)
                                {
                                    int nIndex = 0;

                                    long frameCount = Device.AirMirror.TotalFrame;

                                    Device.AirMirror.Resume();

                                    // Polls TotalFrame every 100 ms for at most 100 rounds, so the
                                    // wait for a new frame is capped at about 10 seconds.
                                    while (Device.AirMirror.TotalFrame == frameCount)
                                    {
                                        // The condition is always false, so SpinUntil simply
                                        // blocks for its 100 ms timeout.
                                        SpinWait.SpinUntil(() => { return false; }, 100);

                                        nIndex++;

                                        if (nIndex >= 100)
                                        {
                                            break;
                                        }
                                    }

                                    // Pauses only if the connection is unchanged, so a session
                                    // that reconnected during the wait is not paused.
                                    if (connectCount == Device.AirMirror.CurrentConnect)
                                    {
                                        Device.AirMirror.Pause();
                                    }
                                }
                                else
                                {
                                    // A streaming save or copy uses the currently displayed frame
                                    // as TIFF, or null if there is no frame yet.
                                    imagedata = imgScreenshotObj?.AsTiff();
                                }
                            }
                            else
                            {
                                // A non-streaming camera takes a fresh camera image for refreshes
                                // and uses cameraSavePic for saves and copies.
                                if (isRefresh)
                                {
                                    imagedata = Device.AirMirror.GetCameraImage();
                                }
                                else
                                {
                                    imagedata = cameraSavePic();
                                }
                            }
                        }
                        else
                        {
                            imagedata = Device.AirMirror.GetHighDefinitionScreenshot();
                        }
                    }, () =>
                    {
                        saveImage(imagedata, path, connectCount, isPasteboard, isRefresh);
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirMirrorWindowController.screenshotSave");
            }
        }

        /// <summary>
        /// Builds an AirNotify and sends it as SocketNotify through _socket. Without apkId the id
        /// is a new 32-hex-digit GUID, so each call is distinct; with apkId, calls share one
        /// Identifier.
        /// </summary>
        private void showNotify(string msg, string linkUrl = "", string apkId = "")
        {
            string notifyId = apkId.IsEmpty() ? Guid.NewGuid().ToString("N") : apkId;

            var notify = new AirNotify
            {
                ApkID = notifyId,
                Content = msg,
                Identifier = notifyId,
                Title = "AirMirror",
                Device = Device,
                Date = DateTime.Now,
                LinkUrl = linkUrl,
                AppInfo = new AppInfo {
                    Name = Common.GetApplicationName()
                },
                Icon = NSImage_Extension.LocalImage("feedback_logo.png"),
                NotifyType = AirNotifyType.Custom,
                ShowDeviceInfo = true,
                AllowResizeWindow = true
            };

            _socket.OnCallBack(AirMsgType.SocketNotify, notify);
        }

        /// <summary>
        /// Appends one frame to the active recording and does nothing when none is running. It uses
        /// a copy of the given image, or the current screenshot rotated by _recordsRotation, and
        /// disposes that copy after its CGImage is added.
        /// </summary>
        private void addRecordsImage(NSImage image)
        {
            if (_videoRecoder != null)
            {
                var img = image != null ? (NSImage)image.Copy() : _recordsRotation == ScreenRotationEnum.Normal ? (NSImage)imgScreenshotObj.Copy() : getRotateImage(imgScreenshotObj, _recordsRotation, "addRecordsImage");

                if (!img.Invalid())
                {
                    _videoRecoder.AddImage(img.CGImage);
                }

                img?.Dispose();
            }
        }

        /// <summary>
        /// Slides the exit tip to top-centre, 10 pt below the top edge, over 0.6 s with
        /// ease-in-out. On completion it schedules hideExitFullScreen to run 2 s later.
        /// </summary>
        private void showExitFullScreen()
        {
            NSAnimationContext.BeginGrouping();

            var context = NSAnimationContext.CurrentContext;

            context.Duration = 0.6;
            context.TimingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseInEaseOut);

            context.CompletionHandler = () =>
            {
                // The selector string must match the Export name on hideExitFullScreen, or the
                // delayed call finds no method.
                PerformSelector(new Selector("hideExitFullScreen"), null, 2);
            };

            (viewExitFullScreenTip.Animator as NSView).SetFrameOrigin(new CGPoint((View.Frame.Width - viewExitFullScreenTip.Frame.Width) / 2, View.Frame.Height - viewExitFullScreenTip.Frame.Height - 10).ToInt());

            NSAnimationContext.EndGrouping();
        }

        /// <summary>
        /// Slides the tip to y equal to the view height, just above the visible area. For an 800 pt
        /// view the origin y is 800, against 800 - tip height - 10 when shown.
        /// </summary>
        [Export("hideExitFullScreen")]
        private void hideExitFullScreen()
        {
            NSAnimationContext.BeginGrouping();

            var context = NSAnimationContext.CurrentContext;

            context.Duration = 0.6;
            context.TimingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseInEaseOut);

            (viewExitFullScreenTip.Animator as NSView).SetFrameOrigin(new CGPoint((View.Frame.Width - viewExitFullScreenTip.Frame.Width) / 2, View.Frame.Height).ToInt());

            NSAnimationContext.EndGrouping();
        }

        /// <summary>
        /// Shows or hides the text-input box, only in plain mirroring (not VDS or camera mode), and
        /// only when state differs from _iemState. Calls from other threads are re-posted to the
        /// main thread.
        /// </summary>
        private void changeImeState(bool state)
        {
            if (!NSThread.IsMain)
            {
                base.BeginInvokeOnMainThread(() =>
                {
                    changeImeState(state);
                });

                return;
            }

            if (!isRealVdsMode && !isCameraMode)
            {
                if (state != _iemState)
                {
                    _iemState = state;

                    setbtnIme(state);

                    scrvContent.Hidden = !state;

                    // Showing the box in a window gives it focus and clears earlier text. Hiding
                    // it, or having no window, hands focus back through BecomeResponder.
                    if (state && View.Window != null)
                    {
                        scrvContent.BecomeFirstResponder();
                        
                        txtContent.Value = string.Empty;
                    }
                    else
                    {
                        BecomeResponder();
                    }
                }
            }
        }

        /// <summary>
        /// Sets hover, normal and disabled images on the screenshot button and turns off its press
        /// and hover backgrounds.
        /// </summary>
        private void setbtnScreenshot()
        {
            var btn = btnScreenshot as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("vnc_ic_cam_sel.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("vnc_ic_cam_normal.png");
            btn.DisabledImage = NSImage_Extension.LocalImage("vnc_ic_cam_gray.png");
        }

        /// <summary>
        /// ActionCode becomes 1 when input is on and 0 when off, with the matching icon.
        /// NeedsDisplay forces a redraw.
        /// </summary>
        private void setbtnIme(bool state = false)
        {
            btnIme.ToObject<tbButton>().ActionCode = (state) ? 1 : 0;

            btnIme.Image = ResourcesHelper.GetImage(state ? "vnc_ic_keyboad_sel.png" : "vnc_ic_keyboad_normal.png");

            btnIme.NeedsDisplay = true;
        }

        /// <summary>
        /// Swaps the icons and tooltip between "enter" and "exit" full screen to match isFull, then
        /// forces a redraw.
        /// </summary>
        private void setbtnFullScreenState(bool isFull)
        {
            var btn = btnFullScreen as tbSpecialButton;
            if (isFull)
            {
                btn.MouseHoverImage = ResourcesHelper.GetImage("vnc_ic_normalscreen_sel.png");
                btn.MouseExitImage = ResourcesHelper.GetImage("vnc_ic_normalscreen.png");
                btn.ToolTip = LocalizationExtensions.LocalString("Common_AirMirror_ExitFullScreen_Tip");
            }
            else
            {
                btn.MouseHoverImage = ResourcesHelper.GetImage("vnc_ic_fullscreen_sel.png");
                btn.MouseExitImage = ResourcesHelper.GetImage("vnc_ic_fullscreen.png");
                btn.ToolTip = LocalizationExtensions.LocalString("Common_AirMirror_FullScreen_Tip");
            }
            btn.NeedsDisplay = true;
        }

        /// <summary>
        /// Hides any guide tip and clears the full-screen-from-main flag. If nothing is subscribed
        /// to WillMoveToMainWindow, it first sends BindAirMirrorWindowEvent with this controller
        /// and Device through _socket, then raises the event.
        /// </summary>
        public void OnWillMoveToMainWindow(bool setFirstResponder = false)
        {
            hideGuidTip("OnWillMoveToMainWindow");

            _isFullScreenFromMainWindow = false;

            if (WillMoveToMainWindow == null)
            {
                _socket.OnCallBack(AirMsgType.BindAirMirrorWindowEvent, this, Device);
            }

            WillMoveToMainWindow?.Invoke(this, Device.DeviceID);

            if (setFirstResponder)
            {
                BecomeResponder();
            }
        }

        /// <summary>
        /// Read by the DidExitFullScreen handler to decide whether to go back to the main window.
        /// </summary>
        public bool IsFullScreenFromMainWindow
        {
            get { return _isFullScreenFromMainWindow; }
            set { _isFullScreenFromMainWindow = value;}
        }

        /// <summary>
        /// Read-only; only the window's full-screen handlers change it.
        /// </summary>
        public bool IsFullScreen
        {
            get { return _isFullScreen; }
        }

        /// <summary>
        /// Detaches View into a new NoZoomWindow on the given screen, or the main screen if none is
        /// given. The title adds the device name when more than one mirror item exists, and errors
        /// are only logged.
        /// </summary>
        public void OnMoveToOuterWindow(NSScreen screen)
        {
            try
            {
                View.RemoveFromSuperview();

                IsInline = false;

                var styleMask = NSWindowStyle.Closable | NSWindowStyle.Titled | NSWindowStyle.Miniaturizable;

                var window = new NoZoomWindow(View.Frame, styleMask, NSBackingStore.Buffered, true, screen ?? AppDelegate.Share.MainScreen)
                {
                    ContentView = View,
                    Level = NSWindowLevel.Normal,
                    HasShadow = true,
                    MovableByWindowBackground = true,
                    Title = AirMirrorManager.Shares.Items.Count > 1 ? string.Format("{0} - {1}", getWindowTitle(), Device.Name) : getWindowTitle(),
                    Identifier = "AirMirror_Device"
                };

                // The native buttons are hidden; the close button is routed to btnClose_Activated.
                window.StandWindowButtonHide(NSWindowButton.CloseButton, btnClose_Activated);
                window.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
                window.StandWindowButtonHide(NSWindowButton.ZoomButton);
                window.StandWindowButtonHide(NSWindowButton.FullScreenButton);

                // Uses the full-screen button, or the zoom button if that is absent, to toggle
                // full screen. Clicking while already full screen sets _isClickFullScreenButton so
                // the exit is recorded as a menu exit rather than Esc.
                var zoomButton = window.StandardWindowButton(NSWindowButton.FullScreenButton) ??
                                 window.StandardWindowButton(NSWindowButton.ZoomButton);
                if (zoomButton != null)
                {
                    zoomButton.Activated += (sender, e) =>
                    {
                        if (_isFullScreen)
                        {
                            _isClickFullScreenButton = true;
                        }

                        window.ToggleFullScreen(this);
                    };
                }

                window.WillEnterFullScreen += (sender, e) =>
                {
                    // Incremented in each Will handler and decremented in each Did handler, so it
                    // stays nonzero while a transition runs.
                    isProgressing++;

                    // The background colour is changed only when IsLessMacOS10x08 returns false.
                    if (!Common.IsLessMacOS10x08())
                    {
                        setViewBackgroundColor(ThemeColor.ScreenBackgroundColor.CGColor);
                    }

                    _maxHeightRatio = 1;

                    viewTitle.Hidden = true;

                    imgGarroVik.Hidden = false;

                    // Set before RefreshScreenshot runs, so the refresh sees the full-screen
                    // state.
                    _isFullScreen = true;

                    RefreshScreenshot(false, "MoveToOuterWindow.WillEnterFullScreen");

                    viewTools.Hidden = true;

                    viewExitFullScreenTip.Hidden = false;

                    // Parks the exit tip just above the window's top edge so showExitFullScreen
                    // can slide it in once entry finishes.
                    viewExitFullScreenTip.SetFrameOrigin(new CGPoint((window.Frame.Width - viewExitFullScreenTip.Frame.Width) / 2, window.Frame.Height).ToInt());

                    setbtnFullScreenState(true);
                };

                window.DidEnterFullScreen += (sender, e) =>
                {
                    isProgressing--;

                    if (isRealVdsMode)
                    {
                        // Records an entry event whose key depends on mode: VDS, camera or
                        // mirroring.
                        TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.ScreenShotFullModel);
                    }
                    else if (isCameraMode)
                    {
                        TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.CameraFullModel);
                    }
                    else
                    {
                        TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorFullModel);
                    }

                    DidEnterFullScreen?.Invoke(this, Device.DeviceID);

                    RefreshScreenshot(false, "MoveToOuterWindow.DidEnterFullScreen");

                    showExitFullScreen();

                    // The full-screen recording tip appears only if a recording is running.
                    if (_videoRecoder != null)
                    {
                        setviewFullScreenRecordsTip(true);
                    }

                    AirConfig.Share.IsOnSelfFullScreen = true;

                    viewTools.Hidden = false;
                };

                window.WillExitFullScreen += (sender, e) =>
                {
                    isProgressing++;

                    if (!Common.IsLessMacOS10x08())
                    {
                        setViewBackgroundColor(ThemeColor.BackgroundColor.CGColor);
                    }

                    _maxHeightRatio = 1;

                    viewTitle.Hidden = false;

                    imgGarroVik.Hidden = true;

                    _isFullScreen = false;

                    RefreshScreenshot(false, "MoveToOuterWindow.WillExitFullScreen");

                    viewExitFullScreenTip.Hidden = true;

                    setbtnFullScreenState(false);
                };

                window.DidExitFullScreen += (sender, e) =>
                {
                    isProgressing--;

                    AirConfig.Share.IsOnSelfFullScreen = false;

                    // While closing, the exit handler skips the tip, logging and relayout; it
                    // still resets the click flags at the end.
                    if (!_isWhenClose)
                    {
                        setviewFullScreenRecordsTip(false);

                        // No exit event is recorded when the exit came from the exit button.
                        // Otherwise the key marks NormalMenu if the full-screen button triggered
                        // it, and Esc if not.
                        if (!_isClickExitFullScreenButton)
                        {
                            if (isRealVdsMode)
                            {
                                TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, _isClickFullScreenButton ? AirModelKey.ScreenShotFullNormalMenu : AirModelKey.ScreenShotFullEsc);
                            }
                            else if (isCameraMode)
                            {
                                TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, _isClickFullScreenButton ? AirModelKey.CameraFullNormalMenu : AirModelKey.CameraFullEsc);
                            }
                            else
                            {
                                TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, _isClickFullScreenButton ? AirModelKey.AirMirrorFullNormalMenu : AirModelKey.AirMirrorFullEsc);
                            }
                        }

                        // A session that went full screen from the main window returns there.
                        // Otherwise the title bar is laid out again for the notifying window.
                        if (_isFullScreenFromMainWindow)
                        {
                            OnWillMoveToMainWindow();
                        }
                        else
                        {
                            setviewTitleFrame((sender as NSNotification).Object as NSWindow);
                        }
                    }

                    // Both click flags are reset on every exit so the next transition starts
                    // clean.
                    _isClickFullScreenButton = false;

                    _isClickExitFullScreenButton = false;
                };

                window.BackgroundColor = ThemeColor.ScreenBackgroundColor;

                // Installs viewTitle as the window's title view, with a callback that re-lays it
                // out against this window.
                window.SetTitleView(viewTitle, false, () => { setviewTitleFrame(window); }, false);

                window.MakeKeyAndOrderFront(null);

                window.Center();

                // Runs after the window exists, so View.Window is set and its title and collection
                // behaviour are applied.
                refreshWindowTitle();

                RefreshScreenshot(true, "MoveToOuterWindow");

                if (_guidTip != null)
                {
                    _guidTip?.Resize();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "MoveToOuterWindow");
            }
        }

        /// <summary>
        /// Pins the title bar to the window top at full width and places the red dot 40 pt left of
        /// centre. For a 600x400 window with a 30 pt bar: origin (0,370), size 600x30, dot x 260.
        /// </summary>
        private void setviewTitleFrame(NSWindow window)
        {
            viewTitle.SetFrameOrigin(new CGPoint(0, window.Frame.Height - viewTitle.Frame.Height));

            viewTitle.SetFrameSize(new CGSize(window.Frame.Width, viewTitle.Frame.Height));

            imgRedPoint.SetFrameOrigin(new CGPoint(viewTitle.Frame.Width / 2 - 40, imgRedPoint.Frame.Y).ToInt());
        }

        /// <summary>
        /// Unregisters from EventBus before raising CloseWindow.
        /// </summary>
        private void onCloseWindow()
        {
            EventBus.Shares.Unregister(this);

            CloseWindow?.Invoke(this, Device.DeviceID);
        }

        /// <summary>
        /// In full screen the tip is anchored to the window's content view instead of subView.
        /// Nothing shows when _guidTip is null, and calls are re-posted to the main thread.
        /// </summary>
        private void showGuidTip(string fromModule, NSView subView, string tip = "", int showTimer = 0)
        {
            if (!NSThread.IsMain)
            {
                base.BeginInvokeOnMainThread(() =>
                {
                    showGuidTip(fromModule, subView, tip, showTimer);
                });

                return;
            }

            if (_isFullScreen)
            {
                subView = subView.Window.ContentView;
            }

            _guidTip?.ShowTip(fromModule, subView, tip, showTimer);
        }

        /// <summary>
        /// Same anchoring rule; returns _guidTip.ShowTip's result, or 0 when there is no tip
        /// helper. Unlike the other overload, it does not move itself to the main thread.
        /// </summary>
        private long showGuidTip(NSView subView, GuidTextStyle title, GuidTextStyle descripton, string imageName, CGSize displaySize, CGSize imageSize, int cornerRadius = 4, int showTimer = 0, Action action = null, NSColor backgroundColor = null, GuidTipStyleEnum style = GuidTipStyleEnum.ImageTitleDescription)
        {
            if (_isFullScreen)
            {
                subView = subView.Window.ContentView;
            }

            if (_guidTip != null)
            {
                return _guidTip.ShowTip(subView, title, descripton, imageName, displaySize, imageSize, cornerRadius, showTimer, action, backgroundColor, style);
            }

            return 0;
        }

        /// <summary>
        /// Re-posts itself to the main thread, then passes afterAction to _guidTip.HideTip, or does
        /// nothing when there is no tip helper.
        /// </summary>
        private void hideGuidTip(string fromModule = "", Action afterAction = null)
        {
            if (!NSThread.IsMain)
            {
                base.BeginInvokeOnMainThread(() =>
                {
                    hideGuidTip(fromModule, afterAction);
                });

                return;
            }

            _guidTip?.HideTip(fromModule, afterAction);
        }

        /// <summary>
        /// Stops and drops the close-tip timer; once it is null, further calls do nothing.
        /// </summary>
        private void setInvalidateCloseTipTimer()
        {
            if (_tmrCloseOperateTip != null)
            {
                _tmrCloseOperateTip.Invalidate();
                _tmrCloseOperateTip = null;
            }
        }

        /// <summary>
        /// While recording, the label shows the recorder's ticker. Otherwise it shows the window
        /// title, plus the device name when the socket has more than one user device (counted as 0
        /// for an invalid socket).
        /// </summary>
        private void refreshWindowTitle()
        {
            if (!NSThread.IsMain)
            {
                base.BeginInvokeOnMainThread(refreshWindowTitle);
                return;
            }

            try
            {
                int sockCount = _socket.Invalid() ? 0 : _socket.UserDevices.Count;

                string title = _videoRecoder == null ? (sockCount > 1 ? string.Format("{0} - {1}", getWindowTitle(), Device.Name) : getWindowTitle()) : _videoRecoder.TickerValue;

                lblTitle.StringValue = title;

                // In a separate window the native title is cleared, and full screen is allowed
                // only while the current view is viewScreenshot.
                if (!IsInline)
                {
                    if (View.Window != null)
                    {
                        View.Window.Title = "";

                        View.Window.CollectionBehavior = _currentView == viewScreenshot ? NSWindowCollectionBehavior.FullScreenPrimary : 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "refreshWindowTitle");
            }
        }

        /// <summary>
        /// Right-aligns btnShiftIn 5 pt inside the title bar, 22 pt further left before 10.10 on
        /// the screenshot view. Title 400, button 24 gives x 371, or 349.
        /// </summary>
        private void changeShiftInLocation()
        {
            float screenshotMoreWidth = Common.IsLessMacOS10x10() && CurrentView == viewScreenshot ? 22 : 0;

            var pyShiftIn = new CGPoint(viewTitle.Frame.Width - 5 - btnShiftIn.Frame.Width - screenshotMoreWidth, btnShiftIn.Frame.Y);

            btnShiftIn.SetFrameOrigin(pyShiftIn);
        }

        private void beginRecording()
        {
            try
            {
                #region 录屏文件

                // The recording file goes in the screenshot folder, named from the device name and
                // the date, and is passed through FileHelper.GetFileName.
                string path = FileHelper.GetFileName(Path.Combine(AirConfig.Share.ScreenshotPath, $"{Device.Name}_Recording_{DateTime.Now.ToString("yyyyMMdd")}.mp4"));

                if (isRealVdsMode)
                {
                    TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.ScreenShotRecordsBegin);
                }
                else if (isCameraMode)
                {
                    TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.CameraRecordsBegin);
                }
                else
                {
                    TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorRecordsBegin);
                }

                // The rotation is fixed for the whole recording; addRecordsImage rotates every
                // frame by this value, not the live one.
                _recordsRotation = RealRotation;

                // Normal and Bottom keep the screenshot's width and height; any other rotation
                // swaps them. A 1080x2340 frame in a sideways rotation gives a 2340x1080 video.
                bool bIsNormal = RealRotation == ScreenRotationEnum.Normal || RealRotation == ScreenRotationEnum.Bottom;

                int w = (int)(bIsNormal ? imgScreenshotObject.Size.Width : imgScreenshotObject.Size.Height);

                int h = (int)(bIsNormal ? imgScreenshotObject.Size.Height : imgScreenshotObject.Size.Width);

                _videoRecoder = new AirVideoRecoder(path, w, h, 10);

                _videoRecoder.Create();

                // The current screenshot becomes the first frame at once.
                addRecordsImage(null);

                imgRedPoint.Hidden = false;

                // The recording tip is shown in full screen or in remote support; the tool bar is
                // laid out again only in full screen.
                if (_isFullScreen || Device.IsRemoteSupport)
                {
                    setviewFullScreenRecordsTip(true);

                    if (_isFullScreen)
                    {
                        setViewTools(viewScreenshot.Frame.Width, false);
                    }
                }

                #endregion

                lblTitle.StringValue = _videoRecoder.TickerValue;

                lblFullScreenRecordsTip.StringValue = _videoRecoder.TickerValue;

                onRecordsTicker(_videoRecoder.TickerValue);

                // Each tick updates both labels; RecordsTicker is raised only while the view is
                // inline.
                _videoRecoder.Ticker += (s, tickTime) =>
                {
                    lblTitle.StringValue = tickTime;

                    lblFullScreenRecordsTip.StringValue = tickTime;

                    if (IsInline)
                    {
                        onRecordsTicker(tickTime);
                    }
                };


                setbtnRecordImage(true);

                // If the record button sits in the More menu, the More button animates to show
                // recording; otherwise it gets its normal image.
                if (btnRecord.Superview.Equals(viewToolsMore))
                {
                    btnMore.ToObject<tbAnimatedButton>().StartAnimate(1.0);
                }
                else
                {
                    setbtnMoreNormalImage();
                }

                showViewOperateTip(ResourcesHelper.GetString("AirMirror_Records_Begin"), 2, AirMirrorTipActionCodeEnum.None);
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "beginRecording");
            }
        }

        private void setbtnMoreNormalImage()
        {
            btnMore.ToObject<tbAnimatedButton>().SetImageWithFile(ResourcesHelper.GetImageFile("vnc_ic_more_nor.tiff", true), false, 0.1);
        }

        private void setbtnRecordImage(bool animated = false)
        {
            if (animated)
            {
                btnRecord.ToObject<tbAnimatedButton>().SetImageWithFile(ResourcesHelper.GetImageFile("vnc_ic_video_ing.gif", true), true, 1.0);
            }
            else 
            {
                btnRecord.ToObject<tbAnimatedButton>().SetImageWithFile(ResourcesHelper.GetImageFile("vnc_ic_video.tiff", true), false, 0.1);
            }
        }

        /// <summary>
        /// Records the duration, reads OutputFile before Finish, and clears _videoRecoder before
        /// refreshWindowTitle so the title goes back from the ticker. The finally block resets the
        /// buttons even if no recording was running or a step threw.
        /// </summary>
        private void endRecording(bool showTip = false)
        {
            try
            {
                if (_videoRecoder != null)
                {
                    if (isRealVdsMode)
                    {
                        TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.ScreenShotRecordsSuccess, _videoRecoder.TickSeconds.ToString());
                    }
                    else if (isCameraMode)
                    {
                        TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.CameraRecordsSuccess, _videoRecoder.TickSeconds.ToString());
                    }
                    else
                    {
                        TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorRecordsSuccess, _videoRecoder.TickSeconds.ToString());
                    }

                    var savePath = _videoRecoder.OutputFile;

                    _videoRecoder.Finish();

                    _videoRecoder = null;

                    setviewFullScreenRecordsTip(false);

                    imgRedPoint.Hidden = true;

                    refreshWindowTitle();

                    if (IsInline)
                    {
                        onRecordsTicker("");
                    }

                    if (_isFullScreen)
                    {
                        setViewTools(viewScreenshot.Frame.Width, false);
                    }

                    if (showTip)
                    {
                        // Storing the path makes the OpenFile tip refer to the finished video.
                        _strScreenshotFile = savePath;

                        showViewOperateTip(ResourcesHelper.GetString("AirMirror_Records_Success"), 5, AirMirrorTipActionCodeEnum.OpenFile);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "endRecording");
            }
            finally
            {
                setbtnRecordImage(false);

                setbtnMoreNormalImage();
            }
        }

        /// <summary>
        /// Always detaches the tip first, so false just hides it and true re-adds it on top. Remote
        /// support hides subviews with Identifier "image" and puts a clear, image-backed tip 20 pt
        /// from the top-left; otherwise the tip sits top-centre on the screen background.
        /// </summary>
        private void setviewFullScreenRecordsTip(bool showView)
        {
            var view = viewFullScreenRecordsTip;

            var rt = View.Frame;

            view.RemoveFromSuperview();

            if (showView)
            {
                View.AddSubview(view);

                foreach (NSView v in view.Subviews)
                {
                    if (v.Identifier.Compare("image"))
                    {
                        v.Hidden = Device.IsRemoteSupport;
                    }
                }

                #region SetFrameOrigin

                if ( Device.IsRemoteSupport)
                {
                    view.SetFrameOrigin(new CGPoint(20, rt.Height - view.Frame.Height - 20).ToInt());

                    view.ToObject<WhiteView>().BackgroundColor = NSColor.Clear;

                    view.ToObject<WhiteView>().MLayerBackgroundImage = NSImage_Extension.LocalImage("pic_recording");
                }
                else
                {
                    view.SetFrameOrigin(new CGPoint((rt.Width - view.Frame.Width) / 2, rt.Height - view.Frame.Height).ToInt());

                    view.ToObject<WhiteView>().BackgroundColor = ThemeColor.ScreenBackgroundColor;

                    view.ToObject<WhiteView>().MLayerBackgroundImage = null;
                }

                #endregion
            }
        }

        /// <summary>
        /// Both events are suppressed once the controller is closing.
        /// </summary>
        private void onRecordsTicker(string ticker)
        {
            if (_isWhenClose)
            {
                return;
            }

            RecordsTicker?.Invoke(this, ticker);
        }

        private void onDidChangedCurrentView()
        {
            if (_isWhenClose)
            {
                return;
            }

            DidChangedCurrentView?.Invoke(this, EventArgs.Empty);
        }
    }
}
