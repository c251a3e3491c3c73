/*
 * Shows a small transparent popup panel under a status-bar item with a message line, optionally
 * closing it after a delay. The constructor that takes a StatusItemImageView links the item and
 * this controller both ways. closeWindow clears that link when the panel loses key focus.
 * OpenPanel places the panel centred under the item and makes it key, and the panel closes as soon
 * as it stops being key.
 */
using System;

using CoreGraphics;
using Foundation;
using AppKit;

namespace GarroVik
{
    public partial class ShowLoginController : NSWindowController
    {
        /// <summary>
        /// Null when built by the parameterless, handle or coder constructors. Positioning then
        /// falls back to the first screen and an empty item rect.
        /// </summary>
        StatusItemImageView _statusItemView { get; set; }

        /// <summary>
        /// Holds the auto-close timer from the timed OpenPanel overloads so the close button can
        /// cancel it.
        /// </summary>
        NSTimer _tmrTask = null;

        #region Constructors

        // Called when created from unmanaged code
        public ShowLoginController(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public ShowLoginController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public ShowLoginController(StatusItemImageView statusItemView) : base("ShowLogin")
        {
            statusItemView.ShowLoginWindow = this;
            _statusItemView = statusItemView;
            Initialize();
        }

        public ShowLoginController() : base("ShowLogin")
        {
        }

        // Shared initialization code
        void Initialize()
        {
        }

        #endregion

        //strongly typed window accessor
        public new NSPanel Window
        {
            get
            {
                return (NSPanel)base.Window;
            }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            initControls();
        }

        void initControls()
        {
            var window = (NSWindow)Window;
            window.AcceptsMouseMovedEvents = true;
            // Clear background with IsOpaque false lets the panel take the shape of its background
            // image. PopUpMenu level keeps it above normal windows.
            window.Level = NSWindowLevel.PopUpMenu;
            window.BackgroundColor = NSColor.Clear;
            window.HasShadow = true;
            window.IsOpaque = false;

            imgBackground.Image = ResourcesHelper.GetImage("Air-bg.png");
            imgIcon.Image = ResourcesHelper.GetImage("logo.png");
        }

        #region Button Actions
        [Export("btnClose_Action:")]
        void btnClose_Action(NSButton sender)
        {
            // Invalidating first stops a pending timer from firing on a panel that is already
            // closed.
            if (_tmrTask != null)
                _tmrTask.Invalidate();
            Window.Close();
        }
        #endregion


        void closeWindow()
        {
            if (_statusItemView != null)
            {
                // Clears the item's back reference so it no longer points at a closed panel.
                _statusItemView.ShowLoginWindow = null;
            }

            Window.Close();
        }

        CGRect statusRectForStatus()
        {
            var rStatus = CGRect.Empty;
            if (_statusItemView != null)
            {
                rStatus = _statusItemView.GlobalRect;
            }

            return rStatus;
        }

        CGRect statusRectForStatusScreen()
        {
            var rStatusScreen = NSScreen.Screens[0].Frame;
            if (_statusItemView != null)
            {
                rStatusScreen = _statusItemView.StatusViewRectOfScreen;
            }

            return rStatusScreen;
        }

        public void OpenPanel(string msg, int timing)
        {
            if (timing > 0)
            {
                // The interval is in seconds and the timer fires once. A timing of zero or less
                // leaves the panel open until it loses focus or is closed.
                _tmrTask = NSTimer.CreateScheduledTimer(timing, (timer) =>
                {
                    Close();
                });
            }
            OpenPanel(msg);
        }

        public void OpenPanel(string msg, int timing, EventHandler callBack)
        {
            if (timing > 0)
            {
                _tmrTask = NSTimer.CreateScheduledTimer(timing, (timer) =>
                {
                    Close();
                    // The callback runs only when the timer fires, after Close, and not when the
                    // panel is closed some other way.
                    if (callBack != null)
                    {
                        callBack(this, EventArgs.Empty);
                    }
                });
            }
            OpenPanel(msg);
        }

        public void OpenPanel(string msg)
        {
            try
            {
                var window = (NSWindow)Window;

                var rw = window.Frame; // 窗口 Rect
                var rs = statusRectForStatusScreen(); // 屏幕 Rect
                var rStatus = statusRectForStatus(); // 状态栏 Rect

                // Losing key focus, for example by clicking elsewhere, closes the panel and clears
                // the item's link to it.
                window.DidResignKey += (sender, e) =>
                {
                    closeWindow();
                };

                lblTip.StringValue = msg;

                // When the item's Y equals the screen height, it is moved down by the status bar
                // thickness. For a 900-point screen and a 22-point bar, Y becomes 878.
                if (rStatus.Y == rs.Height)
                {
                    rStatus.Y = rStatus.Y - NSStatusBar.SystemStatusBar.Thickness;
                }
                rw = window.Frame;
                // Centres the panel under the item: an item at x 1000 and 24 wide with a 200-wide
                // panel gives 1000 - 100 + 12 = 912. The panel's top sits 2 points below the item.
                rw.X = rStatus.X - rw.Width / 2 + (_statusItemView != null ? _statusItemView.Frame.Width : 0) / 2;
                rw.Y = rStatus.Y - rw.Height - 2.0f;

                window.SetFrameOrigin(new CGPoint(rw.X, rw.Y));
                window.MakeKeyAndOrderFront(null);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ShowLoginController.OpenPanel");
            }
        }
    }
}
