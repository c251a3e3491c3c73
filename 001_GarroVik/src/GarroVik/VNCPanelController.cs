/*
 * Runs a window controller in one of two roles, chosen by whether a device was passed in. Without
 * a device it lists the devices, then opens or reuses one child controller per device ID and
 * closes itself. With a device it connects and mirrors that device's screen. startConnectVNC runs
 * the connection on a background worker, and each outcome picks a full-window view through
 * CurrentView and is reported by sendConnectResult. Frames from the socket are moved to the main
 * thread, merged into _imgScreenshot, scaled and rotated for display. Mouse and key input on the
 * image is mapped back to device coordinates and sent over the same socket.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;

using AppKit;
using Foundation;
using ObjCRuntime;

using quameVik.CoreFoundation;
using quameVik.Android;


namespace GarroVik
{
	[Register("VNCPanelController")]
	public class VNCPanelController : NSWindowController,ICWindow
	{
		#region Private Variables
		/// <summary>
		/// Socket handed on to every child panel. The device-bound constructor subscribes this
		/// controller to its events and WhenClose unsubscribes them.
		/// </summary>
		AirSocket _socket = null;
		/// <summary>
		/// Hold timer started when a device window closes. ShowWindow cancels it, and when it fires
		/// the session is torn down and WindowWillClose is raised.
		/// </summary>
		NSTimer _tmrCloseWindow = null;
		/// <summary>
		/// One-shot timer. initControls sets it so the device-less panel switches to the list after
		/// 3 seconds; the failure paths and WhenClose invalidate it.
		/// </summary>
		NSTimer _tmrWait = null;
		/// <summary>
		/// Repeating 0.1 second timer, created with the first frame of a connection, that flushes
		/// _lstmouseTrack through the "postMouse" selector.
		/// </summary>
		NSTimer _tmrPostMouse = null;
		/// <summary>
		/// Five-second one-shot timer that hides the screenshot tip. screenshotSave cancels any
		/// earlier one before showing a new tip.
		/// </summary>
		NSTimer _tmrCloseTip = null;
		/// <summary>
		/// Current merged frame at device orientation. It starts at the first frame's own size, and
		/// each later batch redraws it at the zoomed size. Null means no frame yet, which disables
		/// the toolbar keys and key forwarding.
		/// </summary>
		NSImage _imgScreenshot = null;

		/// <summary>
		/// Device screen rectangle taken from the first frame, in unscaled device pixels. Tile
		/// placement and mouse mapping use it as the reference; it is Empty before the first frame
		/// and after each reset.
		/// </summary>
		RectangleF _rtScreenshot = System.Drawing.RectangleF.Empty;
		/// <summary>
		/// Empty drawing hints dictionary passed to every Draw call. WhenClose disposes it, and the
		/// drawing paths recreate it when it is null.
		/// </summary>
		NSDictionary _imgAttr = new NSDictionary();

		/// <summary>
		/// Content size of the state views before any frame arrives. addSubViews gives every state
		/// view this size, and airSocket_CloseVnc shrinks the window back to it plus the title bar.
		/// </summary>
		SizeF _windowSize = new SizeF(360,600);

		/// <summary>
		/// Queued mouse events in device coordinates. They are added by the image mouse handler and
		/// drained in batches by PostMouseToDevice under _objLocker.
		/// </summary>
		List<MouseEvent> _lstmouseTrack = new List<MouseEvent>();

		object _objLocker = new object();

		/// <summary>
		/// True between a mouse-down and the next mouse-up on the image. Moves are only queued
		/// while it is set, so hovering without a pressed button sends nothing.
		/// </summary>
		bool _imgMouseDown = false;

		/// <summary>
		/// Null for the device-list panel and set for a per-device window. This null check selects
		/// the role in ConnectDevice, ShowWindow, btnClose and the close delegate.
		/// </summary>
		AirDevice _currentDevice = null;

		NSView _currentView = null;

		/// <summary>
		/// Set at the start of WhenClose so that a close notice arriving during teardown does not
		/// switch to the fail view.
		/// </summary>
		bool _isCloseWindow = false;

		/// <summary>
		/// Path of the last requested screenshot; btnView opens it if the file exists.
		/// </summary>
		string _strScreenshotFile = string.Empty;

		/// <summary>
		/// Child device windows keyed by device ID. Only the device-less panel fills it, and
		/// addChildVNC creates it lazily on first use.
		/// </summary>
		Dictionary<string, VNCPanelController> _dictVNCPanel = null;

		/// <summary>
		/// Rotation code of the latest frame batch, from "0" to "3". Codes "1" and "3" swap the
		/// window's width and height and change the mouse mapping.
		/// </summary>
		string _currentRotateAngle = "0";

		/// <summary>
		/// Share of the first screen's height that the image plus the title and tool bars may take
		/// before the image is scaled down.
		/// </summary>
		float _maxHeightRatio = 0.8f;

		/// <summary>
		/// Display points per device pixel. It is 1 when the frame fits and below 1 when
		/// setFirstScreenshotStatus has to shrink it.
		/// </summary>
		float _screenZoomScale = 1f;

		/// <summary>
		/// Seconds a closed device window keeps its session before the hold timer tears it down.
		/// </summary>
		double _dblVNCHoldSeconds = 600f;
		#endregion

		#region Outlets
		/// <summary>
		/// Outlets are bound from the "VNCPanel" nib named in the device constructor.
		/// ReleaseDesignerOutlets disposes them, and several are cast to custom subclasses in
		/// initControls.
		/// </summary>
		[Outlet]
		NSButton btnBack { get; set; }

		[Outlet]
		NSButton btnChangeDevice { get; set; }

		[Outlet]
		NSButton btnChangeDevice2 { get; set; }

		[Outlet]
		NSButton btnChangeDevice3 { get; set; }

		[Outlet]
		NSButton btnChangeDevice4 { get; set; }

		[Outlet]
		NSButton btnClose { get; set; }

		[Outlet]
		NSButton btnEngineRedo { get; set; }

		[Outlet]
		NSButton btnFailOK { get; set; }

		[Outlet]
		NSButton btnHome { get; set; }

		[Outlet]
		NSButton btnIme { get; set; }

		[Outlet]
		NSButton btnMinimize { get; set; }

		[Outlet]
		NSButton btnRecord { get; set; }

		[Outlet]
		NSButton btnRedo { get; set; }

		[Outlet]
		NSButton btnRootRedo { get; set; }

		[Outlet]
		NSButton btnScreenshot { get; set; }

		[Outlet]
		NSButton btnScreenshotMore { get; set; }

		[Outlet]
		NSButton btnSwitch { get; set; }

		[Outlet]
		NSButton btnUpgradeRedo { get; set; }

		[Outlet]
		NSButton btnView { get; set; }

		[Outlet]
		NSImageView imgAuth { get; set; }

		[Outlet]
		NSImageView imgAuthBack { get; set; }

		[Outlet]
		NSImageView imgBackground { get; set; }

		[Outlet]
		NSImageView imgConnect { get; set; }

		[Outlet]
		NSImageView imgDevices { get; set; }

		[Outlet]
		NSImageView imgDevicesBack { get; set; }

		[Outlet]
		NSImageView imgDeviceShell { get; set; }

		[Outlet]
		NSImageView imgEngine { get; set; }

		[Outlet]
		NSImageView imgEngineBack { get; set; }

		[Outlet]
		NSImageView imgFail { get; set; }

		[Outlet]
		NSImageView imgFailBack { get; set; }

		[Outlet]
		NSImageView imgLogo { get; set; }

		[Outlet]
		NSImageView imgProgress { get; set; }

		[Outlet]
		NSImageView imgRoot { get; set; }

		[Outlet]
		NSImageView imgRootBack { get; set; }

		[Outlet]
		NSImageView imgScreenshot { get; set; }

		[Outlet]
		NSImageView imgTitle { get; set; }

		[Outlet]
		NSImageView imgUpgrade { get; set; }

		[Outlet]
		NSImageView imgUpgradeBack { get; set; }

		[Outlet]
		NSTextField lblAuthPS { get; set; }

		[Outlet]
		NSTextField lblAuthTip { get; set; }

		[Outlet]
		NSTextField lblCompany { get; set; }

		[Outlet]
		NSTextField lblDevName { get; set; }

		[Outlet]
		NSTextField lblEngineTip { get; set; }

		[Outlet]
		NSTextField lblFailTip { get; set; }

		[Outlet]
		NSTextField lblLineTip { get; set; }

		[Outlet]
		NSTextField lblOperateTip { get; set; }

		[Outlet]
		NSTextField lblRootPS { get; set; }

		[Outlet]
		NSTextField lblRootTip { get; set; }

		[Outlet]
		NSTextField lblRootTitle { get; set; }

		[Outlet]
		NSTextField lblSelectDeviceTip { get; set; }

		[Outlet]
		NSTextField lblTitle { get; set; }

		[Outlet]
		NSTextField lblUpgradeTip { get; set; }

		[Outlet]
		tbLine lineTool { get; set; }

		[Outlet]
		NSScrollView scrvContent { get; set; }

		[Outlet]
		NSScrollView scrViewDevices { get; set; }

		[Outlet]
		NSTableView tbvDevices { get; set; }

		[Outlet]
		NSTextView txtContent { get; set; }

		[Outlet]
		NSView viewAuth { get; set; }

		[Outlet]
		WhiteView viewAuthPS { get; set; }

		[Outlet]
		NSView viewDevices { get; set; }

		[Outlet]
		NSView viewEngine { get; set; }

		[Outlet]
		NSView viewFail { get; set; }

		[Outlet]
		NSView viewInit { get; set; }

		[Outlet]
		NSView viewOperateTip { get; set; }

		[Outlet]
		NSView viewRoot { get; set; }

		[Outlet]
		NSView viewRootPS { get; set; }

		[Outlet]
		NSView viewScreenShot { get; set; }

		[Outlet]
		NSView viewSubViews { get; set; }

		[Outlet]
		NSView viewTitle { get; set; }

		[Outlet]
		NSView viewTools { get; set; }

		[Outlet]
		NSView viewUpgrade { get; set; }
		#endregion

		#region Public Variables
		/// <summary>
		/// Raised with this window's device ID when the window finally closes. A parent panel sets
		/// it to removeChildVNC so the closed child drops out of its dictionary.
		/// </summary>
		public Action<string> WindowWillClose;

		/// <summary>
		/// Exposes the hold timer so that code outside this class can read or replace it.
		/// </summary>
		public NSTimer CloseWindowTimer {
			get { return _tmrCloseWindow; }
			set { _tmrCloseWindow = value; }
		}

		public AirDevice CurrentDevice {
			get { return _currentDevice; }
			set { _currentDevice = value; }
		}

		public string Url{
			get;
			set;
		}

		/// <summary>
		/// Set when the frame looks locked or a batch reports a lock. While it is set, a mouse-down
		/// or a Home click starts one unlock request, and _isDeblocking blocks a second request
		/// until the first completes.
		/// </summary>
		bool _isLockScreen = false;

		/// <summary>
		/// Drop-down menu for the screenshot arrow, built once on first use and reused afterwards.
		/// </summary>
		NSMenu _menu;

		bool _isDeblocking = false;

		/// <summary>
		/// True while a high-definition screenshot is being fetched. Frame batches, image mouse
		/// input and the Back, Switch, IME and More buttons are ignored until the fetch completes.
		/// </summary>
		bool _isScreenshot = false;
		#endregion

		#region Constructors
		// Called when created from unmanaged code
		public VNCPanelController(nint handle) : base(handle)
		{
			Initialize();
		}
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public VNCPanelController(NSCoder coder) : base(coder)
		{
			Initialize();
		}
		// Call to load from the XIB/NIB file
		public VNCPanelController(AirSocket socket,AirDevice dev)
			: base ("VNCPanel")
		{
			// Only a controller that has a device subscribes to frames and close notices. A panel
			// created with just a socket listens only for device-list changes.
			_socket = socket;
			_currentDevice = dev;

			if (_socket != null) {
				_socket.CallBack += airSocket_Callback;
				if (_currentDevice != null) {
					_socket.ScreenshotCallBack += airSocket_ScreenshotCallBack;
					_socket.CloseVncSocketCallBack += airSocket_CloseVnc;
				}
			}

			Initialize();
		}
		#endregion

		//strongly typed window accessor
		public new NSWindow Window
		{
			get
			{
				return (NSWindow)base.Window;
			}
		}

		/// <summary>
		/// Keeps one state view visible at a time: it hides the previous view and unhides the new
		/// one. Called off the main thread, the setter re-runs itself synchronously on the main
		/// thread and returns, so background workers such as startConnectVNC can assign it
		/// directly.
		/// </summary>
		NSView CurrentView {
			get { return _currentView; }
			set { 
				if(!NSThread.IsMain){
					InvokeOnMainThread(()=>{
						CurrentView = value;
					});
					return;
				}

				if (_currentView != null)
					_currentView.Hidden = true;
				if (value != null)
					value.Hidden = false;

				_currentView = value;

				// The title gets a local or remote suffix only on the screenshot view. Any device
				// status other than LAN counts as remote.
				string strTitle = "AirMirror (Beta)";
				if (_currentView == viewScreenShot) {
                    strTitle = strTitle + " - " + (_currentDevice.Status != AirDeviceStatus.LAN ? tbCommon.GetLocalStrings("AirMirror_Remote") : tbCommon.GetLocalStrings("AirMirror_Local"));
				}
				lblTitle.StringValue = strTitle;
			}
		}

		/// <summary>
		/// Disposes each outlet that is still set and then clears its reference, so calling this a
		/// second time does nothing.
		/// </summary>
		void ReleaseDesignerOutlets(){
            if (btnFailOK != null) {
                btnFailOK.Dispose();
                btnFailOK = null;
            }
            if (btnBack != null) {
                btnBack.Dispose();
                btnBack = null;
            }
            if (btnChangeDevice != null) {
                btnChangeDevice.Dispose();
                btnChangeDevice = null;
            }
            if (btnChangeDevice2 != null) {
                btnChangeDevice2.Dispose();
                btnChangeDevice2 = null;
            }
            if (btnChangeDevice3 != null) {
                btnChangeDevice3.Dispose();
                btnChangeDevice3 = null;
            }
            if (btnChangeDevice4 != null) {
                btnChangeDevice4.Dispose();
                btnChangeDevice4 = null;
            }
            if (btnClose != null) {
                btnClose.Dispose();
                btnClose = null;
            }
            if (btnEngineRedo != null) {
                btnEngineRedo.Dispose();
                btnEngineRedo = null;
            }
            if (btnHome != null) {
                btnHome.Dispose();
                btnHome = null;
            }
            if (btnIme != null) {
                btnIme.Dispose();
                btnIme = null;
            }
            if (btnMinimize != null) {
                btnMinimize.Dispose();
                btnMinimize = null;
            }
            if (btnRecord != null) {
                btnRecord.Dispose();
                btnRecord = null;
            }
            if (btnRedo != null) {
                btnRedo.Dispose();
                btnRedo = null;
            }
            if (btnRootRedo != null) {
                btnRootRedo.Dispose();
                btnRootRedo = null;
            }
            if (btnScreenshot != null) {
                btnScreenshot.Dispose();
                btnScreenshot = null;
            }
            if (btnScreenshotMore != null) {
                btnScreenshotMore.Dispose();
                btnScreenshotMore = null;
            }
            if (btnSwitch != null) {
                btnSwitch.Dispose();
                btnSwitch = null;
            }
            if (btnUpgradeRedo != null) {
                btnUpgradeRedo.Dispose();
                btnUpgradeRedo = null;
            }
            if (btnView != null) {
                btnView.Dispose();
                btnView = null;
            }
            if (imgAuth != null) {
                imgAuth.Dispose();
                imgAuth = null;
            }
            if (imgAuthBack != null) {
                imgAuthBack.Dispose();
                imgAuthBack = null;
            }
            if (imgBackground != null) {
                imgBackground.Dispose();
                imgBackground = null;
            }
            if (imgConnect != null) {
                imgConnect.Dispose();
                imgConnect = null;
            }
            if (imgDevices != null) {
                imgDevices.Dispose();
                imgDevices = null;
            }
            if (imgDevicesBack != null) {
                imgDevicesBack.Dispose();
                imgDevicesBack = null;
            }
            if (imgDeviceShell != null) {
                imgDeviceShell.Dispose();
                imgDeviceShell = null;
            }
            if (imgEngine != null) {
                imgEngine.Dispose();
                imgEngine = null;
            }
            if (imgEngineBack != null) {
                imgEngineBack.Dispose();
                imgEngineBack = null;
            }
            if (imgFail != null) {
                imgFail.Dispose();
                imgFail = null;
            }
            if (imgFailBack != null) {
                imgFailBack.Dispose();
                imgFailBack = null;
            }
            if (imgLogo != null) {
                imgLogo.Dispose();
                imgLogo = null;
            }
            if (imgProgress != null) {
                imgProgress.Dispose();
                imgProgress = null;
            }
            if (imgRoot != null) {
                imgRoot.Dispose();
                imgRoot = null;
            }
            if (imgRootBack != null) {
                imgRootBack.Dispose();
                imgRootBack = null;
            }
            if (imgScreenshot != null) {
                imgScreenshot.Dispose();
                imgScreenshot = null;
            }
            if (imgTitle != null) {
                imgTitle.Dispose();
                imgTitle = null;
            }
            if (imgUpgrade != null) {
                imgUpgrade.Dispose();
                imgUpgrade = null;
            }
            if (imgUpgradeBack != null) {
                imgUpgradeBack.Dispose();
                imgUpgradeBack = null;
            }
            if (lblAuthPS != null) {
                lblAuthPS.Dispose();
                lblAuthPS = null;
            }
            if (lblAuthTip != null) {
                lblAuthTip.Dispose();
                lblAuthTip = null;
            }
            if (lblCompany != null) {
                lblCompany.Dispose();
                lblCompany = null;
            }
            if (lblDevName != null) {
                lblDevName.Dispose();
                lblDevName = null;
            }
            if (lblEngineTip != null) {
                lblEngineTip.Dispose();
                lblEngineTip = null;
            }
            if (lblFailTip != null) {
                lblFailTip.Dispose();
                lblFailTip = null;
            }
            if (lblLineTip != null) {
                lblLineTip.Dispose();
                lblLineTip = null;
            }
            if (lblOperateTip != null) {
                lblOperateTip.Dispose();
                lblOperateTip = null;
            }
            if (lblRootPS != null) {
                lblRootPS.Dispose();
                lblRootPS = null;
            }
            if (lblRootTip != null) {
                lblRootTip.Dispose();
                lblRootTip = null;
            }
            if (lblRootTitle != null) {
                lblRootTitle.Dispose();
                lblRootTitle = null;
            }
            if (lblSelectDeviceTip != null) {
                lblSelectDeviceTip.Dispose();
                lblSelectDeviceTip = null;
            }
            if (lblTitle != null) {
                lblTitle.Dispose();
                lblTitle = null;
            }
            if (lblUpgradeTip != null) {
                lblUpgradeTip.Dispose();
                lblUpgradeTip = null;
            }
            if (lineTool != null) {
                lineTool.Dispose();
                lineTool = null;
            }
            if (scrvContent != null) {
                scrvContent.Dispose();
                scrvContent = null;
            }
            if (scrViewDevices != null) {
                scrViewDevices.Dispose();
                scrViewDevices = null;
            }
            if (tbvDevices != null) {
                tbvDevices.Dispose();
                tbvDevices = null;
            }
            if (txtContent != null) {
                txtContent.Dispose();
                txtContent = null;
            }
            if (viewAuth != null) {
                viewAuth.Dispose();
                viewAuth = null;
            }
            if (viewAuthPS != null) {
                viewAuthPS.Dispose();
                viewAuthPS = null;
            }
            if (viewDevices != null) {
                viewDevices.Dispose();
                viewDevices = null;
            }
            if (viewEngine != null) {
                viewEngine.Dispose();
                viewEngine = null;
            }
            if (viewFail != null) {
                viewFail.Dispose();
                viewFail = null;
            }
            if (viewInit != null) {
                viewInit.Dispose();
                viewInit = null;
            }
            if (viewOperateTip != null) {
                viewOperateTip.Dispose();
                viewOperateTip = null;
            }
            if (viewRoot != null) {
                viewRoot.Dispose();
                viewRoot = null;
            }
            if (viewRootPS != null) {
                viewRootPS.Dispose();
                viewRootPS = null;
            }
            if (viewScreenShot != null) {
                viewScreenShot.Dispose();
                viewScreenShot = null;
            }
            if (viewSubViews != null) {
                viewSubViews.Dispose();
                viewSubViews = null;
            }
            if (viewTitle != null) {
                viewTitle.Dispose();
                viewTitle = null;
            }
            if (viewTools != null) {
                viewTools.Dispose();
                viewTools = null;
            }
            if (viewUpgrade != null) {
                viewUpgrade.Dispose();
                viewUpgrade = null;
            }
        }

        #region ICWindow

        public void Deactivate(ICWindowEventArgs e)
		{
		}

		public void SendAction(string actionName, params object[] args)
		{
		}

		public void Load(ICWindowEventArgs e)
		{
		}

		public void Active(ICWindowEventArgs e)
		{
		}

		public void Resize(ICWindowEventArgs e)
		{
		}

		public void Reload(ICWindowEventArgs e)
		{
		}

		/// <summary>
		/// Applies the localized captions, then resizes the four change-device buttons to fit their
		/// new text and centres each one in the window. It then repeats on every child, so all open
		/// device windows are updated. The first exception, such as one from an outlet that is not
		/// loaded yet, is logged and skips the remaining steps.
		/// </summary>
		public void InitControlTitles(ICWindowEventArgs e)
		{
            try
            {
                lblSelectDeviceTip.StringValue = tbCommon.GetLocalStrings("AirMirror_Select");
                btnView.Title = tbCommon.GetLocalStrings("AirMirror_Screenshot_Save");

                lblFailTip.StringValue = tbCommon.GetLocalStrings("AirMirror_ConnectFail");
                btnRedo.Title = tbCommon.GetLocalStrings("Common_Retry");

                btnChangeDevice.Title = tbCommon.GetLocalStrings("AirMirror_Device_Switch_Button");

                lblAuthPS.StringValue = tbCommon.GetLocalStrings("AirMirror_Auth_Title");
                lblAuthTip.StringValue = tbCommon.GetLocalStrings("AirMirror_Auth_Text");

                btnChangeDevice2.Title = tbCommon.GetLocalStrings("AirMirror_Device_Switch_Button");

                lblRootTip.StringValue = tbCommon.GetLocalStrings("AirMirror_NotRoot_Text");
                btnRootRedo.Title = tbCommon.GetLocalStrings("Common_Retry");
                lblRootPS.StringValue = tbCommon.GetLocalStrings("AirMirror_NotRoot_Title");

                lblRootTitle.StringValue = tbCommon.GetLocalStrings("AirMirror_Auth_Text2");

                lblLineTip.StringValue = tbCommon.GetLocalStrings("AirMirror_Connecting");

                lblEngineTip.StringValue = tbCommon.GetLocalStrings("AirMirror_Check");

                lblUpgradeTip.StringValue = tbCommon.GetLocalStrings("AirMirror_Update");
                btnChangeDevice3.Title = tbCommon.GetLocalStrings("AirMirror_Device_Switch_Button");
                btnEngineRedo.Title = tbCommon.GetLocalStrings("AirMirror_Update_Done");

                btnChangeDevice4.Title = tbCommon.GetLocalStrings("AirMirror_Device_Switch_Button");
                btnUpgradeRedo.Title = tbCommon.GetLocalStrings("AirMirror_Update_Check_Button");

                lblCompany.StringValue = tbCommon.GetLocalStrings("Main_Copyright_Button");

                btnFailOK.Title = tbCommon.GetLocalStrings("Common_OK");

                // Sizing must happen before the centring below, which uses the fitted width. For
                // example, a 120-wide button in a 360-wide window gets X = 120.
                btnChangeDevice.SizeToFit();
                btnChangeDevice2.SizeToFit();
                btnChangeDevice3.SizeToFit();
                btnChangeDevice4.SizeToFit();

                btnChangeDevice.SetFrameOrigin(new PointF((Window.Frame.Width - btnChangeDevice.Frame.Width) / 2, btnChangeDevice.Frame.Y));
                btnChangeDevice2.SetFrameOrigin(new PointF((Window.Frame.Width - btnChangeDevice2.Frame.Width) / 2, btnChangeDevice2.Frame.Y));
                btnChangeDevice3.SetFrameOrigin(new PointF((Window.Frame.Width - btnChangeDevice3.Frame.Width) / 2, btnChangeDevice3.Frame.Y));
                btnChangeDevice4.SetFrameOrigin(new PointF((Window.Frame.Width - btnChangeDevice4.Frame.Width) / 2, btnChangeDevice4.Frame.Y));

                // Children receive new event args, and each of them recentres its own buttons in
                // its own window.
                if (_dictVNCPanel != null) {
                    foreach (VNCPanelController item in _dictVNCPanel.Values) {
                        item.InitControlTitles(new ICWindowEventArgs());
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "InitControlTitles");
            }
		}
        #endregion

        #region AirMirror Events

		/// <summary>
		/// Only DeviceChanged is handled. The reload is posted to the main thread because
		/// loadDevices updates the table view.
		/// </summary>
		void airSocket_Callback(object sender, AirEventArgs e)
		{
			AirMsgType msgType = e.Type;
			switch (msgType) {
			case AirMsgType.DeviceChanged:
				{
					this.BeginInvokeOnMainThread (delegate {
						loadDevices();
					});
				}
				break;
			default:
				break;
			}
		}
        #endregion

        #region Init Controls
		void Initialize()
		{

		}
		#endregion

		/// <summary>
		/// Handles an unexpected end of the remote socket. It shows the retryable fail view, stops
		/// the wait and mouse timers, and resets the frame state.
		/// </summary>
		void connectShortout(){
			// Re-posts itself to the main thread when it is called from elsewhere, since it
			// changes views and outlets.
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (connectShortout);
			} else {
				CurrentView = viewFail;
				btnRedo.Hidden = false;
				btnFailOK.Hidden = true;

				lblFailTip.StringValue = tbCommon.GetLocalStrings("AirMirror_Fail");
				imgFail.Image = tbCommon.GetResourceImage ("vnc_break.png");

				// Stopping the mouse timer keeps queued input from being flushed into a session
				// that has ended.
				if (_tmrWait != null)
					_tmrWait.Invalidate ();
				if (_tmrPostMouse != null)
					_tmrPostMouse.Invalidate ();

				// Clearing the rectangle and the image makes the next batch go through
				// setFirstScreenshotStatus again.
				_rtScreenshot = RectangleF.Empty;

				// The reported code depends on whether a frame existed: with a frame it reports
				// that receiving broke mid-session, without one that no picture ever arrived.
				if (_imgScreenshot != null) {
					_imgScreenshot.Dispose ();
					_imgScreenshot = null;

					sendConnectResult (AirErrorCode.VncSocketReceiveBreak);
				} else {
					sendConnectResult (AirErrorCode.VncSocketNotReceive);
				}
					
			}
		}

        /// <summary>
        /// Shows the same retryable fail view with a help image and always reports
        /// VncLinkDeviceFail. startConnectVNC calls it for every failed step, and displayScreenshot
        /// calls it for batches flagged with SocketError.
        /// </summary>
        void connectFail()
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(connectFail);
            }
            else
            {
                CurrentView = viewFail;
                btnRedo.Hidden = false;
                btnFailOK.Hidden = true;

                lblFailTip.StringValue = tbCommon.GetLocalStrings("AirMirror_ConnectFail");
                imgFail.Image = tbCommon.GetResourceImage("vnc_help.png");

                if (_tmrWait != null)
                    _tmrWait.Invalidate();
                if (_tmrPostMouse != null)
                    _tmrPostMouse.Invalidate();

                _rtScreenshot = RectangleF.Empty;

                if (_imgScreenshot != null)
                {
                    _imgScreenshot.Dispose();
                    _imgScreenshot = null;
                }
                // This is sent after the frame reset, and it is sent whether or not a frame had
                // existed.
                sendConnectResult(AirErrorCode.VncLinkDeviceFail);
            }
        }

        /// <summary>
        /// Shows an OK-only fail view with no retry for an unsupported OS version. is5_x selects
        /// both the message and the code.
        /// </summary>
        void connectUnsupported(bool is5_x)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(()=>{
                    connectUnsupported(is5_x);
                });
            }
            else {
                CurrentView = viewFail;
                btnRedo.Hidden = true;
                btnFailOK.Hidden = false;

                // The too-new message is formatted with the device's OSVersion, or with "5.0" when
                // there is no current device.
                lblFailTip.StringValue = !is5_x ? tbCommon.GetLocalStrings("AirMirror_Android_Old") : string.Format (tbCommon.GetLocalStrings ("AirMirror_Is_Device5_x"), _currentDevice == null ? "5.0" : _currentDevice.OSVersion);
                imgFail.Image = tbCommon.GetResourceImage ("vnc_help.png");
                sendConnectResult (is5_x ? AirErrorCode.VncMaxAndroidVersion : AirErrorCode.VncMinAndroidVersion);
            }
        }

        /// <summary>
        /// Retryable fail view for a WAN connection whose data allowance check fails. Unlike
        /// connectFail, it does not touch the timers or the current frame.
        /// </summary>
        void connectDataflowOvertop()
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(connectDataflowOvertop);
            }
            else
            {
                CurrentView = viewFail;
                btnRedo.Hidden = false;
                btnFailOK.Hidden = true;

                lblFailTip.StringValue = tbCommon.GetLocalStrings("AirMirror_Data_Retry");
                imgFail.Image = tbCommon.GetResourceImage("vnc_help.png");
                sendConnectResult(AirErrorCode.VncDataflowOvertop);
            }
        }

		/// <summary>
		/// Tears this controller down. It unsubscribes the socket events so no more frames or close
		/// notices arrive, stops the timers, ends the remote session in the background, drops the
		/// frame, and then closes every child. Any exception is only logged.
		/// </summary>
		public void WhenClose(ICWindowEventArgs e)
		{
            try
            {
                // airSocket_CloseVnc checks this flag, so a close notice that races with teardown
                // does not show the fail view.
                _isCloseWindow = true;
                if (_socket != null)
                {
                    _socket.ScreenshotCallBack -= airSocket_ScreenshotCallBack;
                    _socket.CallBack -= airSocket_Callback;
                    _socket.CloseVncSocketCallBack -= airSocket_CloseVnc;
                }
                if(_tmrWait != null)
                    _tmrWait.Invalidate ();
                if(_tmrPostMouse!=null)
                    _tmrPostMouse.Invalidate ();

                // Only device windows own a remote session. The device-list panel skips this and
                // goes straight to releasing its frame and closing its children.
                if (_currentDevice != null)
                {
                    // The IME restore, socket stop and session end run in that order on one
                    // background thread, so WhenClose returns before they finish.
                    Thread thrd = new Thread(new ThreadStart(() => {
                        //關閉VNC服務前，恢復輸入法為系統默認輸入法
                        _socket.RecoverDefaultIme(_currentDevice);
                        _socket.StopVncSocket(_currentDevice);
                        _socket.EndVnc(_currentDevice);
                    }));
                    thrd.IsBackground = true;
                    thrd.Start();
                }


                _rtScreenshot = RectangleF.Empty;
                if (_imgScreenshot != null)
                {
                    _imgScreenshot.Dispose();
                    _imgScreenshot = null;
                }
                if (_imgAttr != null)
                {
                    _imgAttr.Dispose();
                    _imgAttr = null;
                }

                // Loops over a snapshot of the children. Each child is torn down through its own
                // WhenClose before its window is closed.
                if (_dictVNCPanel != null&&_dictVNCPanel.Count>0) {
                    foreach (VNCPanelController vnc in _dictVNCPanel.Values.ToArray<VNCPanelController>()) {
                        vnc.WhenClose(new ICWindowEventArgs());
                        vnc.Window.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "VNCPanelController.WhenClose");
            }
		}

		#region VNC Mouse Tracker
		/// <summary>
		/// Sends all queued mouse events to the device as one batch and empties the queue, doing
		/// nothing when the queue is empty. The 0.1 second timer calls it, and so does each
		/// mouse-up, so a click goes out at once while drags go out in batches.
		/// </summary>
		[Export("postMouse")]
		void PostMouseToDevice()
		{
			lock (_objLocker) {
				if (_lstmouseTrack.Count > 0) {
					// The socket receives a separate copy, so clearing _lstmouseTrack afterwards
					// does not empty the list that was handed over.
					List<MouseEvent> lstmouse = new List<MouseEvent> ();
					lstmouse.AddRange (_lstmouseTrack.ToArray ());
					_socket.SendVncMouse (_currentDevice, lstmouse);
					_lstmouseTrack.Clear ();
					lstmouse.Clear ();
				}
			}
		}
		#endregion

		/// <summary>
		/// Sizes the window to the device screen and lays out the toolbar. It runs for the first
		/// batch of a connection and again when the rotation code changes. Only when no frame
		/// exists yet does it start the mouse timer, store the frame, switch the IME and report
		/// success.
		/// </summary>
		void setFirstScreenshotStatus(VncScreenshot screenshot){
			try {
				RectangleF rtWindow = Window.Frame;

				float windowWidth = 0;
				float windowHeight = 0;

				if (_imgScreenshot == null) {
					// The guard above makes this repeating timer start once per connection,
					// because _imgScreenshot stays set until a reset clears it.
					_tmrPostMouse = NSTimer.CreateScheduledTimer (0.1, this, new Selector ("postMouse"), null, true);

					_rtScreenshot = (RectangleF)screenshot.Rectangle;
					_imgScreenshot=new NSImage (screenshot.ImageData);

					// The IME call runs on a background thread so that a slow socket reply does
					// not hold up the first frame's layout.
					System.Threading.Thread thrdSaveIme = new System.Threading.Thread(new ThreadStart(()=>{
						_socket.UseGarroVikIme (_currentDevice);
					}));
					thrdSaveIme.IsBackground = true;
					thrdSaveIme.Start ();

					sendConnectResult (AirErrorCode.VncSucceed);
				}

				float toolTitleHeight = viewTitle.Frame.Height;
				float toolFunctionHeight = viewTools.Frame.Height;

				// Example: a screen 1080 high times 0.8 gives 864; subtracting a 30-point title
				// and a 50-point toolbar leaves 784 for the image.
				float maxscreenHeight = NSScreen.Screens [0].Frame.Height * _maxHeightRatio - toolTitleHeight-toolFunctionHeight;

				// Only a screen taller than the limit is scaled. If the main controller's window
				// is taller than the limit, its height less the bars becomes the limit instead.
				// Example: 784 / 1280 gives a scale of 0.6125.
				if (maxscreenHeight < _rtScreenshot.Height) {
					//窗口可能是在較小分辨率的屏幕上按最大高度創建的，這裏按主窗口的高度進行修正
					var ad = AppKit.NSApplication.SharedApplication.Delegate as AppDelegate;
					var vpcMC = ad.MCController;
					if (vpcMC != null && vpcMC.Window != null) {
						if (maxscreenHeight < vpcMC.Window.Frame.Height-toolTitleHeight-toolFunctionHeight) {
							maxscreenHeight = vpcMC.Window.Frame.Height-toolTitleHeight-toolFunctionHeight;
						}
					}
					_screenZoomScale = maxscreenHeight / _rtScreenshot.Height;
				} else {
					_screenZoomScale = 1;
				}

				// Codes "1" and "3" show the image a quarter turn rotated, so width comes from the
				// screen height. Example: 720×1280 at 0.6125 gives a window 784 wide and 441 plus
				// the bars high.
				if (String.Compare(_currentRotateAngle, "1") == 0 || String.Compare(_currentRotateAngle, "3") == 0) {//橫屏
					windowWidth = _rtScreenshot.Height * _screenZoomScale;
					windowHeight = toolFunctionHeight + _rtScreenshot.Width * _screenZoomScale + toolTitleHeight;
				} else {
					windowWidth = _rtScreenshot.Width * _screenZoomScale;
					windowHeight = toolFunctionHeight + _rtScreenshot.Height * _screenZoomScale + toolTitleHeight;
				}

				// Keeps the frame's current origin, its bottom-left corner in Cocoa coordinates,
				// and replaces only the size, with animation.
				Window.SetFrame(new RectangleF(rtWindow.Left, rtWindow.Top, windowWidth, windowHeight), true,true);

				viewScreenShot.SetFrameSize (new SizeF (windowWidth, windowHeight - toolTitleHeight));
				viewScreenShot.SetFrameOrigin (new PointF (0, 0));

				viewTools.SetFrameSize (new SizeF (windowWidth, toolFunctionHeight));
				viewTools.SetFrameOrigin (new PointF (0, 0));

				viewOperateTip.SetFrameSize (new SizeF (windowWidth, viewOperateTip.Frame.Height));
				viewOperateTip.SetFrameOrigin (new PointF(0, toolFunctionHeight));

				// The image view fills the space under the title and sits one point above the
				// toolbar.
				imgScreenshot.SetFrameSize (new SizeF (windowWidth, viewScreenShot.Frame.Height-toolFunctionHeight));
				imgScreenshot.SetFrameOrigin (new PointF (0, toolFunctionHeight+1));

				// Lays out five equal slots at least 360 wide in total, centred on the window.
				// Example: a 300-wide window gets controlWidth 360, an offset of -30 and slots 72
				// wide. The screenshot button takes slot 0, and Back, Home, Switch and IME take
				// slots 1 to 4.
				var controlWidth = windowWidth>360?windowWidth:360;
				var leftRightOffset = (windowWidth - controlWidth)/2;
				var eachWidth = controlWidth/5;
				var controlStartX = eachWidth;
				var controlX = (controlStartX - btnScreenshot.Frame.Width) / 2 + leftRightOffset;
				var controlY = (toolFunctionHeight - btnScreenshot.Frame.Height) / 2;
				btnScreenshot.SetFrameOrigin (new PointF ((controlStartX - btnScreenshot.Frame.Width) / 2+leftRightOffset, controlY));

				// Places the More arrow directly to the right of the screenshot button inside slot
				// 0, vertically centred on its own height.
				btnScreenshotMore.SetFrameOrigin (new PointF (btnScreenshot.Frame.Width + (controlStartX - btnScreenshot.Frame.Width) / 2 + leftRightOffset, (toolFunctionHeight - btnScreenshotMore.Frame.Height) / 2));

				btnBack.SetFrameOrigin (new PointF (controlStartX + controlX, controlY));
				btnHome.SetFrameOrigin (new PointF (controlStartX * 2+ controlX, controlY));
				btnSwitch.SetFrameOrigin (new PointF (controlStartX * 3+ controlX,  controlY));
				btnIme.SetFrameOrigin (new PointF (controlStartX * 4+ controlX, controlY));

				// The separator line starts at the left edge of slot 1 and keeps its current Y.
				lineTool.SetFrameOrigin(new PointF(controlStartX+leftRightOffset, lineTool.Frame.Y));

				// If the IME text box is visible, it keeps keyboard focus after the relayout.
				if (!scrvContent.Hidden) {
					scrvContent.BecomeFirstResponder ();
				}

				// The mirrored view is switched in only after the sizes and positions above are
				// set.
				CurrentView = viewScreenShot;
			} catch (Exception ex) {
				Common.Log (ex.ToString (), "VNCPanelController.setFirstScreenshotStatus");
			}
		}

        /// <summary>
        /// Displays the screenshot.
        /// </summary>
        void displayScreenshot(AirScreenshotArgs e)
        {
            try
            {
                // Handles only batches for this window's device, comparing IDs case-insensitively.
                // It ignores all batches while a high-definition screenshot is being fetched.
                if (String.Compare(e.Device.DeviceID, _currentDevice.DeviceID, true) == 0 && !_isScreenshot){
                    bool isLockScreen = e.LockScreen;
                    // This holds the composite from before this batch is merged.
                    NSImage bmp_back = _imgScreenshot;

                    // A socket error skips drawing entirely and shows the retryable fail view.
                    if (e.SocketError)
                    {
                        connectFail();
                    }
                    else
                    {
                        if (e.Screenshots.Count > 0)
                        {
                            // The batch's HideIme and ShowIme flags keep the IME toggle and the
                            // hidden text box in step with the device. Showing the box also clears
                            // any stale text.
                            if (e.HideIme)
                            {
                                btnIme.State = NSCellStateValue.Off;
                                scrvContent.Hidden = true;
                            }
                            if (e.ShowIme)
                            {
                                btnIme.State = NSCellStateValue.On;
                                scrvContent.Hidden = false;
                                scrvContent.BecomeFirstResponder();
                                txtContent.Value = string.Empty;
                            }
                            // On the first batch, or when the rotation code changes, the first
                            // tile is passed to setFirstScreenshotStatus and then removed from the
                            // batch before the tile loop runs.
                            if (_imgScreenshot == null || string.Compare(e.RotateAngle, _currentRotateAngle) != 0)
                            {
                                _currentRotateAngle = e.RotateAngle;
                                setFirstScreenshotStatus(e.Screenshots[0]);
                                e.Screenshots.RemoveAt(0);
                            }
                            // Each remaining tile is drawn over a copy of the previous frame
                            // inside a new image at the zoomed screen size.
                            if (_imgScreenshot != null && e.Screenshots.Count > 0)
                            {
                                try
                                {
                                    RectangleF inRt = RectangleF.Empty;
                                    // outRt covers the whole zoomed canvas, and the empty inRt
                                    // tells Draw to use the whole source image.
                                    RectangleF outRt = _rtScreenshot;
                                    outRt.Width = outRt.Width * _screenZoomScale;
                                    outRt.Height = outRt.Height * _screenZoomScale;
                                    NSImage bmp=new NSImage(outRt.Size);
                                    if (_imgAttr == null)
                                    {
                                        _imgAttr = new NSDictionary();
                                    }
                                    bmp.LockFocus();
                                    // Source compositing at full opacity replaces the pixels
                                    // instead of blending, so tiles overwrite the stale areas.
                                    _imgScreenshot.Draw(outRt, inRt, NSCompositingOperation.Source, 1f, false, _imgAttr);
                                    foreach (VncScreenshot ss in e.Screenshots)
                                    {
                                        if (ss.ImageData != null)
                                        {
                                            using (var img=new NSImage(ss.ImageData))
                                            {
                                                // Device rectangles are measured from the top, while
                                                // Cocoa drawing is measured from the bottom, so Y is
                                                // flipped against the unscaled screen height before
                                                // scaling. Example: height 1280 and a tile at y 0
                                                // with height 100 give Y 1180, which at scale 0.5
                                                // becomes Y 590 with height 50.
                                                outRt = new RectangleF(ss.Rectangle.X, _rtScreenshot.Height - ss.Rectangle.Y - ss.Rectangle.Height, ss.Rectangle.Width, ss.Rectangle.Height);
                                                inRt = new RectangleF(0, 0, ss.Rectangle.Width, ss.Rectangle.Height);
                                                outRt.X = outRt.X * _screenZoomScale;
                                                outRt.Y = outRt.Y * _screenZoomScale;
                                                outRt.Width = outRt.Width * _screenZoomScale;
                                                outRt.Height = outRt.Height * _screenZoomScale;
                                                img.Draw(outRt, inRt, NSCompositingOperation.Source, 1f, false, _imgAttr);
                                            }
                                        }
                                    }
                                    bmp.UnlockFocus();
                                    // The new composite replaces the stored frame and becomes the
                                    // base for the next batch.
                                    _imgScreenshot = bmp;
                                }
                                catch (Exception ex)
                                {
                                    Common.Log(ex.ToString(), "airSocket_ScreenshotCallBack");
                                }
                            }
                        }
                        // A lock flag in the batch only sets _isLockScreen. The flag is cleared
                        // only by a successful unlock request.
                        if (isLockScreen)
                        {
                            Common.Log("Screen is locked, click to unlock");
                            _isLockScreen = true;
                        }

                        if (_imgScreenshot != null)
                        {
                            // Rotation is applied only to the displayed copy. _imgScreenshot stays
                            // at device orientation so that later tiles keep their device
                            // coordinates.
                            imgScreenshot.Image = GetRotateImage(_imgScreenshot, e.RotateAngle);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Log(ex.Message, "airSocket_ScreenshotCallBack");
            }
        }

        /// <summary>
        /// Socket frame event. The batch is posted to the main thread without waiting, because
        /// drawing and outlet updates must happen there.
        /// </summary>
        void airSocket_ScreenshotCallBack(object sender, AirScreenshotArgs e)
        {
            BeginInvokeOnMainThread(() =>
            {
                displayScreenshot(e);
            });
        }

		/// <summary>
		/// Ignores notices for other devices and notices that arrive after WhenClose. Otherwise it
		/// shrinks the window back to panel size plus the title bar and shows the broken-connection
		/// view.
		/// </summary>
		void airSocket_CloseVnc(object sender, AirScreenshotArgs e)
		{
			if (String.Compare (e.Device.DeviceID, _currentDevice.DeviceID, true) == 0 && !_isCloseWindow) {
				BeginInvokeOnMainThread (() => {
					Window.SetFrame (new RectangleF (Window.Frame.Location, new SizeF (_windowSize.Width, _windowSize.Height+viewTitle.Frame.Height)), true);
					connectShortout ();
				});
			}
		}

		/// <summary>
		/// Returns the same instance for "0" or an unknown code. Otherwise it draws the image into
		/// a new canvas, rotating by 90° for "1", -180° for "2" and -90° for "3".
		/// </summary>
		NSImage GetRotateImage(NSImage image,string rotateAngle){

			NSImage retImg = null;

			float rotateDegrees = 0;

			switch (rotateAngle) {
			case "1":
				rotateDegrees = 90;
				break;
			case "2":
				rotateDegrees = -180;
				break;
			case "3":
				rotateDegrees = -90;
				break;
			default:
				break;
			}
			if (rotateDegrees == 0) {
				retImg = image;
			} else {
				var orginBounds = new System.Drawing.RectangleF (System.Drawing.PointF.Empty, image.Size);

				// Rotating a rectangle path and reading its bounds gives the canvas size. Example:
				// 720×1280 turned 90° gives about 1280×720.
				var path = NSBezierPath.FromRect(orginBounds);

				var transform = new NSAffineTransform();
				transform.RotateByDegrees(rotateDegrees);
				path.TransformUsingAffineTransform(transform);

				var rendererFrame = new System.Drawing.RectangleF(System.Drawing.PointF.Empty, path.Bounds.Size);

				retImg = new NSImage(rendererFrame.Size);

				// Centres the unrotated image in the canvas. In the example, X = 640 - 360 = 280
				// and Y = 360 - 640 = -280; rotating about the centre then brings the image into
				// view.
				orginBounds.X = (rendererFrame.X + rendererFrame.Width) / 2 - orginBounds.Width / 2;
				orginBounds.Y = (rendererFrame.Y + rendererFrame.Height) / 2 - orginBounds.Height / 2;

				// Moving to the centre, rotating and moving back turns the drawing about the
				// canvas centre instead of about the origin.
				transform = new NSAffineTransform();
				transform.Translate(rendererFrame.Width / 2,
					rendererFrame.Height / 2);
				transform.RotateByDegrees(rotateDegrees);
				transform.Translate(-rendererFrame.Width / 2,
					-rendererFrame.Height / 2);

				retImg.LockFocus ();
				// Set applies the transform to the graphics context of the image that has focus,
				// so it must come after LockFocus.
				transform.Set();

				image.DrawInRect (orginBounds, RectangleF.Empty, NSCompositingOperation.Copy, 1);
				retImg.UnlockFocus ();
			}

			return retImg;
		}

		/// <summary>
		/// Builds an image of the unscaled screen size, calls RectFill over it, and then draws the
		/// current frame on top at 0.2 opacity. It needs _imgScreenshot to be set.
		/// </summary>
		NSImage createLockScreenImage(){
			NSImage bmp_out = new NSImage (_rtScreenshot.Size);
			RectangleF outRt = _rtScreenshot;
			if (_imgAttr == null) {
				_imgAttr = new NSDictionary ();
			}
			bmp_out.LockFocus ();
			NSColor.FromDeviceWhite ((float)0, (float)1);
			NSGraphics.RectFill (outRt);
			_imgScreenshot.Draw (outRt, outRt, NSCompositingOperation.Source, 0.2f, false, _imgAttr);
			bmp_out.UnlockFocus ();
			return bmp_out;
		}

		/// <summary>
		/// Treats the frame as locked only when every pixel on its middle row and middle column is
		/// opaque pure black. It returns false at the first other pixel, and also when there is no
		/// frame or the frame has zero width. Example: a 441×784 frame is sampled along row 392 and
		/// column 220.
		/// </summary>
		bool checkLockScreen(){
			bool isLock = false;
			if (_imgScreenshot != null) {
				var bmp_back = new NSBitmapImageRep (_imgScreenshot.CGImage);
				var s_back = _imgScreenshot.Size;
				int w_back = (int)s_back.Width;
				int h_back = (int)s_back.Height;
				for (int x = 0; x < w_back; x++){
					var c = bmp_back.ColorAt (x, h_back / 2);
					float r;float g;float b;float a;
					c.GetRgba (out r,out g,out b,out a);
					isLock=r==0&&g==0&& b==0&& a==1;
					if (!isLock)
						return isLock;
				}
				// The column scan runs only after the whole middle row has passed as black.
				for (int y = 0; y < h_back; y++){
					var c = bmp_back.ColorAt (w_back/2,y);
					float r;float g;float b;float a;
					c.GetRgba (out r,out g,out b,out a);
					isLock=r==0&&g==0&& b==0&& a==1;
					if (!isLock)
						return isLock;
				}
			}

			return isLock;
		}
		#region Window events

		/// <summary>
		/// The captions, images and actions are set before initControls, because initControls can
		/// already start a connection that uses them.
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			InitControlTitles(new ICWindowEventArgs());
            initControlsImage();
			initControlsAction ();
			initControls ();
		}
		#endregion

		/// <summary>
		/// Retry from the fail view reconnects the same device, repeating the version checks.
		/// </summary>
		[Export("btnRedo.Action")]
		void btnRedo_Action (NSButton sender)
		{
            ConnectDevice(_currentDevice);
		}

		/// <summary>
		/// OK on the unsupported-version view tears the session down at once and then closes the
		/// window.
		/// </summary>
		[Export("btnFailOK.Action")]
		void btnFailOK_Action (NSButton sender)
		{
			WhenClose (new ICWindowEventArgs ());
			Close ();
		}

		/// <summary>
		/// Brings the app delegate's device-list panel to the front and closes this window. All
		/// four change-device buttons use this handler.
		/// </summary>
		[Export("btnChangeDevice.Action")]
		void btnChangeDevice_Action (NSButton sender)
		{
			var ad = AppKit.NSApplication.SharedApplication.Delegate as AppDelegate;
			var vpcLPS = ad.VNCPancelController;
			if (vpcLPS != null) {
				vpcLPS.Window.MakeKeyAndOrderFront (ad);
				vpcLPS.ShowWindow (this);
			}
			Close ();
		}

		/// <summary>
		/// Back, Home and Switch send their device keys only after a first frame exists and while
		/// no high-definition screenshot is being fetched.
		/// </summary>
		[Export("btnBack.Action")]
		void btnBack_Action (NSButton sender)
		{
			if (_imgScreenshot != null&&!_isScreenshot) {
				_socket.SendVncFunctionKeys (_currentDevice, MouseFunctionKey.Esc);
			}
		}

		[Export("btnRecord.Action")]
		void btnRecord_Action (NSButton sender)
		{
		}

		[Export("btnHome.Action")]
		void btnHome_Action (NSButton sender)
		{
			if (_imgScreenshot != null&&!_isScreenshot) {
				_socket.SendVncFunctionKeys (_currentDevice, MouseFunctionKey.Homepage);
			}

			// Home also works as an unlock trigger. If the screen is not known to be locked, it
			// runs the middle-line check; a locked screen then starts a background unlock request
			// unless one is already running.
			if (CurrentDevice != null) {
				if (!_isLockScreen) {
					_isLockScreen = checkLockScreen ();
				}
				if (_isLockScreen && !_isDeblocking) {
					_isDeblocking = true;
					Common.Log ("Screen is locked, accept mouse left click, will unlock the phone");
					BackgroundWorker worker = new BackgroundWorker ();
					worker.DoWork += (object s, DoWorkEventArgs ea) => {
						ea.Result = _socket.DeblockingScreen (CurrentDevice);
					};
					// A successful unlock clears the lock flag. A missing or non-bool result is
					// swallowed and leaves _isDeblocking set.
					worker.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs ea) => {
						try {
							bool result = (bool)ea.Result;
							Common.Log ("Unlock Result is = " + result);
							_isLockScreen = !result;
							_isDeblocking = false;
						} catch (Exception) {
						}
					};
					worker.RunWorkerAsync ();
				}
			}
		}

		[Export("btnSwitch.Action")]
		void btnSwitch_Action (NSButton sender)
		{
			if (_imgScreenshot != null&&!_isScreenshot) {
				_socket.SendVncFunctionKeys (_currentDevice, MouseFunctionKey.Menu);
			}
		}

		/// <summary>
		/// Sets RedoStartVNC on the device before the retry reconnects it.
		/// </summary>
		[Export("btnRootRedo.Action")]
		void btnRootRedo_Action (NSButton sender)
		{
			_currentDevice.RedoStartVNC = true;
			ConnectDevice(_currentDevice);
		}

		/// <summary>
		/// The button stays disabled and shows checking text until afterRefreshDevices re-enables
		/// it and reconnects.
		/// </summary>
		[Export("btnUpgradeRedo.Action")]
		void btnUpgradeRedo_Action (NSButton sender)
		{
			btnUpgradeRedo.Enabled = false;
			btnUpgradeRedo.Title = tbCommon.GetLocalStrings ("Main_Bind_Checking_Text");
			_socket.RefreshDevicesThread (afterRefreshDevices);
		}

		/// <summary>
		/// Re-posts itself to the main thread, then restores the button and reconnects the current
		/// device.
		/// </summary>
		void afterRefreshDevices(object sender,EventArgs e){
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (()=>{
					afterRefreshDevices(sender,e);
				});
				return;
			}

			btnUpgradeRedo.Enabled = true;
			btnUpgradeRedo.Title = tbCommon.GetLocalStrings ("Main_Update_Check_Button");
			ConnectDevice (_currentDevice);
		}

		/// <summary>
		/// Re-checks the plugin on a background worker. Checking Enabled first keeps a second click
		/// from starting a parallel check.
		/// </summary>
		[Export("btnEngineRedo.Action")]
		void btnEngineRedo_Action (NSButton sender)
		{
			try {
				if (btnEngineRedo.Enabled) {
					btnEngineRedo.Title = tbCommon.GetLocalStrings ("Main_Bind_Checking_Text");
					btnEngineRedo.Enabled = false;
					BackgroundWorker worker = new BackgroundWorker ();
					worker.DoWork += (object s, DoWorkEventArgs e) => {
						e.Result = _socket.HasInstallPlugin (_currentDevice);
					};
					worker.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs e) => {
						InstallPluginResult result = null;
						try {
							result = (InstallPluginResult)e.Result;
						} catch {
						}
						// If an upgrade is still needed, the engine view is refreshed in re-check
						// mode. A failed check or an unexpected result type counts as no upgrade
						// and leads to a reconnect.
						if (result != null && result.Upgrade) {
							changeViewEngine (result, false);
						} else {
							ConnectDevice (_currentDevice);
						}
						btnEngineRedo.Title = tbCommon.GetLocalStrings ("AirMirror_Update_Done");
						btnEngineRedo.Enabled = true;
					};
					worker.RunWorkerAsync ();
				}
			} catch (Exception ex) {
				Common.LogException (ex.ToString (), "btnEngine_Action");
			}
		}

		/// <summary>
		/// The worker applies the state the toggle shows at the time of the click. On calls the
		/// socket's IME-use method, and Off calls RecoverDefaultIme.
		/// </summary>
		[Export("btnIme.Action")]
		void btnIme_Action (NSButton sender)
		{
			if (_imgScreenshot != null&&!_isScreenshot) {
				//ConnectDevice 執行過程中會修改 CurrentDevice 的引用，為確保其可用性，臨時保存
				AirDevice dev = CurrentDevice;
				if (_socket != null && dev != null && btnIme.Enabled) {
					btnIme.Enabled=false;
					bool status = btnIme.State == NSCellStateValue.On;
					BackgroundWorker worker = new BackgroundWorker ();
					worker.DoWork += (object s, DoWorkEventArgs e) => {
						if (status) {
							e.Result= _socket.UseGarroVikIme (dev);
						} else {
							e.Result= _socket.RecoverDefaultIme (dev);
						}
					};
					worker.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs e) => {
						bool succeed=false;
						try {
							succeed=(bool)e.Result;
						} catch (Exception) {
						}
						// On failure the toggle flips back to its previous state. On success the
						// hidden text box is shown only while the IME is on, and it then takes
						// focus.
						if (!succeed) {
							if (status) {
								btnIme.State = NSCellStateValue.Off;
							} else {
								btnIme.State = NSCellStateValue.On;
							}
						} else {
							scrvContent.Hidden = !status;
							if (status) {
								scrvContent.BecomeFirstResponder();
							}
						}
						// Disabling the button until the worker completes keeps a second click
						// from starting a second request.
						btnIme.Enabled=true;
					};
					worker.RunWorkerAsync ();
				}
			}
		}
		/// <summary>
		/// Binds each button to the Export selector names above. Selector names must match those
		/// exports exactly, or the click does nothing.
		/// </summary>
		void initControlsAction(){
            btnRedo.Action = new Selector("btnRedo.Action");
            btnRootRedo.Action = new Selector("btnRootRedo.Action");
            btnUpgradeRedo.Action = new Selector("btnUpgradeRedo.Action");
            btnEngineRedo.Action = new Selector("btnEngineRedo.Action");

            btnChangeDevice.Action = new Selector("btnChangeDevice.Action");
            // All four change-device buttons share one selector because each state view carries
            // its own copy of the button.
            btnChangeDevice2.Action = new Selector("btnChangeDevice.Action");
            btnChangeDevice3.Action = new Selector("btnChangeDevice.Action");
            btnChangeDevice4.Action = new Selector("btnChangeDevice.Action");

            btnFailOK.Action = new Selector("btnFailOK.Action");

            btnBack.Action = new Selector("btnBack.Action");
            btnRecord.Action = new Selector("btnRecord.Action");
            btnHome.Action = new Selector("btnHome.Action");
            btnSwitch.Action = new Selector("btnSwitch.Action");
			btnScreenshot.Action = new Selector ("btnScreenshot.Action");
            btnView.Action = new Selector("btnView.Action");
            btnScreenshotMore.Action = new Selector ("btnScreenshotMore.Action");

			btnIme.Action = new Selector ("btnIme.Action");
		}

		/// <summary>
		/// A menu item's KeyEquivalent doubles as its command ID, "saveas" or "open", compared
		/// case-insensitively.
		/// </summary>
		void menuItem_Click(object sender,EventArgs e){
			try {
				var key = (sender as NSMenuItem).KeyEquivalent;

				if (String.Compare (key, "saveas", true) == 0) {
					var savePanel = new NSSavePanel (){ ExtensionHidden = false, NameFieldLabel = tbCommon.GetLocalStrings("Common_Save"), ReleasedWhenClosed=true, Prompt = tbCommon.GetLocalStrings("Common_Save"), Title = tbCommon.GetLocalStrings("Common_Save") };
					savePanel.Level = NSWindowLevel.PopUpMenu;
					savePanel.Center ();
					// Default name format: a yyyyMMdd_HHmmss timestamp, then "_ScreenShot_", then
					// the device name, then ".png".
					var fileName = string.Format ("{1}_ScreenShot_{0}.png", _currentDevice.Name,DateTime.Now.ToString("yyyyMMdd_HHmmss"));
					savePanel.NameFieldStringValue = fileName;
					var result = savePanel.RunModal ();
					// RunModal returns 1 for the confirm button. In any other case the panel is
					// only hidden and disposed.
					if (result == 1) {
						screenshotSave (savePanel.Url.Path);
					}
					savePanel.OrderOut (this);
					savePanel.Dispose ();
				} else if (String.Compare (key, "open", true) == 0) {
					NSWorkspace.SharedWorkspace.OpenFile (AirConfig.GetInstance ().ScreenshotPath);
				}
			} catch (Exception ex) {
				Common.LogException (ex.ToString (), "VNCPanelController.menuItem_Click");
			}
		}
		/// <summary>
		/// Builds the menu once, then pops it up with a synthetic event placed 8 points below the
		/// arrow's origin and converted to window coordinates.
		/// </summary>
		[Export("btnScreenshotMore.Action")]
		void btnScreenshotMore_Action (NSButton sender)
		{
			if (_imgScreenshot != null&&!_isScreenshot) {
				if(_menu==null){
					_menu = new NSMenu ("btnScreenshotMore");
					_menu.AddItem (new NSMenuItem (tbCommon.GetLocalStrings("AirMirror_Menu_Screenshot_SaveAs"), "saveas", menuItem_Click));
					_menu.AddItem (new NSMenuItem (tbCommon.GetLocalStrings ("AirMirror_Menu_Open_Screenshot_Folder"), "open", menuItem_Click));
				}
				NSEvent theEvent = NSEvent.OtherEvent (NSEventType.ApplicationDefined, Window.ContentView.ConvertPointToView (new PointF (btnScreenshotMore.Frame.X, btnScreenshotMore.Frame.Y-8), null), 0, 0, btnScreenshotMore.Window.WindowNumber, btnScreenshotMore.Window.GraphicsContext, 15, 0, 0);
				NSMenu.PopUpContextMenu (_menu, theEvent, btnScreenshotMore);
			}
		}
		/// <summary>
		/// Opens the last screenshot file if it exists, then hides the tip and cancels its close
		/// timer. It does nothing while a fetch is running.
		/// </summary>
		[Export("btnView.Action")]
		void btnView_Action (NSButton sender)
		{
			if(!_isScreenshot){
				if (File.Exists (_strScreenshotFile)) {
					NSWorkspace.SharedWorkspace.OpenFile (_strScreenshotFile);
				}
				viewOperateTip.Hidden = true;
				if (_tmrCloseTip != null) {
					_tmrCloseTip.Invalidate ();
				}
			}
		}

		/// <summary>
		/// The device-less panel tears itself and its children down before closing. Device windows
		/// only close here, and the close delegate set in initControls starts their hold timer.
		/// </summary>
		[Export("btnClose.Action")]
		void btnClose_Action (NSButton sender)
		{
			if (_currentDevice == null)
				WhenClose (new ICWindowEventArgs ());
			Window.Close ();
		}

		[Export("btnMinimize.Action")]
		void btnMinimize_Action (NSButton sender)
		{
			Window.IsMiniaturized = true;
		}

		/// <summary>
		/// Saves a quick screenshot into the configured folder, using the same file name pattern as
		/// Save As.
		/// </summary>
		[Export("btnScreenshot.Action")]
		void btnScreenshot_Action(NSButton sender)
		{
			if (_currentDevice != null && !_isScreenshot) {
				var fileName = string.Format ("{1}_ScreenShot_{0}.png", _currentDevice.Name, DateTime.Now.ToString ("yyyyMMdd_HHmmss"));
				screenshotSave (Path.Combine(AirConfig.GetInstance ().ScreenshotPath, fileName));
			}
		}

		/// <summary>
		/// Records the path for btnView and shows the tip. Plugin-capable devices write the current
		/// composite's TIFF data at once. Other devices fetch a high-definition screenshot in the
		/// background, during which _isScreenshot pauses frames and input.
		/// </summary>
		void screenshotSave(string path){
			try {
				if (_currentDevice != null) {
					// Cancels an earlier tip timer so that it cannot hide this new tip too soon.
					if (_tmrCloseTip != null && _tmrCloseTip.IsValid) {
						_tmrCloseTip.Invalidate ();
						_tmrCloseTip = null;
					}
					_strScreenshotFile = path;
					viewOperateTip.Hidden = false;
					// This path writes the on-screen composite synchronously, and its tip stays
					// until btnView hides it.
					if (_currentDevice.SupportPluginVNC) {
						var bmp = _imgScreenshot.AsTiff ();
						NSError err = null;
						bmp.Save (path, true,out err);
						if (err==null){
							btnView.Title = tbCommon.GetLocalStrings ("AirMirror_Screenshot_Save");
						} else {
							btnView.Title = tbCommon.GetLocalStrings ("AirMirror_Screenshot_SaveFail");
						}
					} else {
						btnView.Title = tbCommon.GetLocalStrings ("AirMirror_Screenshot_Saving");
						_isScreenshot=true;
						var workder = new BackgroundWorker ();
						workder.DoWork += (object sender, DoWorkEventArgs e) => {
							e.Result = _socket.GetHighDefinitionScreenshot (_currentDevice);
						};
						workder.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) => {
							NSData result = null;
							try {
								result = (NSData)e.Result;
							} catch {
							}
							if (result != null) {
								NSImage bmp = null;
								try{
									bmp=new NSImage(result);
								}catch(Exception ex){
									Common.LogException(ex.ToString(), "NSImage.FromNSData");
								}
								// The image is decoded only to check that the data is valid; the
								// raw data is what gets written to the file.
								if (bmp != null && bmp.IsValid) {
									NSError err=null;
									result.Save(path,true, out err);
									if(err==null){
										btnView.Title = tbCommon.GetLocalStrings ("AirMirror_Screenshot_Save");
									}else{
										btnView.Title = tbCommon.GetLocalStrings ("AirMirror_Screenshot_SaveFail");										
									}
								} else {
									btnView.Title = tbCommon.GetLocalStrings ("AirMirror_Screenshot_Fail");
								}
							} else {
								btnView.Title = tbCommon.GetLocalStrings ("AirMirror_Screenshot_Fail");
							}
							// Cleared on every completion outcome, so frames and input resume even
							// after a failed fetch.
							_isScreenshot=false;
							//截图完毕后显示一会儿再关闭提示
							_tmrCloseTip = NSTimer.CreateScheduledTimer(5, this, new Selector ("closTipWindow"),null, false);
						};
						workder.RunWorkerAsync ();
					}
				}
			} catch (Exception ex) {
				Common.Log (ex.ToString (), "VNCPanelController.screenshotSave");
			}
		}
		/// <summary>
		/// Selector target of the five-second one-shot tip timer.
		/// </summary>
		[Export("closTipWindow")]
		void closTipWindow(){
			viewOperateTip.Hidden = true;
			_tmrCloseTip.Invalidate ();
		}

        void initControlsImage()
        {
            imgTitle.Image = tbCommon.GetResourceImage("vnc_title.png");
            imgLogo.Image = tbCommon.GetResourceImage("vnc_logo.png");

            imgBackground.Image = tbCommon.GetResourceImage("vnc_bg.png");
            imgFailBack.Image = tbCommon.GetResourceImage("vnc_bg2.png");
            imgRootBack.Image = tbCommon.GetResourceImage("vnc_bg2.png");
            imgAuthBack.Image = tbCommon.GetResourceImage("vnc_bg.png");
            imgEngineBack.Image = tbCommon.GetResourceImage("vnc_bg2.png");
            imgUpgradeBack.Image = tbCommon.GetResourceImage("vnc_bg2.png");

            imgDevicesBack.Image = tbCommon.GetResourceImage("vnc_bg2.png");

            imgDevices.Image = tbCommon.GetResourceImage("vnc-devices.png");

            imgFail.Image = tbCommon.GetResourceImage("vnc_break.png");
            imgRoot.Image = tbCommon.GetResourceImage("vnc_help.png");
            imgAuth.Image = tbCommon.GetResourceImage("vnc_auth.png");
            imgEngine.Image = tbCommon.GetResourceImage("vnc_engine.png");
            imgUpgrade.Image = tbCommon.GetResourceImage("vnc_upgrade2to3.png");
			btnScreenshotMore.Image = tbCommon.GetResourceImage ("arrow-d.png");

			// Animates must be set so the loading image plays its frames.
			imgConnect.Animates = true;
			imgConnect.Image = tbCommon.GetResourceGifImage ("vnc_loading");
		}

		/// <summary>
		/// Resets the frame state and connects the selected row's device. Deselecting afterwards
		/// lets a click on the same row fire again, and a selection of -1, as after DeselectAll,
		/// connects nothing.
		/// </summary>
		void tbvDevices_SelectionDidChange(object sender,ShouldSelectRowEventArg e){
			_rtScreenshot = RectangleF.Empty;
			_imgScreenshot = null;
			tbvDevices.Enabled = false;

			var selectedRow = tbvDevices.SelectedRow;
			if (selectedRow != -1) {
				var ds=tbvDevices.DataSource as TBTableViewDataSourceForDevices;
				ConnectDevice (ds.Items [selectedRow]);
				tbvDevices.Enabled = false;
			}
			tbvDevices.DeselectAll (null);
			tbvDevices.Enabled = true;
		}

		/// <summary>
		/// On a device-less panel with exactly one device and exactly one child, it shows that
		/// child instead and closes itself. Otherwise it titles the Window menu entry, cancels the
		/// hold timer, resumes the remote session in the background and reconnects if a failure or
		/// upgrade view is showing.
		/// </summary>
		public override void ShowWindow (NSObject sender)
		{
			VNCPanelController vnc=null;
			if (_currentDevice == null&&_socket!=null&&_socket.DeviceCount==1&&_dictVNCPanel!=null&&_dictVNCPanel.Count==1) {
				var item = _dictVNCPanel.First ();
				vnc = item.Value;
				vnc.Window.MakeKeyAndOrderFront (this);
				vnc.ShowWindow (this);
				this.Close ();
				return;
			}
			string title = "AirMirror";
			if (_currentDevice != null) {
				title = title + " · " + _currentDevice.Name;
			}
			NSApplication.SharedApplication.ChangeWindowsItem (Window, title, false);

			base.ShowWindow(sender);

			// Reopening within the hold period cancels the pending teardown, so the existing
			// session is reused.
			if (this._tmrCloseWindow != null) {
				this._tmrCloseWindow.Invalidate ();
				this._tmrCloseWindow = null;
			}

			if (_currentDevice != null) {
				var thrdSendImge = new Thread(new ThreadStart(()=>{
					_socket.RecoverSendImage(_currentDevice);
					_socket.UseGarroVikIme (_currentDevice);
				}));
				thrdSendImge.IsBackground = true;
				thrdSendImge.Start ();
			}
			// Only the fail, root, engine and upgrade views trigger a reconnect. A window that is
			// still connecting or already mirroring is left as it is.
			if (_currentDevice != null) {
				if (CurrentView == viewFail || CurrentView == viewRoot || CurrentView == viewEngine || CurrentView == viewUpgrade) {
					ConnectDevice (_currentDevice);
				}
			}
		}

		/// <summary>
		/// Sets up the window, delegates, styles and state views, then either connects the bound
		/// device or schedules the device list. Any exception is logged, and the rest of the setup
		/// is skipped.
		/// </summary>
		void initControls(){
			try {
				RectangleF rtScreen = NSScreen.Screens [0].Frame;

				NSWindow windows = Window;
				windows.AcceptsMouseMovedEvents = true;
				windows.Level = NSWindowLevel.Normal;
				windows.HasShadow = true;
				windows.MovableByWindowBackground = true;

				windows.Title = "AirMirror";

				TBWindowDelegate delegateWindow = new TBWindowDelegate (22);
				windows.Delegate = delegateWindow;
				// Closing a device window does not end its session at once. Image sending stops
				// and the default IME is restored in the background, and after _dblVNCHoldSeconds
				// (600 s by default) the window is torn down and WindowWillClose notifies the
				// parent.
				delegateWindow.WindowWillClose += (object sender, EventArgs e) => {
					if (_currentDevice != null) {
						Thread thrdStopSendImage = new Thread(new ThreadStart(()=>{
							_socket.StopSendImage(_currentDevice);
							//關閉前，恢復默認輸入法
							_socket.RecoverDefaultIme(_currentDevice);
						}));
						thrdStopSendImage.IsBackground = true;
						thrdStopSendImage.Start ();
						_tmrCloseWindow = NSTimer.CreateScheduledTimer (_dblVNCHoldSeconds, () => {
							WhenClose (new ICWindowEventArgs ());
							Close ();
							if (WindowWillClose != null) {
								WindowWillClose (_currentDevice.DeviceID);
							}
						});
					}

				};

				// The custom title view is inserted below the frame view's first subview and
				// pinned to the top of the window.
				windows.ContentView.Superview.AddSubview (viewTitle, NSWindowOrderingMode.Below,windows.ContentView.Superview.Subviews[0]);
				viewTitle.SetFrameOrigin (new PointF (0, windows.Frame.Height - viewTitle.Frame.Height));
				(viewTitle as WhiteView).Radio = 4;
				ShouldCascadeWindows = false;
				Window.Center();

				// Selection changes go to tbvDevices_SelectionDidChange, while row and cell views
				// come from the two handlers attached below.
				tbTableViewDelegate delegateDevices = new tbTableViewDelegate (tbvDevices, tbvDevices_SelectionDidChange);
				tbvDevices.Delegate = delegateDevices;
				delegateDevices.GetTableCellViewForItem += deviceDelegate_GetTableCellViewForItem;
				delegateDevices.GetCoreGetRowView += deviceDelegate_GetCoreGetRowView;

				(txtContent as tbTextView).KeyDownEvent += txtContent_KeyDown;
				(txtContent as tbTextView).AllowsDrawInsertionPoint = false;
				// Text typed into the hidden text view is forwarded by txtContent_TextChange;
				// editing keys pressed while it is empty go through txtContent_KeyDown.
				var delegateContent = new TBTextViewDelegate (txtContent_TextChange);
				delegateContent.AllowsNotReturn = true;
				txtContent.Delegate = delegateContent;

				(btnChangeDevice as tbFlatButton).SetStyle (null, NSColor.LightGray, false, true, true);
				(btnChangeDevice2 as tbFlatButton).SetStyle (null, NSColor.LightGray, false, true, true);
				(btnChangeDevice3 as tbFlatButton).SetStyle (null, NSColor.LightGray, false, true, true);
				(btnChangeDevice4 as tbFlatButton).SetStyle (null, NSColor.LightGray, false, true, true);

				(btnFailOK as tbButton).SetStyle (true,"3,3,3,3",NSColor.White,NSColor.DarkGray, true, tbCommon.GetResourceImage ("btnLogin.png"), tbCommon.GetResourceImage ("btnLogin.png"), true);
				(btnRedo as tbButton).SetStyle (true, "3,3,3,3", NSColor.White, NSColor.DarkGray, true, tbCommon.GetResourceImage ("btnLogin.png"), tbCommon.GetResourceImage ("btnLogin.png"), true);
				(btnRootRedo as tbButton).SetStyle (true, "3,3,3,3", NSColor.White, NSColor.DarkGray, true, tbCommon.GetResourceImage ("btnLogin.png"), tbCommon.GetResourceImage ("btnLogin.png"), true);
				(btnEngineRedo as tbButton).SetStyle (true, "3,3,3,3", NSColor.White, NSColor.DarkGray, true, tbCommon.GetResourceImage ("btnLogin.png"), tbCommon.GetResourceImage ("btnLogin.png"), true);
				(btnUpgradeRedo as tbButton).SetStyle (true, "3,3,3,3", NSColor.White, NSColor.DarkGray, true, tbCommon.GetResourceImage ("btnLogin.png"), tbCommon.GetResourceImage ("btnLogin.png"), true);

				tbSpecialButton btnSpecial = btnScreenshot as tbSpecialButton;
				btnSpecial.HasMouseDownBackground = false;
				btnSpecial.HasMouseHoverBackground = false;
				btnSpecial.MouseHoverImage = tbCommon.GetResourceImage ("vnc_ic_cam2.png");
				btnSpecial.MouseExitImage = tbCommon.GetResourceImage ("vnc_ic_cam1.png");

				btnSpecial = btnBack as tbSpecialButton;
				btnSpecial.HasMouseDownBackground = false;
				btnSpecial.HasMouseHoverBackground = false;
				btnSpecial.MouseHoverImage = tbCommon.GetResourceImage ("vnc_ic_back2.png");
				btnSpecial.MouseExitImage = tbCommon.GetResourceImage ("vnc_ic_back1.png");

				btnSpecial = btnRecord as tbSpecialButton;
				btnSpecial.HasMouseDownBackground = false;
				btnSpecial.HasMouseHoverBackground = false;
				btnSpecial.MouseHoverImage = tbCommon.GetResourceImage ("vnc_ic_vedio1.png");
				btnSpecial.MouseExitImage = tbCommon.GetResourceImage ("vnc_ic_vedio1.png");

				btnSpecial = btnHome as tbSpecialButton;
				btnSpecial.HasMouseDownBackground = false;
				btnSpecial.HasMouseHoverBackground = false;
				btnSpecial.MouseHoverImage = tbCommon.GetResourceImage ("vnc_ic_home2.png");
				btnSpecial.MouseExitImage = tbCommon.GetResourceImage ("vnc_ic_home1.png");

				btnSpecial = btnSwitch as tbSpecialButton;
				btnSpecial.HasMouseDownBackground = false;
				btnSpecial.HasMouseHoverBackground = false;
				btnSpecial.MouseHoverImage = tbCommon.GetResourceImage ("vnc_ic_dialog2.png");
				btnSpecial.MouseExitImage = tbCommon.GetResourceImage ("vnc_ic_dialog1.png");

				btnIme.AlternateImage = tbCommon.GetResourceImage ("vnc_ic_keyboad2.png");
				btnIme.Image = tbCommon.GetResourceImage ("vnc_ic_keyboad1.png");

                (viewRootPS as WhiteView).BackgroundColor = tbCommon.NSColorFromRgb(255, 248, 202, 1f);// 255 248 202
                viewAuthPS.BackgroundColor = tbCommon.NSColorFromRgb(255, 248, 202, 1);
                (viewTitle as WhiteView).BackgroundColor = tbCommon.NSColorFromRgb(220, 222, 224, 1f);
				(viewOperateTip as WhiteView).BackgroundColor = NSColor.FromDeviceWhite ((float)0, (float)1);
				(btnView as tbFlatButton).TextColor = NSColor.FromDeviceWhite ((float)0.8, (float)1);
				viewOperateTip.AlphaValue = 0.8f;

				// The text box and its scroll view are fully transparent, so they can take
				// keystrokes while the mirrored image stays visible.
				txtContent.AlphaValue = 0;
				scrvContent.AlphaValue = 0;

				(imgScreenshot as tbScreehshotImageView).AMouseMoved-=imgScreenShot_MouseEvent;
				(imgScreenshot as tbScreehshotImageView).AMouseDown-=imgScreenShot_MouseEvent;
				(imgScreenshot as tbScreehshotImageView).AMouseUp-=imgScreenShot_MouseEvent;
				(imgScreenshot as tbScreehshotImageView).AMouseMoved += imgScreenShot_MouseEvent;
				(imgScreenshot as tbScreehshotImageView).AMouseDown += imgScreenShot_MouseEvent;
				(imgScreenshot as tbScreehshotImageView).AMouseUp += imgScreenShot_MouseEvent;

				// The list and the state views must exist before CurrentView switches to the init
				// view.
				loadDevices ();

				addSubViews ();

				CurrentView = viewInit;

				// A device window connects at once. The panel waits 3 seconds before showDevices
				// shows the list, and showDevices auto-connects when there is only one device.
				if (_currentDevice != null) {
					Window.Identifier = "AirMirror_Device";
					ConnectDevice (_currentDevice);
				} else {
					Window.Identifier = "AirMirror";
					_tmrWait = NSTimer.CreateScheduledTimer (3, this, new Selector ("showDevices"), null, false);
				}
			} catch (Exception ex) {
				Common.Log (ex.Message, "VNCPanelControl.initControls");
			}
		}

		/// <summary>
		/// Maps a point in the image view to device pixels for the current rotation, then queues
		/// it. Y is measured from the image view's bottom edge, Frame.Y. An unknown rotation code
		/// sends (0,0).
		/// </summary>
		void imgScreenShot_MouseEvent(object s,ActionViewEventArgs e){
			if (_isScreenshot)
				return;
			PointF pointTemp = e.Point;
			Point pointSend = Point.Empty;
			switch (_currentRotateAngle) {
			case "0":
				// Example for "0" at scale 0.5 with Frame.Y 51: a click at (100, 351) maps to X
				// 200 and Y 1280 - 600 = 680.
				pointSend.X = (int)(pointTemp.X / _screenZoomScale);
				pointSend.Y = (int)(_rtScreenshot.Height - (pointTemp.Y-imgScreenshot.Frame.Y) / _screenZoomScale);
				break;
			case "1":
				// For "1", view height gives device X and view width gives device Y, with no flip.
				pointSend.X = (int)((pointTemp.Y-imgScreenshot.Frame.Y) / _screenZoomScale);
				pointSend.Y = (int)(pointTemp.X / _screenZoomScale);
				break;
			case "2":
				// For "2", X is mirrored against the screen width, and Y is read from the bottom
				// without a flip.
				pointSend.X = (int)(_rtScreenshot.Width - pointTemp.X/ _screenZoomScale);
				pointSend.Y = (int)((pointTemp.Y-imgScreenshot.Frame.Y) / _screenZoomScale);
				break;
			case "3":
				// For "3", both axes are swapped and mirrored against the unscaled screen size.
				pointSend.Y = (int)(_rtScreenshot.Height - (pointTemp.X)/ _screenZoomScale);
				pointSend.X = (int)(_rtScreenshot.Width - (pointTemp.Y-imgScreenshot.Frame.Y) / _screenZoomScale);
				break;
			default:
				break;
			}

			// A mouse-down also works as an unlock trigger, as in btnHome_Action. This completion
			// handler does not catch a bad result.
			if (e.MouseEventType == MouseEventType.MouseDown) {
				if (CurrentDevice != null) {
					if (!_isLockScreen) {
						_isLockScreen = checkLockScreen ();
					}
					if (_isLockScreen && !_isDeblocking) {
						_isDeblocking = true;
						Common.Log ("Screen is locked, accept mouse left click, will unlock the phone");
						BackgroundWorker worker = new BackgroundWorker ();
						worker.DoWork += (object sender, DoWorkEventArgs ea) => {
							ea.Result = _socket.DeblockingScreen (CurrentDevice);
						};
						worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs ea) => {
							bool result = (bool)ea.Result;
							Common.Log ("Unlock Result is = " + result);
							_isLockScreen = !result;
							_isDeblocking = false;
						};
						worker.RunWorkerAsync ();
					}
				}
			}

			if (e.MouseEventType == MouseEventType.MouseDown) {
				_imgMouseDown = true;
			}
			// The down, each move while pressed, and the up are all queued. The up flushes the
			// queue at once, before _imgMouseDown is cleared.
			if (_imgMouseDown) {
				_lstmouseTrack.Add (new MouseEvent (pointSend, e.MouseEventType));
			}
			if (e.MouseEventType == MouseEventType.MouseUp) {
				PostMouseToDevice ();
			}
			if (e.MouseEventType == MouseEventType.MouseUp) {
				_imgMouseDown = false;
			}
		}

		/// <summary>
		/// Control plus key code 53 asks for confirmation, and answer 1 tears down, closes and
		/// notifies the parent. Other keys send the first typed character only while a frame exists
		/// and the IME box is hidden. base.KeyUp always runs, even after a logged exception.
		/// </summary>
		public override void KeyUp(NSEvent theEvent)
		{
			try {
				if (theEvent.KeyCode == 53 && ((int)theEvent.ModifierFlags & (int)NSEventModifierMask.ControlKeyMask) == (int)NSEventModifierMask.ControlKeyMask) {
					var screenCloser = NSAlert.WithMessage (string.Empty, tbCommon.GetLocalStrings ("Common_OK"), tbCommon.GetLocalStrings ("Common_Cancel"), null, tbCommon.GetLocalStrings ("AirMirror_Close"));
					screenCloser.BeginSheetForResponse (Window, (code) => {
						if (code == 1) {
							WhenClose (new ICWindowEventArgs ());
							Close ();
							if (WindowWillClose != null) {
								WindowWillClose (_currentDevice.DeviceID);
							}
						}
					});
				}
				if (_imgScreenshot != null) {
					if (scrvContent.Hidden) {
						// An event with no characters throws here, and the exception is logged.
						// Character 127 is sent as character 8.
						var keyCode = theEvent.Characters.ToCharArray () [0];
						if(keyCode==127){
							keyCode=(char)8;
						}
						_socket.SendVncKeys (_currentDevice,keyCode);
					}
				}
			} catch (Exception ex) {
				Common.LogException (ex.ToString (), "VNCPanelController.KeyUp");
			}
			base.KeyUp (theEvent);
		}

		/// <summary>
		/// Editing and arrow keys are forwarded only while the hidden text box is empty, so they
		/// act on the device instead of on local text. Each key code maps to a fixed command string
		/// or function key.
		/// </summary>
		void txtContent_KeyDown(object sender,tbNSEventArgs e){
			if (_imgScreenshot != null) {
				if (txtContent.Value.Length == 0) {
					if (e.EventArg.KeyCode == 51) {   //delete
						_socket.SendVncText (_currentDevice, "B1");
					}
					if (e.EventArg.KeyCode == 117) {
						_socket.SendVncText (_currentDevice, "D1");
					}
					if (e.EventArg.KeyCode == 115) {//home
						_socket.SendVncText (_currentDevice, "MH1");
					}
					if (e.EventArg.KeyCode == 119) {//end
						_socket.SendVncText (_currentDevice, "ME1");
					}
					if (e.EventArg.KeyCode == 53) {
						_socket.SendVncFunctionKeys (_currentDevice, MouseFunctionKey.Esc);
					}
					if (e.EventArg.KeyCode == 123) {
						_socket.SendVncText (_currentDevice, "ML1");
					}
					if (e.EventArg.KeyCode == 124) {
						_socket.SendVncText (_currentDevice, "MR1");
					}
					if (e.EventArg.KeyCode == 125) {
						_socket.SendVncText (_currentDevice, "MR5");
					}
					if (e.EventArg.KeyCode == 126) {
						_socket.SendVncText (_currentDevice, "ML5");
					}
					if (e.EventArg.KeyCode == 36||e.EventArg.KeyCode==76) {//回车，按住Shift時換行
						if (((int)e.EventArg.ModifierFlags & 131072) == 131072) {
							_socket.SendVncText (_currentDevice, "A\n");
						} else {
							_socket.SendVncFunctionKeys (_currentDevice, MouseFunctionKey.Enter);
						}
					}
				}
			}
		}

		/// <summary>
		/// Turns a direction index into a key adjusted for the rotation. Example: index 0 with
		/// rotation "1" gives (0 + 4 - 1) % 4 = 3, which is Right. Adding 4 keeps the index
		/// non-negative, and a code that does not parse counts as 0.
		/// </summary>
		MouseFunctionKey rotateKeys(int keyIndex){
			MouseFunctionKey[] keys=new MouseFunctionKey[]{MouseFunctionKey.Up,MouseFunctionKey.Left,MouseFunctionKey.Down,MouseFunctionKey.Right};
			int currRotate = 0;
			int.TryParse (_currentRotateAngle, out currRotate);
			return keys[(keyIndex+4-currRotate)%4];
		}

		/// <summary>
		/// Sends the text view's content with an "A" prefix and then clears it, so each change
		/// carries only new text. A lone newline is not sent here.
		/// </summary>
		void txtContent_TextChange(object sender,EventArgs e){
			if (String.Compare (txtContent.Value, "\n") != 0) {
				_socket.SendVncText (_currentDevice, "A" + txtContent.Value);
			}
			txtContent.Value = string.Empty;
		}

		/// <summary>
		/// Stacks every state view at the same size and origin and hides them all, so that
		/// CurrentView controls which one shows.
		/// </summary>
		void addSubViews(){
			viewSubViews.SetFrameSize (_windowSize);
			viewSubViews.SetFrameOrigin (new PointF (0, 0));
			viewSubViews.AddSubview (viewDevices);
			viewSubViews.AddSubview(viewScreenShot);
			viewSubViews.AddSubview(viewFail);
			viewSubViews.AddSubview(viewAuth);
			viewSubViews.AddSubview(viewRoot);
			viewSubViews.AddSubview(viewInit);
			viewSubViews.AddSubview(viewEngine);
			viewSubViews.AddSubview(viewUpgrade);
			foreach(NSView view in viewSubViews.Subviews){
				view.SetFrameSize (viewSubViews.Frame.Size);
				view.SetFrameOrigin (viewSubViews.Frame.Location);
				view.Hidden = true;
			}
		}
        

		/// <summary>
		/// Target of the 3-second wait timer. With exactly one device it connects that device,
		/// which opens the child window and closes this panel, before switching to the list view.
		/// </summary>
		[Export("showDevices")]
		void showDevices(){
			if (this.tbvDevices.DataSource != null) {
				TBTableViewDataSourceForDevices ds=this.tbvDevices.DataSource as TBTableViewDataSourceForDevices;
				if (ds.Items.Count == 1) {
					ConnectDevice (ds.Items [0]);
				}
			}
			CurrentView = viewDevices;
		}
		/// <summary>
		/// Reuses row views keyed by device ID and creates a new one only when the table has none
		/// to reuse.
		/// </summary>
		NSTableRowView deviceDelegate_GetCoreGetRowView (NSTableView tableView, int row)
		{
			AirDevice dev = (tableView.DataSource as TBTableViewDataSourceForDevices).Items [row];

			var viewIdentity = dev.DeviceID;

			NSView view = tableView.MakeView (viewIdentity, tableView);
			
			if (view == null) {
				TBTableRowView tbview = new TBTableRowView ();
				tbview.Identifier = viewIdentity;
				view = tbview;
			}
			return view as TBTableRowView;
		}
		
		/// <summary>
		/// Downloads the device icon on a background thread. The callback, which may be null, is
		/// passed on to the socket.
		/// </summary>
		void downDeviceImage(AirDevice dev,EventHandler<AirDeviceIconArgs> callback){
			Thread thrdDownDeviceImage = new Thread(new ThreadStart(()=>{
				_socket.DownloadDeviceIcon(dev,callback);
			}));
			thrdDownDeviceImage.IsBackground = true;
			thrdDownDeviceImage.Start ();
		}

		/// <summary>
		/// Fills a "device" cell with the default icon, then with the cached icon if the cache file
		/// exists and decodes. If there is no cache file, it downloads the icon and swaps it in on
		/// the main thread once a file exists.
		/// </summary>
		NSView deviceDelegate_GetTableCellViewForItem (NSTableView tableView, NSTableColumn tableColumn, int row)
		{
			var rowView = tableView.MakeView (tableColumn.Identifier, tableView) as NSTableCellView;
			TBTableViewDataSourceForDevices ds=tableView.DataSource as TBTableViewDataSourceForDevices;
			AirDevice dev = ds.Items [row];
			if(rowView!=null){
				switch (tableColumn.Identifier) {
				case "device":
					string strdeviceimage=Path.Combine(Folder.CacheDeviceImageFolder, dev.DeviceID);
					rowView.ImageView.Image = tbCommon.GetResourceImage ("Android_Icon.png");
					if(File.Exists(strdeviceimage)){
						var imageDevice=new NSImage(strdeviceimage);
						if(!imageDevice.Invalid()){
							rowView.ImageView.Image = imageDevice;
						}
					}else{
						downDeviceImage(dev, (ss,e1)=>{
							if(File.Exists(e1.DeviceImageFile)){
								BeginInvokeOnMainThread (()=>{
									rowView.ImageView.Image=new NSImage(strdeviceimage);
								});
							}
						});
					}

					rowView.TextField.StringValue = dev.Name;

					foreach (NSView view in rowView.Subviews) {
						if (view.Identifier != null) {
							switch (view.Identifier) {
							case "arrow":
								(view as NSImageView).Image = tbCommon.GetResourceImage ("vnc_arrow_r.png");
								break;
							default:
								break;
							}
						}
					}
					break;
				default:
					break;
				}
				// The column identifier is assigned to the cell so that later MakeView calls for
				// this column can reuse it.
				rowView.Identifier = tableColumn.Identifier;
			}

			return rowView;
		}


		/// <summary>
		/// Finds the row from the clicked button, resets the frame state and connects that row's
		/// device. The button is disabled for the duration.
		/// </summary>
		[Export("btnConnect.Action")]
		void btnConnect_Action(NSButton sender)
		{
			var btn = sender;

			_rtScreenshot = RectangleF.Empty;
			_imgScreenshot = null;
			btn.Enabled = false;

			var selectedRow = tbvDevices.RowForView (btn);

			if (selectedRow != -1) {
				var dev = tbvDevices.DataSource as TBTableViewDataSourceForDevices;
				ConnectDevice (dev.Items [selectedRow]);
			}
			btn.Enabled = true;
		}

        void setConnectDeviceStatus(AirDevice dev)
        {
            try
            {
                CurrentView = viewInit;
                string strDevImage = Path.Combine(Folder.CacheDeviceImageFolder, dev.DeviceID);
                if (File.Exists(strDevImage))
                {
                    imgDeviceShell.Image = new NSImage(strDevImage);
                }
                else
                {
                    imgDeviceShell.Image = tbCommon.GetResourceImage("Android_Icon.png");
                }

                lblDevName.StringValue = dev.Name;
                imgDeviceShell.Hidden = false;
                lblLineTip.Hidden = false;
                lblDevName.Hidden = false;
                imgConnect.Hidden = false;
                imgLogo.Hidden = true;
                lblCompany.Hidden = true;
            }
            catch (Exception ex) {
                Common.Log (ex.ToString (), "VNCPanelController.setConnectDeviceStatus");
            }
        }

		/// <summary>
		/// On the device-less panel it opens or reuses the child window for the device and closes
		/// itself. On a device window it runs the version checks in order: too old, too new, then
		/// the older app version. Only a device that passes all three is reset and connected.
		/// </summary>
		public void ConnectDevice(AirDevice dev){
			if (_currentDevice == null) {//主面板不直接連接，為每台設備打開獨立的窗口
				VNCPanelController child = getChildVNC (dev.DeviceID);
				if (child == null) {
					child = new VNCPanelController (_socket, dev);
					child.WindowWillClose = (deviceID) => {
						removeChildVNC (deviceID);
					};
					addChildVNC (dev.DeviceID, child);
				}
				child.Window.MakeKeyAndOrderFront (this);
				child.ShowWindow (this);
				this.Close ();
				return;
			}
			if(tbCommon.IsDevice4_XDown(dev)){
				connectUnsupported (false);
				return;
			}else if (tbCommon.IsDevice5_XUp(dev)) {
				connectUnsupported (true);
				return;
			}else if(tbCommon.IsGarroVik2x(dev)){
				CurrentView = viewUpgrade;
				sendConnectResult(AirErrorCode.VncGarroVik2x);
				return;
			}else{
				// Refreshes the device icon cache in the background; there is no callback because
				// nothing waits for it.
				downDeviceImage(dev,null);
				_rtScreenshot = RectangleF.Empty;
				if (_imgScreenshot != null) {
					_imgScreenshot.Dispose ();
					_imgScreenshot = null;
				}
				// The device must be assigned before startConnectVNC runs, because the worker
				// reads _currentDevice when it starts.
				_currentDevice = dev;

				//設置連接狀態
				setConnectDeviceStatus(dev);

				// A 0.1 second one-shot timer starts the connection on a later run-loop pass,
				// after the init view is shown.
				NSTimer.CreateScheduledTimer (0.1, this, new Selector ("startConnectVNC"), null, false);
			}
		}

        //成功授予權限執行後續操作，失敗切換視圖
        void authCallback(object sender, EventArgs e) {
            // The sender carries the bool result. Success leaves the auth view for the init view,
            // and failure moves from init to auth; in any other view nothing changes.
            bool result = (bool)sender;
            if (result)
            {
                if (CurrentView == viewAuth)
                {
                    CurrentView = viewInit;
                }
            }
            else {
                if (CurrentView == viewInit)
                {
                    CurrentView = viewAuth;
                }
            }
        }

		/// <summary>
		/// Shows the engine view and reports VncPluginUpgrade. With isFirst it lays out one row for
		/// each pending item; otherwise it marks items that no longer need action with the second
		/// tip image. It re-posts itself to the main thread when needed.
		/// </summary>
		void changeViewEngine(InstallPluginResult result,bool isFirst){
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread(()=>{
					changeViewEngine(result,isFirst);
				});
				return;
			}
			CurrentView = viewEngine;
			if (result.MACUpgrade) {
				tbCommon.CheckSoftUpdate (false);
			}

			if (isFirst) {
				//初始化視圖
				float basefore = 10f;
				float baseafter = 18f;
				float baseleft = 35f;
				// Counts the rows to show. Example: a plugin that needs an upgrade plus a phone
				// upgrade gives 2 rows, so 2×18 + 1×10 = 46 points are reserved.
				int baserow = (result.PluginVncResult == InstallPluginType.Normal ? 0 : 1) + (result.PhoneUpgrade ? 1 : 0) + (result.MACUpgrade ? 1 : 0);
				float totalH = (lblEngineTip.Frame.Y - btnEngineRedo.Frame.Y) - btnEngineRedo.Frame.Height - (baserow * baseafter + (baserow - 1) * basefore);
				// The row block is centred vertically between the top of the engine button and the
				// tip label.
				float top = (totalH) / 2 + btnEngineRedo.Frame.Y + btnEngineRedo.Frame.Height;
				lblEngineTip.SetFrameOrigin (new PointF (baseleft, lblEngineTip.Frame.Y));
				lblEngineTip.Alignment = NSTextAlignment.Left;
				RectangleF child_rtDevice = new RectangleF (baseleft, top, Window.Frame.Width - baseleft, baseafter);

				if (result.MACUpgrade) {
					imgEngine.Image = tbCommon.GetResourceImage ("vnc_upgrademac.png");
					// Rows stack upward, since Cocoa Y grows upward: each adds a 10-point gap
					// before its 18-point row.
					child_rtDevice.Y += basefore;
					tbNoActionButton btn1 = this.getEngineViewButton ("mac");
					if (btn1 == null) {
						btn1 = new tbNoActionButton (child_rtDevice, tbCommon.GetResourceImage ("vnc_tip.png"), " " + tbCommon.GetLocalStrings ("AirMirror_Check_Mac"), "mac");
						this.viewEngine.AddSubview (btn1);
					} else {
						btn1.Image = tbCommon.GetResourceImage ("vnc_tip.png");
					}					
					child_rtDevice.Y += baseafter;
				}

				if (result.PhoneUpgrade) {
					imgEngine.Image = tbCommon.GetResourceImage ("vnc_upgradephone.png");
					child_rtDevice.Y += basefore;
					tbNoActionButton btn1 = this.getEngineViewButton ("phone");
					if (btn1 == null) {
						btn1 = new tbNoActionButton (child_rtDevice, tbCommon.GetResourceImage ("vnc_tip.png"), " " + tbCommon.GetLocalStrings ("AirMirror_Check_Android"), "phone");
						this.viewEngine.AddSubview (btn1);
					} else {
						btn1.Image = tbCommon.GetResourceImage ("vnc_tip.png");
					}
					child_rtDevice.Y += baseafter;
				}

				if (result.PluginVncResult == InstallPluginType.Normal) {
					imgEngine.Image = tbCommon.GetResourceImage ("vnc_engine.png");
					child_rtDevice.Y += basefore;
					tbNoActionButton btn1 = this.getEngineViewButton ("engine");
					if (btn1 == null) {
						btn1 = new tbNoActionButton (child_rtDevice, tbCommon.GetResourceImage ("vnc_tip.png"), " " + tbCommon.GetLocalStrings ("AirMirror_Check_Plugin2"), "engine");
						this.viewEngine.AddSubview (btn1);
					} else {
						btn1.Image = tbCommon.GetResourceImage ("vnc_tip.png");
					}				
					child_rtDevice.Y += baseafter;					
				} else if (result.PluginVncResult == InstallPluginType.NeedUpgrade) {
					imgEngine.Image = tbCommon.GetResourceImage ("vnc_engine_update.png");
					child_rtDevice.Y += basefore;
					tbNoActionButton btn1 = this.getEngineViewButton ("engine_update");
					if (btn1 == null) {
						btn1 = new tbNoActionButton (child_rtDevice, tbCommon.GetResourceImage ("vnc_tip.png"), " " + tbCommon.GetLocalStrings ("AirMirror_Check_Plugin"), "engine_update");
						this.viewEngine.AddSubview (btn1);
					} else {
						btn1.Image = tbCommon.GetResourceImage ("vnc_tip.png");
					}
					child_rtDevice.Y += baseafter;
				}
			} else {
				// In re-check mode only the images change. A row whose condition has cleared gets
				// the second tip image.
				foreach (var btn in viewEngine.Subviews) {
					switch (btn.Identifier) {
					case "mac":
						if (!result.MACUpgrade) {
							((btn) as NSButton).Image = tbCommon.GetResourceImage ("vnc_tip2.png");
						}
						break;
					case "phone":
						if (!result.PhoneUpgrade) {
							((btn) as NSButton).Image = tbCommon.GetResourceImage ("vnc_tip2.png");
						}
						break;
					case "engine":
						if (result.PluginVncResult != InstallPluginType.Normal) {
							((btn) as NSButton).Image = tbCommon.GetResourceImage ("vnc_tip2.png");
						}
						break;
					case "engine_update":
						if (result.PluginVncResult != InstallPluginType.NeedUpgrade) {
							((btn) as NSButton).Image = tbCommon.GetResourceImage ("vnc_tip2.png");
						}
						break;
					default:
						break;
					}
				}
				// Later matches override earlier ones, so the plugin state picks the final engine
				// image when it applies.
				if (result.MACUpgrade) {
					imgEngine.Image = tbCommon.GetResourceImage ("vnc_upgrademac.png");
				}
				if (result.PhoneUpgrade) {
					imgEngine.Image = tbCommon.GetResourceImage ("vnc_upgradephone.png");
				}
				if (result.PluginVncResult == InstallPluginType.Normal) {
					imgEngine.Image = tbCommon.GetResourceImage ("vnc_engine.png");
				} else if (result.PluginVncResult == InstallPluginType.NeedUpgrade) {
					imgEngine.Image = tbCommon.GetResourceImage ("vnc_engine_update.png");
				}
			}
			sendConnectResult (AirErrorCode.VncPluginUpgrade);
		}

		/// <summary>
		/// Finds an engine row by its identifier, compared case-insensitively, and returns null
		/// when none matches.
		/// </summary>
		tbNoActionButton getEngineViewButton(string identity){
			foreach (var btn in viewEngine.Subviews) {
				if (String.Compare (btn.Identifier, identity, true) == 0) {
					return btn as tbNoActionButton;
				}
			}
			return null;
		}

		/// <summary>
		/// Runs the connection steps on a background worker. Each early return leaves the outcome
		/// to the view it set, and a return happens only after the receive loop starts.
		/// </summary>
		[Export("startConnectVNC")]
		void startConnectVNC(){
			try {
				// Captures the device now, so a later change to _currentDevice does not affect
				// this attempt.
				AirDevice dev = _currentDevice;
				BackgroundWorker worker = new BackgroundWorker ();
				worker.DoWork += (object sender, DoWorkEventArgs e) => {
					//先檢查設備是否在線
					Common.Log ("start to ping device");
					// LinkDeviceEx updates dev.Status. If the device is offline, one wake-up push
					// is sent, followed by one retry.
					_socket.LinkDeviceEx (dev, false);
					if (dev.Status == AirDeviceStatus.OFFLINE) {//離線時先喚醒設備再重試
						Common.Log ("\n\n\n====LinkVNC failed!");
						Common.Log ("\n\n\n====start to wake up device...");
						if (_socket.SendPushPing (dev)) {
							Common.Log ("restart to ping device");
							_socket.LinkDeviceEx (dev, false);
							if (dev.Status == AirDeviceStatus.OFFLINE) {
								Common.Log ("\n\n\n====LinkVNC Failed again!");
								connectFail ();
								return;
							}
						} else {
							Common.Log ("\n\n\n====wake up failed!");
							connectFail ();
							return;
						}
					}

					// Only WAN connections are subject to the data allowance check.
					if (dev.Status == AirDeviceStatus.WAN && _socket.CheckDataflowOvertop ()) {
						connectDataflowOvertop ();
						return;
					}
				
					Common.Log ("\n\n\n====LinkVNC Success -----> Device Status : " + dev.Status + " -----> SupportEngine : " + dev.SupportPluginVNC);
					// Plugin-capable devices check the plugin version, and other devices need
					// root. The root callback can switch between the init and auth views.
					if (dev.SupportPluginVNC) {
						var result = _socket.HasInstallPlugin (dev);
						if (result.Upgrade) {
							changeViewEngine (result, true);
							return;
						}
					} else if (!_socket.HasRoot (dev, authCallback)) {
						CurrentView = viewRoot;
						sendConnectResult (AirErrorCode.VncGetRootFail);
						return;
					}

					// The remote service is stopped, started and linked in that order. Each
					// failure reports its own code and then falls through.
					if (dev.Status == AirDeviceStatus.LAN || dev.Status == AirDeviceStatus.WAN) {
						if (_socket.EndVnc (dev)) {
							if (_socket.StartVnc (dev)) {
								if (_socket.LinkVncSocket (dev)) {
									_socket.ReceiveVncSocket (dev);
									return;
								}else {
									Common.Log ("\n\n\n====AirMirror Socket Link Failed");
									sendConnectResult (AirErrorCode.VncLinkSocketFail);
								}
							} else {
								Common.Log ("\n\n\n====AirMirror Server Start Failed");
								sendConnectResult (AirErrorCode.VncStartServiceFail);
							}
						} else {
							Common.Log ("\n\n\n====AirMirror Server Stop Failed");
							sendConnectResult (AirErrorCode.VncStopServerFail);
						}
					}
					// Reached for any status other than LAN or WAN and after any failed step, so
					// those cases also report VncLinkDeviceFail.
					connectFail ();
				};
				worker.RunWorkerAsync ();
			} catch (Exception ex) {
				Common.LogException (ex.ToString (), "VNCPanelController.startConnectVNC");
			}
		}

		/// <summary>
		/// Maps a code to a fixed message and sends the statistics, with a WAN flag. A null current
		/// device throws inside the try and is only logged.
		/// </summary>
		void sendConnectResult(AirErrorCode code){
			try {
				var result = string.Empty;
				switch (code) {
				case AirErrorCode.VncSocketReceiveBreak:
					{
						result = "socket stop receive data.";
					}
					break;
				case AirErrorCode.VncSocketNotReceive:
					{
						result = "socket can not receive picture data.";
					}
					break;
				case AirErrorCode.VncLinkSocketFail:
					{
						result = "socket connect to device failed.";
					}
					break;
				case AirErrorCode.VncStartServiceFail:
					{
						result = "device start airmirror server failed.";
					}
					break;
				case AirErrorCode.VncStopServerFail:
					{
						result = "device stop airmirror server failed.";
					}
					break;
				case AirErrorCode.VncGetRootFail:
					{
						result = "get root failed.";
					}
					break;
				case AirErrorCode.VncPluginUpgrade:
					{
						result = "airmirror plugin need to upgrade.";
					}
					break;
				case AirErrorCode.VncDataflowOvertop:
					{
						result = "dataflow is not enough.";
					}
					break;
				case AirErrorCode.VncLinkDeviceFail:
					{
						result = "can not link to device.";
					}
					break;
				case AirErrorCode.VncGarroVik2x:
					{
						result="device garrovik version is 2.x.";
					}
					break;
				case AirErrorCode.VncMaxAndroidVersion:
					{
						result="device os version great than or equal to 5.0.";
					}
					break;
				case AirErrorCode.VncMinAndroidVersion:
					{
						result="device os version less than 4.0.";
					}
					break;
				case AirErrorCode.VncSucceed:{
						result="airmirror connected success.";
					}
					break;
				}
				AirDataCollector.SendDeviceOpStat ("1", false, code, _socket.User, _currentDevice,
					result, _currentDevice.Status == AirDeviceStatus.WAN);
			} catch (Exception ex) {
				Common.LogException (ex.ToString (), "sendConnectResult");
			}
		}

		/// <summary>
		/// Rebuilds the table from the socket's current devices. It does nothing when there is no
		/// socket or no device.
		/// </summary>
		void loadDevices(){
			try {
				if (_socket == null)
					return;
				if (_socket.DeviceCount > 0) {
					var ds = new TBTableViewDataSourceForDevices (this._socket.User.Devices.Values.ToList<AirDevice> ());
					tbvDevices.DataSource = ds;
					tbvDevices.ReloadData ();

					// The change-device buttons are hidden when there is one device or none.
					btnChangeDevice.Hidden = ds.Items.Count <= 1;
					btnChangeDevice2.Hidden = ds.Items.Count <= 1;
					btnChangeDevice3.Hidden = ds.Items.Count <= 1;
					btnChangeDevice4.Hidden = ds.Items.Count <= 1;
					// Runs after the new data source is set, because it looks devices up in that
					// source.
					removeInvalidVNC ();
				}
			} catch (Exception ex) {
				Common.LogException (ex.ToString (), "VNCPanelController.loadDevices");
			}
		}

		#region 管理
		/// <summary>
		/// The first controller registered for a device ID wins, and later adds for the same ID are
		/// ignored.
		/// </summary>
		void addChildVNC(string deviceID,VNCPanelController vnc){
			if (_dictVNCPanel == null) {
				_dictVNCPanel = new Dictionary<string, VNCPanelController> ();
			}
			if (!_dictVNCPanel.ContainsKey (deviceID)) {
				_dictVNCPanel.Add (deviceID, vnc);
			}
		}
		/// <summary>
		/// Returns null when no dictionary exists yet or the ID is unknown.
		/// </summary>
		VNCPanelController getChildVNC(string deviceID){
			if (_dictVNCPanel != null && _dictVNCPanel.ContainsKey (deviceID)) {
				return _dictVNCPanel [deviceID];
			}
			return null;
		}
		/// <summary>
		/// Removing an ID that is not present does nothing.
		/// </summary>
		void removeChildVNC(string deviceID){
			if (_dictVNCPanel != null && _dictVNCPanel.ContainsKey (deviceID)) {
				_dictVNCPanel.Remove (deviceID);
			}
		}
		/// <summary>
		/// Tears down and closes each child whose device ID, compared case-insensitively, is
		/// missing from the reloaded list, and drops it from the dictionary. Looping over a
		/// snapshot allows removal during the loop.
		/// </summary>
		void removeInvalidVNC(){
			if (_dictVNCPanel != null) {
				TBTableViewDataSourceForDevices ds=tbvDevices.DataSource as TBTableViewDataSourceForDevices;
				foreach (var item in _dictVNCPanel.ToArray ()) {
					var dev = ds.Items.Find (aa => {
						return String.Compare (aa.DeviceID, item.Key, true) == 0;
					});
					if (dev == null) {
						item.Value.WhenClose (new ICWindowEventArgs ());
						item.Value.Close ();
						_dictVNCPanel.Remove (item.Key);
					}
				}
			}
		}
		#endregion
	}
}
