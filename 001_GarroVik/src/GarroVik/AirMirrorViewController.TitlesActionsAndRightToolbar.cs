/*
 * Sets the localized titles and tooltips of the mirror screen, attaches every control handler, and
 * runs the right-hand toolbar: the more popover, record menu, zoom, rotation, full screen, volume
 * and scroll gestures. Methods that touch AppKit controls from callbacks first check
 * NSThread.IsMain and re-post themselves with BeginInvokeOnMainThread. Zoom and rotation change
 * shared fields (_screenZoomScale, _displayImageType, manualRotation) and then call
 * showviewScreenshot or RefreshScreenshot to redraw. The popover and record menu are built lazily
 * on first use and then reused. initControlsActions subscribes with +=, so it must run only once
 * per controller.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
using Serilog;

namespace GarroVik
{
    public partial class AirMirrorViewController : NSViewController
    {
        #region 初始化语言

        /// <summary>
        /// Initials the controls titles.
        /// </summary>
        void initControlsTitles(bool isInitial)
        {
            // Off the main thread the call re-queues itself with the same flag and returns, so
            // every control below is only ever touched on the main thread.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    this.initControlsTitles(isInitial);
                });
                return;
            }
            btnOpenAudio.ToolTip = "Common_ad_permission_voice_title".LocalString();
            btnExitFullScreen.Title = ResourcesHelper.GetString("AirMirror_FullScreen_Exit");
            lblAuthPS.StringValue = ResourcesHelper.GetString("AirMirror_Auth_Title");
            lblAuthTip.StringValue = ResourcesHelper.GetString("AirMirror_Auth_Text");
            lblAddonTip.StringValue = ResourcesHelper.GetString("AirMirror_Check");
            lblLineTip.StringValue = ResourcesHelper.GetString("AirMirror_Connecting");
            // The screenshot-permission text view is styled only when isInitial is true; calls
            // with false refresh the strings below but leave this view as it was.
            if (isInitial)
            {
                var txtView = txtScreenshotAuthPromp.ToObject<tbTextView>();
                txtView.OriginalValue = "AirMirror_VDS_Author_Prompt".LocalString();
                // OriginalValue holds the localized text and Value is filled from it, so both
                // start with the same text.
                txtView.Value = txtView.OriginalValue;
                txtView.Alignment = NSTextAlignment.Center;
                txtView.Font = ThemeFont.SystemFontRegular;
                txtView.BackgroundColor = ThemeColor.BackgroundColor;
                txtView.TextColor = ThemeColor.TabItemTextColor;
                // FitHeight runs after the text, font and alignment are set, so the height it
                // computes matches the final content.
                txtView.FitHeight();
                txtView.DrawsBackground = true;
                txtView.AllowsDrawInsertionPoint = false;
            }
            // Camera mode is tested before VDS mode and wins if both are set. In both of these
            // modes btnHome gets the pause tooltip instead of the home one, and camera mode leaves
            // the btnSwitch, btnIme and btnBack tooltips unset.
            if (isCameraMode)
            {
                btnHome.ToolTip = "File_TransItem_Pause_Tip".LocalString();
                btnCameraFlash.ToolTip = "AirMirror_View_OpenFlash_Tip".LocalString();
                btnSwitchCamera.ToolTip = "AirMirror_View_Switch_Camera_Tip".LocalString();
            }
            else if (isVdsMode)
            {
                btnHome.ToolTip = "File_TransItem_Pause_Tip".LocalString();
                btnSwitch.ToolTip = "Common_AirMirror_ChangeTask_Tip".LocalString();
                btnIme.ToolTip = "Common_AirMirror_ChangeKeyboard_Tip".LocalString();
                btnBack.ToolTip = "Common_AirMirror_Backup_Tip".LocalString();
            }
            else
            {
                btnHome.ToolTip = "Common_AirMirror_Home".LocalString();
                btnSwitch.ToolTip = "Common_AirMirror_ChangeTask_Tip".LocalString();
                btnIme.ToolTip = "Common_AirMirror_ChangeKeyboard_Tip".LocalString();
                btnBack.ToolTip = "Common_AirMirror_Backup_Tip".LocalString();
            }
            btnMore.ToolTip = "Common_AirMirror_More_Tip".LocalString();
            btnScreenshot.ToolTip = "Common_AirMirror_ScreenShot_Tip".LocalString();
            btnFullScreen.ToolTip = "Common_AirMirror_FullScreen_Tip".LocalString();
            btnRefresh.ToolTip = "Main_Refresh_Button".LocalString();
            btnTurnLeft.ToolTip = "Common_AirMirror_Rotating_Tip".LocalString();
            lblScreenshotAuthTitle.StringValue = "AirMirror_Screenshot_Guid_Title".LocalString();
            lblScreenshotAuthTitle.TextColor = ThemeColor.TabItemTextColor;
            btnExitFull.ToolTip = "Common_Close".LocalString();
            
            btnZoomIn.ToolTip = "File_PhotoView_Zoomin_Tip".LocalString();
            btnZoomOut.ToolTip = "File_PhotoView_Zoomout_Tip".LocalString();

            // SizeToFit runs after the localized title is assigned, so the width reflects the
            // text. The button is then centered horizontally in viewExitFullScreenTip and keeps
            // its Y. For example, a 300-wide container and a 120-wide button give x = 90.
            btnExitFullScreen.SizeToFit();
            btnExitFullScreen.SetFrameOrigin((new CGPoint((viewExitFullScreenTip.Frame.Width - btnExitFullScreen.Frame.Width) / 2, btnExitFullScreen.Frame.Y)).ToInt());
        }

        /// <summary>
        /// Builds the button's round background image. A width of 0 means the button's current
        /// frame width. A non-empty title replaces any given width with the title width plus 60,
        /// capped at the frame width: a title 100 wide in a 140-wide button gives 160, which is
        /// capped to 140. grayImage picks the grey images and TabItemTextColor instead of the blue
        /// ones and LightBlueColor.
        /// </summary>
        void setButtonStyle(NSButton button, nfloat width, string title = "", bool grayImage = false)
        {
            nfloat imgWidth = width == 0 ? button.Frame.Width : width;
            NSImage imgNormal = ResourcesHelper.GetImage(grayImage ? "Button_Round_Normal_Grey.png" : "Button_Round_Normal.png");
            NSImage imgAlt = ResourcesHelper.GetImage(grayImage ? "Button_Round_Alternate_Grey.png" : "Button_Round_Alternate.png");
            var color = grayImage ?  ThemeColor.TabItemTextColor : ThemeColor.LightBlueColor;
            if(title.IsNotEmpty())
            {
                button.Title = title;
                imgWidth = button.AttributedTitle.Size.Width + 60;
                if (imgWidth > button.Frame.Width)
                {
                    imgWidth = button.Frame.Width;
                }
            }
            // Normal and alternate images are both stretched to the same width with 18-point caps,
            // so the pressed state does not change size.
            button.Image = imgNormal.GetThreePartImage(imgWidth, 18, 18);
            button.AlternateImage = imgAlt.GetThreePartImage(imgWidth, 18, 18);
            button.SetTextColor(color);
        }
        #endregion

        #region 绑定事件

        void initControlsActions()
        {
            // Arrow-key commands typed into the hidden keyboard field are forwarded to the device
            // as VNC function keys, but only while AirMirror is running. Every path returns false,
            // which tells AppKit the command was not handled, so the text field's default handling
            // still runs.
            txtKeyboard.DoCommandBySelector = (control, textView, commandSelector) =>
            {
                try
                {
                    if (Device.AirMirror.IsRunning)
                    {
                        switch (commandSelector.Name)
                        {
                            case "moveUp:":
                                Device.AirMirror.SendVncFunctionKeys(MouseFunctionKey.Up);
                                break;
                            case "moveLeft:":
                                Device.AirMirror.SendVncFunctionKeys(MouseFunctionKey.Left);
                                break;
                            case "moveDown:":
                                Device.AirMirror.SendVncFunctionKeys(MouseFunctionKey.Down);
                                break;
                            case "moveRight:":
                                Device.AirMirror.SendVncFunctionKeys(MouseFunctionKey.Right);
                                break;
                            default:
                                return false;

                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception while sending is only logged. The handler still returns false
                    // and the key press is not retried.
                    Log.Warning(ex, "FileTransController.collection_Activated.DoCommandBySelector");
                }
                return false;
            };
            // Each handler is added with +=, so calling this method a second time would make every
            // button fire its handler twice.
            btnOpenAudio.Activated += btnOpenAudio_Activated;
            btnBack.Activated += btnBack_Activated;
            btnCameraFlash.Activated += btnCameraFlash_Activated;
            btnHome.Activated += btnHome_Activated;
            btnPause.Activated += btnPause_Activated;
            btnRefresh.Activated += btnRefresh_Activated;
            btnSwitch.Activated += btnSwitch_Activated;
            btnSwitchCamera.Activated += btnSwitchCamera_Activated;
            btnScreenshotMore.Activated += btnScreenshotMore_Activated;
            btnRecordMore.Activated += btnRecordMore_Activated;
            viewOperateTip.ToObject<WhiteView>().Activated += btnView_Activated;
            btnIme.Activated += btnIme_Activated;
            btnExitFullScreen.Activated += btnExitFullScreen_Activated;
            btnExitFull.Activated += btnExit_Activated;
            btnMenu.Activated += btnMenu_Activated;
            // btnFirst and btnSecond share one handler.
            btnFirst.Activated += btnFailure_Activated;
            btnSecond.Activated += btnFailure_Activated;
            btnNotRootGuid.Activated += btnNotRootGuid_Activated;
            btnFullScreen.Activated += btnFullScreen_Activated;
            btnShiftIn.Activated += btnShiftIn_Activated;
            btnMore.Activated += btnMore_Activated;
            btnScreenshot.Activated += btnScreenshot_Activated;
            btnRecord.Activated += btnRecord_Activated;
            btnResolution.Activated += btnResolution_Activated;
            btnTurnLeft.Activated += btnTurnLeft_Activated;
            btnZoomIn.Activated += btnZoomIn_Activated;
            btnZoomOut.Activated += btnZoomOut_Activated;
            btnQuality.Activated += btnQuality_Activated;
            btnVolumn.Activated += btnVolumn_Activated;
            btnLockScreen.Activated += btnLockScreen_Activated;
            btnScrollScreenUp.Activated += btnScrollScreenUp_Activated;
            btnScrollScreenDown.Activated += btnScrollScreenDown_Activated;
            // The View null check guards only the resize subscription; the button subscriptions
            // before and after it run either way.
            if (View != null)
            {
                View.Resize += view_Resize;
            }
            btnFitScreen.Activated += btnFitScreen_Activated;
            btnScale.Activated += btnScale_Activated;
            btnSOSEdit.Activated += btnSOSEdit_Activated;
            btnSOSHand.Activated += btnSOSHand_Activated;
            btnSOSRed.Activated += btnSOSRed_Activated;
            btnSOSBlue.Activated += btnSOSBlue_Activated;
            btnSOSBlack.Activated += btnSOSBlack_Activated;
            btnSOSYellow.Activated += btnSOSYellow_Activated;
            btnSOSGray.Activated += btnSOSGray_Activated;
            btnSOSColorPanel.Activated += btnSOSColorPanel_Activated;
            btnSOSCancel.Activated += btnSOSCancel_Activated;
            btnSOSOk.Activated += btnSOSOk_Activated;
            btnSOSSquare.Activated += btnSOSSquare_Activated;
            btnSOSCircular.Activated += btnSOSCircular_Activated;
            btnSOSArrow.Activated += btnSOSArrow_Activated;
            btnSOSPen.Activated += btnSOSPen_Activated;
            btnSOSText.Activated += btnSOSText_Activated;
            btnSOSRedo.Activated += btnSOSRedo_Activated;
            // All three pen-width buttons share btnPen_Activated, so that handler has to tell them
            // apart by sender.
            btnPen4.Activated += btnPen_Activated;
            btnPen6.Activated += btnPen_Activated;
            btnPen10.Activated += btnPen_Activated;
        }

        /// <summary>
        /// Device status callbacks can arrive on any thread, so the method re-posts itself onto the
        /// main thread before it reads CurrentView.
        /// </summary>
        void deviceStatusChangesCallBack(AirDevice e)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    this.deviceStatusChangesCallBack(e);
                });
                return;
            }
            // Acts only when the event is for this controller's own device, that device has gone
            // offline, and the screenshot view is showing. A null argument or another device's
            // event is ignored. The pipe socket is closed before setViewFail marks the view with
            // RecvImageBreak.
            if (e != null && e.Equals(Device) && e.Status == AirDeviceStatus.OffLine && CurrentView == viewScreenshot)
            {
                this.Device.PipeWebSocket.Close("device_DeviceStatusChangesCallBack");
                this.setViewFail(AirMirrorError.RecvImageBreak, "DeviceStatusChangesCallBack", "", true);
            }
        }

        #endregion

        #region 右侧工具栏

        /// <summary>
        /// Does nothing until imgScreenshotObject exists. The menu is created on the first click
        /// and reused later, and its single item opens the screenshot folder through
        /// btnScreenshotMore_menuItem_Click.
        /// </summary>
        void btnRecordMore_Activated(object sender, EventArgs e)
        {
            if (imgScreenshotObject != null)
            {
                var btn = sender as NSButton;
                if (_menuRecord == null)
                {
                    _menuRecord = new NSMenu("btnRecordMore");
                    _menuRecord.AddItem(new NSMenuItem(ResourcesHelper.GetString("AirMirror_Menu_Open_Screenshot_Folder"), "open", btnScreenshotMore_menuItem_Click));
                }
                // A synthetic ApplicationDefined event carries the position 8 points below the
                // button's origin, converted to window coordinates (a null target view).
                // PopUpContextMenu opens the menu at that point. The sender must be an NSButton
                // inside a window.
                var evt = NSEvent.OtherEvent(NSEventType.ApplicationDefined, btn.Superview.ConvertPointToView(new CGPoint(btn.Frame.X, btn.Frame.Y - 8), null), 0, 0d, btn.Window.WindowNumber, btn.Window.GraphicsContext, 15, 0, 0);
                NSMenu.PopUpContextMenu(_menuRecord, evt, btn);
            }
        }

        /// <summary>
        /// Handles the Activated event of the btnMore control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        void btnMore_Activated(object sender, EventArgs e)
        {
            // The key passed to Collect depends on the mode, checked in this order: real VDS mode,
            // then camera mode, then plain mirroring.
            if (isRealVdsMode)
            {
                TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.ScreenShotMore);
            }
            else if (isCameraMode)
            {
                TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.CameraClickMore);
            }
            else
            {
                TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorMore);
            }
            // Every tbSpecialButton in both toolbars is reset before the popover opens, so none
            // keeps a pressed or hover look.
            foreach (var subView in viewTools.Subviews)
            {
                if (subView.IsEqualOrSubclassOf<tbSpecialButton>())
                {
                    (subView as tbSpecialButton).Reset();
                }
            }
            foreach (var subView in viewToolsMore.Subviews)
            {
                if (subView.IsEqualOrSubclassOf<tbSpecialButton>())
                {
                    (subView as tbSpecialButton).Reset();
                }
            }
            // Built only once. viewToolsMore is moved into a tbPopoverView of its own frame size
            // with the shared background color. Transient behavior closes the popover when the
            // user clicks outside it.
            if (_popoverMore == null)
            {
                _popoverMore = new tbNSPopover();
                var pvc = new NSViewController();
                viewToolsMore.ToObject<WhiteView>().BackgroundColor = _backgroundColor;
                pvc.View = new tbPopoverView(viewToolsMore.Frame, _backgroundColor);
                pvc.View.AddSubview(viewToolsMore);
                _popoverMore.ContentViewController = pvc;
                _popoverMore.Behavior = NSPopoverBehavior.Transient;
                _popoverMore.Animates = true;
            }
            // Anchored to btnMore's bounds and opened on its MinY edge.
            _popoverMore.Show(btnMore.Bounds, btnMore, NSRectEdge.MinYEdge);
        }

        /// <summary>
        /// In remote support the zoom steps down a fixed ladder, 2 and above to 1.5, then 1, 0.7
        /// and 0.3, with each range handled by one branch; at 0.3 or below the value is left
        /// unchanged. For example, 1.0 becomes 0.7. _displayImageType is set to Customized so the
        /// redraw uses this scale.
        /// </summary>
        void btnZoomOut_Activated(object sender, EventArgs e)
        {
            if (Device.IsRemoteSupport)
            {
                _displayImageType = AirMirrorDisplayImageTypeEnum.Customized;
                if (_screenZoomScale > (float)0.7 && _screenZoomScale <= 1)
                {
                    _screenZoomScale = (float)0.7;
                }
                else if (_screenZoomScale > (float)0.3 && _screenZoomScale <= 0.7)
                {
                    _screenZoomScale = (float)0.3;
                }
                else if (_screenZoomScale > 1 && _screenZoomScale <= 1.5)
                {
                    _screenZoomScale = 1;
                }
                else if (_screenZoomScale > 1.5)
                {
                    _screenZoomScale = (float)1.5;
                }
                // The "###%" format shows the scale as a percentage, for example 0.7 as "70%".
                showGuidTip("btnZoomOut_Activated", viewScreenshot, _screenZoomScale.ToString("###%"), 1);
                showviewScreenshot(_rtDisplay, "", false);
                return;
            }
            // Outside remote support each click subtracts 0.1. Collect is called before the limit
            // check, so it runs even for a rejected click. A step that would go below 0.4 is
            // dropped and the scale stays as it was.
            var scale = _screenZoomScale - (float)0.1;
            TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorZoomoutButton);
            if (scale < 0.4)
                return;
            _screenZoomScale = scale;
            showviewScreenshot(_rtDisplay, "", false);
            showGuidTip("btnZoomOut_Activated", viewScreenshot, _screenZoomScale.ToString("###%"), 1);
        }

        /// <summary>
        /// In remote support the zoom steps up a ladder: 0.3, 0.7, 1, 1.5, 2. For example, 0.7
        /// becomes 1, 1.2 becomes 1.5, anything at or above 1.5 becomes 2, and anything below 0.3
        /// becomes 0.3. Because the 0.7 to 1 branch is tested first, the branch after it only
        /// catches values from 0.3 up to 0.7.
        /// </summary>
        void btnZoomIn_Activated(object sender, EventArgs e)
        {
            if (Device.IsRemoteSupport)
            {
                _displayImageType = AirMirrorDisplayImageTypeEnum.Customized;
                if (_screenZoomScale >= (float)1.5)
                {
                    _screenZoomScale = 2;
                }
                else if (_screenZoomScale >= 1 && _screenZoomScale < (float)1.5)
                {
                    _screenZoomScale = (float)1.5;
                }
                else if (_screenZoomScale >= (float)0.7 && _screenZoomScale < 1)
                {
                    _screenZoomScale = 1;
                }
                else if (_screenZoomScale >= 0.3 && _screenZoomScale < 1)
                {
                    _screenZoomScale = (float)0.7;
                }
                else
                {
                    _screenZoomScale = (float)0.3;
                }

                showGuidTip("btnZoomIn_Activated", viewScreenshot, _screenZoomScale.ToString("###%"), 1);
                showviewScreenshot(_rtDisplay, "", false);
                return;
            }

            // Outside remote support the next scale is checked with checkScreenZoomScale against
            // _rtDisplay. Only if that check passes is 0.1 added and the screen redrawn.
            var scale = _screenZoomScale + (float)0.1;
            TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorZoominButton);
            if (checkScreenZoomScale(_rtDisplay, scale))
            {
                _screenZoomScale += (float)0.1;
                showviewScreenshot(_rtDisplay, "", false);
                showGuidTip("btnZoomOut_Activated", viewScreenshot, _screenZoomScale.ToString("###%"), 1);
            }
        }

        /// <summary>
        /// Works only when imgScreenshotObj exists. The rotation moves one step through the four
        /// positions of ScreenRotationEnum and wraps back to 0 after 3. Remote support skips the
        /// Collect call; both paths reset the button and refresh the screenshot without the first
        /// argument's behavior.
        /// </summary>
        void btnTurnLeft_Activated(object sender, EventArgs e)
        {
            if (imgScreenshotObj != null)
            {
                manualRotation = (ScreenRotationEnum)(((int)_manualRotation + 1) % 4);
                if (Device.IsRemoteSupport)
                {
                    ((tbSpecialButton)btnTurnLeft).Reset();
                    RefreshScreenshot(false, nameof(btnTurnLeft_Activated));
                }
                else
                {
                    if (isRealVdsMode)
                    {
                        TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.ScreenShotRotateScreen);
                    }
                    else if (isCameraMode)
                    {
                        TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.CameraRotateScreen);
                    }
                    else
                    {
                        TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorRotateScreen);
                    }
                    ((tbSpecialButton)btnTurnLeft).Reset();
                    RefreshScreenshot(false, nameof(btnTurnLeft_Activated));
                }
            }
        }

        /// <summary>
        /// Calls Collect with a key chosen the same way as in btnMore_Activated, then raises
        /// OnWillMoveToMainWindow.
        /// </summary>
        void btnShiftIn_Activated(object sender, EventArgs e)
        {
            if (isRealVdsMode)
            {
                TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.ScreenShotMoveToMainWindow);
            }
            else if (isCameraMode)
            {
                TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.CameraMoveToMainWindow);
            }
            else
            {
                TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorMoveToMainWindow);
            }
            OnWillMoveToMainWindow();
        }

        /// <summary>
        /// Resets the button, sets _isClickFullScreenButton when the window is already full screen,
        /// and moves an inline view out to its own window on the current screen before the
        /// full-screen toggle. View.Window is read again after that move, so the toggle applies to
        /// whatever window now holds the view.
        /// </summary>
        void btnFullScreen_Activated(object sender, EventArgs e)
        {
            ((tbSpecialButton)btnFullScreen).Reset();
            if (_isFullScreen)
            {
                _isClickFullScreenButton = true;
            }
            if (IsInline)
            {
                _isFullScreenFromMainWindow = true;
                OnMoveToOuterWindow(View.Window?.Screen);
            }
            if (View.Window != null)
            {
                View.Window.ToggleFullScreen(this);
            }
        }

        /// <summary>
        /// Turns off the mouse-down and hover backgrounds of btnPause and shows the image that
        /// matches the device's current pause state.
        /// </summary>
        void setbtnPause()
        {
            var btn = btnPause as tbSpecialButton;
            btn.CanMouseDownBackground = false;
            btn.CanMouseHoverBackground = false;
            setPasueButtonImage(Device.AirMirror.IsPause);
        }

        /// <summary>
        /// Setbtns the quality state.
        /// </summary>
        /// <param name="state">If set to <c>true</c> state.</param>
        private void setbtnQualityState(bool state)
        {
            // Re-posts itself onto the main thread, then ignores the request once _isWhenClose is
            // set, so the button is not updated while the controller is closing.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    this.setbtnQualityState(state);
                });
                return;
            }
            if (_isWhenClose)
                return;
            btnQuality.Enabled = state;
        }

        /// <summary>
        /// Stops early, with a prompt, when canUseLockScreenAndVolume refuses. The button is
        /// disabled while the handler runs, but when the add-on is on the action runs on a worker
        /// thread, so the button is enabled again before that action finishes.
        /// </summary>
        void btnVolumn_Activated(object sender, EventArgs e)
        {
            if (!canUseLockScreenAndVolume())
            {
                return;
            }
            btnVolumn.Enabled = false;
            TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorVolumnDown);
            // Volume down is sent only while a screenshot object exists and no screenshot
            // operation is in progress.
            if (imgScreenshotObject != null && !isScreenshotOperate)
            {
                if (Device.AirMirror.Addon_StatusIsOn)
                {
                    ThreadManager.Shares.Start("SetPerformAction.Volumn_Down", () =>
                    {
                        var resultValue = Device.AirMirror.SetPerformAction(PerformActionEnum.Volumn_Down);
                        // A result other than 1 is passed to showPerformActionTip.
                        if (resultValue != 1)
                        {
                            showPerformActionTip(resultValue);
                        }
                    });
                }
                else
                {
                    Device.AirMirror.SendVncFunctionKeys(MouseFunctionKey.VoiceVolumn_Down);
                }
            }
            btnVolumn.Enabled = true;
        }

        /// <summary>
        /// Builds one mouse event, with CrossTime 1 for moves and 0 otherwise, and rotates its
        /// point into the device's orientation. For example, with Right rotation and a rect 1080
        /// wide, (100, 200) becomes (200, 980); the Top rotation leaves the point unchanged. The
        /// event is sent as a VNC mouse event when IsLessGarroVik321 or the add-on is supported,
        /// and as a touch event otherwise.
        /// </summary>
        void setScrollScreen(CGPoint location, ScreenRotationEnum screenRotation, CGRect rect, MouseEventTypeEnum mouseType)
        {
            var mouseArgs = new AirMouseEventArgs(location, mouseType) { CrossTime = mouseType == MouseEventTypeEnum.MouseMove ? 1 : 0 };
            var point = mouseArgs.Location;
            switch (screenRotation)
            {
                case ScreenRotationEnum.Right:
                    point = new CGPoint(mouseArgs.Location.Y, rect.Width - mouseArgs.Location.X);
                    break;
                case ScreenRotationEnum.Bottom:
                    point = new CGPoint(rect.Width - mouseArgs.Location.X, rect.Height - mouseArgs.Location.Y);
                    break;
                case ScreenRotationEnum.Left:
                    point = new CGPoint(rect.Height - mouseArgs.Location.Y, mouseArgs.Location.X);
                    break;
            }
            mouseArgs.Location = point;
            if (Device.IsLessGarroVik321() || Device.AirMirror.HasSupportAddon)
            {
                Device.AirMirror.SendVncMouseEvent(mouseArgs);
            }
            else
            {
                Device.AirMirror.SendVncTouchEvent(mouseArgs);
            }
        }

        void showAlertPrompt(string prompt, string notAgain = "", string notAgainKey = "", string itemKey = "")
        {
            // The alert is kept in _alert until its sheet ends. The suppression checkbox is shown
            // only when notAgain text is given.
            _alert = new AirAlert(SeldeVia.Common.App_Name, "Common_OK".LocalString(), prompt);
            _alert.Alert.ShowsSuppressionButton = notAgain.IsNotEmpty();
            if (notAgain.IsNotEmpty())
            {
                _alert.Alert.SuppressionButton.Title = notAgain;
            }
            // The response code is ignored. When both notAgain and notAgainKey are set, "0" is
            // written if the checkbox is on and "1" if it is off, under itemKey when one is given.
            _alert.Alert.BeginSheetForResponse(View.Window, code =>
            {
                if (notAgain.IsNotEmpty() && notAgainKey.IsNotEmpty())
                {
                    var result = _alert.Alert.SuppressionButton.State == NSCellStateValue.On;
                    if (notAgainKey.IsNotEmpty())
                    {
                        if (itemKey.IsNotEmpty())
                        {
                            AirConfig.Share.Write(notAgainKey, itemKey, result ? "0" : "1");
                        }
                        else
                        {
                            AirConfig.Share.Write(notAgainKey, result ? "0" : "1");
                        }
                    }
                }
                _alert = null;
            });
        }

        /// <summary>
        /// Stream mode always allows the action. Otherwise a device where IsLessGarroVik419 is true
        /// gets the update prompt, and a version below NewVersionNumber gets the restart prompt;
        /// either prompt is shown as an alert and the method returns false.
        /// </summary>
        bool canUseLockScreenAndVolume()
        {
            var promat = "";
            if (Device.AirMirror.UseStream)
            {
                return true;
            }
            if (Device.IsLessGarroVik419())
            {
                promat = "Common_Airmirror_update_tip".LocalString();
            }
            else if (Device.AirMirror.Version < Device.AirMirror.NewVersionNumber)
            {
                promat = "AirMirror_NeedRestart_Prompt".LocalString();
            }
            if (promat.IsNotEmpty())
            {
                showAlertPrompt(promat);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handles the Activated event of the btnScrollScreenUp control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        void btnScrollScreenUp_Activated(object sender, EventArgs e)
        {
            TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorScreenUpClick);
            // In stream mode the scroll is either done through the accessibility path (add-on on)
            // or sent as one stream gesture, and the method returns. Without streaming, the add-on
            // path also returns early.
            if (Device.AirMirror.UseStream)
            {
                if (Device.AirMirror.Addon_StatusIsOn)
                {
                    setScrollUpForAccessibilityOn();
                }
                else
                {
                    Device.AirMirror.SendStreamGesture(SwipeGesture.ScrollScreenUp);
                }
                return;
            }
            if (Device.AirMirror.Addon_StatusIsOn)
            {
                setScrollUpForAccessibilityOn();
                return;
            }

            var rec = _realResolution;
            var screenRotation = Device.AirMirror.UseStream ? RealRotation : _currentRotation;
            // For Left and Right rotation, width and height of the real resolution are swapped, so
            // the drag runs along the screen as the user sees it.
            if (screenRotation == ScreenRotationEnum.Left || screenRotation == ScreenRotationEnum.Right)
            {
                rec = new CGRect(0, 0, _realResolution.Height, _realResolution.Width);
            }
            // Builds a 100-event upward drag in the middle of the screen, from 90% of the height
            // up by 60% of it. For a height of 2000, the press is at y 1800, the step is 12, event
            // 50 is at y 1200, and the release is at y 600.
            var startY = rec.Height * 0.6f;
            var every = startY / 100f;
            var x = rec.Height * 0.9f;
            for (int i = 0; i < 100; i++)
            {
                var location = CGPoint.Empty;
                var mouseType = MouseEventTypeEnum.MouseDown;
                if (i == 0)
                {
                    location = new CGPoint(rec.Width / 2, x);
                }
                else if (i == 99)
                {
                    location = new CGPoint(rec.Width / 2, x - startY);
                    mouseType = MouseEventTypeEnum.MouseUp;
                }
                else
                {
                    location = new CGPoint(rec.Width / 2, x - (every * i));
                    mouseType = MouseEventTypeEnum.MouseMove;
                }
                setScrollScreen(location, screenRotation, rec, mouseType);
            }
        }

        void btnScrollScreenDown_Activated(object sender, EventArgs e)
        {
            TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorScreenDownClick);
            if (Device.AirMirror.UseStream)
            {
                if (Device.AirMirror.Addon_StatusIsOn)
                {
                    setScrollDownForAccessibilityOn();
                }
                else
                {
                    Device.AirMirror.SendStreamGesture(SwipeGesture.ScrollScreenDown);
                }
                return;
            }
            if (Device.AirMirror.Addon_StatusIsOn)
            {
                setScrollDownForAccessibilityOn();
                return;
            }
            // Same rotation swap as the upward scroll.
            var rec = _realResolution;
            var screenRotation = Device.AirMirror.UseStream ? RealRotation : _currentRotation;
            if (screenRotation == ScreenRotationEnum.Left || screenRotation == ScreenRotationEnum.Right)
            {
                rec = new CGRect(0, 0, _realResolution.Height, _realResolution.Width);
            }
            // Builds a 100-event downward drag from y 1 to 60% of the height. For a height of 2000
            // the step is 12, event 50 is at y 600 and the release is at y 1200.
            var x = rec.Height * 0.6f;
            var every = x / 100;
            for (int i = 0; i < 100; i++)
            {
                var location = CGPoint.Empty;
                var mouseType = MouseEventTypeEnum.MouseDown;
                if (i == 0)
                {
                    location = new CGPoint(rec.Width / 2, 1);
                }
                else if (i == 99)
                {
                    location = new CGPoint(rec.Width / 2, x);
                    mouseType = MouseEventTypeEnum.MouseUp;
                }
                else
                {
                    location = new CGPoint(rec.Width / 2, every * i);
                    mouseType = MouseEventTypeEnum.MouseMove;
                }
                setScrollScreen(location, screenRotation, rec, mouseType);
            }
        }
        #endregion
    }
}
