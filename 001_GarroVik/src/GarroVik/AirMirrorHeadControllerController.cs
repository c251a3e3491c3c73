/*
 * Drives an AppKit view controller that lets the user pick, for one device, among the IME, virtual
 * display, mirror and camera features, and then hosts the chosen feature's view inside itself. Two
 * swap points hold the shared state. setCurrentView puts one top-level panel (the selector or the
 * shower) into View and records its key in Identify. setCurrentContentView puts one child view
 * into viewContent and decides whether btnMoveToWindow is visible. Button handlers,
 * AirMirrorViewController events and AirSocket callbacks move the screen between these states;
 * AwakeFromNib must run first to set titles, layout, images and handlers, and WhenClose drops the
 * socket subscription taken in the constructor.
 */
using System;
using AppKit;
using SeldeVia;
using Foundation;
using System.Collections.Generic;
using CoreGraphics;
using System.Linq;

namespace GarroVik
{
	/// <summary>
	/// Implements ICWindow, but several of its members return null or false or have empty bodies;
	/// the lifecycle work sits in Active, Deactivate and WhenClose.
	/// </summary>
	[Register("AirMirrorHeadControllerController")]
	public class AirMirrorHeadControllerController : NSViewController, ICWindow
	{
		#region Private Variables

		/// <summary>
		/// Top-level panel placed by setCurrentView; it is removed from View before the next one is
		/// added, so that method keeps at most one panel attached.
		/// </summary>
		private NSView _currentView;
		/// <summary>
		/// View hosted inside viewContent by setCurrentContentView; it is detached on each swap.
		/// </summary>
		private NSView _currentContentView;
		/// <summary>
		/// Supplies CallBack events, the user's device list and the usage limits read in
		/// btnConnect_Activated. It may be null, which the constructor and WhenClose check.
		/// </summary>
		private AirSocket _socket;
		/// <summary>
		/// The device this controller serves; socket and mirror events are compared against it, and
		/// those for other devices are ignored.
		/// </summary>
		private AirDevice _device;
		/// <summary>
		/// Created on the first IME click for a device that fails the version check, and reused
		/// afterwards with refreshed text.
		/// </summary>
		private FunctionLimitController _imeFLC;
		/// <summary>
		/// Keys stored in Identify to record which panel is showing; btnBack_Activated and
		/// setCurrentContentView branch on them.
		/// </summary>
		private const string _mainKey = "main";
		private const string _imeKey = "ime";
		private const string _mirrorKey = "mirror";
		private const string _cameraKey = "camera";
		/// <summary>
		/// When Identify holds this key, btnBack_Activated only returns to the selector.
		/// </summary>
		private const string _guidKey = "guid";
		#endregion

		#region Constructors

		// Called when created from unmanaged code
		public AirMirrorHeadControllerController(IntPtr handle) : base(handle)
		{
			Initialize();
		}
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public AirMirrorHeadControllerController(NSCoder coder)
			: base(coder)
		{
			Initialize();
		}
		// Call to load from the XIB/NIB file
		public AirMirrorHeadControllerController(AirSocket socket, AirDevice device)
			: base("AirMirrorHeadController", NSBundle.MainBundle)
		{
			_socket = socket;
			_device = device;
			if (_socket != null)
			{
				// Unsubscribing first means the handler stays attached once even if this runs
				// again on the same instance; WhenClose removes it.
				_socket.CallBack -= airSocket_CallBack;
				_socket.CallBack += airSocket_CallBack;
			}
			Initialize();
		}

		// Shared initialization code
		private void Initialize()
		{

		}
		#endregion

		#region Outlets

		[Outlet]
		private NSButton btnBack { get; set; }

		[Outlet]
		private NSButton btnCallback { get; set; }

		[Outlet]
		private NSButton btnCameraSetGuid { get; set; }

		[Outlet]
		private NSButton btnImeSetGuid { get; set; }

		[Outlet]
		private NSButton btnMirrorSetGuid { get; set; }

		[Outlet]
		private NSButton btnMoveToWindow { get; set; }

		[Outlet]
		private NSButton btnVDSSetGuid { get; set; }

		[Outlet]
		private NSImageView imgCameraGuid { get; set; }

		[Outlet]
		private NSImageView imgError { get; set; }

		[Outlet]
		private NSImageView imgIMEGuid { get; set; }

		[Outlet]
		private NSImageView imgMirrorGuid { get; set; }

		[Outlet]
		private NSImageView imgVDSGuid { get; set; }

		[Outlet]
		private NSTextField lblAirMirrorCallbackTitle { get; set; }

		[Outlet]
		private NSTextField lblCameraGuid { get; set; }

		[Outlet]
		private NSTextField lblIMEGuid { get; set; }

		[Outlet]
		private NSTextField lblMirrorGuid { get; set; }

		[Outlet]
		private NSTextField lblShownerTitle { get; set; }

		[Outlet]
		private NSTextField lblVDSGuid { get; set; }

		[Outlet]
		private NSView viewContent { get; set; }

		[Outlet]
		private NSView viewError { get; set; }

		[Outlet]
		private NSView viewPrompt { get; set; }

		[Outlet]
		private NSView viewSelectorGuid { get; set; }

		[Outlet]
		private NSView viewSeletor { get; set; }

		[Outlet]
		private NSView viewShowner { get; set; }

		[Outlet]
		private NSView viewShownerTool { get; set; }

		/// <summary>
		/// Disposes each non-null outlet and sets it to null, so a second call does nothing.
		/// </summary>
		private void ReleaseDesignerOutlets()
		{
			if (btnBack != null)
			{
				btnBack.Dispose();
				btnBack = null;
			}
			if (btnCallback != null)
			{
				btnCallback.Dispose();
				btnCallback = null;
			}
			if (btnCameraSetGuid != null)
			{
				btnCameraSetGuid.Dispose();
				btnCameraSetGuid = null;
			}
			if (btnImeSetGuid != null)
			{
				btnImeSetGuid.Dispose();
				btnImeSetGuid = null;
			}
			if (btnMirrorSetGuid != null)
			{
				btnMirrorSetGuid.Dispose();
				btnMirrorSetGuid = null;
			}
			if (btnMoveToWindow != null)
			{
				btnMoveToWindow.Dispose();
				btnMoveToWindow = null;
			}
			if (btnVDSSetGuid != null)
			{
				btnVDSSetGuid.Dispose();
				btnVDSSetGuid = null;
			}
			if (imgCameraGuid != null)
			{
				imgCameraGuid.Dispose();
				imgCameraGuid = null;
			}
			if (imgError != null)
			{
				imgError.Dispose();
				imgError = null;
			}
			if (imgIMEGuid != null)
			{
				imgIMEGuid.Dispose();
				imgIMEGuid = null;
			}
			if (imgMirrorGuid != null)
			{
				imgMirrorGuid.Dispose();
				imgMirrorGuid = null;
			}
			if (imgVDSGuid != null)
			{
				imgVDSGuid.Dispose();
				imgVDSGuid = null;
			}
			if (lblAirMirrorCallbackTitle != null)
			{
				lblAirMirrorCallbackTitle.Dispose();
				lblAirMirrorCallbackTitle = null;
			}
			if (lblCameraGuid != null)
			{
				lblCameraGuid.Dispose();
				lblCameraGuid = null;
			}
			if (lblIMEGuid != null)
			{
				lblIMEGuid.Dispose();
				lblIMEGuid = null;
			}
			if (lblMirrorGuid != null)
			{
				lblMirrorGuid.Dispose();
				lblMirrorGuid = null;
			}
			if (lblShownerTitle != null)
			{
				lblShownerTitle.Dispose();
				lblShownerTitle = null;
			}
			if (lblVDSGuid != null)
			{
				lblVDSGuid.Dispose();
				lblVDSGuid = null;
			}
			if (viewContent != null)
			{
				viewContent.Dispose();
				viewContent = null;
			}
			if (viewError != null)
			{
				viewError.Dispose();
				viewError = null;
			}
			if (viewPrompt != null)
			{
				viewPrompt.Dispose();
				viewPrompt = null;
			}
			if (viewSelectorGuid != null)
			{
				viewSelectorGuid.Dispose();
				viewSelectorGuid = null;
			}
			if (viewSeletor != null)
			{
				viewSeletor.Dispose();
				viewSeletor = null;
			}
			if (viewShowner != null)
			{
				viewShowner.Dispose();
				viewShowner = null;
			}
			if (viewShownerTool != null)
			{
				viewShownerTool.Dispose();
				viewShownerTool = null;
			}
		}
		#endregion

		//strongly typed view accessor
		public new AirMirrorHeadController View
		{
			// The cast throws if the root view loaded for this controller is not an
			// AirMirrorHeadController.
			get { return (AirMirrorHeadController)base.View; }
		}

		/// <summary>
		/// The setter replaces the device that every event handler below compares against.
		/// </summary>
		public AirDevice CurrentDevice { set { _device = value; } get { return _device; } }

		public NSWindowController WindowController { get { return null; } }
		public NSViewController ViewController { get { return null; } }

		public string Url { get; set; }
		public string Identify { get; set; }

		public bool ShowPushFailedView { get { return false; } }

		public NSWindow Window
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Passes the device with an empty title, false and no handler; when the manager returns an
		/// item, focus is handed to it, otherwise nothing happens.
		/// </summary>
		public void BecomeResponder()
		{
			var airMirror = AirMirrorManager.Shares.GetItem(_device, "", false, null);
			if (airMirror != null)
			{
				airMirror.BecomeResponder();
			}
		}

		void airSocket_CallBack(object sender, AirEventArgs e)
		{
			// Socket events may arrive on any thread. The handler re-posts itself to the main
			// thread asynchronously and returns, so the UI work below runs only on the main
			// thread.
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() =>
				{
					airSocket_CallBack(sender, e);
				});
				return;
			}
			// Events without a device, or for another device, are dropped.
			if (e.Device == null || !e.Device.Equals(_device))
			{
				return;
			}
			switch (e.Type)
			{
				case AirMsgType.ChangedStreamMode:
					{
						// A stream mode change only rebuilds the header title.
						setlblShownerTitleValue();
						break;
					}
				case AirMsgType.BindAirMirrorWindowEvent:
					{
						// e.Msg is handed over as the sender, so initAirMirrorController wires its
						// events when it is a mirror view controller; otherwise that method's
						// catch logs a warning.
						initAirMirrorController(e.Msg, EventArgs.Empty);
						break;
					}
			}
		}

		void initControls()
		{
			// Assumes the toolbar outlet is a WhiteView, which the recording and close handlers
			// also rely on.
			var viewTool = viewShownerTool as WhiteView;
			viewTool.DrawLineBorder = DrawLineBorder_Enum.Bottom;
			viewTool.LineColor = ThemeColor.LineColor;
			viewTool.TextFont = ThemeFont.SystemFontSmall;
			viewTool.TextColor = ThemeColor.GrayTextColor;
			viewTool.BackgroundColor = ThemeColor.BackgroundColor;

			// The selector is the first panel shown and sets Identify to the main key.
			setCurrentView(viewSeletor, _mainKey);
			View.ResizeSubviews += (sender, e) =>
			{
				// On every resize the error image rebinds its cursor areas so they follow the new
				// layout.
				imgError.ToObject<tbDrawItemsImage>().RebindCursor();
			};
			var size = viewContent.Frame;
			// Inset by 5 points on each side: for a 360x550 content view the error view becomes
			// 350x540 at (5,5).
			viewError.Frame = new CGRect(5, 5, size.Width - 10f, size.Height - 10f);


			size = imgError.Superview.Frame;
			// The same inset idea, with 2 points, inside the image's superview.
			imgError.Frame = new CGRect(2,2,size.Width - 4f,size.Height - 4f);
		}

		void initControlImages()
		{
			try
			{

				// The four selector buttons share one stretched background, so they end up the
				// same width, never below 140 points.
				var imgNormalOriginal = ResourcesHelper.GetImage("Button_Round_Normal.png");
				var imgAltOriginal = ResourcesHelper.GetImage("Button_Round_Alternate.png");
				var colorSelected = ThemeColor.LightBlueColor;
				var buttons = new NSButton[]
				{
					btnImeSetGuid,
					btnVDSSetGuid,
					btnMirrorSetGuid,
					btnCameraSetGuid
				};
				nfloat width = 0;
				foreach (var button in buttons)
				{
					// Example: titles 90, 130, 100 and 60 wide give 110, then 150, which the later
					// buttons keep. When every title is under 120, the result stays below 140 and
					// the floor applies.
					if (button.AttributedTitle.Size.Width > width)
					{
						width = button.AttributedTitle.Size.Width + 20;
					}
				}
				if (width < 140)
				{
					width = 140;
				}
				var imgNormal = imgNormalOriginal.GetThreePartImage(width, 18, 18);
				var imgAlt = imgAltOriginal.GetThreePartImage(width, 18, 18);
				foreach (var button in buttons)
				{
					// The same image objects are assigned to all four buttons.
					button.Image = imgNormal;
					button.AlternateImage = imgAlt;
					setButtonAttribute(button, "", colorSelected, false, false);
				}
				imgNormalOriginal = ResourcesHelper.GetImage("Button_Round_Normal.png");
				imgAltOriginal = ResourcesHelper.GetImage("Button_Round_Alternate.png");
				var btn = btnCallback;
				// btnCallback is sized only by its own title plus 20, with the same 140 floor.
				width = btn.AttributedTitle.Size.Width + 20;
				if (width < 140)
				{
					width = 140;
				}
				btn.Image = imgNormalOriginal.GetThreePartImage(width, 18, 18);
				btn.AlternateImage = imgAltOriginal.GetThreePartImage(width, 18, 18);
				setButtonAttribute(btn, "", colorSelected, false, false);


			}
			catch (Exception e)
			{
				// Any exception is logged, and buttons not yet reached keep their original images.
				Log.Warning(e.ToString(), "initControlImages");
			}
		}

		/// <summary>
		/// An empty title keeps the button's current title, and the whole title is recolored. With
		/// resize, the width becomes the title width plus splitWidth (100 + 20 = 120); with center,
		/// the button is centered horizontally in its superview. The temporary attributed string is
		/// disposed once assigned.
		/// </summary>
		void setButtonAttribute(NSButton button, string title, NSColor color, bool resize = false, bool center = false, float splitWidth = 20.0f)
		{
			if (title.IsNotEmpty())
			{
				button.Title = title;
			}
			var buttonTitle = new NSMutableAttributedString(button.AttributedTitle);
			if (color != null)
			{
				buttonTitle.AddAttribute(NSStringAttributeKey.ForegroundColor, color, new NSRange(0, new nint(button.Title.Length)));
			}
			button.AttributedTitle = buttonTitle;

			if (resize)
			{
				button.SetFrameSize(new CGSize((int)buttonTitle.Size.Width + splitWidth, button.Frame.Height));
			}
			if (center)
			{
				button.SetFrameOrigin(new CGPoint((button.Superview.Frame.Width - button.Frame.Width) / 2, button.Frame.Y).ToInt());
			}
			buttonTitle.Dispose();
		}

		void initControlActions()
		{
			// The VDS, mirror and camera buttons share btnConnect_Activated, which tells them
			// apart by sender. This runs once from AwakeFromNib; a second call would attach every
			// handler twice.
			btnImeSetGuid.Activated += btnIme_Activated;
			btnVDSSetGuid.Activated += btnConnect_Activated;
			btnMirrorSetGuid.Activated += btnConnect_Activated;
			btnCameraSetGuid.Activated += btnConnect_Activated;
			btnMoveToWindow.Activated += btnMoveToWindow_Activated;
			btnBack.Activated += btnBack_Activated;

			btnCallback.Activated += btnCallback_Activated;
			imgError.ToObject<tbDrawItemsImage>().ButtonClick += imgError_ButtonClick;
		}

		void imgError_ButtonClick(object sender, EventArgs e)
		{
			// The sender is a drawn control inside the error image, whose content
			// airmirror_ShowNoRemoteAccess builds.
			var drawControl = sender.ToObject<DrawControl>();
			switch (drawControl.DrawType)
			{
				case DrawControlTypeEnum.Button:
					{
						switch (drawControl.ButtonKey)
						{
							case "view":
								{
									TDConnector.Shares.Collect(_device, AirModelKey.AirMirror, AirModelKey.ClickNonRootDetail);
									// In camera mode "view" opens the authorization help page and
									// returns; in other modes it only records the click.
									if (_device.AirMirror.DisplayMode == AirFeatureTypeEnum.Camera)
									{
										AirHelper.OpenUrl(AirSetting.UrlDevice6xAuthorizeHelp, false);
										return;
									}
									break;
								}
							case "reload":
								{
									// Restarts the device's current display mode through
									// startAirMirror.
									startAirMirror(_device.AirMirror.DisplayMode);
									break;
								}
						}
						break;
					}
				default:
					{
						// Link nodes are scanned from index 1, so the node at index 0 is never
						// matched.
						for (var r = 1; r < drawControl.LinkNodes.Count; r++)
						{
							switch (drawControl.LinkNodes[r].Key)
							{
								case "ViewDetail":
									{
										TDConnector.Shares.Collect(_device, AirModelKey.AirMirror, AirModelKey.ClickNonRootDetail);
										// "ViewDetail" opens the permissions FAQ only in mirror
										// mode; the click is recorded in every mode.
										if (_device.AirMirror.DisplayMode == AirFeatureTypeEnum.AirMirror)
										{
											AirHelper.OpenUrl(AirSetting.UrlAirMirrorPermissionsFAQ, false);
										}
										break;
									}
							}
						}
						break;
					}
			}
		}

		private void btnCallback_Activated(object sender, EventArgs e)
		{
			// Nothing happens when the manager has no item for this device.
			var item = AirMirrorManager.Shares.GetItem(_device);
			if (item == null)
			{
				return;
			}
			// The recorded event depends on the mode; any mode other than mirror and virtual
			// display is counted as camera.
			switch (_device.AirMirror.DisplayMode)
			{
				case AirFeatureTypeEnum.AirMirror:
					{
						TDConnector.Shares.Collect(_device, AirModelKey.AirMirror, AirModelKey.AirMirrorCallbackToMainWindow);
						break;
					}
				case AirFeatureTypeEnum.VirtualDisplay:
					{
						TDConnector.Shares.Collect(_device, AirModelKey.AirMirror, AirModelKey.ScreenShotCallbackToMainWindow);
						break;
					}
				default:
					{
						TDConnector.Shares.Collect(_device, AirModelKey.AirMirror, AirModelKey.CameraCallbackToMainWindow);
						break;
					}
			}
			// This flag is set before either branch runs. An item in full screen toggles out of
			// it; otherwise it is asked to move back to the main window.
			item.IsFullScreenFromMainWindow = true;
			if (item.IsFullScreen)
			{
				item.View.Window.ToggleFullScreen(null);
			}
			else
			{
				item.OnWillMoveToMainWindow(false);
			}
		}

		void btnBack_Activated(object sender, EventArgs e)
		{
			// Nothing happens before any panel has been set.
			if (_currentView != null)
			{
				if (Identify.Compare(_imeKey))
				{
					// The IME instance is removed and the selector is shown again.
					AirIMEManager.Shares.Remove(_device.DeviceID, true);
					setCurrentView(viewSeletor, _mainKey);
				}
				else if (Identify.Compare(_mirrorKey) || Identify.Compare(_cameraKey))
				{
					// A confirmation is requested only when the mirror is running and the
					// configuration says to ask every time. This branch does not swap panels
					// itself; airmirror_CloseWindow and airmirror_GoBack restore the selector when
					// those events arrive.
					bool isNeedAlert = _device.AirMirror.IsRunning && AirConfig.Share.AirMirrorCloseType == AirMirrorCloseType.AskEveryTime;
					AirMirrorManager.Shares.GetItem(_device).Close(isNeedAlert);
				}
				else if (Identify.Compare(_guidKey))
				{
					setCurrentView(viewSeletor, _mainKey);
				}
			}
		}

		private void btnConnect_Activated(object sender, EventArgs e)
		{
			AirModelKey tdKey = AirModelKey.None;
			var isVDS = sender.Equals(btnVDSSetGuid);
			var isCamera = sender.Equals(btnCameraSetGuid);
			var identify = AirFeatureTypeEnum.AirMirror;
			if (isVDS)
			{
				// VDS also stores the mirror key, so back and content handling treat VDS exactly
				// like mirror.
				Identify = _mirrorKey;
				identify = AirFeatureTypeEnum.VirtualDisplay;
				tdKey = AirModelKey.AMClickVDS;
			}
			else if (isCamera)
			{
				Identify = _cameraKey;
				identify = AirFeatureTypeEnum.Camera;
				tdKey = AirModelKey.AMClickCamera;
			}
			else
			{
				Identify = _mirrorKey;
				tdKey = AirModelKey.AMClickMirror;
			}
			if (tdKey != AirModelKey.None)
			{
				TDConnector.Shares.Collect(_device, AirModelKey.AirMirror, tdKey);
			}
			// When the number of the user's devices with a running mirror has reached the account
			// maximum, an alert is shown instead of starting a new session. For example, with a
			// maximum of 2 and two already running, the alert appears.
			if (_socket.UserDevices.Count(aa => aa.AirMirror.IsRunning) >= _socket.User.MaxUseAirMirrorCount)
			{
				var msg = "";
				var button = "";
				var otherButton = "";
				// Premium accounts get only an OK button; other accounts get Upgrade and Cancel.
				var isPremium = _socket.User.AccountType == AirAccountType.Premium;
				if (isPremium)
				{
					msg = string.Format(LocalizationExtensions.LocalString("AirMirror_UseMaxCount_Prompt"), _socket.User.MaxUseAirMirrorCount);
					button = LocalizationExtensions.LocalString("Common_OK");
					otherButton = "";
				}
				else {
					msg = string.Format(LocalizationExtensions.LocalString("AirMirror_NormalUseMaxCount_Prompt"), _socket.User.MaxUseAirMirrorCount);
					button = LocalizationExtensions.LocalString("Transfer_Upgrade_Button");
					otherButton = LocalizationExtensions.LocalString("Common_Cancel");
				}

				// The fourth argument, the free premium text, is filled only when concurrent
				// exchange is enabled and the account is not premium.
				var alert = new AlertController(
					Common.App_Name,
					button,
					otherButton,
					AirConfig.Share.Concurrent_Exchange && !isPremium ? LocalizationExtensions.LocalString("commom_get_free_premium") : "",
					string.Format(msg, _socket.User.MaxUseAirMirrorCount)
				);
				alert.Action = new Action<nint>(code =>
				{
					// The default button opens the upgrade flow, but only for non-premium
					// accounts; the OtherButton code opens the exchange flow.
					if (code == AirAlert.DefaultButton)
					{
						if (!isPremium)
						{
							AirHelper.GoGarroVikPremium(AirPayFromType.AirMirrorUpgrade);
							TDConnector.Shares.Collect(_device, AirModelKey.AirMirror, (AirModelKey)6140102, "3040102");
						}
					}
					else if (code == AirAlert.OtherButton)
					{
						AirHelper.GotoExchange(AirPayFromType.AirMirrorUpgrade);
						TDConnector.Shares.Collect(_device, AirModelKey.AirMirror, AirModelKey.AirMirrorConcurrentExchange);
					}
				});
				// The button reported as OtherButton is replaced by a link-styled flat button
				// sized to its title; every other code returns null.
				alert.Configuration = new AlertController.ConfigurationHandler((nint code, string title) =>
				{
					if (code == AirAlert.OtherButton)
					{
						var tbFlatButton = new tbFlatButton();
						tbFlatButton.SetStyle(ThemeColor.LinkUrlColor, ThemeColor.LinkUrlColor, false, true, true);
						tbFlatButton.AutoresizingMask = (NSViewResizingMask.MaxXMargin | NSViewResizingMask.MaxYMargin);
						tbFlatButton.Title = title;
						tbFlatButton.FocusRingType = NSFocusRingType.None;
						tbFlatButton.SizeToFit();
						return tbFlatButton;
					}
					return null;
				});
				AirSocket.Shares.ShowAlert(alert);
				return;
			}
			// VDS needs the device to pass IsGreaterGarroVik412 and camera needs
			// IsGreaterGarroVik414; otherwise an update prompt is shown and nothing starts.
			if ((isVDS && !_device.IsGreaterGarroVik412()) || (isCamera && !_device.IsGreaterGarroVik414()))
			{
				//update garrovik
				var alert = new AirAlert(Common.App_Name, LocalizationExtensions.LocalString("Common_OK"), LocalizationExtensions.LocalString("Common_Airmirror_update_tip"));
				AirSocket.Shares.ShowAlert(alert);
				return;
			}
			showAirMirror(identify);
		}

		/// <summary>
		/// Sets the header title for the mode, then gets the device's mirror item with
		/// initAirMirrorController as its handler, brings it into this window and starts it.
		/// </summary>
		void showAirMirror(AirFeatureTypeEnum mode)
		{
			var is_vds = mode == AirFeatureTypeEnum.VirtualDisplay;
			var is_camera = mode == AirFeatureTypeEnum.Camera;
			var title = "";
			if (is_camera)
			{
				title = LocalizationExtensions.LocalString("AirMirror_Selector_Camera_Button_Title");
			}
			else if (is_vds)
			{
				title = LocalizationExtensions.LocalString("AirMirror_Selector_VDS_Button_Title");
			}
			else {
				title = LocalizationExtensions.LocalString("AirMirror_Selector_Mirror_Button_Title");
			}
			setlblShownerTitleValue(title);
			var airMirror = AirMirrorManager.Shares.GetItem(_device, title, true, new EventHandler(initAirMirrorController));

			airMirror.OnWillMoveToMainWindow(true);
			airMirror.Start(mode);
		}

		/// <summary>
		/// Rebuilds the header from the device's current mode. Any exception is logged, and the old
		/// title stays.
		/// </summary>
		void setlblShownerTitleValue()
		{
			try
			{
				var title = "";
				var is_vds = _device.AirMirror.DisplayMode == AirFeatureTypeEnum.VirtualDisplay;
				if (_device.AirMirror.DisplayMode == AirFeatureTypeEnum.Camera)
				{
					title = LocalizationExtensions.LocalString("AirMirror_Selector_Camera_Button_Title");
				}
				else if (is_vds)
				{
					title = LocalizationExtensions.LocalString("AirMirror_Selector_VDS_Button_Title");
				}
				else {
					title = LocalizationExtensions.LocalString("AirMirror_Selector_Mirror_Button_Title");
				}
				if (AirConfig.Share.AllowUseStream)
				{
					// The localized option string is split on '|'. With "A|B", streaming gives
					// "Mirror (A)" and non-streaming gives "Mirror (B)"; a string without '|'
					// gives "Mirror ()" when not streaming.
					var modes = LocalizationExtensions.LocalString("Common_RemoteMode_Option").Split(new char[] { '|' });
					if (_device.AirMirror.UseStream)
					{
						title = string.Format("{0} ({1})", title, modes[0]);
					}
					else {
						title = string.Format("{0} ({1})", title, modes.Length > 1 ? modes[1].Trim() : "");
					}
				}
				setlblShownerTitleValue(title);
			}
			catch (Exception e)
			{
				Log.Warning(e, "setlblShownerTitleValue");
			}
		}

		/// <summary>
		/// Each handler is removed before it is added, so binding the same controller from
		/// showAirMirror, startAirMirror and BindAirMirrorWindowEvent attaches it once. A failed
		/// conversion of the sender is logged.
		/// </summary>
		void initAirMirrorController(object sender, EventArgs e)
		{
			try
			{
				var windowController = sender.ToObject<AirMirrorViewController>();
				windowController.WillMoveToMainWindow -= airmirror_WillMoveToMainWindow;
				windowController.WillMoveToMainWindow += airmirror_WillMoveToMainWindow;
				windowController.ShowNoRemoteAccess -= airmirror_ShowNoRemoteAccess;
				windowController.ShowNoRemoteAccess += airmirror_ShowNoRemoteAccess;
				windowController.DidEnterFullScreen -= airmirror_DidEnterFullScreen;
				windowController.DidEnterFullScreen += airmirror_DidEnterFullScreen;
				windowController.CloseWindow -= airmirror_CloseWindow;
				windowController.CloseWindow += airmirror_CloseWindow;
				windowController.RecordsTicker -= airmirror_RecordsTicker;
				windowController.RecordsTicker += airmirror_RecordsTicker;
				windowController.GoBack -= airmirror_GoBack;
				windowController.GoBack += airmirror_GoBack;
				windowController.DidChangedCurrentView -= airmirror_DidChangedCurrentView;
				windowController.DidChangedCurrentView += airmirror_DidChangedCurrentView;
				windowController.InLineSize = new CGSize(360, 550);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "initAirMirrorController");
			}
		}

		/// <summary>
		/// Like showAirMirror, but passes an empty title and leaves the header unchanged; the
		/// "reload" error button uses it.
		/// </summary>
		void startAirMirror(AirFeatureTypeEnum mode)
		{
			var airMirror = AirMirrorManager.Shares.GetItem(_device, "", true, new EventHandler(initAirMirrorController));
			airMirror.OnWillMoveToMainWindow(true);
			airMirror.Start(mode);
		}

		/// <summary>
		/// Writes the title into the callback label through a localized format and into the header
		/// label. The header is sized to fit and placed just right of btnBack.
		/// </summary>
		void setlblShownerTitleValue(string title)
		{
			lblAirMirrorCallbackTitle.StringValue = string.Format(LocalizationExtensions.LocalString("AirMirror_Selector_ShowOuter_Title"), title);
			lblShownerTitle.StringValue = title;
			lblShownerTitle.TextColor = ThemeColor.BlackTextColor;
			lblShownerTitle.SizeToFit();
			lblShownerTitle.SetFrameOrigin(new CGPoint(btnBack.Frame.Right, lblShownerTitle.Frame.Y));
		}

		void airmirror_DidChangedCurrentView(object sender, EventArgs e)
		{
			var item = sender as AirMirrorViewController;
			if (item != null && item.Device.Equals(_device))
			{
				// The move-out button shows only when the item is both a screenshot view and
				// inline.
				btnMoveToWindow.Hidden = (!item.IsScreenshotView || !item.IsInline);
			}
		}

		void airmirror_GoBack(object sender, EventArgs e)
		{
			// Closes without asking and returns to the selector.
			AirMirrorManager.Shares.GetItem(_device).Close(false);
			setCurrentView(viewSeletor, _mainKey);
		}

		void airmirror_RecordsTicker(object sender, string ticker)
		{
			var item = sender as AirMirrorViewController;
			var viewTool = viewShownerTool as WhiteView;
			// Recording text appears in the toolbar only while the item is shown inline; an empty
			// ticker clears it.
			if (ticker.IsEmpty() || !item.IsInline)
			{
				viewTool.SetText("");
			}
			else {
				viewTool.SetText(string.Format(LocalizationExtensions.LocalString("AirMirror_Selector_Is_Recording_Title"), ticker));
			}
		}

		void airmirror_CloseWindow(object sender, string deviceId)
		{
			// An empty id is treated as applying to this controller; a non-empty id for another
			// device is ignored.
			if (deviceId.IsNotEmpty())
			{
				if (!deviceId.Compare(_device.DeviceID))
				{
					return;
				}
			}
			var viewTool = viewShownerTool as WhiteView;
			viewTool.SetText("");
			setCurrentView(viewSeletor, _mainKey);
		}

		void airmirror_DidEnterFullScreen(object sender, string deviceId)
		{
			// Runs only for this device's non-empty id and a non-null sender. While the mirror is
			// full screen, the content area shows the prompt view.
			if ((deviceId.IsNotEmpty() && deviceId.Compare(_device.DeviceID)) && sender != null)
			{
				try
				{
					var viewTool = viewShownerTool as WhiteView;
					viewTool.SetText("");
					setCurrentContentView(viewPrompt);
				}
				catch (Exception e)
				{
					Log.Warning(e.ToString(), "airmirror_DidEnterFullScreen");
				}
			}
		}

		void airmirror_ShowNoRemoteAccess(object sender, AirDevice device)
		{
			// Uses the blocking InvokeOnMainThread, unlike the socket callback, so the raising
			// thread waits until the error panel is built.
			if (!NSThread.IsMain)
			{
				InvokeOnMainThread(() =>
				{
					airmirror_ShowNoRemoteAccess(sender, device);
				});
				return;
			}
			if (device == null || !device.Equals(_device) || sender == null)
			{
				return;
			}
			var is_vds = device.AirMirror.DisplayMode == AirFeatureTypeEnum.VirtualDisplay;
			var is_camera = device.AirMirror.DisplayMode == AirFeatureTypeEnum.Camera;
			imgError.ToObject<tbDrawItemsImage>().Reset();
			// The device's mirror status is set to Fail before the error content is drawn.
			device.AirMirror.Status = AirMirrorStatusEnum.Fail;
			var msg = "";
			var tip = "";
			var tip2 = "";
			var key = "";
			// Each mode picks its own message, tip key and Identify key; VDS reuses the mirror
			// key. Only mirror mode adds the second tip, which lines up with the "ViewDetail" link
			// handled in imgError_ButtonClick.
			if (is_vds)
			{
				msg = LocalizationExtensions.LocalString("VDS_NoAccess_Prompt");
				tip = "pc_view_only_mode_autho";
				tip2 = "";
				key = _mirrorKey;
			}
			else if (is_camera)
			{
				msg = LocalizationExtensions.LocalString("Camera_NoAccess_Prompt");
				tip = "pc_remote_camera_author";
				tip2 = "";
				key = _cameraKey;
			}
			else {
				msg = LocalizationExtensions.LocalString("AirMirror_NoAccess_Prompt");
				tip = "pc_remote_control_author";
				tip2 = LocalizationExtensions.LocalString("AirMirror_ViewDetail_Prompt");
				key = _mirrorKey;
			}
			WinHelper.SetDeviceNoRemoteAccess(null, "", "", imgError.ToObject<tbDrawItemsImage>(), LocalizationExtensions.LocalString("Common_DeviceRemoteAuthorizeClosed_Title"), msg, tip, true, tip2);
			// The shower panel is shown with error content, and cursors are rebound after layout.
			setCurrentView(viewShowner, key);
			setCurrentContentView(viewError);
			imgError.ToObject<tbDrawItemsImage>().RebindCursor();
			TDConnector.Shares.Collect(null, AirModelKey.AirMirror, AirModelKey.ShowOpenRemoteAccess, key);
		}

		void airmirror_WillMoveToMainWindow(object sender, string deviceId)
		{
			// Events with an empty id, for another device or without a sender are logged and
			// skipped.
			if (deviceId.IsEmpty() || !deviceId.Compare(_device.DeviceID) || sender == null)
			{
				Log.Information("airmirror_WillMoveToMainWindow->{0}", deviceId);
				return;
			}
			try
			{
				var item = sender as AirMirrorViewController;
				var window = item.View.Window;
				// The target frame is taken from viewContent before any view is moved.
				var frame = new CGRect(new CGPoint(0, 0), viewContent.Frame.Size);
				item.View.RemoveFromSuperview();
				// The view is detached from its own window and flagged inline before that window
				// is closed.
				item.IsInline = true;


				if (window != null)
				{
					// Turning off release-on-close keeps Close from releasing the native window,
					// so the Dispose that follows does the release.
					window.ReleasedWhenClosed = false;
					// Closing and then disposing frees the native window that held the view, so it does
					// not remain open but empty after the view has moved out.
					window.Close();
					window.Dispose();
				}
				else {
					Log.Information("airmirror_WillMoveToMainWindow Window is null, device: {0}", deviceId);
				}


				var viewMain = item.MainView;

				if (viewMain != null)
				{
					// Any earlier container is dropped; a fresh one is built on every move.
					item.MainView = null;
				}
				viewMain = new NSView(frame);
				item.MainView = viewMain;

				viewMain.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
				viewMain.AddSubview(item.View);
				var size = item.View.Frame.Size;
				// The view is centered in the container. With a 360x550 frame and a 300x500 view,
				// the origin is (30,25).
				item.View.SetFrameOrigin(new CGPoint((frame.Width - size.Width) / 2, (frame.Height - size.Height) / 2).ToInt());
				item.RefreshScreenshot(true);
				// Identify is kept as set when the feature was chosen, so the back button still
				// knows the mode.
				setCurrentView(viewShowner, this.Identify);
				setCurrentContentView(viewMain, true);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "airmirror_WillMoveToMainWindow");
			}
		}

		/// <summary>
		/// Identify is updated even when value is null. With fillSize the panel fills View;
		/// otherwise it is centered. For example, a 200x100 panel in a 400x600 View goes to
		/// (100,250).
		/// </summary>
		void setCurrentView(NSView value, string identify, bool fillSize = true)
		{
			this.Identify = identify;
			if (_currentView != null)
			{
				_currentView.RemoveFromSuperview();
			}
			if (value != null)
			{
				View.AddSubview(value);
				if (fillSize)
				{
					value.SetFrameSize(View.Frame.Size);
					value.SetFrameOrigin(CGPoint.Empty);
				}
				else
				{
					value.SetFrameOrigin(new CGPoint((View.Frame.Width - value.Frame.Width) / 2, (View.Frame.Height - value.Frame.Height) / 2).ToInt());
				}
			}
			_currentView = value;
		}

		/// <summary>
		/// Records the event by mode and asks the item to move to an outer window on this window's
		/// screen, or null when there is no window. The prompt view is shown in the content area
		/// whether or not a device is set.
		/// </summary>
		void btnMoveToWindow_Activated(object sender, EventArgs e)
		{
			var device = CurrentDevice;
			if (device != null)
			{
				if (device.AirMirror.DisplayMode == AirFeatureTypeEnum.Camera)
				{
					TDConnector.Shares.Collect(device, AirModelKey.AirMirror, AirModelKey.CameraMoveToNewWindow);
				}
				else if (device.AirMirror.DisplayMode == AirFeatureTypeEnum.VirtualDisplay)
				{
					TDConnector.Shares.Collect(device, AirModelKey.AirMirror, AirModelKey.ScreenShotMoveToNewWindow);
				}
				else
				{
					TDConnector.Shares.Collect(device, AirModelKey.AirMirror, AirModelKey.AirMirrorMoveToNewWindow);
				}
				AirMirrorManager.Shares.GetItem(device).OnMoveToOuterWindow(View.Window?.Screen);
			}
			var viewTool = viewShownerTool as WhiteView;
			viewTool.SetText("");
			setCurrentContentView(viewPrompt);
		}

		void btnIme_Activated(object sender, EventArgs e)
		{
			TDConnector.Shares.Collect(_device, AirModelKey.AirMirror, AirModelKey.AMClickIME);
			// A device that passes IsLessGarroVik320 gets the function-limit window instead of the
			// IME panel.
			if (_device.IsLessGarroVik320())
			{
				if (_imeFLC == null)
				{
					_imeFLC = new FunctionLimitController(_device, ResourcesHelper.GetString("FunctionLimit_AirIME_Text"));
				}
				else {
					_imeFLC.RefreshText(_device, ResourcesHelper.GetString("FunctionLimit_AirIME_Text"));
				}
				_imeFLC.ShowWindow(null);
				return;
			}
			var imeWindow = AirIMEManager.Shares.GetAirIME(_device);
			// The panel and content are placed before the title is set and the IME is started.
			setCurrentView(viewShowner, _imeKey);
			setCurrentContentView(imeWindow.View);
			setlblShownerTitleValue(LocalizationExtensions.LocalString("AirMirror_Selector_Ime_Button_Title"));
			imeWindow.Start();
		}

		/// <summary>
		/// With fillSize, a 4-point margin is left on each side: a 360x550 content area gives a
		/// 352x542 view at (4,4). Otherwise the view keeps its size and is centered.
		/// </summary>
		void setCurrentContentView(NSView value, bool fillSize = false)
		{
			if (_currentContentView != null)
			{
				_currentContentView.RemoveFromSuperview();
			}
			if (value != null)
			{
				var main = viewContent;
				main.AddSubview(value);
				if (fillSize)
				{
					var size = main.Frame;
					var fSize = new CGSize(size.Width - 8, size.Height - 8);
					value.SetFrameSize(fSize);
					value.SetFrameOrigin(new CGPoint((size.Width - fSize.Width) / 2f, (size.Height - fSize.Height) / 2f).ToInt());
				}
				else
				{
					value.SetFrameOrigin(new CGPoint((main.Frame.Width - value.Frame.Width) / 2, (main.Frame.Height - value.Frame.Height) / 2).ToInt());
				}
			}
			// The move-out button is hidden on every swap. It shows again only for the mirror or
			// camera keys, when the item is an inline screenshot view.
			btnMoveToWindow.Hidden = true;
			if (Identify.Compare(_mirrorKey) || Identify.Compare(_cameraKey))
			{
				var item = AirMirrorManager.Shares.GetItem(_device);
				if (item.IsScreenshotView && item.IsInline)
				{
					btnMoveToWindow.Hidden = !item.IsScreenshotView;
				}
			}
			_currentContentView = value;
		}
		#region Customize

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			// Autoreleased objects created during setup are drained when this block ends.
			using (new NSAutoreleasePool())
			{
				// Titles must be set before initControlImages measures their widths for button
				// sizing.
				InitControlTitles(ICWindowEventArgs.Empty);
				initControls();
				initControlImages();
				initControlActions();
			}
		}

		public void InitControlTitles(ICWindowEventArgs e)
		{
			lblVDSGuid.StringValue = LocalizationExtensions.LocalString("AirMirror_Selector_VDS_Guid_Title");
			lblCameraGuid.StringValue = LocalizationExtensions.LocalString("AirMirror_Selector_Camera_Guid_Title");
			lblMirrorGuid.StringValue = LocalizationExtensions.LocalString("Transfer_AirMirror_Text");
			btnImeSetGuid.Title = LocalizationExtensions.LocalString("AirMirror_Selector_Ime_Button_Title");
			lblIMEGuid.StringValue = LocalizationExtensions.LocalString("AirMirror_Selector_Ime_Guid_Title");
			btnVDSSetGuid.Title = LocalizationExtensions.LocalString("AirMirror_Selector_VDS_Button_Title");
			btnMirrorSetGuid.Title = LocalizationExtensions.LocalString("AirMirror_Selector_Mirror_Button_Title");
			btnCameraSetGuid.Title = LocalizationExtensions.LocalString("AirMirror_Selector_Camera_Button_Title");
			btnCallback.Title = LocalizationExtensions.LocalString("AirMirror_Selector_Callback_Button_Title");
			lblIMEGuid.TextColor = ThemeColor.BlackTextColor;
			lblVDSGuid.TextColor = ThemeColor.BlackTextColor;
			lblCameraGuid.TextColor = ThemeColor.BlackTextColor;
			lblMirrorGuid.TextColor = ThemeColor.BlackTextColor;
			// The label is formatted from the header label's current text, so calling this again
			// keeps the title that is shown.
			lblAirMirrorCallbackTitle.StringValue = string.Format(LocalizationExtensions.LocalString("AirMirror_Selector_ShowOuter_Title"), lblShownerTitle.StringValue);
			lblAirMirrorCallbackTitle.TextColor = ThemeColor.BlackTextColor;
		}

		public void Resize(ICWindowEventArgs e)
		{

		}
		public void Reload(ICWindowEventArgs e)
		{

		}
		public void WhenClose(ICWindowEventArgs e)
		{
			// After this runs, no socket events reach the controller.
			if (_socket != null)
			{
				_socket.CallBack -= airSocket_CallBack;
			}
		}

		public void Active(ICWindowEventArgs e)
		{
			Console.WriteLine("Active");
			// Marks the device's mirror as active, then hands focus to its mirror item.
			if (CurrentDevice != null)
			{
				CurrentDevice.AirMirror.IsActivated = true;
			}
			BecomeResponder();
		}

		public void Deactivate(ICWindowEventArgs e)
		{
			// Clears the activation flag that Active set.
			if (CurrentDevice != null)
			{
				CurrentDevice.AirMirror.IsActivated = false;
			}
			Console.WriteLine("Deactivate");
		}
		public void Load(ICWindowEventArgs e)
		{
		}

		public void SendAction(string actionName, params object[] args)
		{
		}

		public void AddOwner(ICWindowEventArgs e)
		{
		}
		#endregion
	}
}
