/*
 * Builds the controls of an AppKit mirroring window and keeps their images, selection states and
 * layout in step with the device session. The `CurrentView` setter swaps which single content view
 * sits inside `View`, starting or stopping `displayImageView` around the screenshot view and then
 * refreshing the title and layout. `isSOSEdit` switches the image view in and out of drawing mode
 * and resets the colour, pen and tool buttons. `maxShowHeight` and `maxShowWidth` give the space
 * available for inline or windowed display. `AwakeFromNib` runs the setup in a fixed order.
 * Setters that can be reached from background threads re-post themselves to the main thread before
 * touching any view.
 */
namespace GarroVik
{
    using System;
    using System.IO.Compression;
    using System.Timers;
    using SeldeVia;

    using AppKit;
    using CoreGraphics;
    using Foundation;
    using Newtonsoft.Json.Linq;
    using Serilog;

    public partial class AirMirrorViewController : NSViewController
    {
        /// <summary>
        /// Drawing-mode switch for the image view. The setter runs its whole body even when the
        /// value is unchanged. Entering or leaving the mode always resets the tools to the same
        /// defaults: red colour, `btnPen4` with `Mini` width, and an empty drawing.
        /// </summary>
        bool isSOSEdit
        {
            get
            {
                return _isSOSEdit;
            }

            set
            {
                _isSOSEdit = value;
                // Resetting the colour and pen buttons in both branches keeps them matched to the
                // `DrawColor` and `PenLineWidth` values assigned further down.
                setColorButtonState(this.btnSOSRed);
                setPenButtonState(this.btnPen4);
                var imageView = this.displayImageView;
                if (value == true)
                {
                    // On entry the pen becomes the selected tool, and the image view's draw type
                    // is set to `Pen` to match.
                    setGraphicsButtonState(this.btnSOSPen);
                    this.showColorTools(false);
                    imageView.DrawGraphicsType = ScreenshotImageDrawItemTypeEnum.Pen;
                }
                else
                {
                    // A null argument clears the selection on all five tool buttons, and the draw
                    // type goes to `None`.
                    this.setGraphicsButtonState(null);
                    imageView.DrawGraphicsType = ScreenshotImageDrawItemTypeEnum.None;

                    // 关闭颜色和画笔粗细设置窗口
                    if (this._colorTools != null)
                    {
                        this._colorTools.Close();
                        this._colorTools = null;
                    }
                    // 关闭调色板
                    if (this._colorPanel != null)
                    {
                        this._colorPanel.Close();
                        // The colour panel is disposed as well as closed, while the colour-tools
                        // window is only closed. Both fields are nulled so that the null checks
                        // here show whether each window is still open.
                        this._colorPanel.Dispose();
                        this._colorPanel = null;
                    }
                }
                // 是否允许开启画图工具
                imageView.CanDrawGraphics = value;
                imageView.DrawColor = ThemeColor.Red;
                imageView.PenLineWidth = DrawPenWidthEnum.Mini;
                // `ClearDraw` runs on every toggle, so any annotations made while editing are
                // discarded both when entering and when leaving the mode.
                imageView.ClearDraw();
                imageView.NeedsDisplay = true;
                // Passes the toolbar's current width unchanged, so the only effect is that the
                // toolbar is laid out again after the mode switch.
                this.setViewTools(this.viewTools.Frame.Width);
            }
        }

        /// <summary>
        /// Radio-style selection among the five drawing-tool buttons, compared with `Equals`.
        /// Passing null clears all five. Passing one of them selects it and clears the other four;
        /// for example `btnSOSArrow` selects the arrow and deselects square, circular, pen and
        /// text. A button outside the array is selected while all five are cleared.
        /// </summary>
        private void setGraphicsButtonState(NSButton button)
        {
            NSButton[] arrBtn = new NSButton[] { this.btnSOSSquare, this.btnSOSCircular, this.btnSOSArrow, this.btnSOSPen, this.btnSOSText };
            if (button != null)
            {
                // The chosen button is marked first. The loop then skips it through the `Equals`
                // check, so it is never cleared again.
                button.ToObject<tbSpecialButton>().IsSelected = true;
            }
            foreach (NSButton btn in arrBtn)
            {
                if (button == null)
                {
                    btn.ToObject<tbSpecialButton>().IsSelected = false;
                }
                if (button != null && !btn.Equals(button))
                {
                    btn.ToObject<tbSpecialButton>().IsSelected = false;
                }
            }
        }

        /// <summary>
        /// The error is stored before the view switch. The refresh steps in the `CurrentView`
        /// setter (title, layout, change notification) therefore run with `_currError` already set.
        /// </summary>
        public void SetFailView(AirMirrorError error)
        {
            _currError = error;
            CurrentView = viewFail;
        }

        /// <summary>
        /// Exactly one content view at a time is kept as a subview of `View`. When the setter is
        /// called off the main thread it only queues itself, so until the queued call runs the
        /// getter still returns the old view.
        /// </summary>
        public NSView CurrentView
        {
            get
            {
                return _currentView;
            }
            set
            {
                if (!NSThread.IsMain)
                {
                    BeginInvokeOnMainThread(delegate
                    {
                        CurrentView = value;
                    });
                    return;
                }
                try
                {
                    // Reference comparison means that assigning the view that is already current
                    // does nothing. The display is not restarted and the view is not added a
                    // second time.
                    if ((object)_currentView != (object)value)
                    {
                        if (_currentView != null)
                        {
                            _currentView.RemoveFromSuperview();
                            // `displayImageView.Start` and `Stop` are paired with entering and
                            // leaving the screenshot view. Leaving it also re-lays out all views.
                            if (_currentView == this.viewScreenshot)
                            {
                                this.displayImageView.Stop();
                                this.resizeAllViews();
                            }
                        }
                        if (value != null)
                        {
                            if (value == viewScreenshot)
                            {
                                // The display starts with the device's current display mode before
                                // the view is added to the hierarchy.
                                displayImageView.Start(this.Device.AirMirror.DisplayMode);
                            }

                            // The view is inserted below `viewExitFullScreenTip` so the tip stays
                            // on top. It is pinned to x = 0 and centred vertically: a 500-point
                            // view in a 600-point `View` gets y = (600 - 500) / 2 = 50. A view
                            // taller than `View` gets a negative y.
                            View.AddSubview(value, NSWindowOrderingMode.Below, viewExitFullScreenTip);
                            value.SetFrameOrigin((new CGPoint(0, (View.Frame.Height - value.Frame.Height) / 2)).ToInt());
                        }
                        // Both fields are updated before the refresh calls below, so those calls
                        // see the new view rather than the old one.
                        _currentView = value;
                        _isScreenshotView = (value == viewScreenshot);
                        refreshWindowTitle();
                        changeShiftInLocation();
                        this.onDidChangedCurrentView();
                        if (value == viewScreenshot)
                        {
                            // A zero-sized screenshot view is reported through `setViewFail` with
                            // `ImageError`, and in that case the view does not become responder.
                            if (viewScreenshot.Frame.Width == 0 || viewScreenshot.Frame.Height == 0)
                            {
                                this.setViewFail(AirMirrorError.ImageError, nameof(this.CurrentView));
                            }
                            else
                            {
                                BecomeResponder();
                            }
                        }
                        else if (value == viewInit)
                        {
                            lblLineTip.StringValue = "AirMirror_Connecting".LocalString();
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e, nameof(AirMirrorViewController) + "." + nameof(CurrentView));
                }
            }
        }

        /// <summary>
        /// Turns on layer backing when `View` has no layer yet, so `View.Layer` exists afterwards.
        /// The `Equals` check skips the assignment when the layer already has that colour.
        /// </summary>
        private void setViewBackgroundColor(CGColor color)
        {
            try
            {
                if (View.Layer == null)
                {
                    View.WantsLayer = true;
                }
                if (!color.Equals(View.Layer.BackgroundColor))
                {
                    View.Layer.BackgroundColor = color;
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "setViewBackgroundColor");
            }
        }

        /// <summary>
        /// Switches between embedded and windowed sizing. Inline mode uses `_inLineSize` and no
        /// title height. Windowed mode uses `_onLineSize` and the title bar's height, or 0 in full
        /// screen. `_maxHeightRatio` is 1 in both branches. Views are re-laid out on every set,
        /// even when the value is unchanged.
        /// </summary>
        public bool IsInline
        {
            get
            {
                return _isInline;
            }
            set
            {
                _isInline = value;
                if (value)
                {
                    _maxHeightRatio = 1;
                    _titleHeight = 0;
                    _windowSize = _inLineSize;
                }
                else
                {
                    _windowSize = _onLineSize;
                    _maxHeightRatio = 1;
                    _titleHeight = _isFullScreen ? 0 : viewTitle.Frame.Height;
                }
                resizeAllViews();
            }
        }

        /// <summary>
        /// Inline mode gives the superview height minus a 20-point margin (700 becomes 680), or
        /// `View`'s own height when there is no superview. Windowed mode uses the screen's full
        /// height in full screen and its visible height otherwise. Outside full screen the result
        /// is then capped at the screen height minus `_dockerHeight`.
        /// </summary>
        private nfloat maxShowHeight
        {
            get
            {
                nfloat maxheight = View.Frame.Height;
                if (IsInline)
                {
                    if (View.Superview != null)
                    {
                        maxheight = View.Superview.Frame.Height - 20;
                    }
                }
                else
                {
                    // `_dockerHeight` is measured once as the largest gap between frame height and
                    // visible height over all screens, not only this window's. For example, a
                    // frame of 1080 with a visible height of 1000 gives 80. If every gap is 0 the
                    // value stays 0, and the loop runs again on each call.
                    if (_dockerHeight == 0)
                    {
                        foreach (NSScreen screen in NSScreen.Screens)
                        {
                            if (screen.Frame.Height - screen.VisibleFrame.Height > _dockerHeight)
                            {
                                _dockerHeight = screen.Frame.Height - screen.VisibleFrame.Height;
                            }
                        }
                    }
                    if (View.Window != null && View.Window.Screen != null)
                    {
                        maxheight = _isFullScreen ? View.Window.Screen.Frame.Height : View.Window.Screen.VisibleFrame.Height;
                    }
                    else if (NSScreen.MainScreen != null)
                    {
                        maxheight = _isFullScreen ? NSScreen.MainScreen.Frame.Height : NSScreen.MainScreen.VisibleFrame.Height;
                    }
                    // Uses the window's screen, or the main screen when the window or its screen
                    // is null. The cap is skipped in full screen, where the whole frame height is
                    // allowed.
                    var workScreen = View.Window?.Screen ?? NSScreen.MainScreen;
                    if (!_isFullScreen)
                    {
                        if (maxheight > workScreen.Frame.Height - _dockerHeight)
                        {
                            maxheight = workScreen.Frame.Height - _dockerHeight;
                        }
                    }
                }
                return maxheight;
            }
        }

        /// <summary>
        /// Same choice as `maxShowHeight`: superview width minus 20 inline, and full or visible
        /// screen width in a window. No dock cap is applied to width.
        /// </summary>
        private nfloat maxShowWidth
        {
            get
            {
                nfloat maxwidth = View.Frame.Width;
                if (IsInline)
                {
                    if (View.Superview != null)
                    {
                        maxwidth = View.Superview.Frame.Width - 20;
                    }
                }
                else
                {
                    if (View.Window != null && View.Window.Screen != null)
                    {
                        maxwidth = _isFullScreen ? View.Window.Screen.Frame.Width : View.Window.Screen.VisibleFrame.Width;
                    }
                    else if (NSScreen.MainScreen != null)
                    {
                        maxwidth = _isFullScreen ? NSScreen.MainScreen.Frame.Width : NSScreen.MainScreen.VisibleFrame.Width;
                    }
                }
                return maxwidth;
            }
        }

        /// <summary>
        /// The controller is registered with `EventBus` first, then setup runs in this order:
        /// actions, titles, images, controls. The autorelease pool releases temporary native
        /// objects created during setup. The USB detector starts only in `isRealVncMode`.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            EventBus.Shares.Register(this);
            using (new NSAutoreleasePool())
            {
                if (this.isRealVncMode)
                {
                    USBDetector.Instance.Begin();
                }
                // The OS-version check is computed before the `init*` calls run.
                this._isLessOS10x9 = Common.IsLessMacOS10x09();
                this.initControlsActions();
                this.initControlsTitles(true);
                this.initControlsImage();
                this.initControls();
            }
        }

        /// <summary>
        /// Thread-safe entry point. It re-posts itself to the main thread, then reads the flash
        /// state from the device and passes it to the overload below.
        /// </summary>
        void setCameraFlashButtonState()
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(setCameraFlashButtonState);
                return;
            }
            this.setCameraFlashButtonState(this.Device.AirMirror.IsFlashOn);
        }

        /// <summary>
        /// This overload does no thread check, so it must be called on the main thread. When the
        /// flash is on, the hover and normal images are the same selected image, so the button
        /// looks highlighted all the time. The tooltip always offers the opposite action.
        /// </summary>
        void setCameraFlashButtonState(bool state)
        {
            var btn = this.btnCameraFlash as tbSpecialButton;
            if (state)
            {
                btn.MouseHoverImage = NSImage_Extension.LocalImage("camera_flash_open_sel.png");
                btn.MouseExitImage = NSImage_Extension.LocalImage("camera_flash_open_sel.png");
                btn.DisabledImage = NSImage_Extension.LocalImage("camera_flash_open_dis.png");
                btn.ToolTip = "AirMirror_View_CloseFlash_Tip".LocalString();
            }
            else
            {
                btn.MouseHoverImage = NSImage_Extension.LocalImage("camera_flash_sel.png");
                btn.MouseExitImage = NSImage_Extension.LocalImage("camera_flash_nor.png");
                btn.DisabledImage = NSImage_Extension.LocalImage("camera_flash_dis.png");
                btn.ToolTip = "AirMirror_View_OpenFlash_Tip".LocalString();
            }
            btn.NeedsDisplay = true;
        }

        /// <summary>
        /// Refreshes back, refresh, pause and IME state, then picks which quality button to update
        /// and with what value. Stream mode uses `btnQuality` with `DefaultImageQuality`. Camera
        /// mode uses the device's `CurrentQuality`. Other modes use the event's quality. In both
        /// non-stream cases, devices passing `IsGreaterGarroVik419` use `btnQuality`, and others
        /// use `btnResolution`.
        /// </summary>
        private void setToolsButtonState(AirMirrorScreenshotArgs e)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    setToolsButtonState(e);
                });
                return;
            }

            this.setbtnBack();
            this.setbtnRefresh();
            this.setbtnPause();
            // 这个事件传递过来的值有误
            this.changeImeState((this._iemState.HasValue && this._iemState.Value == true) ? true : false);
            if (this.Device.AirMirror.UseStream)
            {
                this.setbtnQualityStyle(this.btnQuality, this.Device.AirMirror.DefaultImageQuality);
            }
            else
            {
                if (this.isCameraMode)
                {
                    if (this.Device.IsGreaterGarroVik419())
                    {
                        this.setbtnQualityStyle(this.btnQuality, this.Device.AirMirror.CurrentQuality);
                    }
                    else
                    {
                        this.setbtnQualityStyle(this.btnResolution, this.Device.AirMirror.CurrentQuality);
                    }
                }
                else
                {
                    if (this.Device.IsGreaterGarroVik419())
                    {
                        this.setbtnQualityStyle(this.btnQuality, e.Quality);
                    }
                    else
                    {
                        // Older devices show only two levels here: LD maps to SD, and every other
                        // value maps to HD. For example, an incoming SD is shown as HD on
                        // `btnResolution`.
                        this.setbtnQualityStyle(this.btnResolution, e.Quality == AirMirrorQualityEnum.LD ? AirMirrorQualityEnum.SD : AirMirrorQualityEnum.HD);
                    }
                }
            }
        }
        /// <summary>
        /// Like the other `setbtn*` helpers below, this turns off the button's own background
        /// painting and assigns its hover, normal and disabled images. It assumes the outlet is a
        /// `tbSpecialButton`, because the `as` cast gives null otherwise.
        /// </summary>
        private void setbtnHome()
        {
            var btn = this.btnHome as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("vnc_ic_home_sel.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("vnc_ic_home_nor.png");
            btn.DisabledImage = ResourcesHelper.GetImage("vnc_ic_home_gray.png");
            btn.NeedsDisplay = true;
        }

        private void setbtnSwitch()
        {
            var btn = this.btnSwitch as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("vnc_ic_task_sel.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("vnc_ic_task_nor.png");
            btn.DisabledImage = ResourcesHelper.GetImage("vnc_ic_task_gray.png");
            btn.NeedsDisplay = true;
        }

        private void setbtnSwitchCamera()
        {
            var btn = this.btnSwitchCamera as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = NSImage_Extension.LocalImage("camera_switch_sel.png");
            btn.MouseExitImage = NSImage_Extension.LocalImage("camera_switch_nor.png");
            btn.DisabledImage = NSImage_Extension.LocalImage("camera_switch_dis.png");
            btn.ToolTip = "AirMirror_View_Switch_Camera_Tip".LocalString();
            btn.NeedsDisplay = true;
        }

        /// <summary>
        /// In VDS or camera mode, refresh is enabled only while mirroring is paused. In other modes
        /// `Enabled` is left as it is.
        /// </summary>
        private void setbtnRefresh()
        {
            var btn = this.btnRefresh as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("camera_refresh_sel.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("camera_refresh_nor.png");
            btn.DisabledImage = NSImage_Extension.LocalImage("camera_refresh_dis.png");
            btn.NeedsDisplay = true;
            if (isVdsMode || isCameraMode)
            {
                btn.Enabled = this.Device.AirMirror.IsPause;
            }
        }

        /// <summary>
        /// In real VDS mode both normal and hover images are the grey one, so the button looks
        /// inactive. In camera mode the images of `btnBack` itself are left unchanged and the flash
        /// button is refreshed instead, possibly asynchronously. Only the disabled image switches
        /// to the flash artwork.
        /// </summary>
        private void setbtnBack()
        {
            var btn = this.btnBack as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            if (isRealVdsMode)
            {
                btn.MouseHoverImage = ResourcesHelper.GetImage("vnc_ic_back_gray.png");
                btn.MouseExitImage = ResourcesHelper.GetImage("vnc_ic_back_gray.png");
            }
            else if (isCameraMode)
            {
                this.setCameraFlashButtonState();
            }
            else
            {
                btn.MouseHoverImage = ResourcesHelper.GetImage("vnc_ic_back_sel.png");
                btn.MouseExitImage = ResourcesHelper.GetImage("vnc_ic_back_nor.png");
            }
            if (!isCameraMode)
            {
                btn.DisabledImage = ResourcesHelper.GetImage("vnc_ic_back_gray.png");
            }
            else
            {
                btn.DisabledImage = ResourcesHelper.GetImage("camera_flash_dis.png");
            }
            btn.NeedsDisplay = true;
        }

        /// <summary>
        /// Ignored entirely while `_doResizeWindowFrame` is set; that return happens before the
        /// counter is raised. A screenshot view is re-laid out from the last display rectangle, and
        /// any other view goes through `resizeAllViews`.
        /// </summary>
        private void view_Resize(object sender, bool isResizeWithOldSuperviewSize)
        {
            if (_doResizeWindowFrame)
            {
                return;
            }
            try
            {
                // The counter marks a layout in progress and is always dropped in finally, even
                // when the layout throws or the resize is ignored below.
                isProgressing++;
                // Only two cases go on to relayout: the old-superview-size flag with inline mode,
                // or no flag with windowed mode. Any other combination returns, and the `finally`
                // block still lowers the counter.
                if (isResizeWithOldSuperviewSize && !IsInline)
                {
                    return;
                }
                else if (!isResizeWithOldSuperviewSize && IsInline)
                {
                    return;
                }
                _guidTip?.Resize();
                if (IsScreenshotView)
                {
                    // When `_rtDisplay` is empty, the device's reported display resolution is used
                    // as the layout rectangle.
                    showviewScreenshot(_rtDisplay.IsEmpty ? Device.AirMirror.DisplayResolution : _rtDisplay, nameof(view_Resize), true);
                }
                else
                {
                    resizeAllViews();
                }
            }
            catch (Exception e)
            {
                Log.Warning(e.ToString(), nameof(AirMirrorViewController) + ".Resize");
            }
            finally
            {
                isProgressing--;
            }
        }

        /// <summary>
        /// One-time styling and wiring of the controls. It runs after `initControlsImage` in
        /// `AwakeFromNib`, and the display type starts as `Suitable`.
        /// </summary>
        private void initControls()
        {
            this._displayImageType = AirMirrorDisplayImageTypeEnum.Suitable;

            this.lblOperateTip.TextColor = ThemeColor.White;

            // 设置颜色
            var viewColor = this.viewColor.ToObject<BackgroundView>();
            viewColor.xRadius = 2.0f;
            viewColor.yRadius = 2.0f;
            viewColor.BackgroundColor = ThemeColor.White;

            this.inittxtContent();

            this.initButtons();

            // 鉴权proxy模式授权窗口背景颜色
            this.viewAuthPS.ToObject<WhiteView>().BackgroundColor = ThemeColor.LightGoldenrodYellow;
            // 标题背景颜色
            this.viewTitle.ToObject<tbLoginView>().BackgroundColor = ThemeColor.WhiteSmoke;
            // 操作栏背景颜色
            this.viewTools.ToObject<WhiteView>().BackgroundColor = this._backgroundColor;

            this.viewExitFullScreenTip.ToObject<WhiteView>().BackgroundColor = ThemeColor.Black;
            // "连接到远程设备，通过电脑操作设备"背景图
            this.viewOperateTip.ToObject<WhiteView>().MLayerBackgroundImage = NSImage_Extension.LocalImage("black_groundback");
            #region 退出全屏提示气泡 alphaValue会控制子视图的alphaValue
            this.viewExitFullScreenTip.WantsLayer = true;
            this.viewExitFullScreenTip.Layer.CornerRadius = 4;
            this.viewExitFullScreenTip.Layer.Opacity = 0.7f;
            #endregion
            // 粘贴内容输入框不可见
            this.txtContent.AlphaValue = 0;
            this.txtKeyboard.AlphaValue = 0;
            this.scrvContent.AlphaValue = 0;
            // 切换IME或粘贴内容按钮
            this.changeShiftInLocation();
            var imageView = this.displayImageView;
            // Handlers are added with `+=`, so calling `initControls` a second time would attach
            // each one twice.
            imageView.MouseEvent += imgScreenShot_MouseEvent;
            imageView.SelectionChanged += imgScreenShot_SelectionChanged;
            imageView.MousePressEvent += imgScreenshot_MousePressEvent;
            lblLineTip.TextColor = ThemeColor.TabItemTextColor;
            this.btnTextFontSize.SetTextColor(ThemeColor.BlackTextColor);

            // Title bar setup. The window buttons sit in a 12×12 rect at (8, 10), and only the top
            // corners are drawn with an 8-point radius.
            tbLoginView loginView = (this.viewTitle as tbLoginView);
            loginView.ButtonRect = new CGRect(8, 10, 12, 12);
            // `_titleHeight` is truncated to int and read only here. Later changes made through
            // `IsInline` do not reach `loginView`'s `TitleHeight`.
            loginView.TitleHeight = (int)_titleHeight;
            loginView.StandWindowButtons = StandWindowButtonEnum.Close | StandWindowButtonEnum.Zoom | StandWindowButtonEnum.Mini;
            loginView.CornerRadius = 8.0f;
            loginView.DrawCorner = DrawLineBorder_Enum.Top;
            // This assignment comes after the `WhiteSmoke` one made above, so
            // `TitleBackgroundColor` is the colour that remains.
            loginView.BackgroundColor = ThemeColor.TitleBackgroundColor;

            this.lblTitle.TextColor = ThemeColor.BlackTextColor;
        }

        private void setbtnMenu()
        {
            var btn = this.btnMenu as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("btn_airmirror_menu_hover.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("btn_airmirror_menu_nor.png");
            btn.DisabledImage = NSImage_Extension.LocalImage("btn_airmirror_menu_dis.png");
            btn.ToolTip = "AirMirror_Menu_Button_Tip".LocalString();
        }

        private void setbtnCameraFlash()
        {
            var btn = this.btnCameraFlash as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            this.setCameraFlashButtonState(this.Device.AirMirror.IsFlashOn);
        }

        private void setbtnTurnLeft()
        {
            var btn = this.btnTurnLeft as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("vnc_ic_turnleft_sel.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("vnc_ic_turnleft_nor.png");
            btn.DisabledImage = NSImage_Extension.LocalImage("vnc_ic_turnleft_gray.png");
        }

        private void setbtnFullScreen()
        {
            var btn = this.btnFullScreen as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("vnc_ic_fullscreen_sel.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("vnc_ic_fullscreen.png");
        }

        /// <summary>
        /// Starts showing SD. `setToolsButtonState` later replaces it with the session's real
        /// quality.
        /// </summary>
        private void setbtnQuality()
        {
            var btn = this.btnQuality as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.ToolTip = "AirMirror_ChangeQuality_Title".LocalString();
            this.setbtnQualityStyle(this.btnQuality, AirMirrorQualityEnum.SD);
        }

        /// <summary>
        /// Same SD starting state as `btnQuality`. The actual level is set later by
        /// `setToolsButtonState` on devices that use this button.
        /// </summary>
        private void setbtnResolution()
        {
            var btn = this.btnResolution as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.ToolTip = "AirMirror_ChangeQuality_Title".LocalString();
            this.setbtnQualityStyle(this.btnResolution, AirMirrorQualityEnum.SD);
        }

        private void setbtnFitScreen()
        {
            var btn = this.btnFitScreen as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("btn_fit_screen_hover.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("btn_fit_screen_nor.png");
            btn.DisabledImage = NSImage_Extension.LocalImage("btn_fit_screen_disabled.png");
            btn.ToolTip = "SOS_Window_FitScreenButton_Tip".LocalString();
        }

        private void setbtnZoomOut()
        {
            var btn = this.btnZoomOut as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("vnc_narrow_sel.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("vnc_narrow_nor.png");
            btn.DisabledImage = NSImage_Extension.LocalImage("vnc_narrow_nor.png");
        }

        private void setbtnZoomIn()
        {
            var btn = this.btnZoomIn as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("vnc_enlarge_sel.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("vnc_enlarge_nor.png");
            btn.DisabledImage = NSImage_Extension.LocalImage("vnc_enlarge_dis.png");
        }

        private void setbtnExitFull()
        {
            var btn = this.btnExitFull as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("vnc_exit_sel.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("vnc_exit_nor.png");
            btn.DisabledImage = NSImage_Extension.LocalImage("vnc_exit_nor.png");
        }

        private void setbtnScrollScreenDown()
        {
            var btn = this.btnScrollScreenDown as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("airmirror_screen_down_sel.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("airmirror_screen_down_nor.png");
            btn.DisabledImage = NSImage_Extension.LocalImage("airmirror_screen_down_dis.png");
            btn.ToolTip = "AirMirror_ScrollScreen_Down_Tip".LocalString();
        }

        private void setbtnScrollScreenUp()
        {
            var btn = this.btnScrollScreenUp as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("airmirror_screen_up_sel.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("airmirror_screen_up_nor.png");
            btn.DisabledImage = NSImage_Extension.LocalImage("airmirror_screen_up_dis.png");
            btn.ToolTip = "AirMirror_ScrollScreen_Up_Tip".LocalString();
        }

        private void setbtnLockScreen()
        {
            var btn = this.btnLockScreen as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("airmirror_rock_sel.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("airmirror_rock_nor.png");
            btn.DisabledImage = NSImage_Extension.LocalImage("airmirror_rock_dis.png");
            btn.ToolTip = "AirMirror_LockScreen_Tip".LocalString();
        }

        private void setbtnVolumn()
        {
            var btn = this.btnVolumn as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("airmirror_sound_sel.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("airmirror_sound_nor.png");
            btn.DisabledImage = NSImage_Extension.LocalImage("airmirror_sound_dis.png");
            btn.ToolTip = "AirMirror_Volumn_Tip".LocalString();
        }

        /// <summary>
        /// Safe to call from any thread; it re-posts to the main thread. The open and closed states
        /// each get their own hover, normal and disabled images.
        /// </summary>
        private void setbtnOpenAudioState(bool state)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    setbtnOpenAudioState(state);
                });
                return;
            }
            var btn = this.btnOpenAudio as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            if (state)
            {
                btn.MouseHoverImage = ResourcesHelper.GetImage("ic_garrovik_sound_open_hover.png");
                btn.MouseExitImage = ResourcesHelper.GetImage("ic_garrovik_sound_open.png");
                btn.DisabledImage = NSImage_Extension.LocalImage("ic_garrovik_sound_open_dis.png");
            }
            else
            {
                btn.MouseHoverImage = ResourcesHelper.GetImage("ic_garrovik_sound_close_hover.png");
                btn.MouseExitImage = ResourcesHelper.GetImage("ic_garrovik_sound_close_nor.png");
                btn.DisabledImage = NSImage_Extension.LocalImage("ic_garrovik_sound_close_dis.png");
            }
            btn.NeedsDisplay = true;
        }

        /// <summary>
        /// Each `D_` value shares images with its plain counterpart, so `D_HD` looks the same as
        /// `HD`. Any other enum value leaves all four images null, which clears the button's
        /// images. The call is re-posted when made off the main thread.
        /// </summary>
        private void setbtnQualityStyle(NSButton button, AirMirrorQualityEnum quality)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    setbtnQualityStyle(button, quality);
                });
                return;
            }
            var btn = button as tbSpecialButton;
            NSImage disabledImage = null;
            NSImage hovedImage = null;
            NSImage normalImage = null;
            NSImage pressedImage = null;
            switch (quality)
            {
                case AirMirrorQualityEnum.D_LD:
                case AirMirrorQualityEnum.LD:
                    hovedImage = NSImage_Extension.LocalImage("airmirror_ld_sel.png");
                    disabledImage = NSImage_Extension.LocalImage("airmirror_ld_dis.png");
                    normalImage = NSImage_Extension.LocalImage("airmirror_ld_nor.png");
                    pressedImage = NSImage_Extension.LocalImage("airmirror_ld_press.png");
                    break;
                case AirMirrorQualityEnum.D_HD:
                case AirMirrorQualityEnum.HD:
                    hovedImage = NSImage_Extension.LocalImage("airmirror_hd_sel.png");
                    disabledImage = NSImage_Extension.LocalImage("airmirror_hd_dis.png");
                    normalImage = NSImage_Extension.LocalImage("airmirror_hd_nor.png");
                    pressedImage = NSImage_Extension.LocalImage("airmirror_hd_press.png");
                    break;
                case AirMirrorQualityEnum.D_SD:
                case AirMirrorQualityEnum.SD:
                    hovedImage = NSImage_Extension.LocalImage("airmirror_sd_sel.png");
                    disabledImage = NSImage_Extension.LocalImage("airmirror_sd_dis.png");
                    normalImage = NSImage_Extension.LocalImage("airmirror_sd_nor.png");
                    pressedImage = NSImage_Extension.LocalImage("airmirror_sd_press.png");
                    break;
            }
            btn.MouseHoverImage = hovedImage;
            btn.MouseExitImage = normalImage;
            btn.DisabledImage = disabledImage;
            btn.MouseDownImage = pressedImage;
            btn.NeedsDisplay = true;
        }
        private void initControlsImage()
        {
            // The animation frames run 1, 2, 3, 4, 3, 2, so a looping animation plays forward and
            // then back without jumping from frame 4 to frame 1.
            tbAnimatedButton btn = this.btnMore.ToObject<tbAnimatedButton>();
            btn.ImageSources =
                    new NSImage[]
                    {
                        NSImage_Extension.LocalImage("vnc_ic_more_01.png"),
                        NSImage_Extension.LocalImage("vnc_ic_more_02.png"),
                        NSImage_Extension.LocalImage("vnc_ic_more_03.png"),
                        NSImage_Extension.LocalImage("vnc_ic_more_04.png"),
                        NSImage_Extension.LocalImage("vnc_ic_more_03.png"),
                        NSImage_Extension.LocalImage("vnc_ic_more_02.png")
                    };
            btn.SetImageWithFile(ResourcesHelper.GetImageFile("vnc_ic_more_nor.tiff"), false, 0.1);

            this.imgConnect.Animates = true;
            this.imgConnect.Image = ResourcesHelper.GetResourceGifImage("ime_loading");
            btnScreenshotMore.Image = ResourcesHelper.GetImage("arrow-d.png");
            imgAddon.Image = ResourcesHelper.GetImage("vnc_engine.png");
            imgScreenshotAuth.Image = NSImage_Extension.LocalImage("AirMirror_Screenshot_Auth.png");
            imgAuth.Image = NSImage_Extension.LocalImage("vnc_auth.png");
            imgColorTitle.Image = NSImage_Extension.LocalImage("pen_bg_move.png");
            #region 颜色按钮状态
            this.btnSOSRed.Image = NSImage_Extension.LocalImage("ic_sos_red_nor.png");
            this.btnSOSRed.AlternateImage = NSImage_Extension.LocalImage("ic_sos_red_sel.png");

            this.btnSOSBlue.Image = NSImage_Extension.LocalImage("ic_sos_blue_nor.png");
            this.btnSOSBlue.AlternateImage = NSImage_Extension.LocalImage("ic_sos_blue_sel.png");

            this.btnSOSGray.Image = NSImage_Extension.LocalImage("ic_sos_gray_unchecked.png");
            this.btnSOSGray.AlternateImage = NSImage_Extension.LocalImage("ic_sos_gray_checked.png");

            this.btnSOSBlack.Image = NSImage_Extension.LocalImage("ic_sos_black_nor.png");
            this.btnSOSBlack.AlternateImage = NSImage_Extension.LocalImage("ic_sos_black_sel.png");

            this.btnSOSYellow.Image = NSImage_Extension.LocalImage("ic_sos_yellow_nor.png");
            this.btnSOSYellow.AlternateImage = NSImage_Extension.LocalImage("ic_sos_yellow_sel.png");

            this.btnSOSColorPanel.Image = NSImage_Extension.LocalImage("ic_sos_custom_unchecked.png");
            this.btnSOSColorPanel.AlternateImage = NSImage_Extension.LocalImage("ic_sos_custom_checked.png");

            this.btnPen4.Image = NSImage_Extension.LocalImage("btn_pen_4_nor.png");
            this.btnPen4.AlternateImage = NSImage_Extension.LocalImage("btn_pen_4_hover.png");

            this.btnPen6.Image = NSImage_Extension.LocalImage("btn_pen_6_nor.png");
            this.btnPen6.AlternateImage = NSImage_Extension.LocalImage("btn_pen_6_hover.png");

            this.btnPen10.Image = NSImage_Extension.LocalImage("btn_pen_10_nor.png");
            this.btnPen10.AlternateImage = NSImage_Extension.LocalImage("btn_pen_10_hover");

            // `btnPen4` is selected as the default width, matching the `Mini` width that
            // `isSOSEdit` applies.
            this.setPenButtonState(this.btnPen4);

            #endregion
        }
    }
}
