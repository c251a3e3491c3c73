/*
 * Handles user input and annotation tools for a mirrored device screen, and reports and tears down
 * the mirroring session. Key and text events from the text field and the view are turned into VNC
 * text, key and function-key messages on Device.AirMirror. Mouse and gesture events are first
 * mapped from view coordinates to device-resolution coordinates by converttoDeviceScreenPoint,
 * which accounts for rotation, and are then sent as mouse, touch or gesture calls. A mouse-down on
 * the image runs a lock-screen check that samples the latest frame and, if it looks locked, starts
 * an unlock off the UI thread, guarded by the shared _isLockScreen and _isDeblocking flags. A
 * floating colour-tools panel is built as a child window of the view's window and kept in step
 * with the selected drawing item.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Timers;
using AppKit;
using CoreGraphics;
using Foundation;
using ImageIO;
using Newtonsoft.Json;
using ObjCRuntime;
using Serilog;
using SuperSocket.ClientEngine;


namespace GarroVik
{
	public partial class AirMirrorViewController : NSViewController
	{
		/// <summary>
		/// Maps each listed code to a short readable text and passes it on with zero elapsed time.
		/// A code not in the switch keeps an empty text, which sendAirMirrorStat then replaces with
		/// the enum name. Exceptions are logged and swallowed, so a failed report never reaches the
		/// caller.
		/// </summary>
		private void sendVncStat(MCSErrorEnum code)
		{
			try
			{
				var errorText = string.Empty;

				switch (code)
				{
					case MCSErrorEnum.LinkDeviceFail: errorText = "can not link to device."; break;
					case MCSErrorEnum.GetRootNoRoot: errorText = "device doesn't have root."; break;
					case MCSErrorEnum.GetRootRootDeny: errorText = "get root deny."; break;
					case MCSErrorEnum.GetRootTimeout: errorText = "get root timeout."; break;
					case MCSErrorEnum.PluginUpgrade: errorText = "airmirror plugin need to upgrade."; break;
						
					case MCSErrorEnum.WebsocketConnectFailed: errorText = "socket connect to device failed."; break;
					case MCSErrorEnum.CantRecvImage: errorText = "socket can not receive picture data."; break;
					case MCSErrorEnum.WebSocketError: errorText = "socket stop receive data."; break;
						
					case MCSErrorEnum.StopServerFail: errorText = "device stop airmirror server failed."; break;
					case MCSErrorEnum.StartServiceFail: errorText = "device start airmirror server failed."; break;
					case MCSErrorEnum.InitTimeoutButLinked: errorText = "init airmirror timeout. linked"; break;
					case MCSErrorEnum.InitTimeoutButUnlinked: errorText = "init airmirror timeout. not linked"; break;
						
					case MCSErrorEnum.KillAirMirrorFail: errorText = "kill airmirror fail"; break;
					case MCSErrorEnum.StartAirMirrorFail: errorText = "start airmirror fail"; break;
					case MCSErrorEnum.StartWithoutNoRootAirMirrorFail: errorText = "start not-root airmirror failed."; break;
					case MCSErrorEnum.StartServerFromADBFail: errorText = "start airmirror server from adb failed."; break;

					case MCSErrorEnum.Addon_Uninstall: errorText = "addon uninstall"; break;
					case MCSErrorEnum.Addon_UnPermission: errorText = "addon unpermission"; break;
						
					case MCSErrorEnum.RecvImage: errorText = "airmirror connected success."; break;
				}
				sendAirMirrorStat(code, 0, errorText);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirMirrorWindowController.sendConnectResult");
			}
		}

		/// <summary>
		/// Reports the result as a streaming or non-streaming operation, chosen by UseStream, and
		/// counts it as a success only for RecvImage. Mode is 3 once any frame has arrived and 0
		/// before that. Every code except RecvImage is also written to the streaming log with that
		/// mode.
		/// </summary>
		private void sendAirMirrorStat(MCSErrorEnum code, double spend_time, string errorText = "")
		{
			// An empty text falls back to the enum member's name, so every report carries some
			// text.
			if (errorText.IsEmpty()) errorText = code.ToString();
			var mode = Device?.AirMirror.TotalFrame > 0 ? 3 : 0;
			var stream = Device?.AirMirror.UseStream ?? false;
			AirDataCollector.Instance.SendDeviceOpStat(stream ? AirDeviceOpStatEnum.AirMirrorStreaming : AirDeviceOpStatEnum.AirMirror, code == MCSErrorEnum.RecvImage, (int)code, _socket.User, Device, errorText, Device.Status == AirDeviceStatus.Wan);
			if (code != MCSErrorEnum.RecvImage)
				Device.AirMirror.SendStreamingLog(mode, (int)code, errorText);
		}

		/// <summary>
		/// Ends the mirroring session. The closing flag is set and the socket callback is detached
		/// first, so no further socket events reach this controller while threads, timers and
		/// recording are stopped. fromModule is appended to the reason passed to Close.
		/// </summary>
		public void WillDisconnect(string fromModule = "")
		{
			try
			{
				_isWhenClose = true;
				if (_socket != null)
					_socket.CallBack -= airSocket_CallBack;

				abortTransAirMirrorScreenshotThread();
				stopWaitVDSAuthTimer();
				setwaitVDSAuth(true);
				endRecording(false);

				// The handlers are unsubscribed before Close, so screenshot, close or orientation
				// events raised during or after Close do not reach this controller. The two
				// threads are aborted by name, so those names must match the ones used when the
				// threads were started for this DeviceID.
				if (Device != null)
				{
					Device.AirMirror.IsStopped = true;
					Device.AirMirror.Status = AirMirrorStatusEnum.None;
					Device.AirMirror.OpenAudioPlayState = OpenAudioPlayStatusEnum.None;
					Device.AirMirror.ScreenshotCallBack -= airMirror_ScreenshotCallBack;
					Device.AirMirror.CloseVncSocketCallBack -= closeAirMirror_CallBack;
					Device.AirMirror.OrientationChanged -= airMirror_OrientationChanged;
					Device.AirMirror.Close("WillDisconnect->" + fromModule);
					ThreadManager.Shares.Abort("AirMirror." + Device.DeviceID);
					ThreadManager.Shares.Abort("firstImage." + Device.DeviceID);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "WillDisconnect");
			}
		}

		/// <summary>
		/// Sends the first character of the released key only when a frame exists, the lower-left
		/// panel is hidden and VNC mode is on. base.KeyUp runs in every case, even after a logged
		/// exception.
		/// </summary>
		public override void KeyUp(NSEvent theEvent)
		{
			try
			{
				//左下角窗口不显示 且在VNC模式下允许键盘操作
				if (imgScreenshotObject != null && scrvContent.Hidden && isVncMode)
				{
					char theChar = theEvent.Characters.ToCharArray()[0];
					//特殊处理退格键
					if (theChar == 127) theChar = '\b';
					Device.AirMirror.SendVncKeys(theChar);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirMirrorWindowController.KeyUp");
			}
			base.KeyUp(theEvent);
		}

		/// <summary>
		/// Forwards editing and navigation keys only while the text field is empty, so keys used to
		/// edit text typed into the field are not sent. Enter with Shift sends a newline through
		/// the same "A" text prefix that TextChange uses, and plain Enter sends the Enter function
		/// key. Escape and any key not listed leave funStr empty, so nothing is sent for them.
		/// </summary>
		private void txtContent_KeyDown(object sender, tbNSEventArgs e)
		{
			if (imgScreenshotObject != null && txtContent.Value.Length == 0 && isVncMode)
			{
				var funStr = string.Empty;
				switch ((KeyCodeType)e.EventArg.KeyCode)
				{
					case KeyCodeType.EnterReturn:
					case KeyCodeType.EnterEnter:
						// Masking with 0xffff0000 keeps only the device-independent modifier bits.
						// The comparison is an exact match, so Shift+Cmd+Enter takes the else
						// branch.
						if ((((ulong)e.EventArg.ModifierFlags) & 0xffff0000) == (ulong) NSEventModifierMask.ShiftKeyMask)
						{
							Device.AirMirror.SendVncText("A\n");
						}
						else
						{
							Device.AirMirror.SendVncFunctionKeys(MouseFunctionKey.Enter);
						}
						break;
					case KeyCodeType.Delete: funStr = "B1"; break;				// back
					case KeyCodeType.BeginOfLine: funStr = "MH1"; break;	//  be + beginningOfLine
					case KeyCodeType.ForwardDelete: funStr = "D1"; break;	//  → + delete
					case KeyCodeType.EndOfLine: funStr = "ME1"; break;			//  end + endOfLine
					case KeyCodeType.Left: funStr = "ML1"; break;				// ←
					case KeyCodeType.Right: funStr = "MR1"; break;				// →
					case KeyCodeType.Down: funStr = "MD1"; break;				// ↓
					case KeyCodeType.Up: funStr = "MU1"; break;					// ↑
					case KeyCodeType.Escape: break;								//  esc
				}
				if (funStr.IsNotEmpty()) Device.AirMirror.SendVncText(funStr);
			}
		}

		/// <summary>
		/// Maps a direction index (0 Up, 1 Left, 2 Down, 3 Right) to the key to send for the
		/// current rotation. Adding 4 keeps the value non-negative before the modulo. Example:
		/// keyIndex 0 with RealRotation casting to 1 gives (0+4-1)%4 = 3, which is Right.
		/// </summary>
		MouseFunctionKey rotateKeys(int keyIndex){
			var keys = new[] { MouseFunctionKey.Up, MouseFunctionKey.Left, MouseFunctionKey.Down, MouseFunctionKey.Right };
			var index = (keyIndex + 4 - (int)RealRotation) % 4;
			return keys[index];
		}

		/// <summary>
		/// The field works as a capture buffer. Its content is read and cleared at once, so the
		/// next change carries only new characters, and the content is sent with an "A" prefix.
		/// Clearing it also leaves the field empty, which txtContent_KeyDown requires before it
		/// forwards navigation keys.
		/// </summary>
		private void txtContent_TextChange(object sender, EventArgs e)
		{
			if (imgScreenshotObject != null && !isRealVdsMode)
			{
				var strKeys = txtContent.Value;

				txtContent.Value = string.Empty;

				if (strKeys.Length > 0)
					Device.AirMirror.SendVncText("A" + strKeys);
			}
		}

		/// <summary>
		/// Handles Command-only shortcuts. a, c and x each send a fixed three-byte ASCII command.
		/// It returns false in every case, so the key equivalent is never reported as handled.
		/// </summary>
		private bool txtContent_KeyEquivalent(NSEvent theEvent)
		{
			//快捷键start
			if (_imgScreenshot != null && (((ulong)theEvent.ModifierFlags) & 0xffff0000) == (ulong)NSEventModifierMask.CommandKeyMask)
			{
				switch (theEvent.CharactersIgnoringModifiers)
				{
					case "a":
						var byteArray = new byte[] { 83, 65, 49 };
						Device.AirMirror.SendVncText(new ASCIIEncoding().GetString(byteArray));
						break;
					case "c":
						byteArray = new byte[] { 67, 67, 49 };
						Device.AirMirror.SendVncText(new ASCIIEncoding().GetString(byteArray));
						break;
					case "x":
						byteArray = new byte[] { 67, 88, 49 };
						Device.AirMirror.SendVncText(new ASCIIEncoding().GetString(byteArray));
						break;
				}
			}
			//快捷键end
			return false;
		}

		/// <summary>
		/// Tracks Shift for the device. Shift alone sets ShiftOn and sends "SS1". Any later flag
		/// change while ShiftOn is set sends "SE1" once and clears the flag, so a release message
		/// is only sent after a press.
		/// </summary>
		private void txtContent_FlagsChanged(object sender, NSEvent theEvent)
		{
			if (imgScreenshotObject != null && isVncMode)
			{
				if ((((ulong)theEvent.ModifierFlags) & 0xffff0000) == (ulong)NSEventModifierMask.ShiftKeyMask)
				{
					Device.AirMirror.ShiftOn = true;
					Device.AirMirror.SendVncText("SS1");
				}
				else if (Device.AirMirror.ShiftOn)
				{
					Device.AirMirror.ShiftOn = false;
					Device.AirMirror.SendVncText("SE1");
				}
			}
		}

		/// <summary>
		/// Converts a window point into image-view coordinates, then scales it by the ratio of
		/// device resolution to view frame. Example for Normal: frame 360×640, resolution
		/// 1080×1920, location (180,160) gives X = 1080×0.5 = 540 and Y = 1920 − 1920×0.25 = 1440.
		/// A rotation outside the four cases returns CGPoint.Empty.
		/// </summary>
		private CGPoint converttoDeviceScreenPoint(CGPoint locationPoint)
		{
			var location = imgScreenshot.ConvertPointFromView(locationPoint, null);
			var pt = CGPoint.Empty;
			var frame = imgScreenshot.Frame;

			var rotation = RealRotation;
			var width = _realResolution.Width;
			var height = _realResolution.Height;
			// When the addon is on and not streaming, rotation is the manual rotation plus the
			// screen rotation, mod 4, in place of RealRotation.
			if (Device.AirMirror.Addon_StatusIsOn && !Device.AirMirror.UseStream)
			{
				rotation = (ScreenRotationEnum)(((int)_manualRotation + (int)screenRotation) % 4);
			}

			switch (rotation)
			{
				case ScreenRotationEnum.Normal:
					//换算机器坐标
					pt.X = width * (location.X / frame.Width);
					//Mac的Y坐标和iOS的Y相反
					pt.Y = height - (height * (location.Y / frame.Height));
					break;
				// The rotated cases swap axes, so the view's vertical fraction drives device X.
				// Bottom flips X only, and Right flips both axes.
				case ScreenRotationEnum.Left:
					pt.X = width * (location.Y / frame.Height);
					pt.Y = height * (location.X / frame.Width);
					break;
				case ScreenRotationEnum.Bottom:
					pt.X = width - (width * (location.X / frame.Width));
					pt.Y = height * (location.Y / frame.Height);
					break;
				case ScreenRotationEnum.Right:
					pt.X = width - (width * (location.Y / frame.Height));
					pt.Y = height - (height * (location.X / frame.Width));
					break;
			}

			return pt;
		}

		/// <summary>
		/// Read live from viewTools, so the drag limits below follow any change to the toolbar's
		/// size.
		/// </summary>
		private nfloat toolbarHeight => viewTools.Frame.Height;

		/// <summary>
		/// Pans the enlarged image by dragging. MouseDown stores the anchor point. Each MouseMove
		/// shifts the image origin by the distance from the anchor, clamps it, then resets the
		/// anchor, so each move applies only its own increment.
		/// </summary>
		private void moveimgScreenShot(AirMouseEventArgs e)
		{
			if (e.MouseEventType == MouseEventTypeEnum.MouseDown)
			{
				_ptMouseDown = e.Location;
			}
			else if (e.MouseEventType == MouseEventTypeEnum.MouseMove)
			{
				var offsetX = e.Location.X - _ptMouseDown.X;
				var offsetY = e.Location.Y - _ptMouseDown.Y;

				var imgSP = imgScreenshot.Frame.Location;
				var imgSZ = imgScreenshot.Frame.Size;
				var viewSSZ = viewScreenshot.Frame;
				imgSP = new CGPoint(imgSP.X + offsetX, imgSP.Y + offsetY);

				// The left edge may not move right of 0. Example: origin X −50 dragged +80 gives
				// 30; if the image is wider than the view, X becomes 0, otherwise the image keeps
				// its current X.
				if (imgSP.X > 0)
				{
					if (imgSZ.Width > viewSSZ.Width)
						imgSP.X = 0;
					else
						imgSP.X = imgScreenshot.Frame.Location.X;
				}
				//当前图片高大于有区域高user移动过 部分图片超过toolbar
				if (imgSP.Y > toolbarHeight && imgSZ.Height + toolbarHeight >= viewSSZ.Height)
				{
					imgSP.Y = toolbarHeight;
				}
				// Caps Y at the image height plus the toolbar height.
				if (imgSP.Y > imgSZ.Height + toolbarHeight)
				{
					imgSP.Y = imgSZ.Height + toolbarHeight;
				}

				//当前图片宽度小于有效区域时，不能超出图片右边的 位置,user移出动过
				if (imgSP.X < 0 && Math.Abs(imgSP.X) + viewSSZ.Width > imgSZ.Width)
				{
					// When the drag would pull the right edge inside the view, an image narrower
					// than the view keeps its current X. A wider image is pinned so its right edge
					// meets the view's right edge: X = viewWidth − imageWidth.
					if (imgSZ.Width < viewSSZ.Width)
						imgSP.X = imgScreenshot.Frame.Location.X;
					else
						imgSP.X = viewSSZ.Width - imgSZ.Width;
				}
				//当前图片高度小于有区域高user移动过 部分图片超出toolbar
				if (imgSP.Y < toolbarHeight && Math.Abs(imgSP.Y) + viewSSZ.Height > imgSZ.Height)
				{
					imgSP.Y = viewSSZ.Height - imgSZ.Height;
				}
				//当前图片高度小于显示区域的话，就在当前图片不动
				if (imgSZ.Height < viewSSZ.Height - toolbarHeight)
				{
					imgSP.Y = imgScreenshot.Frame.Location.Y;
				}
				// Resetting the anchor after each move keeps the offsets incremental rather than
				// cumulative from the MouseDown point.
				_ptMouseDown = e.Location;
				imgScreenshot.SetFrameOrigin(imgSP);
			}
		}

		/// <summary>
		/// Places the floating panel just right of the view and centred vertically. The point is
		/// converted to content-view coordinates, then shifted by the window origin to get screen
		/// coordinates; _colorToolsSplitWidth is the horizontal gap. Nothing happens if no panel
		/// exists.
		/// </summary>
		void moveColorTools()
		{
			if (_colorTools == null) return;
			try
			{
				var colorToolSZ = _colorTools.Frame.Size;
				var colorTooImglOP = View.ConvertPointToView(new CGPoint(View.Frame.Width, (View.Frame.Height - colorToolSZ.Height) / 2), View.Window.ContentView);
				colorTooImglOP = new CGPoint(View.Window.Frame.X + colorTooImglOP.X + _colorToolsSplitWidth, View.Window.Frame.Y + colorTooImglOP.Y);
				_colorTools.SetFrame(new CGRect(colorTooImglOP, colorToolSZ), true);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "MoveColorTools");
			}
		}

		/// <summary>
		/// Text mode gives a 38×210 panel that shows the font-size button and hides the pen
		/// buttons; any other mode gives 38×260 with pens. If viewColor already has that size and a
		/// panel exists, nothing is rebuilt.
		/// </summary>
		void showColorTools(bool showTextFontSize = false, int textFontSize = 0)
		{
			try
			{
				var colorToolsSize = CGSize.Empty;
				if (showTextFontSize)
					colorToolsSize = new CGSize(38, 210);
				else
					colorToolsSize = new CGSize(38, 260);
				// Set before the early return, so a repeat call still updates the font size. A
				// value of 0 leaves the title unchanged.
				if (textFontSize != 0)
					btnTextFontSize.Title = textFontSize.ToString();

				if (viewColor.Frame.Size.Equals(colorToolsSize) && _colorTools != null) return;
				viewColor.SetFrameSize(colorToolsSize);
				btnPen4.Hidden = showTextFontSize;
				btnPen6.Hidden = showTextFontSize;
				btnPen10.Hidden = showTextFontSize;
				btnTextFontSize.Hidden = !showTextFontSize;
				// viewColor is detached first so the same view can be hosted again in the new
				// panel.
				viewColor.RemoveFromSuperview();

				var colorToolsFrameOrigin = View.ConvertPointToView(new CGPoint(View.Frame.Width, (View.Frame.Height - colorToolsSize.Height) / 2), View.Window.ContentView);
				colorToolsFrameOrigin = new CGPoint(View.Window.Frame.X + colorToolsFrameOrigin.X + _colorToolsSplitWidth, View.Window.Frame.Y + colorToolsFrameOrigin.Y);

				// An existing panel's position is reused over the computed default, so a panel the
				// user has moved stays where they put it.
				if (_colorTools != null)
				{
					colorToolsFrameOrigin = _colorTools.Frame.Location;
					_colorTools.Close();
					_colorTools.Dispose();
					_colorTools = null;
				}

				_colorTools = new tbPanel(new CGRect(colorToolsFrameOrigin, colorToolsSize), NSWindowStyle.UtilityWindow | NSWindowStyle.NonactivatingPanel, NSBackingStore.Buffered, true)
				{
					Level = NSWindowLevel.ModalPanel,
					HasShadow = true,
					BackgroundColor = ThemeColor.White,
					BecomesKeyOnlyIfNeeded = true,
					MovableByWindowBackground = true,
					HidesOnDeactivate = false
				};
				_colorTools.UseAquaAppearnce();
				// viewColor is inserted into the panel's frame view below its first subview, and
				// then moved to the origin.
				_colorTools.ContentView.Superview.AddSubview(viewColor, NSWindowOrderingMode.Below, _colorTools.ContentView.Superview.Subviews[0]);

				View.Window.AddChildWindow(_colorTools, NSWindowOrderingMode.Above); //添加子窗口，是两个窗口可以一起移动
				viewColor.SetFrameOrigin(CGPoint.Empty);
				viewColor.NeedsDisplay = true;
				_colorTools.BecomeKeyWindow();
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "showColorTools");
			}
		}

		/// <summary>
		/// Acts as a radio group: the given button is turned on and the others off. Any open colour
		/// panel is closed, including when the custom-colour button is the one chosen.
		/// </summary>
		void setColorButtonState(NSButton button)
		{
			var buttons = new[] { btnSOSRed, btnSOSBlue, btnSOSBlack, btnSOSYellow, btnSOSGray, btnSOSColorPanel };
			button.State = NSCellStateValue.On;
			foreach (var b in buttons)
			{
				if (!b.Equals(button))
				{
					b.State = NSCellStateValue.Off;
				}
			}
			if (_colorPanel != null) _colorPanel.Close();
		}

		/// <summary>
		/// Syncs the toolbar and the image view with a drawing item. Text items also push their
		/// font size. A colour that matches none of the five theme colours selects the
		/// custom-colour button. Pen width Mini selects btnPen4, Small selects btnPen6, and any
		/// other width selects btnPen10.
		/// </summary>
		void setDrawStyle(ScreenshotImageDrawItem drawItem)
		{
			var imageView = displayImageView;
			if (drawItem.DrawType == ScreenshotImageDrawItemTypeEnum.Text)
			{
				btnTextFontSize.Title = drawItem.FontSize.ToString();
				imageView.DrawFontSize = drawItem.FontSize;
			}

			if (drawItem.Color.Equals(ThemeColor.Black))
				setColorButtonState(btnSOSBlack);
			else if (drawItem.Color.Equals(ThemeColor.BlueColor))
				setColorButtonState(btnSOSBlue);
			else if (drawItem.Color.Equals(ThemeColor.Gray))
				setColorButtonState(btnSOSGray);
			else if (drawItem.Color.Equals(ThemeColor.Red))
				setColorButtonState(btnSOSRed);
			else if (drawItem.Color.Equals(ThemeColor.YellowColor))
				setColorButtonState(btnSOSYellow);
			else
				setColorButtonState(btnSOSColorPanel);

			if (drawItem.PenLineWidth == DrawPenWidthEnum.Mini)
				setPenButtonState(btnPen4);
			else if (drawItem.PenLineWidth == DrawPenWidthEnum.Small)
				setPenButtonState(btnPen6);
			else
				setPenButtonState(btnPen10);

			imageView.DrawColor = drawItem.Color;
			imageView.PenLineWidth = drawItem.PenLineWidth;
		}

		void setPenButtonState(NSButton button)
		{
			var buttons = new[] { btnPen4, btnPen6, btnPen10 };
			button.State = NSCellStateValue.On;
			foreach (var b in buttons)
			{
				if (!b.Equals(button))
				{
					b.State = NSCellStateValue.Off;
				}
			}
		}

		/// <summary>
		/// A non-null sender is cast to a drawing item. The panel is rebuilt for that item only
		/// when its type differs from the current tool type, and the item's style is then applied.
		/// With a null sender, the panel is shown for the current tool type.
		/// </summary>
		private void imgScreenShot_SelectionChanged(object sender, EventArgs e)
		{
			try
			{
				var imageView = displayImageView;
				if (sender != null)
				{
					var drawItem = sender.ToObject<ScreenshotImageDrawItem>();
					if (drawItem.DrawType != imageView.DrawGraphicsType)
					{
						if (drawItem.DrawType == ScreenshotImageDrawItemTypeEnum.Text)
							showColorTools(true);
						else
							showColorTools(false);

					}
					setDrawStyle(drawItem);
				}
				else
				{
					if (imageView.DrawGraphicsType == ScreenshotImageDrawItemTypeEnum.Text)
						showColorTools(true);
					else
						showColorTools();
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "imgScreenShot_SelectionChanged");
			}
		}

		/// <summary>
		/// Skipped when the device supports multi-gesture. Both points are converted to device
		/// coordinates. Scroll directions are remapped for rotation before use: Left turns each one
		/// step, Bottom reverses it, and Right turns it one step the other way. e.GestureType is
		/// changed in place, and that changed value is what gets sent.
		/// </summary>
		private void imgScreenshot_MousePressEvent(object sender, GestureEventArgs e)
		{
			if (Device.AirMirror.IsSupportMulitGesture) return;
			var ptDst = converttoDeviceScreenPoint(e.StartPoint);
			var ptSrc = converttoDeviceScreenPoint(e.EndPoint);
			var gesture = e.GestureType;
			if (gesture == GestureTypeEnum.LeftScroll || gesture == GestureTypeEnum.UpScroll || gesture == GestureTypeEnum.RightScroll || gesture == GestureTypeEnum.DownScroll)
			{
				switch (RealRotation)
				{
					case ScreenRotationEnum.Left:
						switch (e.GestureType)
						{
							case GestureTypeEnum.LeftScroll: e.GestureType = GestureTypeEnum.UpScroll; break;
							case GestureTypeEnum.UpScroll: e.GestureType = GestureTypeEnum.RightScroll; break;
							case GestureTypeEnum.RightScroll: e.GestureType = GestureTypeEnum.DownScroll; break;
							case GestureTypeEnum.DownScroll: e.GestureType = GestureTypeEnum.LeftScroll; break;
						}
						break;
					case ScreenRotationEnum.Bottom:
						switch (e.GestureType)
						{
							case GestureTypeEnum.LeftScroll: e.GestureType = GestureTypeEnum.RightScroll; break;
							case GestureTypeEnum.UpScroll: e.GestureType = GestureTypeEnum.DownScroll; break;
							case GestureTypeEnum.RightScroll: e.GestureType = GestureTypeEnum.LeftScroll; break;
							case GestureTypeEnum.DownScroll: e.GestureType = GestureTypeEnum.UpScroll; break;
						}
						break;
					case ScreenRotationEnum.Right:
						switch (e.GestureType)
						{
							case GestureTypeEnum.LeftScroll: e.GestureType = GestureTypeEnum.DownScroll; break;
							case GestureTypeEnum.UpScroll: e.GestureType = GestureTypeEnum.LeftScroll; break;
							case GestureTypeEnum.RightScroll: e.GestureType = GestureTypeEnum.UpScroll; break;
							case GestureTypeEnum.DownScroll: e.GestureType = GestureTypeEnum.RightScroll; break;
						}
						break;
				}
			}
			if (Device.AirMirror.Addon_StatusIsOn)
			{
				// The call returns a status code and runs on a named shared thread. Any status
				// other than 1 is shown as a tip.
				ThreadManager.Shares.Start("SetPerformGesture", () =>
				{
					var result = Device.AirMirror.SetPerformGesture((int)e.GestureType, (int)ptDst.X, (int)ptDst.Y, (int)ptSrc.X, (int)ptSrc.Y, e.Duration);
					if (result != 1)
					{
						showPerformActionTip(result);
					}
				});
			}
			else
			{
				// Without the addon, only the start point is sent, with 0 as the last argument.
				Device.PipeWebSocket.SendRemoteSupportGesture(e.GestureType, (int)ptDst.X, (int)ptDst.Y, 0);
			}
		}

		/// <summary>
		/// Ignored during screenshot editing, real VDS mode and camera mode. The device point is
		/// clamped to zero or more and rounded to integers before it replaces e.Location.
		/// </summary>
		private void imgScreenShot_MouseEvent(object sender, AirMouseEventArgs e)
		{
			var imageView = sender.ToObject<tbScreenshotImageView>();
			if (isScreenshotOperate || isRealVdsMode || isCameraMode) return;
			//获得机器点击位置
			var pt = converttoDeviceScreenPoint(e.Location);
			if (pt.Y <= 0) pt.Y = 0;
			if (pt.X <= 0) pt.X = 0;
			e.Location = pt.ToInt();

			//ctrl操作处理
			if (e.HasOtherPoint)
			{
				//计算对应坐标
				var design = new CGPoint(_realResolution.Width / 2, _realResolution.Height / 2).ToInt();
				var ptX = pt.X;
				var ptY = pt.Y;
				// Both branches reflect the point through the screen centre, giving 2c − p.
				// Example: resolution 1080×1920, centre (540,960), point (400,1000) gives the
				// other point (680,920).
				if (ptX < design.X)
					ptX = design.X + (design.X - ptX);
				else
					ptX = design.X - (ptX - design.X);

				if (ptY < design.Y)
					ptY = design.Y + (design.Y - ptY);
				else
					ptY = design.Y - (ptY - design.Y);
				e.OtherLocation = new CGPoint(ptX, ptY);
			}

			if (e.MouseEventType == MouseEventTypeEnum.MouseDown)
			{
				// A mouse-down first runs the lock check and, if needed, the unlock.
				if (Device != null)
					deblockingScreen();
			}
			else if (e.MouseEventType == MouseEventTypeEnum.MouseMove)
			{
				e.CrossTime = 1;
			}

			// Older GarroVik versions, and addon devices without multi-gesture, get mouse events;
			// all others get touch events.
			if (AirDevice_Extensions.IsLessGarroVik321(Device) || (Device.AirMirror.HasSupportAddon && !Device.AirMirror.IsSupportMulitGesture))
			{
				Device.AirMirror.SendVncMouseEvent(e);
			}
			else
			{
				Device.AirMirror.SendVncTouchEvent(e);
			}
		}

		/// <summary>
		/// Samples the middle row, then the middle column, of the current frame. A 1080×1920 frame
		/// checks up to 1080+1920 pixels. It returns true only if every readable pixel has red,
		/// green and blue each below 1. The first pixel that fails returns false at once. Null
		/// colours are skipped. An exception is logged and the value reached so far is returned.
		/// </summary>
		bool checkLockScreen()
		{
			var isLock = false;
			try
			{
				if (imgScreenshotObject != null)
				{
					// The autorelease pool drains the native objects created while sampling.
					using (var pool = new NSAutoreleasePool())
					{
						var bitmap = new NSBitmapImageRep(imgScreenshotObject.CGImage);
						var screenSZ = imgScreenshotObject.Size;
						NSColor color;
						nfloat red, green, blue, alpha;
						var width = (int)screenSZ.Width;
						var height = (int)screenSZ.Height;
						var half_width = width / 2;
						var half_height = height / 2;
						for (var i = 0; i < width; i++)
						{
							color = bitmap.ColorAt(i, half_height);
							if (color == null) continue;
							color.GetRgba(out red, out green, out blue, out alpha);
							isLock = red < 1 && green < 1 && blue < 1 && alpha <= 1;
							if (!isLock) return isLock;
						}
						for (var i = 0; i < height; i++)
						{
							color = bitmap.ColorAt(half_width, i);
							if (color == null) continue;
							color.GetRgba(out red, out green, out blue, out alpha);
							isLock = red < 1 && green < 1 && blue < 1 && alpha <= 1;
							if (!isLock) return isLock;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirMirrorWindowController.checkLockScreen");
			}
			return isLock;
		}

		/// <summary>
		/// A known lock is cached in _isLockScreen and is not checked again. _isDeblocking lets
		/// only one unlock run at a time.
		/// </summary>
		void deblockingScreen()
		{
			if (!_isLockScreen)
				_isLockScreen = checkLockScreen();
			if (_isLockScreen && !_isDeblocking)
			{
				_isDeblocking = true;
				Log.Information("AirMirrorWindowController->Screen is locked, accept mouse left click, will unlock the phone");
				if (Device.AirMirror.Addon_StatusIsOn)
				{
					ThreadManager.Shares.Start("SetPerformAction.Slideup_Unlock", () =>
					{
						var result = Device.AirMirror.SetPerformAction(PerformActionEnum.Screen_On);
						// A result of 0 keeps the locked flag set, so the next click tries to
						// unlock again without checking the frame again.
						_isLockScreen = (result == 0);
						_isDeblocking = false;
					});
				}
				else
				{
					var bgWorker = new System.ComponentModel.BackgroundWorker();
					bgWorker.DoWork += new System.ComponentModel.DoWorkEventHandler((s, ea) =>
					  {
						  ea.Result = Device.AirMirror.DeblockingScreen();
					  });
					// On completion the flag is cleared, and the frame is checked again only if
					// the unlock failed. _isDeblocking is reset last so a new attempt can start.
					bgWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler((s, ea) =>
					{
						try
						{
							var result = (bool)ea.Result;
							Log.Information("AirMirrorWindowController->Unlock Result: {0}", result);
							_isLockScreen = false;
							if (!result)
								_isLockScreen = checkLockScreen();
							_isDeblocking = false;
						}
						catch (Exception ex)
						{
							Log.Warning(ex, "AirMirrorWindowController.btnHome_Action");
						}
					});
					bgWorker.RunWorkerAsync();
				}
			}
		}

		/// <summary>
		/// Maps the camera orientation to the degrees passed to SaveCameraImage: 0→90, 1→0, 2→270,
		/// 3→180, and any other value stays 0. When the original orientation is −3, the value is
		/// remapped first. For camera 0, orientation 1 becomes 3 and gives 180. For other cameras,
		/// only 0 and 2 swap.
		/// </summary>
		NSData cameraSavePic()
		{
			var degress = 0;
			var Orientation = Device.AirMirror.CameraOrientation;
			if (Device.AirMirror.CameraOriginalOrientation == -3)
			{
				if (Device.AirMirror.CameraCurrentID == 0)
				{
					if (Orientation == 0) Orientation = 2;
					else if (Orientation == 1) Orientation = 3;
					else if (Orientation == 3) Orientation = 1;
					else Orientation = 0;
				}
				else
				{
					if (Orientation == 0) Orientation = 2;
					else if (Orientation == 2) Orientation = 0;
				}
			}

			switch (Orientation)
			{
				case 0:
					degress = 90;
					break;
				case 1:
					degress = 0;
					break;
				case 2:
					degress = 270;
					break;
				case 3:
					degress = 180;
					break;
			}
			return Device.AirMirror.SaveCameraImage(degress);
		}
		/// <summary>
		/// The setter disables most toolbar buttons while a screenshot is being edited and enables
		/// them again afterwards. Refresh is enabled only if the mirror is also paused.
		/// </summary>
		bool isScreenshotOperate
		{
			get
			{
				return _isScreenshot;
			}
			set
			{
				_isScreenshot = value;
				btnMore.Enabled = !value;
				btnScreenshot.Enabled = !value;
				btnScreenshotMore.Enabled = !value;
				btnRefresh.Enabled = !value && Device.AirMirror.IsPause;
				btnPause.Enabled = !value;
				btnTurnLeft.Enabled = !value;
				btnRecord.Enabled = !value;
				btnResolution.Enabled = !value;
				btnSwitch.Enabled = !value;
				btnBack.Enabled = !value;
				btnIme.Enabled = !value;
				btnHome.Enabled = !value;
				setCameraButtonState(!value, "isScreenshotOperate");
				btnMore.NeedsDisplay = true;
				btnScreenshot.NeedsDisplay = true;
				btnHome.NeedsDisplay = true;
				btnPause.NeedsDisplay = true;
				btnTurnLeft.NeedsDisplay = true;
				btnRecord.NeedsDisplay = true;
				btnResolution.NeedsDisplay = true;
				btnIme.NeedsDisplay = true;
				btnSwitch.NeedsDisplay = true;
				btnSwitchCamera.NeedsDisplay = true;
				btnCameraFlash.NeedsDisplay = true;
				btnBack.NeedsDisplay = true;
				// On leaving edit mode, the screenshot view is laid out again and the current
				// frame, if any, is drawn again at the real rotation.
				if (!value)
				{
					//重新计算image 大小最佳状态
					showviewScreenshot(_rtDisplay, "", true);
					if (imgScreenshotObject != null)
						displayImage(RealRotation, true, true);
				}
			}
		}
	}
}
