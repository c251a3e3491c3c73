/*
 * Shows a paged, horizontally scrolling guide in one shared window. ShareGuid creates the
 * controller once under a lock, and Dispose closes it and clears the shared instance so the next
 * access builds a new one. After the nib loads, the guide's background view is placed behind the
 * window content, the labels are localized, and the clip view's bounds changes are observed. The
 * left and right buttons animate the clip view by 216-point pages, and each resulting bounds
 * change enables or disables the buttons depending on whether the view sits at either end.
 */
using System;
using ObjCRuntime;
using Foundation;
using AppKit;
using CoreGraphics;
using CoreAnimation;
using System.Runtime.CompilerServices;

namespace GarroVik
{
	[Register("AirMirrorGuidController")]
	public partial class AirMirrorGuidController : NSWindowController, IDisposable
	{
		public AirMirrorGuidController(IntPtr handle) : base(handle) { Initialize(); }

        [Export("initWithCoder:")]
        public AirMirrorGuidController(NSCoder coder) : base(coder) { Initialize(); }

        public AirMirrorGuidController() : base("AirMirrorGuid") { Initialize(); }

        void Initialize()
        {

        }

        #region Window

        public new AirMirrorGuid Window { get { return (AirMirrorGuid)base.Window; } }

        #endregion

        #region Instance
        static Object _locker = new Object();
        private static AirMirrorGuidController _instance;
        public static AirMirrorGuidController ShareGuid {
            get {
                // The lock keeps two threads from both seeing null and each creating a controller.
                lock (_locker)
                {
                    if (_instance == null)
                    {
                        _instance = new AirMirrorGuidController();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Clearing the field lets ShareGuid create a fresh controller after this one is gone.
        /// </summary>
        public void Dispose()
        {
            Close();
            base.Dispose();
            _instance = null;
        }
        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            initControls();
        }

        void initControls()
        {

            #region Windows

            // Inserts the guide's rounded background view into the window's frame view below its
            // first subview, so it draws behind the existing content.
            Window.ContentView.Superview.AddSubview(viewGuid, NSWindowOrderingMode.Below, Window.ContentView.Superview.Subviews[0]);

            Window.AcceptsMouseMovedEvents = true;
            Window.MovableByWindowBackground = true;
            Window.Title = "";
            ShouldCascadeWindows = false;

            #endregion

            #region Controls

            ((WhiteView)viewGuid).BackgroundColor = ThemeColor.ViewBackgroudColor;
            ((WhiteView)viewGuid).CornerRadius = 4f;

            ((tbSpecialButton)btnClose).CanMouseDownBackground = false;
            ((tbSpecialButton)btnClose).CanMouseHoverBackground = false;
            ((tbSpecialButton)btnClose).MouseHoverImage = ResourcesHelper.GetImage("btn_close-h.png");
            ((tbSpecialButton)btnClose).MouseExitImage = ResourcesHelper.GetImage("btn_close.png");

            lblTitle.StringValue = ResourcesHelper.GetString("AirMirror_NotRoot_Guid_Title");
            lblTitle.TextColor = ThemeColor.BlackTextColor;

            lblTip.StringValue = ResourcesHelper.GetString("AirMirror_NotRoot_Guid_Tip");
            lblTip.TextColor = ThemeColor.DarkGray;

            scrvGuid.AutohidesScrollers = false;
            // The selector string must match the Export name on scrvGuidBoundsDidChange, or the
            // notification finds no method to call.
            NSNotificationCenter.DefaultCenter.AddObserver(this, new Selector("scrvGuidBoundsDidChange:"),
                NSView.BoundsChangedNotification, scrvGuid.ContentView);
            #endregion

            #region Controls Events


            btnClose.Activated += delegate
            {
                Close();
            };

            btnLeft.Activated += btnLeft_Activated;
            btnRight.Activated += btnRight_Activated;
            // The guide starts at its left edge, so there is nothing to scroll back to.
            btnLeft.Enabled = false;

            #endregion

            this.ToCenter();
        }

        [Export("scrvGuidBoundsDidChange:")]
        private void scrvGuidBoundsDidChange(NSNotification sender)
        {
            if (sender != null && sender.Object != null)
            {
                var clipView = sender.Object as NSClipView;
                if (clipView != null)
                {
                    var rect = clipView.Bounds;
                    var docWidth = clipView.DocumentRect.Width;
                    // A 1-point tolerance absorbs fractional offsets. The left end is checked
                    // first, so a document no wider than the view reports the left edge.
                    if (Math.Abs(rect.X) < 1)
                    {
                        btnLeft.Enabled = false;
                        btnRight.Enabled = true;
                    }
                    else if(Math.Abs(rect.Right - docWidth) < 1)
                    {
                        btnLeft.Enabled = true;
                        btnRight.Enabled = false;
                    }
                    else
                    {
                        btnLeft.Enabled = true;
                        btnRight.Enabled = true;
                    }
                }
            }
        }

        void btnLeft_Activated(object sender, EventArgs e)
        {
            var clipView = scrvGuid.ContentView;
            var rect = clipView.Bounds;
            nfloat docWidth = clipView.DocumentRect.Width;

            // Snaps to a page boundary counted back from the document's right end. With an
            // 864-wide document, a 216-wide view and X at 300, the page is floor(564/216)=2 and X
            // becomes 864-216-432=216.
            int tmpPage = (int)Math.Floor((docWidth - rect.X) / 216);
            rect.X = docWidth - rect.Width - (tmpPage * 216);

            // Changes made through the animator proxy inside this grouping move over half a second
            // with ease-in-ease-out timing.
            NSAnimationContext.BeginGrouping();
            NSAnimationContext.CurrentContext.Duration = 0.5;
            NSAnimationContext.CurrentContext.TimingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseInEaseOut);
            ((NSClipView)clipView.Animator).SetBoundsOrigin(rect.Location);
            NSAnimationContext.EndGrouping();
        }

        void btnRight_Activated(object sender, EventArgs e)
        {
            var clipView = scrvGuid.ContentView as AppKit.NSView;
            var rect = clipView.Bounds;

            // Snaps to the first page boundary at or past the view's right edge. With X at 100 and
            // width 216, Right is 316, the page is 1 and X becomes 216.
            int tmpPage = (int)Math.Floor(rect.Right / 216);
            rect.X = tmpPage * 216;
            NSAnimationContext.BeginGrouping();
            NSAnimationContext.CurrentContext.Duration = 0.5;
            NSAnimationContext.CurrentContext.TimingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseInEaseOut);
            ((NSClipView)clipView.Animator).SetBoundsOrigin(rect.Location);
            NSAnimationContext.EndGrouping();
        }
    }
}
