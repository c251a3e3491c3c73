/*
 * Shows a window telling the user that a function is limited on their device, with the message and
 * device passed in by the caller. The window also shows an upgrade picture chosen by device type,
 * three download panels, and Google Play, Skip and Close buttons. The three-argument constructor
 * stores the device and text, and AwakeFromNib then runs four setup steps in order: titles,
 * images, button actions, and window and panel layout. RefreshText lets a caller reuse an open
 * window for another device or message. Skip and Close both just close the window.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("FunctionLimitController")]
    public class FunctionLimitController : NSWindowController
    {
        /// <summary>
        /// Message for lblText. Only the three-argument constructor sets it, and only
        /// initControlTitles reads it; RefreshText writes the label directly and leaves this field
        /// as it was.
        /// </summary>
        private string _text;
        /// <summary>
        /// Chooses between the 3x and 4x upgrade pictures. RefreshText replaces it.
        /// </summary>
        private AirDevice _device;

        [Outlet]
        private NSButton btnClose { get; set; }

        [Outlet]
        private NSButton btnGooglePlay { get; set; }

        [Outlet]
        private NSButton btnSkip { get; set; }

        [Outlet]
        private NSImageView imgUpgradePhone { get; set; }

        [Outlet]
        private NSTextField lblLeftText { get; set; }

        [Outlet]
        private NSTextField lblMiddleText { get; set; }

        [Outlet]
        private NSTextField lblRightText { get; set; }

        [Outlet]
        private NSTextField lblText { get; set; }

        [Outlet]
        private NSTextField lblTitle { get; set; }

        [Outlet]
        private NSView viewLeft { get; set; }

        [Outlet]
        private NSView viewMiddle { get; set; }

        [Outlet]
        private NSView viewRight { get; set; }

        [Outlet]
        private NSView viewUpdate { get; set; }

        /// <summary>
        /// Disposes each outlet that is still set and nulls its property. A second call finds only
        /// nulls and does nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (this.btnClose != null)
            {
                this.btnClose.Dispose();
                this.btnClose = null;
            }

            if (this.btnGooglePlay != null)
            {
                this.btnGooglePlay.Dispose();
                this.btnGooglePlay = null;
            }

            if (this.btnSkip != null)
            {
                this.btnSkip.Dispose();
                this.btnSkip = null;
            }

            if (this.lblLeftText != null)
            {
                this.lblLeftText.Dispose();
                this.lblLeftText = null;
            }

            if (this.lblMiddleText != null)
            {
                this.lblMiddleText.Dispose();
                this.lblMiddleText = null;
            }

            if (this.lblRightText != null)
            {
                this.lblRightText.Dispose();
                this.lblRightText = null;
            }

            if (this.lblText != null)
            {
                this.lblText.Dispose();
                this.lblText = null;
            }

            if (this.lblTitle != null)
            {
                this.lblTitle.Dispose();
                this.lblTitle = null;
            }

            if (this.viewLeft != null)
            {
                this.viewLeft.Dispose();
                this.viewLeft = null;
            }

            if (this.viewMiddle != null)
            {
                this.viewMiddle.Dispose();
                this.viewMiddle = null;
            }

            if (this.viewRight != null)
            {
                this.viewRight.Dispose();
                this.viewRight = null;
            }

            if (this.viewUpdate != null)
            {
                this.viewUpdate.Dispose();
                this.viewUpdate = null;
            }

            if (this.imgUpgradePhone != null)
            {
                this.imgUpgradePhone.Dispose();
                this.imgUpgradePhone = null;
            }
        }

        #region Constructor

        // Called when created from unmanaged code
        public FunctionLimitController(IntPtr handle) : base(handle)
        {
            // Nib and handle construction leaves _device and _text unset, so initControlTitles
            // works with whatever defaults they hold.
            Initialize();
        }
        
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public FunctionLimitController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Shared initialization code

        public FunctionLimitController(AirDevice device, string text) : base("FunctionLimit")
        {
            // AppKit loads a window controller's nib when Window is first read, not here. Both
            // fields are therefore already set when AwakeFromNib reads them.
            _device = device;
            _text = text;
            Initialize();
        }

        void Initialize()
        {
        }

        #endregion

        //strongly typed window accessor
        public new FunctionLimit Window
        {
            // The cast throws if the nib's window is not a FunctionLimit.
            get { return (FunctionLimit)base.Window; }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // initControlTitles runs before initControls, so btnSkip already has its final size
            // when the window layout is done.
            initControlTitles();
            initControlImages();
            initControlActions();
            initControls();
        }

        private void initControlTitles()
        {
            lblTitle.StringValue = ResourcesHelper.GetString("FunctionLimit_Title");
            lblText.StringValue = _text;
            lblLeftText.StringValue = ResourcesHelper.GetString("FunctionLimit_Download_Text");
            lblMiddleText.StringValue = ResourcesHelper.GetString("FunctionLimit_GooglePlay_Text");
            lblRightText.StringValue = ResourcesHelper.GetString("FunctionLimit_QRCode_Text");
            btnSkip.Title = ResourcesHelper.GetString("FunctionLimit_Skip_Button");
            // The Skip button fits its localized title, gains 10 points of width and gets a fixed
            // height of 21. It is then pinned 20 points from viewUpdate's right edge and 15 up.
            // With viewUpdate 400 wide and a fitted width of 60, the button is 70 wide at x = 400
            // − 70 − 20 = 310.
            btnSkip.SizeToFit();
            btnSkip.SetFrameSize(new CoreGraphics.CGSize(btnSkip.Frame.Width + 10, 21));
            btnSkip.SetFrameOrigin(new CoreGraphics.CGPoint(viewUpdate.Frame.Width - btnSkip.Frame.Width - 20, 15));

            // Devices that pass IsGarroVik3x get the 3x upgrade picture, and every other device gets
            // the 4x one. RefreshText repeats the same choice.
            if (AirHelper.IsGarroVik3x(_device))
            {
                imgUpgradePhone.Image = ResourcesHelper.GetImage("vnc_upgradephone_3x.png");
            }
            else
            {
                imgUpgradePhone.Image = ResourcesHelper.GetImage("vnc_upgradephone_4x.png");
            }
        }

        /// <summary>
        /// Updates the label and picture in place without re-running layout. The new text is not
        /// stored in _text.
        /// </summary>
        public void RefreshText(AirDevice device, string text)
        {
            _device = device;
            lblText.StringValue = text;

            if (AirHelper.IsGarroVik3x(_device))
            {
                imgUpgradePhone.Image = ResourcesHelper.GetImage("vnc_upgradephone_3x.png");
            }
            else
            {
                imgUpgradePhone.Image = ResourcesHelper.GetImage("vnc_upgradephone_4x.png");
            }
        }

        /// <summary>
        /// Both casts assume the nib made btnClose a tbSpecialButton. The hover image shows while
        /// the mouse is over the button, and the normal image after it leaves.
        /// </summary>
        private void initControlImages()
        {
            ((tbSpecialButton)btnClose).MouseHoverImage = ResourcesHelper.GetImage("btn_close-h.png");
            ((tbSpecialButton)btnClose).MouseExitImage = ResourcesHelper.GetImage("btn_close.png");
        }

        private void initControlActions()
        {
            btnGooglePlay.Activated += btnGooglePlay_Activated;
            btnSkip.Activated += btnSkip_Activated;
            // Close reuses the Skip handler, so both buttons only close the window.
            btnClose.Activated += btnSkip_Activated;
        }

        private void btnSkip_Activated(object sender, EventArgs e)
        {
            Close();
        }

        private void btnGooglePlay_Activated(object sender, EventArgs e)
        {
            // A failure to open the link is only logged, and the window stays open.
            try
            {
                AirHelper.OpenUrl(AirSetting.UrlGooglePlayRelease, false);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "FunctionLimitController.btnGooglePlay_Activated");
            }
        }

        private void initControls()
        {
            tbNSWindow window = Window;
            window.AcceptsMouseMovedEvents = true;
            window.Level = NSWindowLevel.Normal;
            window.HasShadow = true;
            window.IsOpaque = false;
            window.MovableByWindowBackground = true;
            window.Center();
            // Turning off cascading keeps the centered position from being offset when the window
            // is shown again.
            ShouldCascadeWindows = false;
            ((tbSpecialButton)btnClose).CanMouseDownBackground = false;
            ((tbSpecialButton)btnClose).CanMouseHoverBackground = false;
            ((tbButton)btnSkip).SetStyle(true, "3,3,3,3", ThemeColor.White, ThemeColor.Gainsboro, true, ResourcesHelper.GetImage("Button_Normal_Green.png"), ResourcesHelper.GetImage("Button_Normal_Green.png"), ResourcesHelper.GetImage("Button_Alternate_Green.png"));
            window.HideStandardButtons();
            window.SetTitleView(viewUpdate, true, null, true);

            // For zh_CN the Google Play panel is hidden. The left panel's right edge then sits at
            // the window center, and the right panel starts 25 points past it. For example, with a
            // window 600 wide and a left panel 150 wide, left x = 300 − 150 = 150 and right x =
            // 325. In other languages the left and right panels sit directly beside viewMiddle.
            bool isChina = AirConfig.Share.Language == LanguageEnum.zh_CN;
            nfloat centerWidth = window.Frame.Width / 2;
            viewMiddle.Hidden = isChina;
            viewLeft.SetFrameOrigin(new CoreGraphics.CGPoint(isChina ? centerWidth - viewLeft.Frame.Width : viewMiddle.Frame.Left - viewLeft.Frame.Width, viewLeft.Frame.Y));
            viewRight.SetFrameOrigin(new CoreGraphics.CGPoint(isChina ? centerWidth + 25 : viewMiddle.Frame.Right, viewRight.Frame.Y));
            this.ToCenter(window);
        }
    }
}
