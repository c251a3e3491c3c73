/*
 * Draws a menu bar status item: the status bar background, then an icon centered in the bounds.
 * The alternate image is used while highlighted or while the system dark appearance is on. Clicks
 * and drags toggle the highlight, and each change is reported to the MenubarPanelController held
 * on AppDelegate through SetHasActivePanel. This view creates that controller on first need and
 * hands it a reference to itself.
 */
using System;
using System.Drawing;
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;


namespace GarroVik
{
	
	// CocoaUI requires that its view objects be isolated / independent from the rest of the application.
	// Although we have used MVC in the design of this application so far, this design pattern requires that
	// the model objects need to be passed by its controller class. This not only allows for easy reuse of Cocoa
	// UI elements, but also clearly defines the scope of each of the components of the application.

	public class StatusItemView : NSView
	{
		NSStatusItem _statusItem;
		bool _isHighlighted = false;
		NSImage _statusImage;
		NSImage _alternateImage;
		AirSocket _airSocket;
		public ShowLoginController ShowLoginWindow;
		public bool IsDispose{ get; set;}
		/// <summary>
		/// Reads the controller from AppDelegate, and if it is missing, creates it and stores it
		/// back so every later access gets the same instance.
		/// </summary>
		MenubarPanelController MenubarPanelController
		{
			get {
				var mpc = (NSApplication.SharedApplication.Delegate as AppDelegate).MenubarPanelController;
				if (mpc == null) {
					mpc = new MenubarPanelController(this, _airSocket);
					(NSApplication.SharedApplication.Delegate as AppDelegate).MenubarPanelController = mpc;
				}
				return mpc;
			}

		}


		public StatusItemView () : base()
		{
		}
		public StatusItemView(NSStatusItem statusItem, AirSocket socket) : base()
		{
			//注意MenubarPanelController必须使用单例，否则在X64中会有问题，X86中不会有这个问题。
			_airSocket = socket;

			_statusItem = statusItem;
			MenubarPanelController.StatusItemView = this;
		}

		public NSStatusItem StatusItem {
			get {
				return _statusItem;
			}
			set {
				_statusItem = null;
			}
		}

		/// <summary>
		/// Keeps the view's size but takes the origin of its frame converted to screen coordinates.
		/// </summary>
		public CGRect GlobalRect {
			get {
				var frame = this.Frame;
				var screenFrame = this.Window.ConvertRectToScreen (frame);

				var pt = screenFrame.Location;
				frame.X = pt.X;
				frame.Y = pt.Y;
				return frame;
			}
		}

		/// <summary>
		/// Falls back to the first screen when the window has no screen.
		/// </summary>
		public CGRect StatusViewRectOfScreen {
			get {
				if(Window.Screen != null)
				{
					return Window.Screen.Frame;
				}
				return NSScreen.Screens [0].Frame;
					
			}
		}

		/// <summary>
		/// Sets the field directly instead of using IsHighlighted, so the controller gets true as
		/// its second argument. It acts only on the first entry while not highlighted.
		/// </summary>
		public override NSDragOperation DraggingEntered (NSDraggingInfo sender)
		{
			if (!_isHighlighted) {
				_isHighlighted = true;
				MenubarPanelController.SetHasActivePanel (_isHighlighted,true);
				this.NeedsDisplay = true;
			}

			return base.DraggingEntered (sender);
		}

		public override void MouseDown (NSEvent theEvent)
		{
			try
			{
				// Clicks are ignored in sheet mode. Otherwise any open login window is closed
				// first, and the highlight toggles only while the socket is valid and the device
				// count is within its maximum.
				if (!MenubarPanelController.IsSheetMode) {
					if (this.ShowLoginWindow != null) {
						this.ShowLoginWindow.Close ();
						this.ShowLoginWindow = null;
					}
						
					if (_airSocket.Invalid ()) {
						return;
					}

					if (_airSocket.IsGreaterthanMaxDeviceCount) {
						return;
					}
						
					this.IsHighlighted = !this.IsHighlighted;
				}
			}
			catch (Exception ex) {
				Log.Warning(ex,"StatusItemView.MouseDown");
			}

		}
		//status action
		void statusItemMenuClick (object sender, EventArgs e)
		{
			// The menu item's MenuKey picks the action. "changeaccount" runs the switch-account
			// callback. "exit" sends an unbind with the device ID and tokens when a socket is set,
			// then exits the app. Any other key does nothing.
			string tag = (sender as tbNSMenuItem).MenuKey;

			switch (tag) {
			case "changeaccount":
				AirSocket.ShareInstance.OnCallbackForSwitchAccount ();
				return;
			case "exit":
				if (_airSocket != null) {
					_airSocket.SendUnbindPC (_airSocket.DeviceID, _airSocket.User.SessionToken, _airSocket.User.JToken);
				}
				AppDelegate.ShareDelegate.ExitApp();
				return;
			default:
				return;
			}

		}

		/// <summary>
		/// Builds text attributes with the given color and font, centered.
		/// </summary>
		NSMutableDictionary getNotifyTextAttrible (NSColor textColor, NSFont font)
		{
			var attr = new NSMutableDictionary ();
			var paragraphStyle = new NSMutableParagraphStyle ();
			paragraphStyle.Alignment = NSTextAlignment.Center;
			attr.SetValueForKey (textColor, NSStringAttributeKey.ForegroundColor);
			attr.SetValueForKey (font, NSStringAttributeKey.Font);
			attr.SetValueForKey (paragraphStyle, NSStringAttributeKey.ParagraphStyle);
			return attr;
		}

		public override void DrawRect (CGRect dirtyRect)
		{
			try
			{
				// Once IsDispose is set, drawing is skipped entirely.
				if(IsDispose)
				{
					Log.Information("StatusItemView->status bar is dispose");
					return;
				}
				base.DrawRect (dirtyRect);

				if (_statusItem != null) {
					_statusItem.DrawStatusBarBackground (dirtyRect, IsHighlighted);
				}

				var isDarkMode = false;
				//前端app变更mac深色主题的状态失效，更改获取方式。
				try
				{
					// The AppleInterfaceStyle key is read from the global defaults domain. When
					// the key is absent or the read throws, the light image is used.
					var obj = NSUserDefaults.StandardUserDefaults.PersistentDomainForName("NSGlobalDomain").ObjectForKey (new NSString ("AppleInterfaceStyle"));

					if (obj != null) {
						isDarkMode = obj.ToString ().Compare ("Dark");
					}
				}
				catch(Exception ex)
				{
					Log.Warning (ex, "GetDarkMode");
				}

				NSImage image = ((IsHighlighted ) || (isDarkMode)) ? AlternateImage : Image;

				var imageSize = image.Size;
				var statusRect = this.Bounds;

				// Centers the image. For example, bounds of 32x22 and an 18x18 image give the
				// point (7, 2).
				var imageX = (float)Math.Round ((statusRect.Width - imageSize.Width) / 2);
				var imageY = (float)Math.Round ((statusRect.Height - imageSize.Height) / 2);
			 
				var imagePoint = new CGPoint (imageX, imageY);

				if (image.IsValid) {
					// An empty source rect draws the whole image.
					image.Draw (imagePoint, CGRect.Empty, NSCompositingOperation.SourceOver, 1f);
				}
			}
			catch (Exception ex) {
				Log.Warning (ex, "StatusItemView.DrawRect");
			}
		}

		public NSImage Image {
			get {
				return _statusImage;
			}

			set {
				if (_statusImage != value) {
					_statusImage = value;

					if (IsHighlighted) {
						this.NeedsDisplay = true;
					}

					if ((_statusImage != null) && (_statusItem != null)) {
						// The item is kept at least 32 points wide: a 20-wide image gives 32, a
						// 40-wide image gives 40.
						if (_statusImage.Size.Width < 32) {
							_statusItem.Length = 32;
						} else {
							_statusItem.Length = _statusImage.Size.Width;
						}
					}
				}
			}
		}

		public NSImage AlternateImage {
			get
			{
				return _alternateImage;
			}
			set {
				if (_alternateImage != value) {
					_alternateImage = value;

					if (IsHighlighted) {
						this.NeedsDisplay = true;
					}
				}
			}
		}

		public bool IsHighlighted {
			get {
				return _isHighlighted;
			}

			set {
				if (_isHighlighted != value) {
					_isHighlighted = value;
					// The controller is notified with false as its second flag, and a redraw
					// happens only when the value actually changes.
					MenubarPanelController.SetHasActivePanel (_isHighlighted,false);
					NeedsDisplay = true;
				}
			}
		}

		public bool HasDisturb {
			set {
				_hasDisturb = value;
				this.NeedsDisplay = true;
			}
		}

		bool _hasDisturb;

		/// <summary>
		/// Unlike the IsHighlighted setter, this does not notify the controller.
		/// </summary>
		public void setHighlighted(bool flag)
		{
			_isHighlighted = flag;
			this.NeedsDisplay = true;
		}

	}
}
