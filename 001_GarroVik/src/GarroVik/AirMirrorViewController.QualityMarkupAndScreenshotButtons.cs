/*
 * Handles the toolbar and menu actions of the mirroring view. Lock screen, menu and scroll either
 * run an accessibility perform-action on a worker thread or send a VNC function key, and
 * non-success codes become tips through showPerformActionTip. Quality changes reach the device as
 * a stream resolution or as a VDS, camera or VNC quality change. Other handlers cover recording,
 * closing, full screen, input-method switching, the screenshot markup tools, and saving or opening
 * screenshots. Many actions only run while imgScreenshotObject is set and isScreenshotOperate is
 * false. Handlers called from worker threads re-post themselves to the main thread and stop once
 * _isWhenClose is set.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Timers;
using SeldeVia;
using AppKit;
using CoreGraphics;
using CoreImage;
using CoreLocation;
using CoreMedia;
using CoreVideo;
using Foundation;
using ObjCRuntime;
using Serilog;

namespace GarroVik
{
	/// <summary>
	/// 远程控制页面
	/// </summary>
	public partial class AirMirrorViewController : NSViewController
	{
		#region Action Event

		/// <summary>
		/// Locks the screen activated.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		void btnLockScreen_Activated(object sender, EventArgs e)
		{
			// When the lock-screen/volume check fails, the handler returns before the button is
			// disabled, so no analytics event is recorded.
			if (!canUseLockScreenAndVolume())
				return;

			// The button is re-enabled at the end of this method, right after the action is
			// dispatched, so with the accessibility path it is enabled again before the worker
			// thread finishes.
			btnLockScreen.Enabled = false;

            TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorLockScreen, "");
			// The analytics event above is recorded even when no frame is shown or a screenshot
			// operation is running and nothing is sent to the device.
			if (imgScreenshotObject != null && !isScreenshotOperate)
			{
				// With the add-on on, the lock goes through the accessibility service; otherwise a
				// VNC lock-screen function key is sent.
				if (Device.AirMirror.Addon_StatusIsOn)
				{
					// Other devices never reach the device call; they get code -904, which
					// showPerformActionTip turns into the "lock not supported" tip.
					if (Device.IsEQAndroid9x())
					{
						ThreadManager.Shares.Start("SetPerformAction.LockScreen", () =>
						{
							var result = Device.AirMirror.SetPerformAction(PerformActionEnum.Screen_Off);
							// A perform-action result of 1 is success; any other value goes to
							// showPerformActionTip, which ignores codes it does not map.
							if (result != 1)
							{
								this.showPerformActionTip(result);
							}
						}, null);
					}
					else
					{
						this.showPerformActionTip(-904);
					}
				}
				else
				{
					Device.AirMirror.SendVncFunctionKeys(MouseFunctionKey.LockScreen);
				}
			}

			btnLockScreen.Enabled = true;
		}

		/// <summary>
		/// Scrolls the device up through the accessibility service on a named worker thread;
		/// failures are reported the same way as for lock screen.
		/// </summary>
		void setScrollUpForAccessibilityOn()
		{
			ThreadManager.Shares.Start("SetPerformAction.ScrollUp", () =>
			{
				var result = Device.AirMirror.SetPerformAction(PerformActionEnum.Slid_Up);
				if (result != 1)
				{
					this.showPerformActionTip(result);
				}
			}, null);
		}

		/// <summary>
		/// Same as the scroll-up helper, but with the slide-down action.
		/// </summary>
		void setScrollDownForAccessibilityOn()
		{
			ThreadManager.Shares.Start("SetPerformAction.ScrollDown", () =>
			{
				var result = Device.AirMirror.SetPerformAction(PerformActionEnum.Slid_Down);
				if (result != 1)
				{
					this.showPerformActionTip(result);
				}
			}, null);
		}

        void showPerformActionTip(int result)
        {
            // Callers run on worker threads, so the call is re-posted to the main thread before
            // any UI is touched.
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() => {
                    showPerformActionTip(result);
                });
                return;
            }
            var errorCode = MCSErrorEnum.None;

            var msg = "";

            // Maps result codes to a stat code and a message. -101 gives Service_Not_Started and
            // -905 gives gesture cancel, both with the "service not started" text. -100 and -104
            // give permission denied. -102 (invalid input) and -103 (unsupported Android version)
            // also show the "service not started" text. -904 gives "lock not supported". For any
            // other code both values stay empty, so nothing is sent or shown.
            switch (result)
            {
                case -905:
				case -101:
					if (result == -101) {
						errorCode = MCSErrorEnum.Accessibility_Service_Not_Started;
					} else {
						errorCode = MCSErrorEnum.Accessibility_gesture_cancel;
					}
                    msg = "Common_Accessibility_service_not_started".LocalString();
                    break;
                case -104:
                case -100:
                    errorCode = MCSErrorEnum.Accessibility_Permission_Denied;
                    msg = "Common_Accessibility_permission_denied".LocalString();
                    break;
				case -103:
				case -102:
					msg = "Common_Accessibility_service_not_started".LocalString();
					if (result == -102) {
						errorCode = MCSErrorEnum.Accessibility_Invalid_Input;
					} else {
						errorCode = MCSErrorEnum.Accessibility_DontSupport_Android_Version;
					}
					break;
                case -904:
                    errorCode = MCSErrorEnum.Accessibility_OnlySupport_Android9x;
                    msg = "Business_RemoteControl_Lock_nosupport".LocalString();
                    break;
            }

            // The stat is sent only for mapped codes.
            if (errorCode != MCSErrorEnum.None)
            {
                this.sendVDSStat(errorCode);
            }
            if (msg.IsNotEmpty())
            {
                // The More popover is closed first so the tip is not covered.
                _popoverMore?.Close();

                this.showViewOperateTip(msg, 5, AirMirrorTipActionCodeEnum.None);
            }
        }
	
		void setStreamQuality(AirMirrorQualityEnum imageQuality)
        {
            // Each quality has a plain and a D_ variant that map to the same stream setting: HD to
            // BestQuality, SD to AutoSelect, LD to BestSpeed. Any other value keeps Default.
            var newStreamQuality = AirStreamClient.StreamQualityEnum.Default;
            switch (imageQuality)
            {
                case AirMirrorQualityEnum.HD:
                case AirMirrorQualityEnum.D_HD:
                    newStreamQuality = AirStreamClient.StreamQualityEnum.BestQuality;
                    break;
                case AirMirrorQualityEnum.SD:
                case AirMirrorQualityEnum.D_SD:
                    newStreamQuality = AirStreamClient.StreamQualityEnum.AutoSelect;
                    break;
                case AirMirrorQualityEnum.LD:
                case AirMirrorQualityEnum.D_LD:
                    newStreamQuality = AirStreamClient.StreamQualityEnum.BestSpeed;
                    break;
            }

            var rotation = _currentRotation;

            var width = _realResolution.Width;
            var height = _realResolution.Height;
            // When the device is turned left or right, the real resolution is swapped so the
            // stream gets the displayed orientation. Example: 1080x2340 turned Left becomes
            // 2340x1080.
            if (rotation == ScreenRotationEnum.Left || rotation == ScreenRotationEnum.Right) {
                width = _realResolution.Height;
                height = _realResolution.Width;
            }
            // The stream is asked for half the size in each axis, with integer division after the
            // cast. Example: 2340x1080 gives 1170x540, and an odd 1081 gives 540.
            Device.AirMirror.Stream.SetResolution((int)width / 2, (int)height / 2, AirConfig.Share.StreamFPS, (int)newStreamQuality);
        }

        void setAirMirrorQuality(AirMirrorQualityEnum quality)
        {
            // Selecting the current quality is a no-op and leaves the button state as it is.
            if (quality == Device.AirMirror.CurrentQuality)
                return;
            setbtnQualityState(false);
            
            // The stream path runs synchronously on this thread: CurrentQuality is set first, then
            // the resolution is changed and the button is restyled and re-enabled.
            if (Device.AirMirror.UseStream)
            {
                Device.AirMirror.CurrentQuality = quality;
                setStreamQuality(quality);

                setbtnQualityStyle(btnQuality, quality);

                setbtnQualityState(true);
            }
            else
            {
		        // The other path shows a change-resolution tip, then picks the VDS, camera or VNC
		        // quality call on a worker thread, in that order of precedence. CurrentQuality is
		        // not set in this method on this path.
		        this.showViewOperateTip(ResourcesHelper.GetString("AirMirror_ChangeResolution_Tip"), 15, AirMirrorTipActionCodeEnum.None);
                ThreadManager.Shares.Start("btnQuality_Activated", () =>
                {
                    if (isVdsMode)
                    {
                        Device.AirMirror.SetVDSQuality(quality, true);
                    }
                    else if (isCameraMode)
                    {
                        Device.AirMirror.SetCameraQuality(quality);
                    }
                    else
                    {
                        Device.AirMirror.SetVncQuality(quality, "btnQuality_Activated");
                    }
                    // In real VDS mode, the pause button image is refreshed while the stream is
                    // not paused.
                    if (!Device.AirMirror.IsPause && isRealVdsMode)
                    {
                        setPasueButtonImage(Device.AirMirror.IsPause);
                    }
                }, () =>
                {
                    // This second delegate given to Start is the only place this path turns the
                    // quality button back on.
                    setbtnQualityState(true);
                });
            }
        }

		void btnQuality_Activated(object sender, EventArgs e)
		{
			// The quality is captured before the dialog opens; the close handler compares against
			// it to detect a change.
			var currQuality = Device.AirMirror.CurrentQuality;

            TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorQualityButtonClick, "");

			var win = new AirMirrorQualityController(Device.AirMirror.UseStream, _displayMode) { QualityMode = currQuality };
			// The dialog is centred on this view's window when one exists, otherwise it is centred
			// on its own.
			win.OnShowWindow += (s1, e1) => {
                if (View.Window != null) {
                    win.ToCenter(View.Window);
                } else {
                    win.ToCenter();
                }
			};
			win.Window.WillClose += (s1, e1) =>
			{
				// On close, the sheet started by RunModal is ended before the new quality is read.
				win.Window.ReleasedWhenClosed = true;
				AppDelegate.Share.EndSheet(null);

				var quality = win.QualityMode;
				if (quality != currQuality)
				{
					// Quality stats are tagged "0" for a LAN connection and "1" for any other
					// status. The HD, SD and LD pairs share one stat each.
					var status = Device.Status == AirDeviceStatus.Lan ? "0" : "1";
					switch (quality)
					{
						case AirMirrorQualityEnum.HD:
                        case AirMirrorQualityEnum.D_HD:
							TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorSelectedHD, status);
							break;
						case AirMirrorQualityEnum.SD:
                        case AirMirrorQualityEnum.D_SD:
							TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorSelectedSD, status);
							break;
						case AirMirrorQualityEnum.LD:
                        case AirMirrorQualityEnum.D_LD:
							TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorSelectedLD, status);
							break;
					}

					this.setAirMirrorQuality(quality);
				}
			};
			// Both close handlers are attached before the window is shown and run modally.
			win.ShowWindow(null);
			AppDelegate.Share.RunModal(win.Window);
		}

		/// <summary>
		/// Toggles between SD and HD. Devices that fail IsLessGarroVik320 get a function limit alert
		/// and the button is reset to off.
		/// </summary>
		void btnResolution_Activated(object sender, EventArgs e)
		{
			// Without a current frame, the toggle does nothing and the button keeps whatever state
			// the click gave it.
			if (imgScreenshotObject != null)
			{
				// When IsLessGarroVik320 returns false, the quality is switched; when it returns
				// true, the button is reset and a function-limit alert is shown.
				if (!Device.IsLessGarroVik320())
				{
					this.showViewOperateTip(ResourcesHelper.GetString("AirMirror_ChangeResolution_Tip"), 15, AirMirrorTipActionCodeEnum.None);
					// Both values come from the toggled state: On means SD, Off means HD.
					var isSD = btnResolution.State == NSCellStateValue.On;
					var quality = btnResolution.State == NSCellStateValue.On ? AirMirrorQualityEnum.SD : AirMirrorQualityEnum.HD;

					// The work is queued under a key that includes the device ID, through Add
					// rather than Start. VDS mode uses the VDS quality call and every other mode
					// uses the VNC call.
					ThreadManager.Shares.Add("AirMirror.Resolution."+ Device.DeviceID, () =>
					{
						if (isVdsMode)
						{
							Device.AirMirror.SetVDSQuality(quality, true);

						}else {
							Device.AirMirror.SetVncQuality(quality, "btnResolution_Activated");
						}
					}, null);

                    if (isVdsMode) {
						TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.ScreenShotSwithResolution, isSD ? "1" : "0");

                    } else {
		                TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorSwithResolution, isSD ? "1" : "0");

                    }
				}
				else
				{
                    btnResolution.State = NSCellStateValue.Off;
                    setbtnQualityStyle(btnResolution, AirMirrorQualityEnum.SD);

                    _alert = new AirAlert(Common.App_Name, "Common_OK".LocalString(), "FunctionLimit_Title".LocalString());
                    // In inline mode the alert is passed to the socket callback as a NewAlert
                    // message; otherwise it runs as a sheet on this view's window.
                    if (IsInline)
                    {
                        _socket.OnCallBack(AirMsgType.NewAlert, _alert);
                    }
                    else
                    {
                        _alert.Alert.RunSheetModal(View.Window);
                    }
				}
			}
        }

        void btnRecord_Activated(object sender, EventArgs e)
        {
            // A null recorder means no recording is running, so the click starts one; otherwise it
            // ends the current recording.
            if (_videoRecoder == null)
            {
                // Recording cannot start while the mirror is paused; a tip is shown and the
                // tooltip update below is skipped.
                if (Device.AirMirror.IsPause)
                {
                    this.showViewOperateTip("AirMirror_CantRecording_Tip".LocalString(), 5, AirMirrorTipActionCodeEnum.None);
                    return;
                }
                if (imgScreenshotObject != null)
                {
                    // The button is locked for 3 seconds by a one-shot NSTimer so repeated clicks
                    // cannot start recording twice.
                    btnRecord.Enabled = false;
                    NSTimer.CreateScheduledTimer(3.ToDouble(), (e1) =>
                    {
                        btnRecord.Enabled = true;
                    });
                    beginRecording();
                }
            }
            else {
                this.endRecording(true);
            }

			// The localized tooltip holds two '|'-separated texts: the button state On picks index
			// 1, Off picks index 0.
			btnRecord.ToolTip = "Common_AirMirror_Recording_Tip".LocalString().GetValueFromArray('|',btnRecord.State == NSCellStateValue.On ? 1 : 0);
		}

		void btnClose_Activated(object sender, EventArgs e)
		{
			// The close stat depends on the mode: real VDS first, then camera, otherwise mirror.
			// The window is closed in every case.
			if (isRealVdsMode) {
		        TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.ScreenShotCloseWindow,"");
			}
			else if (isCameraMode)
			{
                TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.CameraCloseWindow, "");
			}
			else {
                TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorCloseWindow, "");
			}


			this.Close(true);
        }

		void btnMenu_Activated(object sender, EventArgs e)
		{
			TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.PressMenu, "");
			if (imgScreenshotObject != null && !isScreenshotOperate)
			{
				// The menu key is only sent in VNC mode. In other modes the click only records the
				// stat.
				if (isVncMode)
				{
					// With the add-on on, the recent-tasks accessibility action is used; otherwise
					// a VNC menu function key is sent.
					if (Device.AirMirror.Addon_StatusIsOn)
					{
						ThreadManager.Shares.Start("SetPerformAction.TaskList", () =>
						{
							var result = Device.AirMirror.SetPerformAction(PerformActionEnum.Recent);
							if (result != 1)
							{
								this.showPerformActionTip(result);
							}
						}, null);
					}
					else
					{
						Device.AirMirror.SendVncFunctionKeys(MouseFunctionKey.Menu);
					}
				}
			}
		}

		void btnExit_Activated(object sender, EventArgs e)
		{
			TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorCloseButton, "");
       		this.Close(true);
        }
        
		void btnExitFullScreen_Activated(object sender, EventArgs e)
        {
            // The flag is set before the window toggles, so code reacting to the full-screen
            // change can tell the exit came from this button.
            _isClickExitFullScreenButton = true;

            if (isRealVdsMode)
            {
                TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.ScreenShotFullEscExit, "");
            }
            else if (isCameraMode)
            {
                TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.CameraFullEscExit, "");
            }
            else
            {
                TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorFullEscExit, "");
            }
			// Inline views, and views without a window, only record the stat and stay as they are.
			if (!IsInline && View.Window != null) {
				this.View.Window.ToggleFullScreen(this);
			}
        }

        /// <summary>
        /// 设置相机按钮状态
        /// </summary>
        /// <param name="enabled">if set to <c>true</c> [enabled].</param>
        void setCameraButtonState(bool enabled, string fromModule)
        {
            // This can be called from worker threads, so it re-posts itself to the main thread.
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() => {
                    setCameraButtonState(enabled,fromModule);
                });
                return;
            }
            // Once the view is closing, the buttons are left untouched.
            if (_isWhenClose)
                return;
			
			Log.Debug("setCameraButtonState->{0}",fromModule);

            btnScreenshot.Enabled = enabled;
            btnScreenshotMore.Enabled = enabled;
            
            // Switch camera is only enabled when the device reports more than one camera. With one
            // camera it stays disabled even when enabled is true.
            if (Device.AirMirror.CameraCount > 1)
            {
                btnSwitchCamera.Enabled = enabled;
            }
            else
            {
                btnSwitchCamera.Enabled = false;
            }

            // Flash is only offered on camera ID 0 when the device supports flash; in any other
            // case the button is disabled and the flash state is set to off.
            if (Device.AirMirror.IsSupportCameraFlash && Device.AirMirror.CameraCurrentID == 0)
            {
                btnCameraFlash.Enabled = enabled;
            }
            else
            {
                btnCameraFlash.Enabled = false;
                setCameraFlashButtonState(false);
            }

            setPasueButtonImage(Device.AirMirror.IsPause);
            btnPause.Enabled = enabled;
            btnMore.Enabled = enabled;
        }

        void setVDSButtonState(bool enabled)
        {
            // Enables or disables only the pause button for VDS mode, on the main thread, and does
            // nothing once the view is closing.
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() => {
                    setVDSButtonState(enabled);
                });
                return;
            }
            if (_isWhenClose)
                return;

            btnPause.Enabled = enabled;
        }

        /// <summary>
        /// Switch Input method.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="ea">Ea.</param>
        void btnIme_Activated(object sender, EventArgs ea)
        {
            // Input-method switching is not available in camera mode or real VDS mode, during a
            // screenshot operation, or without a frame.
            if (!isCameraMode && imgScreenshotObject != null && !isScreenshotOperate && !isRealVdsMode)
            {
                var device = this.Device;
                if (_socket != null && device != null && this.btnIme.Enabled)
                {
                    TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.SwitchInput, "");
                    btnIme.Enabled = false;

                    // The button's ActionCode holds the current IME state and is read on the main
                    // thread before the worker starts. 1 means open, so the target is 0; any other
                    // value targets 1.
                    var imeState = (nint)btnIme.ToObject<tbButton>().ActionCode;

                    // Queued under a per-device key. The tip shown for 60 stays up until the
                    // switch returns.
                    ThreadManager.Shares.Add("switchime."+ Device.DeviceID, () =>
                    {
                        var state = imeState == 1 ? 0 : 1;

                        var openIme = state == 1;

                        var msg = openIme ? "AirMirror_Open_IME_Tip".LocalString() : "AirMirror_Close_IME_Tip".LocalString();

                        this.showViewOperateTip(msg, 60, AirMirrorTipActionCodeEnum.None);

                        var success = Device.AirMirror.SwitchIme(state);

                        // UI updates go back to the main thread. The button is re-enabled whether
                        // or not SwitchIme succeeds, but the shown IME state changes only on
                        // success.
                        this.BeginInvokeOnMainThread(() =>
                        {
                            if (_isWhenClose)
                                return;

                            hideviewOperateTip("btnIme_Activated");
                            btnIme.Enabled = true;

                            if (success)
                            {
                                changeImeState(openIme);
                            }
                        });
                    }, null);
                }
            }
        }

        /// <summary>
        /// 选择画图形-箭头
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void btnSOSArrow_Activated(object sender, EventArgs e)
        {
            // The arrow, circle, pen and square tools hide the text colour tools; only the text
            // tool shows them. Each tool also marks its own button as selected.
            displayImageView.DrawGraphicsType = ScreenshotImageDrawItemTypeEnum.Arrow;

            showColorTools(false);
            setGraphicsButtonState(btnSOSArrow);
        }

        /// <summary>
        /// 选择颜色-黑色
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void btnSOSBlack_Activated(object sender, EventArgs e)
        {
            setColorButtonState(btnSOSBlack);
            setimgScreenshotColor(ThemeColor.Black);
        }

        /// <summary>
        /// 选择颜色-蓝色
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void btnSOSBlue_Activated(object sender, EventArgs e)
        {
            setColorButtonState(btnSOSBlue);
            setimgScreenshotColor(ThemeColor.BlueColor);
        }

        /// <summary>
        /// 取消修改
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void btnSOSCancel_Activated(object sender, EventArgs e)
        {
            isSOSEdit = false;
        }

        /// <summary>
        /// 选择画图形-圆形
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void btnSOSCircular_Activated(object sender, EventArgs e)
        {
            displayImageView.DrawGraphicsType = ScreenshotImageDrawItemTypeEnum.Circular;
            
            showColorTools(false);

            setGraphicsButtonState(btnSOSCircular);
        }

        /// <summary>
        /// Btns the SOS color panel activated.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void btnSOSColorPanel_Activated(object sender, EventArgs e)
        {
            // Choosing the colour-panel button reapplies the last colour picked in the panel, if
            // there is one, before the panel opens.
            setColorButtonState(btnSOSColorPanel);

            if (_colorOfPanel != null)
            {
                setimgScreenshotColor(_colorOfPanel);
            }

            try
            {
                // The shared colour panel is set up only once. It is placed at the right edge of
                // the colour tools frame, with its height set to its own width, and its action is
                // routed to colorPanelAction: on this controller.
                if (_colorPanel == null)
                {
                    _colorPanel = NSColorPanel.SharedColorPanel;
                    _colorPanel.Mode = NSColorPanelMode.Crayon;

                    _colorPanel.ShowsAlpha = true;
                    _colorPanel.HidesOnDeactivate = false;

                    CGRect frame = _colorTools.Frame;

                    _colorPanel.SetAction(new Selector("colorPanelAction:"));
                    _colorPanel.SetTarget(this);

                    var width = frame.X + frame.Width;
                    var height = frame.Y;
                    if (width < 0)
                    {
                        width = frame.X + frame.Width + 1;
                    }
                    _colorPanel.SetFrame(new CGRect(width, height, _colorPanel.Frame.Width, _colorPanel.Frame.Width), true);
                }
                // The panel is attached as a child window above the tools window on every click.
                // Any exception is logged and otherwise ignored.
                _colorTools.ContentView.Window.AddChildWindow(_colorPanel, NSWindowOrderingMode.Above);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "btnSOSColorPanel_Activated");
            }
        }

        /// <summary>
        /// [Export("colorPanelAction:")]
        /// </summary>
        /// <param name="sender">Sender.</param>
        [Export("colorPanelAction:")]
        void colorPanelAction(NSObject sender) 
        {
            var colorPanel = sender as NSColorPanel;
            // Colours coming from the panel are passed with isPanel true, so they are remembered
            // for the next time the panel button is chosen.
            setimgScreenshotColor(colorPanel.Color,true);
        }

        /// <summary>
        /// 绘图图形颜色
        /// </summary>
        /// <param name="color">Color.</param>
        void setimgScreenshotColor(NSColor color, bool isPanel = false)
        {
            // Preset colours do not overwrite the remembered panel colour; only panel picks do.
            if (isPanel) {
                _colorOfPanel = color;
            }
            displayImageView.DrawColor = color;
        }

        /// <summary>
        /// 编辑
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void btnSOSEdit_Activated(object sender, EventArgs e)
        {
            hideGuidTip("btnSOSEdit_Activated", null);
            // Setting isSOSEdit enters markup edit mode. Cancel clears it without saving, and OK
            // clears it after saving.
            isSOSEdit = true;
        }

        /// <summary>
        /// 选择颜色-灰色
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void btnSOSGray_Activated(object sender, EventArgs e)
        {
            setColorButtonState(btnSOSGray);
            setimgScreenshotColor(ThemeColor.Gray);
        }

        /// <summary>
        /// 等比例缩放
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void btnScale_Activated(object sender, EventArgs e)
        {
            // A fixed 100% zoom. The "###%" format multiplies by 100, so a scale of 1 shows as
            // "100%" in the tip.
            _displayImageType = AirMirrorDisplayImageTypeEnum.Customized;
			_screenZoomScale = 1;

			showGuidTip("btnScale_Activated", viewScreenshot, _screenZoomScale.ToString("###%"), 1);

			showviewScreenshot(_rtDisplay);
        }

        /// <summary>
        /// 铺满窗口
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void btnFitScreen_Activated(object sender, EventArgs e)
        {
            hideGuidTip("btnFitScreen_Activated", null);
            // The tip is shown after the view is laid out again, so it shows whatever scale that
            // layout left in _screenZoomScale.
            _displayImageType = AirMirrorDisplayImageTypeEnum.Suitable;
            showviewScreenshot(_rtDisplay);

			showGuidTip("btnFitScreen_Activated", viewScreenshot, _screenZoomScale.ToString("###%"), 1);
        }

        /// <summary>
        /// Btns the SOS hand activated.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void btnSOSHand_Activated(object sender, EventArgs e)
        {
			// For iOS remote support, only an info tip is shown and gesture input is not changed.
			if (Device.DeviceType == AirDeviceType.iOS_RemoteSupport) {
				showGuidTip("btnSOSHand_Activated", viewScreenshot, "rs_gesture_content_iossupport".LocalString(), 3);
				return;
			}
			// Each click flips the button's selected state, shows the matching enable or disable
			// tip, and sets gesture input on the image view to match.
			var sb = btnSOSHand.ToObject<tbSpecialButton>();
			var cotent = "";
			if (sb.IsSelected) {
				sb.IsSelected = false;
				cotent = "rs_gesture_content_disable".LocalString();
			} else {
				sb.IsSelected = true;
				cotent = "rs_gesture_content_enable".LocalString();
			}
			showGuidTip("btnSOSHand_Activated", viewScreenshot, cotent, 3);
			displayImageView.CanGestures = sb.IsSelected;
        }

        /// <summary>
        /// 保存编辑
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void btnSOSOk_Activated(object sender, EventArgs e)
        {
            //保存编辑
            var img = displayImageView.SaveImage();
            // The edited image is written as PNG to the device's cache folder, named by the
            // current Unix time in milliseconds. SaveImage is then raised with that path. A save
            // failure is only logged, and edit mode is left in every case.
            if (img != null && img.IsValid)
            {
                try
                {
                    var saveFile = string.Format("{0}/{1}.png", SeldeVia.Folder.GetCacheFolder(Device.DeviceID), DateTimeHelper.CurrentUnixMilliseconds);
                    img.SaveAsPng(saveFile);

                    SaveImage?.Invoke(this, saveFile);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "btnSOSOk_Activated");
                }

                img?.Dispose();
            }
            isSOSEdit = false;
        }

        /// <summary>
        /// 选择画图形-画笔
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void btnSOSPen_Activated(object sender, EventArgs e)
        {
            displayImageView.DrawGraphicsType = ScreenshotImageDrawItemTypeEnum.Pen;

            showColorTools(false);

            setGraphicsButtonState(btnSOSPen);
        }

        /// <summary>
        /// 选择画笔-尺寸
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void btnPen_Activated(object sender, EventArgs e)
        {
            // btnPen6 selects Small and btnPen10 selects Regular; any other sender gets Mini.
            var width = DrawPenWidthEnum.Mini;
            if (sender.Equals(btnPen6))
            {
                width = DrawPenWidthEnum.Small;
            }
            else if (sender.Equals(btnPen10))
            {
                width = DrawPenWidthEnum.Regular;
            }

            setPenButtonState(sender.ToObject<NSButton>());
            displayImageView.PenLineWidth = width;
        }

        /// <summary>
        /// 选择画图形-重做
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void btnSOSRedo_Activated(object sender, EventArgs e)
        {
            displayImageView.ReDo();
        }

        /// <summary>
        /// 选择颜色-红色
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void btnSOSRed_Activated(object sender, EventArgs e)
        {
            setColorButtonState(btnSOSRed);
            setimgScreenshotColor(ThemeColor.Red);
        }

        /// <summary>
        /// 选择画图形-矩形
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void btnSOSSquare_Activated(object sender, EventArgs e)
        {
            displayImageView.DrawGraphicsType = ScreenshotImageDrawItemTypeEnum.Square;

            showColorTools(false);

            setGraphicsButtonState(btnSOSSquare);
        }

        /// <summary>
        /// 选择画图形-文本
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void btnSOSText_Activated(object sender, EventArgs e)
        {
            displayImageView.DrawGraphicsType = ScreenshotImageDrawItemTypeEnum.Text;

            showColorTools(true);

            setGraphicsButtonState(btnSOSText);
        }

        /// <summary>
        /// 选择颜色-黄色
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void btnSOSYellow_Activated(object sender, EventArgs e)
        {
            setColorButtonState(btnSOSYellow);
            setimgScreenshotColor(ThemeColor.YellowColor);
        }

        /// <summary>
        /// 截屏浮框-图片事件
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void btnView_Activated(object sender, EventArgs e)
        {
            // A view whose ActionCode is 0 ignores clicks.
            if (sender.ToObject<WhiteView>().ActionCode == 0)
            {
                return;
            }
            if (!isScreenshotOperate)
            {
                // Opens the last screenshot file when it still exists, then hides the tip and
                // stops the timer that would close it.
                if (System.IO.File.Exists(_strScreenshotFile))
                {
                    NSWorkspace.SharedWorkspace.OpenFile(_strScreenshotFile);
                }
                this.hideviewOperateTip();
                if(_tmrCloseOperateTip != null)
                {
                    _tmrCloseOperateTip.Invalidate();
                }
            }
        }

        /// <summary>
        /// Btns the screenshot more activated.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
		void btnScreenshotMore_Activated(object sender, EventArgs e)
        {
            if (imgScreenshotObject != null && !isScreenshotOperate)
            {
                NSButton button = sender as NSButton;

                // The menu is built only once. Each item's key-equivalent string ("copytopaste",
                // "open", "saveas") is used as its ID in the click handler.
                if (_menuScreenshot == null)
                {
                    _menuScreenshot = new NSMenu("btnScreenshotMore");

                    _menuScreenshot.AddItem(new NSMenuItem(ResourcesHelper.GetString("AirMirror_Menu_Screenshot_CopyToPaste"), "copytopaste", new EventHandler(btnScreenshotMore_menuItem_Click)));
                    _menuScreenshot.AddItem(new NSMenuItem(ResourcesHelper.GetString("AirMirror_Menu_Open_Screenshot_Folder"), "open", new EventHandler(btnScreenshotMore_menuItem_Click)));

                    _menuScreenshot.AddItem(new NSMenuItem(ResourcesHelper.GetString("AirMirror_Menu_Screenshot_SaveAs"), "saveas", new EventHandler(btnScreenshotMore_menuItem_Click)));
                }

                // The menu pops up 8 points below the button's origin, converted to window
                // coordinates, through an application-defined event made for this popup.
                var currPoint = new CGPoint(button.Frame.X, button.Frame.Y - 8);
                var currWindowPoint = button.Superview.ConvertPointToView(currPoint, null);

                var menuEvent = NSEvent.OtherEvent(NSEventType.ApplicationDefined, currWindowPoint, 0, 0, button.Window.WindowNumber, button.Window.GraphicsContext, 15, 0, 0);
                NSMenu.PopUpContextMenu(_menuScreenshot, menuEvent, button);
            }
        }

        /// <summary>
        /// Btns the screenshot more menu item click.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void btnScreenshotMore_menuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var menuItem = sender as NSMenuItem;
                // The item is identified by its key equivalent. The menu title decides which
                // folder stat "open" records.
                var key = menuItem.KeyEquivalent;
                var parentKey = menuItem.Menu.Title;

                AirModelKey statInfo = AirModelKey.None;

                switch (key)
                {
					case "saveas":
					{
						//统计
						if (isRealVdsMode)
						{
							statInfo = AirModelKey.ScreenShotSaveCaptureAs;
						}
						else if (isCameraMode)
						{
							statInfo = AirModelKey.CameraSaveCaptureAs;
						}
						else
						{
							statInfo = AirModelKey.SaveScreenShotAs;
						}

						//保存截图
						_savePanel = new NSSavePanel
						{
							ExtensionHidden = false,
							NameFieldLabel = ResourcesHelper.GetString("Common_Save"),
							ReleasedWhenClosed = true,
							Prompt = ResourcesHelper.GetString("Common_Save"),
							Title = ResourcesHelper.GetString("Common_Save")
						};

						// The save panel is raised to pop-up menu level and centred. It suggests
						// the name "<device>_ScreenShot_<yyyyMMdd_HHmmss>.png".
						_savePanel.Level = NSWindowLevel.PopUpMenu;
						_savePanel.Center();
						var saveFileName = string.Format("{0}_ScreenShot_{1}.png", Device.Name, DateTime.Now.ToString("yyyyMMdd_HHmmss"));
						_savePanel.NameFieldStringValue = saveFileName;

						_savePanel.BeginSheet(View.Window, (result) =>
						{
							// A result of 1 is the Save button. The ShowAlert callback and
							// clearing _savePanel happen whether the panel was saved or cancelled.
							if (result == 1)
							{
								this.doScreenshotSave(_savePanel.Url.Path);
							}
							_socket.OnCallBack(AirMsgType.ShowAlert);

							_savePanel = null;
						});
						break;
					}
					case "open":
					{
						if (isRealVdsMode)
						{
							// A menu titled "btnRecordMore" records the save-folder stat; any
							// other title records the other stat for the mode.
							statInfo = parentKey.Compare("btnRecordMore") ? AirModelKey.ScreenShotSaveFloder : AirModelKey.ScreenShotLastPhoto;
						}
						else if (isCameraMode)
						{
							statInfo = parentKey.Compare("btnRecordMore") ? AirModelKey.CameraSaveFloder : AirModelKey.CameraLastPhoto;
						}
						else
						{
							statInfo = parentKey.Compare("btnRecordMore") ? AirModelKey.RecordingPhotoFolder : AirModelKey.ScreenShotPhotoFolder;
						}
						NSWorkspace.SharedWorkspace.OpenFile(AirConfig.Share.ScreenshotPath);
						break;

					}
					case "copytopaste":
					{
						if (isRealVdsMode)
						{
							statInfo = AirModelKey.ScreenShotCopyToPaste;
						}
						else if (isCameraMode)
						{
							statInfo = AirModelKey.CameraCopyToPaste;
						}
						else
						{
							statInfo = AirModelKey.AirMirrorCopyToPaste;
						}
						// Copies the screenshot to the pasteboard by calling doScreenshotSave with
						// an empty path.
						this.doScreenshotSave("", true, false);
						break;
					}
                    default:
                        break;
                }

                // A stat is sent only for the three known item IDs. Any exception in the handler
                // is logged and otherwise ignored.
                if (statInfo != AirModelKey.None)
                {
                    TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, statInfo, "");
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirMirrorWindowController.menuItem_Click");
            }
        }

        /// <summary>
        /// Btns the screenshot activated.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void btnScreenshot_Activated(object sender, EventArgs ea)
        {
            // The More popover is closed, and the stat for the current mode is recorded, even when
            // a screenshot operation is already running.
            _popoverMore?.Close();

            if (isRealVdsMode)
            {
                TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.ScreenShotCapture, "");
            }
            else if (isCameraMode)
            {
                TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.CameraScreenShot, "");
            }
            else
            {
                TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorScreenShot, "");
            }
			if (Device != null && !isScreenshotOperate)
			{
				// Quick screenshots use a date-only name, so shots taken on the same day share a
				// base name; each gets the first free path of that name.
				var saveFile = Path.Combine(AirConfig.Share.ScreenshotPath, string.Format("{0}_ScreenShot_{1}.png", Device.Name, DateTime.Now.ToString("yyyyMMdd")));
                // Only the file name part of the built path is passed on, not the folder.
                this.doScreenshotSave(saveFile.GetFileName());
			}
            // The button is redrawn in every case.
            btnScreenshot.NeedsDisplay = true;
        }
        #endregion Action Event
	}
}
