/*
 * Handles the toolbar and failure-panel buttons of the mirroring view, and the controller's start
 * and close sequence. Most handlers first record a usage key through TDConnector.Shares.Collect,
 * then either send a device action directly or queue blocking work on ThreadManager.Shares. UI
 * changes made from that work go back to the main thread through helpers such as
 * setPasueButtonImage and setOpenAudioPlayState. Camera and VDS handlers disable their buttons
 * before the background work and re-enable them in its completion callback. Start either shows a
 * first-use camera panel or calls connectDevice, and Close may ask through an alert sheet before
 * WhenClose unhooks the socket, disconnects and releases views.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using CoreGraphics;
using AppKit;
using GarroVik;
using Foundation;

namespace GarroVik
{
	public partial class AirMirrorViewController : NSViewController
	{
		#region Message 
		/// <summary>
		/// A refresh key is recorded only in VDS or camera mode, but the screenshot request below
		/// runs in every mode.
		/// </summary>
		void btnRefresh_Activated(object sender, EventArgs e)
		{
			if (isRealVdsMode) TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AMClickRefreshVDS);
			else if (isCameraMode) TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AMCLickRefreshCamera);
			doScreenshotSave("", false, true);
		}
		/// <summary>
		/// Camera buttons stay disabled from the click until the queued switch has checked its
		/// result, so a second switch cannot be clicked while one is pending.
		/// </summary>
		void btnSwitchCamera_Activated(object sender, EventArgs e)
		{
			TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AMClickSwitchCamera);
			setCameraButtonState(false, "btnSwitch_Activated");
			ThreadManager.Shares.Add("switch.camera." + Device.DeviceID, async () =>
			{
				showGuidTip("btnSwitch_Activated", viewScreenshot);
				// SwitchCamera blocks, so it runs through Task.Run and is awaited inside the
				// queued async lambda.
				ExecuteCameraResult result = await Task.Run(() => { return Device.AirMirror.SwitchCamera(); });
				if (result.Code == CameraResultEnum.Ok)
				{
					// When streaming, the local camera ID is flipped after a successful switch: 0
					// becomes 1, 1 becomes 0, and any other value becomes 0.
					if (Device.AirMirror.UseStream) Device.AirMirror.CameraCurrentID = Device.AirMirror.CameraCurrentID == 0 ? 1 : 0;
				}
				setCameraButtonState(true, "btnSwitch_Activated.3");
			});
		}
		void btnSwitch_Activated(object sender, EventArgs e)
		{
			// The key is collected before the guard, so the click is counted even when it is
			// ignored.
			AirModelKey key = AirModelKey.PressTaskList;
			TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, key);
			// Ignored when there is no screenshot object, while a screenshot operation is running,
			// or in VDS mode.
			if (imgScreenshotObject == null || isScreenshotOperate || isRealVdsMode) return;
			// With the addon on, the Recent action runs on a background thread and any result code
			// other than 1 is shown as a tip. Without the addon, the task-list key is sent over
			// VNC instead.
			if (Device.AirMirror.Addon_StatusIsOn)
			{
				ThreadManager.Shares.Start("SetPerformAction.TaskList", () =>
				{
					int code = Device.AirMirror.SetPerformAction(PerformActionEnum.Recent);
					if (code != 1) showPerformActionTip(code);
				});
			}
			else Device.AirMirror.SendVncFunctionKeys(MouseFunctionKey.TaskList);
		}
		void btnPause_Activated(object sender, EventArgs e)
		{
			// Toggles pause for the camera or for VDS. In any other mode the click does nothing.
			if (isCameraMode)
			{
				setCameraButtonState(false, "btnHome_Activated");
				// The callback value is read on the calling thread before the work is queued, and
				// it is then passed to the socket callback.
				var jsonobj = this.getCallbackValue();
				ThreadManager.Shares.Start("pause.Camera." + Device.DeviceID, () =>
				{
					if (Device.AirMirror.UseStream)
					{
						var re = VDSResultEnum.Unknow;
						// Resumes if paused, otherwise calls Pause(0). Only an Ok result is
						// reported: Camera_Stop if the device now reads as paused, Camera_pause if
						// it does not.
						if (Device.AirMirror.IsPause) re = Device.AirMirror.Resume();
						else re = Device.AirMirror.Pause(0);
						if (re == VDSResultEnum.Ok) _socket.OnCallBack(Device.AirMirror.IsPause ? AirMsgType.Camera_Stop : AirMsgType.Camera_pause, Device, "", jsonobj);
					}
					else
					{
						// Without a stream, the camera is started or paused directly and no result
						// is checked.
						if (Device.AirMirror.IsPause) Device.AirMirror.StartCamera();
						else Device.AirMirror.PauseCamera();
					}
				}, () => setCameraButtonState(true, "btnHome_Activated"));
			}
			else if (isRealVdsMode)
			{
				setVDSButtonState(false);
				// The key is chosen from the pause state before the toggle: resume if currently
				// paused, pause otherwise.
				if (Device.AirMirror.IsPause)
					TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AMCLickResumeVDS);
				else
					TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AMClickPauseVDS);
				ThreadManager.Shares.Start("pause.VDS." + Device.DeviceID, () =>
				{
					if (Device.AirMirror.IsPause) Device.AirMirror.Resume();
					else Device.AirMirror.Pause(0);
					// The image follows the state after the toggle, and setPasueButtonImage moves
					// itself to the main thread.
					setPasueButtonImage(Device.AirMirror.IsPause);
				}, () => setVDSButtonState(true));
			}
		}
		/// <summary>
		/// Unlike Back and task-list, Home is not blocked in VDS mode. deblockingScreen runs even
		/// when no key is sent.
		/// </summary>
		void btnHome_Activated(object sender, EventArgs e)
		{
			var key = AirModelKey.PressHome;
			TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, key);
			if (imgScreenshotObject != null && !isScreenshotOperate)
			{
				if (Device.AirMirror.Addon_StatusIsOn)
				{
					ThreadManager.Shares.Start("SetPerformAction.Home", () =>
					{
						int code = Device.AirMirror.SetPerformAction(PerformActionEnum.Home);
						if (code != 1) showPerformActionTip(code);
					});
				}
				else Device.AirMirror.SendVncFunctionKeys(MouseFunctionKey.Homepage);
			}
			deblockingScreen();
		}
        /// <summary>
        /// Swaps the pause button between start and stop images and tooltips. When called off the
        /// main thread it re-posts itself there, and once closing has begun (_isWhenClose) it does
        /// nothing. Refresh is enabled only while paused and _isScreenshot is false. For example,
        /// paused with no screenshot in progress gives an enabled refresh button.
        /// </summary>
        private void setPasueButtonImage(bool isPasuse)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() => setPasueButtonImage(isPasuse));
				return;
			}
			if (_isWhenClose) return;
			tbSpecialButton tbButton = (tbSpecialButton)btnPause;
			if (isPasuse)
			{
				tbButton.MouseExitImage = NSImage_Extension.LocalImage("camera_start_nor");
				tbButton.MouseHoverImage = NSImage_Extension.LocalImage("camera_start_sel");
				tbButton.DisabledImage = NSImage_Extension.LocalImage("camera_start_dis");
				tbButton.ToolTip = LocalizationExtensions.LocalString("File_StartTrans_Tip");
			}
			else
			{
				tbButton.MouseExitImage = NSImage_Extension.LocalImage("camera_stop_nor");
				tbButton.MouseHoverImage = NSImage_Extension.LocalImage("camera_stop_sel");
				tbButton.DisabledImage = NSImage_Extension.LocalImage("camera_stop_dis");
				tbButton.ToolTip = LocalizationExtensions.LocalString("File_TransItem_Pause_Tip");
			}
			btnRefresh.Enabled = isPasuse && !_isScreenshot;
			tbButton.NeedsDisplay = true;
		}
		/// <summary>
		/// The key is picked from the flash state before the toggle.
		/// </summary>
		void btnCameraFlash_Activated(object sender, EventArgs e)
		{
			if (Device.AirMirror.IsFlashOn) TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AMClickCloseFlash);
			else TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AMClickOpenFlash);
			setCameraButtonState(false, "btnBack_Activated.1");
			ThreadManager.Shares.Add("switch.flash." + Device.DeviceID, () =>
			{
				// The requested value is the inverse of the current state, with 1 meaning on. Only
				// a failed attempt to turn the flash on is reported; a failed turn-off is silent.
				int ison = Device.AirMirror.IsFlashOn ? 0 : 1;
				ExecuteCameraResult result = Device.AirMirror.SetCameraFlash(ison);
				if (ison == 1 && result.Code != CameraResultEnum.Ok)
				{
					_socket.OnCallBack(AirMsgType.CameraFlashFail, Device);
				}
			}, () => setCameraButtonState(true, "btnBack_Activated.2"));
		}
		void btnBack_Activated(object sender, EventArgs e)
		{
			var key = AirModelKey.PressBack;
			TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, key);
			// Same guard as the task-list button. Without the addon, Back is sent as the Esc key.
			if (imgScreenshotObject == null || isScreenshotOperate || isRealVdsMode) return;
			if (Device.AirMirror.Addon_StatusIsOn)
			{
				ThreadManager.Shares.Start("SetPerformAction.Back", () =>
				{
					int code = Device.AirMirror.SetPerformAction(PerformActionEnum.Back);
					if (code != 1) showPerformActionTip(code);
				});
			}
			else Device.AirMirror.SendVncFunctionKeys(MouseFunctionKey.Esc);
		}
		/// <summary>
		/// Audio toggling needs WebRTC and a stream. Without WebRTC an update prompt is shown. With
		/// WebRTC but no stream, a retry tip appears only when IsNormal is true.
		/// </summary>
		void btnOpenAudio_Activated(object sender, EventArgs e)
		{
			if (Device.IsSupportWebRTC() && Device.AirMirror.UseStream)
			{
				// Free accounts on a Wan connection get the upgrade alert and nothing else
				// happens.
				if (_socket.User.AccountType == AirAccountType.Free && Device.Status == AirDeviceStatus.Wan)
				{
					// The message and icon depend on isVdsMode: voice wording in VDS mode, camera
					// wording otherwise.
					var msg = isVdsMode ? "common_UpdateToAdvanced_voice" : "AirMirror_UpdateToAdvanced_Title";
					var title = LocalizationExtensions.LocalString("common_UpdateToAdvanced_title");
					var iconName = isVdsMode ? "ic_premium_voice.png" : "ic_premium_camera.png";
                    showUpdateToAdvancedAlert(null, AirModelKey.FreeUserUseVoicePopupUpgrade, AirPayFromType.RemoteVoice, title, msg, iconName);
					return;
				}
				// Opened closes the audio, None starts it, and Opening only shows a wait tip for
				// 5.
				switch (this.Device.AirMirror.OpenAudioPlayState)
				{
					case OpenAudioPlayStatusEnum.Opened:
						TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, isVdsMode ? AirModelKey.CameraCloseVoice : AirModelKey.AMCloseVoice);
						// The state and UI switch to Close before the stop call runs in the
						// background, so the speaker is turned off and the tip is shown at once.
						setOpenAudioPlayState(AudioPlayoutputStatusEnum.Close);
						ThreadManager.Shares.Start("StopAudioPlayoutput", () =>
						{
							Device.AirMirror.StopAudioPlayoutput();
						});
						break;
					case OpenAudioPlayStatusEnum.None:
						TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, isVdsMode ? AirModelKey.CameraOpenVoice : AirModelKey.AMOpenVoice);
						startAudio();
						break;
					case OpenAudioPlayStatusEnum.Opening:
						showViewOperateTip(LocalizationExtensions.LocalString("Common_WaitMicrophoneAuthorize_Tip"), 5, AirMirrorTipActionCodeEnum.None);
						break;
				}
			}
			else if (Device.IsSupportWebRTC() == false)
			{
				var msg = LocalizationExtensions.LocalString("Common_Airmirror_update_tip");
				showAlertPrompt(msg);
			}
			else if (Device.AirMirror.IsNormal)
			{
				var msg = LocalizationExtensions.LocalString("Common_airmirror_openvoice_retry");
				showViewOperateTip(msg, 5, AirMirrorTipActionCodeEnum.None);
			}
		}
		/// <summary>
		/// Opening is set synchronously, so a second click while the open is pending hits the
		/// Opening branch instead of starting again.
		/// </summary>
		void startAudio()
		{
			this.Device.AirMirror.OpenAudioPlayState = OpenAudioPlayStatusEnum.Opening;
			showGuidTip("btnOpenAudio_Activated", viewScreenshot);
			ThreadManager.Shares.Start("OpenAudioPlayoutput", () =>
			{
				var returnStatus = Device.AirMirror.OpenAudioPlayoutput();
				switch (returnStatus)
				{
					case AudioPlayoutputStatusEnum.Success:
						// Success from OpenAudioPlayoutput does not mark the audio opened here. It
						// calls StartWait with 10 and the key OpenAudioPlayoutput, the same key
						// setOpenAudioPlayState passes to StopWait. If the state is still Opening
						// after the wait, it is handled as PermissionDenied.
						if (this.Device.AirMirror.OpenAudioPlayState == OpenAudioPlayStatusEnum.Opening)
						{
							AirWatch.StartWait(10, "OpenAudioPlayoutput");
							if (this.Device.AirMirror.OpenAudioPlayState == OpenAudioPlayStatusEnum.Opening) setOpenAudioPlayState(AudioPlayoutputStatusEnum.PermissionDenied);
						}
						break;
					case AudioPlayoutputStatusEnum.Permissioned:
						setOpenAudioPlayState(AudioPlayoutputStatusEnum.Permissioned);
						break;
					case AudioPlayoutputStatusEnum.PermissionDenied:
						setOpenAudioPlayState(AudioPlayoutputStatusEnum.PermissionDenied);
						break;
					case AudioPlayoutputStatusEnum.RemoteAccessDenied:
						setOpenAudioPlayState(AudioPlayoutputStatusEnum.RemoteAccessDenied);
						break;
					// Any unlisted status is handled as Failure.
					default:
						setOpenAudioPlayState(AudioPlayoutputStatusEnum.Failure);
						break;
				}
			});
		}
        /// <summary>
        /// Marshals to the main thread. Once closing has begun or the mirror is stopped, it changes
        /// nothing.
        /// </summary>
        private void setOpenAudioPlayState(AudioPlayoutputStatusEnum state)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => setOpenAudioPlayState(state));
                return;
            }
            if (this._isWhenClose || this.Device.AirMirror.IsStopped) return;
            // Only Success sets Opened. Every other state, including Close and Permissioned,
            // resets to None so the next click starts over.
            switch (state)
            {
                case AudioPlayoutputStatusEnum.Success:
                    this.Device.AirMirror.OpenAudioPlayState = OpenAudioPlayStatusEnum.Opened;
                    break;
                default:
                    this.Device.AirMirror.OpenAudioPlayState = OpenAudioPlayStatusEnum.None;
                    break;
            }
            // The hide calls are tagged with the state they came from.
            var key = String.Format("setOpenAudioPlayState->{0}", state);
            hideGuidTip(key);
            hideviewOperateTip(key);
            setbtnOpenAudioState(state == AudioPlayoutputStatusEnum.Success);
            // Releases the wait that startAudio may be blocked in.
            AirWatch.StopWait("OpenAudioPlayoutput");
			// Success marks HasOpenVoice, turns the speaker on and shows the image tip. Close
			// turns the speaker off and shows the matching tip. Permissioned has no case, so it
			// only hides tips and resets the button.
			switch (state)
			{
				case AudioPlayoutputStatusEnum.Failure:
                    showGuidTip("setOpenAudioPlayState", this.viewScreenshot, LocalizationExtensions.LocalString("Common_airmirror_openvoice_fail"), 3);
                    break;
				case AudioPlayoutputStatusEnum.Success:
					Device.AirMirror.HasOpenVoice = true;
                    this.Device.AirMirror.Stream.SetSpeaker(true);
					var msg = new GuidTextStyle { Text = LocalizationExtensions.LocalString("Common_ad_permission_voice_title"), Size = 13f, Color = ThemeColor.White };
					var desc = new GuidTextStyle { Text = LocalizationExtensions.LocalString("rs_gesture_content_enable"), Size = 13f, Color = ThemeColor.White };
					showGuidTip(viewScreenshot, msg, desc, "pic_garrovik_popup_sound_open.png", new CGSize(222, 172), new CGSize(71, 70), 6, 3, null, NSObject_Extension.ToAlpha(ThemeColor.TipBackgroundColor, 0.8f), GuidTipStyleEnum.TitleImageDescription);
                    break;
				case AudioPlayoutputStatusEnum.PermissionDenied:
                    showGuidTip("setOpenAudioPlayState", this.viewScreenshot, LocalizationExtensions.LocalString("stream_biz_sound_open_failed"), 3);
                    break;
                case AudioPlayoutputStatusEnum.RemoteAccessDenied:
                    showAlert("", LocalizationExtensions.LocalString("Common_OpenAudioPlay_RemoteAccessDenied"), LocalizationExtensions.LocalString("Common_OK"));
                    break;
				case AudioPlayoutputStatusEnum.Close:
					Device.AirMirror.Stream.SetSpeaker(false);
					msg = new GuidTextStyle { Text = LocalizationExtensions.LocalString("Common_ad_permission_voice_title"), Size = 13f, Color = ThemeColor.White };
					desc = new GuidTextStyle { Text = LocalizationExtensions.LocalString("rs_gesture_content_disable"), Size = 13f, Color = ThemeColor.White };
					showGuidTip(viewScreenshot, msg, desc, "pic_garrovik_popup_sound_close.png", new CGSize(222, 172), new CGSize(71, 70), 6, 3, null, NSObject_Extension.ToAlpha(ThemeColor.TipBackgroundColor, 0.8f), GuidTipStyleEnum.TitleImageDescription);
                    break;
            }
        }
		void btnNotRootGuid_Activated(object sender, EventArgs e)
		{
			// The button's ActionCode selects the action. Unlisted codes open the guide window the
			// same way ShowGuid does.
			AirMirrorButtonTag code = (AirMirrorButtonTag)(((tbFlatButton)sender).ActionCode);
			switch (code)
			{
				case AirMirrorButtonTag.ShowGuid:
					TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorShowGuide);
					AirMirrorGuidController.ShareGuid.ShowWindow(null);
					break;
				case AirMirrorButtonTag.UseNotRoot:
					AirHelper.OpenUrl(AirSetting.UrlNonRootFAQ, false);
					break;
				case AirMirrorButtonTag.ShowPermissionSet:
					AirHelper.OpenUrl(AirSetting.UrlDevice6xAuthorizeHelp, false);
					break;
				default:
					AirMirrorGuidController.ShareGuid.ShowWindow(null);
					break;
			}
			// This key is collected for every code, in addition to the one ShowGuid collects
			// inside the switch.
			TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorShowGuide);
		}
		void btnFailure_Activated(object sender, EventArgs e)
		{
			// Any exception in the handler is logged as a warning. In that case the error-button
			// key at the end is not collected.
			try
			{
				tbHanderButton sendObject = LocalizationExtensions.ToObject<tbHanderButton>(sender);
				AirMirrorButtonTag code = (AirMirrorButtonTag)sendObject.ActionCode;
				switch (code)
				{
					case AirMirrorButtonTag.ShowPermissionSet:
						AirHelper.OpenUrl(AirSetting.UrlDevice6xAuthorizeHelp, false);
						break;
					case AirMirrorButtonTag.ScreenIsntReady:
						ThreadManager.Shares.Start("thsScreenReady", () => Device.PipeWebSocket.SendScreenReady());
						break;
					case AirMirrorButtonTag.Retry:
					case AirMirrorButtonTag.CameraFirstUse:
						// With remote support, the order is: clear the token, close the pipe
						// socket, flag the stream as retrying, notify the socket, then reconnect
						// with stream use forced on.
						if (Device.IsRemoteSupport)
						{
							Device.SetToken7bbEmpty("AirMirrorViewController.btnFailure_Activated"); // empty token
                            Device.PipeWebSocket.Close("AirMirrorViewController.btnFailure_Activated");
							Device.AirMirror.Stream.IsRetryConnect = true;
							_socket.OnCallBack(AirMsgType.RtcRetryConnect, Device);
							this.connectDevice(_connectMode, true, true, false, code.ToString());
						}
						else
						{
							// CameraFirstUse decides stream use from CanUseStream, while Retry
							// keeps the previous UseStream value.
							bool isUseVds = code == AirMirrorButtonTag.CameraFirstUse ? Device.CanUseStream() : Device.AirMirror.UseStream;
							this.connectDevice(_connectMode, isUseVds, true, false, code.ToString());
						}
						break;
					case AirMirrorButtonTag.SwitchToSimple:
						// The connect mode is sent as its numeric value.
						var value = (int) _connectMode;
						TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorSwitchToSimple, value.ToString());
						// Reconnects with stream use off.
						this.connectDevice(_connectMode, false, true, false, code.ToString());
						break;
					case AirMirrorButtonTag.Upgrade:
					case AirMirrorButtonTag.DataFlowNotEnough:
						// Upgrade maps to RemoteControl and DataFlowNotEnough to RemoteFlow.
						AirPayFromType type = (code == AirMirrorButtonTag.Upgrade) ? AirPayFromType.RemoteControl : AirPayFromType.RemoteFlow;
						AirHelper.GoGarroVikPremium(type);
						TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.RemoteAndRtcPopupUpgradeClick, "3040102");
						break;
					case AirMirrorButtonTag.Close:
						WhenClose(true, "btnFailure_Activated");
						break;
					case AirMirrorButtonTag.OK:
						if (GoBack != null) GoBack(this, new EventArgs());
						break;
					case AirMirrorButtonTag.UpdateCheck:
						// While devices refresh, the button is disabled and relabelled. The
						// callback runs on the main thread, restores the label and reconnects with
						// the current UseStream.
						btnAddonRedo.Enabled = false;
						setButtonStyle(btnAddonRedo, 0, ResourcesHelper.GetString("Main_Bind_Checking_Text"), false);
						_socket.RefreshDevicesThread((s, ea) => BeginInvokeOnMainThread(() =>
						{
							btnAddonRedo.Enabled = true;
							setButtonStyle(btnAddonRedo, 0, ResourcesHelper.GetString("AirMirror_Update_Check_Button"), false);
							connectDevice(_connectMode, Device.AirMirror.UseStream, true, false, code.ToString());
						}), true, true);
						break;
					case AirMirrorButtonTag.ShowGuid:
						TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorShowGuide);
						AirMirrorGuidController.ShareGuid.ShowWindow(null);
						break;
					case AirMirrorButtonTag.UseNotRoot:
						TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorUseNoRoot);
						// The flag is set before connectDevice so the reconnect sees it.
						this._isUseNotRoot = true;
						this.connectDevice(_connectMode, Device.AirMirror.UseStream, true, false, code.ToString());
						break;
				}
				TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.ClickAirMirrorErrorButton, code.ToString());
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "btnFailure_Activated");
			}
		}
		#endregion
		#region Public Methods
		/// <summary>
		/// Start Connect
		/// </summary>
        public void Start(AirFeatureTypeEnum mode)
        {
            // Without a socket, Start does nothing and _isWhenClose keeps its old value.
            if (_socket == null) return;
            Log.Information("AirMirrorViewController.Start->{0},Device:{1}", mode, Device.Info);
            _isWhenClose = false;
            _connectMode = mode;
            // The first camera start clears the flag at once, so the CameraFirstUse panel is shown
            // only once. Its button is handled in btnFailure_Activated, which then connects.
            if (mode == AirFeatureTypeEnum.Camera && AirConfig.Share.IsFirstStartCamera)
            {
                AirConfig.Share.IsFirstStartCamera = false;
                this.showViewFail(AirMirrorError.CameraFirstUse, "Start", AirMsgType.Unknown);
            }
            else
            {
                // A connect happens only when the screenshot view is not already showing, and
                // CurrentConnect is reset to 0 first.
                if (Device != null && CurrentView != viewScreenshot)
                {
                    var useStream = Device.CanUseStream();
                    Device.AirMirror.CurrentConnect = 0;
                    this.connectDevice(mode, useStream, true, true, "Start");
                }
            }
        }
        #endregion
        /// <summary>
        /// Stops the usage watch and reports the usage time.
        /// </summary>
        /// <param name="isClosed">Whether the window was closed.</param>
        private void closeMirrorWatch(bool isClosed)
        {
            // Runs only if the use watch was started. Finish is called before TotalSeconds is
            // read, so the duration covers the whole session.
            if (Device.AirMirror.UseWatch.IsStarted)
            {
                Device.AirMirror.UseWatch.Finish();
                var displayMode = (int)Device.AirMirror.DisplayMode;
                var connectTime = Device.AirMirror.UseWatch.TotalSeconds;
                // The key depends on the mode and on whether the window was closed or
                // disconnected.
                if (isClosed)
                {
                    if (isRealVdsMode) TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.ScreenshotUseTime, connectTime.ToString());
                    else if (isCameraMode) TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.CameraUseTime, connectTime.ToString());
                    else
                    {
                        TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorUseTime, connectTime.ToString());
                    }
                }
                else
                {
                    if (isRealVdsMode) TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.ScreenshotDisconnectUseTime, connectTime.ToString());
                    else if (isCameraMode) TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.CameraDisconnectUseTime, connectTime.ToString());
                    else TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorDisconnectUseTime, connectTime.ToString());
                }
                // Start and finish times are sent as Unix milliseconds, and both durations are cut
                // to whole seconds by the long cast.
                AirDataCollector.Instance.SendAirMirrorStat(_socket.User.AccountId, Device.DeviceID, AirHelper.Device_Type,
                    DateTimeHelper.ToUnixMilliseconds(Device.AirMirror.ConnectWatch.StartTime), DateTimeHelper.ToUnixMilliseconds(Device.AirMirror.UseWatch.FinishTime),
                    (long)Device.AirMirror.ConnectWatch.TotalSeconds, (long)connectTime, "", Device.AirMirror.TotalTraffic, Device.AirMirror.TotalFrame, Device.AirMirror.HighestSpeed, displayMode);
            }
        }
        /// <summary>
        /// Becomes the responder.
        /// </summary>
        public void BecomeResponder()
		{
            // Focus moves to the text field only when the content scroll view is visible, a window
            // exists and the mode is VNC.
            if (scrvContent.Hidden == false && this.View.Window != null && isVncMode) this.View.Window.MakeFirstResponder(txtContent);
        }
        /// <summary>
        /// Close the AirMirrorController
        /// </summary>
        public void Close(bool askClose = true, Action action = null)
		{
			// A prompt appears only when the screenshot view is showing and askClose is true.
			// Otherwise the controller closes at once with close data posted.
			if (CurrentView == viewScreenshot && askClose)
			{
				switch (AirConfig.Share.AirMirrorCloseType)
				{
					// None asks through an alert sheet. Close skips the prompt. Any other
					// AirMirrorCloseType value does nothing here.
					case AirMirrorCloseType.None:
						if (isRealVdsMode) TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.ScreenShotCloseHint);
						else if (isCameraMode) TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.CameraCloseHint);
						else TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorCloseHint);
						String strUserName = getWindowTitle();
						String msg = String.Format(LocalizationExtensions.LocalString("AirMirror_Selector_Close_Prompt"), strUserName);
						_alert = new AirAlert(msg, LocalizationExtensions.LocalString("Common_Close"), LocalizationExtensions.LocalString("Common_Cancel"), "") { IsWarn = true };
						_alert.Alert.ShowsSuppressionButton = true;
						_alert.Alert.SuppressionButton.Title = ResourcesHelper.GetString("Common_NotAgain");
						_alert.Alert.BeginSheetForResponse(View.Window, (code) =>
						{
							// The suppression checkbox is read inside the sheet callback, after
							// the user has answered.
							var isSelect = _alert.Alert.SuppressionButton.State == NSCellStateValue.On;
							if (code == AirAlert.DefaultButton)
							{
								if (isRealVdsMode) TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.ScreenShotCloseHintDirectClose, isSelect ? "1" : "0");
								else if (isCameraMode) TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.CameraCloseHintDirectClose, isSelect ? "1" : "0");
								else TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorCloseHintDirectClose, isSelect ? "1" : "0");
								// Choosing Close with the checkbox ticked stores Close, so later
								// closes skip the prompt.
								if(isSelect) AirConfig.Share.AirMirrorCloseType = AirMirrorCloseType.Close;
								// Passes false so no close key is collected on top of the hint
								// keys already sent.
								WhenClose(false, "AirMirrorViewController.Close.2");
							}
							// Cancelling only clears _alert and leaves the view open.
							_alert = null;
						});
						break;
					case AirMirrorCloseType.Close:
						WhenClose(true, "AirMirrorViewController.Close.1");
						break;
				}
			}
			else WhenClose(true, "AirMirrorViewController.Close.3");
		}
		#region Event Bus
		public void OnEvent(AirMirrorEventBusArgs e)
		{
			// Only an isrunning event for this same device reaches setIsRunningState.
			if (this.Device.Equals(e.Device) && e.EventType.Compare("isrunning")) this.setIsRunningState();
		}
		public void OnEvent(BindNewDeviceEventArgs e)
		{
			// Replaces the Device reference with the event's instance when the two compare equal.
			if (this.Device.Equals(e.Device)) this.Device = e.Device;
		}
		/// <summary>
		/// Sets the state of the is running.
		/// </summary>
		void setIsRunningState()
		{
		}
        #endregion
        /// <summary>
        /// When close the window
        /// </summary>
        public void WhenClose(bool allowPostcloseData, string fromModule = "")
        {
            // Uses the blocking InvokeOnMainThread, so a background caller waits until the close
            // has run.
            if (!NSThread.IsMain)
            {
                InvokeOnMainThread(() => WhenClose(allowPostcloseData, fromModule));
                return;
            }
            try
            {
                using (NSAutoreleasePool pool = new NSAutoreleasePool())
                {
                    // Set first so the main-thread helpers stop updating the UI during teardown.
                    this._isWhenClose = true;
                    // The socket callback is removed before disconnecting, so no socket messages
                    // reach this controller while it is torn down.
                    if (this._socket != null) this._socket.CallBack -= this.airSocket_CallBack;
                    if (allowPostcloseData)
                    {
                        if (this.isRealVdsMode) TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.ScreenShotClose);
                        else if (this.isCameraMode) TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.CameraClose);
                        else TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorClose);
                    }
                    this.WillDisconnect("");
                    this.afterWhenClose();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirMirrorWindowController.WhenClose");
            }
            finally
            {
                // Removal from AirMirrorManager and onCloseWindow run even if the teardown above
                // throws.
                AirMirrorManager.Shares.Remove(Device.DeviceID, false);
                this.onCloseWindow();
            }
            Log.Debug("AirMirrorViewController.WhenClose->{0}", Device.Info);
        }
		/// <summary>
		/// After when close
		/// </summary>
		void afterWhenClose()
		{
			// Resets display state and releases views, menus, timers and queues; each is set to
			// null after disposal.
			_rtDisplay = CGRect.Empty;
			_currentView = null;
			if (_imgView != null)
			{
				// The image view is stopped before it is disposed.
				_imgView.Stop();
				_imgView.Dispose();
				_imgView = null;
			}
			imgScreenshotObject = null;
			if (_imgAttr != null)
			{
				_imgAttr.Dispose();
				_imgAttr = null;
			}
			// Only a non-inline controller closes its own window. The window controller is cleared
			// and ReleasedWhenClosed is set before Close.
			if (!IsInline && View.Window != null)
			{
				View.Window.WindowController = null;
				View.Window.ReleasedWhenClosed = true;
				View.Window.Close();
			}
			stopWaitVDSAuthTimer();
			setwaitVDSAuth(true);
			closeQualityWindow();
			View.RemoveFromSuperview();
			if (_menuScreenshot != null) _menuScreenshot.Dispose();
			_menuScreenshot = null;
			if (_menuRecord != null) _menuRecord.Dispose();
			_menuRecord = null;
			if (_popoverMore != null) _popoverMore.Dispose();
			_popoverMore = null;
			if (_tmrCloseOperateTip != null) _tmrCloseOperateTip.Dispose();
			_tmrCloseOperateTip = null;
			if (_queueOfScreenshot != null) _queueOfScreenshot.Clear();
			_queueOfScreenshot = null;
        }

        #region Properties
        /// <summary>
        /// The getter clamps a negative count to 0 and stores it back; for example, -1 reads as 0
        /// and the field then holds 0. The setter stores any value unchanged.
        /// </summary>
        int isProgressing
		{
			get
			{
				if (_isProgressing < 0) _isProgressing = 0;
				return _isProgressing;
			}
			set
			{
				_isProgressing = value;
			}
		}
        #endregion
    }
}
