/*
 * Runs a two-screen window that guides users through updating devices reached through an
 * AirSocket. The first screen shows the update steps and a check button; the check refreshes the
 * socket's devices on a background thread. If any device is flagged, the window slides to a second
 * screen with a row of device tiles. The tiles are paged four at a time with arrow buttons.
 * Screens are switched by moving views between the origin and a point one window width to the
 * left. Page state lives in the page-index fields, and the tile views are kept in a dictionary
 * keyed by layout position.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;

using Foundation;
using AppKit;
using CoreGraphics;
using SeldeVia;
using CoreAnimation;
using ObjCRuntime;
namespace GarroVik
{
	/// <summary>
	/// Registers the class with the Objective-C runtime under this name, so a nib can instantiate
	/// it and connect the outlets and exported actions below.
	/// </summary>
	[Register ("UpdateDeviceGuidController")]
    public class UpdateDeviceGuidController : NSWindowController
    {
        /// <summary>
        /// Set only by the socket constructor. It supplies the user device list and the device
        /// count that the check, load and flip steps rely on.
        /// </summary>
        private AirSocket _airSocket = null;
        
        /// <summary>
        /// Maps layout position (0 to device count minus one, after the version sort) to its tile
        /// view. flipDeviceImage walks keys 0..Count-1, so positions must stay contiguous from
        /// zero.
        /// </summary>
        private Dictionary<int, NSImageView> _dictImageViewOfDevices = new Dictionary<int, NSImageView>();

        /// <summary>
        /// The screen currently placed at the window origin; the CurrentView setter moves it off to
        /// the left before showing another.
        /// </summary>
        private NSView _currView = null;
        /// <summary>
        /// One-based number of the visible page. Zero means no page has been shown yet, so the
        /// setter's change check always passes on the first assignment after a load.
        /// </summary>
        private int _currUpdateDevImgPgIdx = 0;
        /// <summary>
        /// Holds the page count computed by loadUpdateDevices, which is also the highest page
        /// number the right arrow may reach.
        /// </summary>
        private int _maxUpdateDevImgPgCnt = 0;
        /// <summary>
        /// Devices per page. The page setter multiplies by it to turn a page number into the
        /// position of that page's first tile.
        /// </summary>
        private const int _cntMaxShowDeviceCount = 4;
        /// <summary>
        /// Tile size in points. These sizes drive both the initial layout and the horizontal
        /// spacing used when flipping pages.
        /// </summary>
        private const float _cntDeviceImageViewWidth = 120;
        private const float _cntDeviceImageViewHeight = 300;

        #region Outlets

        [Outlet]
        tbFlatButton btnCancelUpdate { get; set; }

        [Outlet]
        NSButton btnCheckUpdateDevices { get; set; }

        [Outlet]
        NSButton btnClose { get; set; }

        [Outlet]
        NSButton btnExitUpdateDevices { get; set; }

        [Outlet]
        NSButton btnGotoUpdate { get; set; }

        [Outlet]
        NSButton btnMoveLeft { get; set; }

        [Outlet]
        NSButton btnMoveRight { get; set; }

        [Outlet]
        NSImageView imgShowUpdateDevicesBack { get; set; }

        [Outlet]
        NSImageView imgUpdateDevices1 { get; set; }

        [Outlet]
        ActionImageView imgUpdateDevices2 { get; set; }

        [Outlet]
        NSImageView imgUpdateDevices3 { get; set; }

        [Outlet]
        tbImageView imgUpdateDevicesBg { get; set; }

        [Outlet]
        NSImageView imgUpdatedeviceStep1 { get; set; }

        [Outlet]
        NSImageView imgUpdatedeviceStep2 { get; set; }

        [Outlet]
        NSImageView imgUpdatedeviceStep3 { get; set; }

        [Outlet]
        NSTextField lblUpdateDevices1 { get; set; }

        [Outlet]
        NSTextField lblUpdateDevices2 { get; set; }

        [Outlet]
        NSTextField lblUpdateDevices3 { get; set; }

        [Outlet]
        NSTextField lblUpdatedevicestep1 { get; set; }

        [Outlet]
        NSTextField lblUpdatedevicestep2 { get; set; }

        [Outlet]
        NSTextField lblUpdatedevicestep3 { get; set; }

        [Outlet]
        NSTextField lblUpdatedeviceTip { get; set; }

        [Outlet]
        NSTextField lblUpdateDeviceTitle { get; set; }

        [Outlet]
        NSTextField lblUpdateDeviceTitle2 { get; set; }

        [Outlet]
        NSView viewDeviceList { get; set; }

        [Outlet]
        NSView viewShowUpdateDevices { get; set; }

        [Outlet]
        NSView viewUpdateDevices { get; set; }

        /// <summary>
        /// Disposes each non-null outlet and then sets it to null, so a second call skips the
        /// outlets already released.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (btnClose != null)
            {
                btnClose.Dispose();
                btnClose = null;
            }
            if (btnCancelUpdate != null)
            {
                btnCancelUpdate.Dispose();
                btnCancelUpdate = null;
            }
            if (btnCheckUpdateDevices != null)
            {
                btnCheckUpdateDevices.Dispose();
                btnCheckUpdateDevices = null;
            }
            if (btnExitUpdateDevices != null)
            {
                btnExitUpdateDevices.Dispose();
                btnExitUpdateDevices = null;
            }
            if (btnGotoUpdate != null)
            {
                btnGotoUpdate.Dispose();
                btnGotoUpdate = null;
            }
            if (btnMoveLeft != null)
            {
                btnMoveLeft.Dispose();
                btnMoveLeft = null;
            }
            if (btnMoveRight != null)
            {
                btnMoveRight.Dispose();
                btnMoveRight = null;
            }
            if (imgShowUpdateDevicesBack != null)
            {
                imgShowUpdateDevicesBack.Dispose();
                imgShowUpdateDevicesBack = null;
            }
            if (imgUpdateDevices1 != null)
            {
                imgUpdateDevices1.Dispose();
                imgUpdateDevices1 = null;
            }
            if (imgUpdateDevices2 != null)
            {
                imgUpdateDevices2.Dispose();
                imgUpdateDevices2 = null;
            }
            if (imgUpdateDevices3 != null)
            {
                imgUpdateDevices3.Dispose();
                imgUpdateDevices3 = null;
            }
            if (imgUpdateDevicesBg != null)
            {
                imgUpdateDevicesBg.Dispose();
                imgUpdateDevicesBg = null;
            }
            if (imgUpdatedeviceStep1 != null)
            {
                imgUpdatedeviceStep1.Dispose();
                imgUpdatedeviceStep1 = null;
            }
            if (imgUpdatedeviceStep2 != null)
            {
                imgUpdatedeviceStep2.Dispose();
                imgUpdatedeviceStep2 = null;
            }
            if (imgUpdatedeviceStep3 != null)
            {
                imgUpdatedeviceStep3.Dispose();
                imgUpdatedeviceStep3 = null;
            }
            if (lblUpdateDevices1 != null)
            {
                lblUpdateDevices1.Dispose();
                lblUpdateDevices1 = null;
            }
            if (lblUpdateDevices2 != null)
            {
                lblUpdateDevices2.Dispose();
                lblUpdateDevices2 = null;
            }
            if (lblUpdateDevices3 != null)
            {
                lblUpdateDevices3.Dispose();
                lblUpdateDevices3 = null;
            }
            if (lblUpdatedevicestep1 != null)
            {
                lblUpdatedevicestep1.Dispose();
                lblUpdatedevicestep1 = null;
            }
            if (lblUpdatedevicestep2 != null)
            {
                lblUpdatedevicestep2.Dispose();
                lblUpdatedevicestep2 = null;
            }
            if (lblUpdatedevicestep3 != null)
            {
                lblUpdatedevicestep3.Dispose();
                lblUpdatedevicestep3 = null;
            }
            if (lblUpdatedeviceTip != null)
            {
                lblUpdatedeviceTip.Dispose();
                lblUpdatedeviceTip = null;
            }
            if (lblUpdateDeviceTitle != null)
            {
                lblUpdateDeviceTitle.Dispose();
                lblUpdateDeviceTitle = null;
            }
            if (lblUpdateDeviceTitle2 != null)
            {
                lblUpdateDeviceTitle2.Dispose();
                lblUpdateDeviceTitle2 = null;
            }
            if (viewDeviceList != null)
            {
                viewDeviceList.Dispose();
                viewDeviceList = null;
            }
            if (viewShowUpdateDevices != null)
            {
                viewShowUpdateDevices.Dispose();
                viewShowUpdateDevices = null;
            }
            if (viewUpdateDevices != null)
            {
                viewUpdateDevices.Dispose();
                viewUpdateDevices = null;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Used when the runtime wraps an existing native controller. It leaves the socket null.
        /// </summary>
        public UpdateDeviceGuidController(IntPtr handle)
            : base(handle)
        {
			Initialize();
        }
        
        /// <summary>
        /// Used when the controller is unarchived from a nib. It also leaves the socket null.
        /// </summary>
        [Export("initWithCoder:")]
        public UpdateDeviceGuidController(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Loads the window from the nib named here and keeps the socket, which every device check
        /// and layout step needs.
        /// </summary>
        public UpdateDeviceGuidController(AirSocket socket)
            : base("UpdateDeviceGuid")
        {
            this._airSocket = socket;
			Initialize();
        }

        void Initialize()
        {
        }
        
        #endregion

        //strongly typed window accessor
        public new NSPanel Window
        {
            // Casts the base window to NSPanel. The cast throws if the nib's window is not a
            // panel.
            get
            {
                return (NSPanel)base.Window;
            }
        }

        /// <summary>
        /// Centers the window once it has loaded; initControls centers it again while configuring
        /// it.
        /// </summary>
        public override void WindowDidLoad()
        {
            base.WindowDidLoad();

            this.ToCenter();
        }

        /// <summary>
        /// The init steps run inside a local autorelease pool. initResizeControl runs before
        /// initControlTitles, so the Resize handlers are attached before any button title is set.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

			using(new NSAutoreleasePool())
			{
	            initResizeControl();
	            initControls();
	            initControlImage();
				initControlActions();
                initControlTitles();
			}
        }

        /// <summary>
        /// Handles Resize for the auto-sizing buttons and repeats itself on the main thread when
        /// raised elsewhere. The width is the minimum size, or the title width plus 10 when the
        /// title is wider. The height always stays the same. For example, a 90-point title with a
        /// 125-point minimum gives 125, and a 120-point title with a 100-point minimum gives 130.
        /// </summary>
        private void control_Resize(object sender, EventArgs e)
        {
            // Frames may only be changed on the main thread, so a call from another thread is
            // re-posted there and this call returns.
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(delegate
                {
                    this.control_Resize(sender, e);
                });
                return;
            }
            // Both casts assume the sender is a control that also implements IResizeControl; the
            // button types configured in initResizeControl provide both.
            NSControl control = sender as NSControl;
            IResizeControl resizeControl = sender as IResizeControl;
            CGSize size = CGSize.Empty;
            //重设宽度
            CGRect senderFrame = control.Frame;
            // When the title is narrower than the minimum, the whole minimum size is taken, but
            // only its width is used below.
            if (resizeControl.TitleSize.Width < resizeControl.MinimumSize.Width)
            {
                size = resizeControl.MinimumSize;
            }
            else
            {
                size = resizeControl.TitleSize;
                size = new CGSize(size.Width + 10, size.Height); //宽度左右各加5的间隔
            }
            control.SetFrameSize(new CGSize(size.Width, senderFrame.Height)); //宽度为自动伸缩,保留高度
            //设置X
            CGRect rcDock = resizeControl.DockMargin;   //自动伸缩控件的边距
            // The superview width is needed only when the control docks to the parent's right
            // edge.
            CGRect rcSuper = control.Superview.Frame;
            CGRect rcRs = CGRect.Empty;                 //右侧控件的尺寸
            // The three placements are tried in order: next to a right-hand control, at a fixed
            // left margin, then at a right margin from the parent. If none applies, the x position
            // is left unchanged. The vertical position is kept in every case.
            if (resizeControl.RightSideControl != null)
            {
                /*
                ┌────────────┐
                │       ┌─┐   │
                │..rcDock.L.│G│rcDock.R3┌─┐rcDock.R4│
                │       └─┘   │
                └────────────┘
                */
                //靠右,则设置控件的X=右侧的X-控制的宽度-自动伸缩控件的DOCK.Right
                rcRs = (resizeControl.RightSideControl as NSControl).Frame;
                // Example: a right-hand control at x 400, width 125 and dock right 25 give x = 400
                // - 125 - 25 = 250.
                control.SetFrameOrigin(new CGPoint(rcRs.Left - size.Width - rcDock.Right, senderFrame.Top));
            }
            else if (rcDock.Left > 0) //相对左边的距离
            {
                /*
                ┌────────────┐
                │ ┌─┐        │
                │rcDock.LeftG└─┘rcDock.R    │
                │            │
                └────────────┘
                */
                control.SetFrameOrigin(new CGPoint(rcDock.Left, senderFrame.Top));
            }
            else if (rcDock.Right > 0)//如果没有指定右侧控件,使用与父控件右侧的距离
            {
                /*
                ┌────────────┐
                │        ┌─┐ │
                │..rcDock.L.│G│rcDock.R└─┘ │
                │            │
                └────────────┘
                */
                control.SetFrameOrigin(new CGPoint(rcSuper.Width - size.Width - rcDock.Right, senderFrame.Top));
            }
            //重设该控件后的Frame
            senderFrame = control.Frame;
            // After this control is placed, its left-hand partner is moved so the partner's right
            // edge sits the partner's own dock right margin away. Example: this control at x 445,
            // and a partner 125 wide with margin 25, put the partner at 445 - 125 - 25 = 295.
            if (resizeControl.LeftSideControl != null)
            {
                /*
                ┌───────────────┐
                │              │
                │rcLs.L        
                ┌─┐rcLs.R┌─┐..rcDock.L.│G│rcDock.R3│
                │              │
                └───────────────┘
                */
                control = resizeControl.LeftSideControl as NSControl; //改变左侧的控件
                // The partner's DockMargin supplies the gap. That gap is 25 between the cancel and
                // check buttons and 20 between the exit and go-to-update buttons.
                resizeControl = control as IResizeControl;            //改变左侧的控件
                control.SetFrameOrigin(new CGPoint(senderFrame.Left - control.Frame.Width - resizeControl.DockMargin.Right, control.Frame.Top));//将左侧的控件和当前控件靠拢
            }
        }

        /// <summary>
        /// Pairs two buttons per screen. Cancel sits left of Check on the guide screen, and Exit
        /// sits left of Go-to-update on the device screen. The right button docks 25 points from
        /// the parent's right edge, and the left one follows it. DockMargin rectangles use their
        /// width as the right margin, because CGRect.Right is X plus Width. The casts require the
        /// nib to create these outlets as the tb button types; otherwise they throw
        /// InvalidCastException.
        /// </summary>
        private void initResizeControl()
        {
            //自动伸缩
            this.btnCancelUpdate.AutoSize = true;
            // Linking both directions lets a resize of either button reposition the cancel button
            // relative to the check button.
            this.btnCancelUpdate.RightSideControl = this.btnCheckUpdateDevices;
            this.btnCancelUpdate.MinimumSize = new CGSize(125, this.btnCancelUpdate.Frame.Height);
            this.btnCancelUpdate.Resize += control_Resize;
            this.btnCancelUpdate.DockMargin = new CGRect(0, 0, 25, 0);
            ((tbButton)this.btnCheckUpdateDevices).AutoSize = true;
            ((tbButton)this.btnCheckUpdateDevices).LeftSideControl = this.btnCancelUpdate;
            ((tbButton)this.btnCheckUpdateDevices).MinimumSize = new CGSize(100, this.btnCheckUpdateDevices.Frame.Height);
            ((tbButton)this.btnCheckUpdateDevices).Resize += control_Resize;
            ((tbButton)this.btnCheckUpdateDevices).DockMargin = new CGRect(0, 0, 25, 0);

            ((tbFlatButton)this.btnExitUpdateDevices).AutoSize = true;
            ((tbFlatButton)this.btnExitUpdateDevices).RightSideControl = this.btnGotoUpdate;
            ((tbFlatButton)this.btnExitUpdateDevices).MinimumSize = new CGSize(125, this.btnExitUpdateDevices.Frame.Height);
            ((tbFlatButton)this.btnExitUpdateDevices).Resize += control_Resize;
            ((tbFlatButton)this.btnExitUpdateDevices).DockMargin = new CGRect(0, 0, 20, 0);
            ((tbButton)this.btnGotoUpdate).AutoSize = true;
            ((tbButton)this.btnGotoUpdate).LeftSideControl = this.btnExitUpdateDevices;
            ((tbButton)this.btnGotoUpdate).MinimumSize = new CGSize(100, this.btnGotoUpdate.Frame.Height);
            ((tbButton)this.btnGotoUpdate).Resize += control_Resize;
            ((tbButton)this.btnGotoUpdate).DockMargin = new CGRect(0, 0, 25, 0);
        }

        /// <summary>
        /// Fills every label and button title from localized resources by key. The exit and cancel
        /// titles set here are replaced again in loadUpdateDevices, depending on how many devices
        /// are flagged.
        /// </summary>
        private void initControlTitles()
        {
            using (new NSAutoreleasePool())
            {
                this.lblUpdateDeviceTitle.StringValue = ResourcesHelper.GetString("Main_Update_Title");
                this.lblUpdatedeviceTip.StringValue = ResourcesHelper.GetString("Main_Update_Text");
                this.lblUpdateDeviceTitle2.StringValue = ResourcesHelper.GetString("Main_Update_Title2");
                this.lblUpdatedevicestep1.StringValue = ResourcesHelper.GetString("Main_Update_Method1");
                this.lblUpdatedevicestep2.StringValue = ResourcesHelper.GetString("Main_Update_Method2");
                this.lblUpdatedevicestep3.StringValue = ResourcesHelper.GetString("Main_Update_Method3");
                this.lblUpdateDevices1.StringValue = ResourcesHelper.GetString("Main_Update_CheckUpdate");
                this.lblUpdateDevices2.StringValue = ResourcesHelper.GetString("Main_Update_GooglePlay");
                this.lblUpdateDevices3.StringValue = ResourcesHelper.GetString("Main_Update_QRCode");
                ((tbButton)this.btnCheckUpdateDevices).Title = ResourcesHelper.GetString("Main_Update_Check_Button");
                ((tbButton)this.btnGotoUpdate).Title = ResourcesHelper.GetString("Main_Update_UpdateNow_Button");
                this.btnCancelUpdate.Title = ResourcesHelper.GetString("Main_Update_Exit_Button");
                this.lblUpdateDeviceTitle.StringValue = ResourcesHelper.GetString("Main_Update_Title");
                this.lblUpdatedevicestep1.StringValue = ResourcesHelper.GetString("Main_Update_Method1");
                this.lblUpdatedevicestep2.StringValue = ResourcesHelper.GetString("Main_Update_Method2");
                this.lblUpdatedevicestep3.StringValue = ResourcesHelper.GetString("Main_Update_Method3");
                this.lblUpdateDevices1.StringValue = ResourcesHelper.GetString("Main_Update_CheckUpdate");
                this.lblUpdateDevices2.StringValue = ResourcesHelper.GetString("Main_Update_GooglePlay");
                this.lblUpdateDevices3.StringValue = ResourcesHelper.GetString("Main_Update_QRCode");

            }
        }

        /// <summary>
        /// Loads the step illustrations, the close button's hover images and the button backgrounds
        /// for enabled, pressed and disabled states.
        /// </summary>
        private void initControlImage()
        {
            using (new NSAutoreleasePool())
            {
                //图片
                this.imgUpdateDevices1.Image = ResourcesHelper.GetImage("howto-1.png");
                this.imgUpdateDevices2.Image = ResourcesHelper.GetImage("howto-2.png");
                this.imgUpdateDevices3.Image = ResourcesHelper.GetImage("howto-3.png");
                this.imgUpdatedeviceStep1.Image = ResourcesHelper.GetImage("howto-button.png");
                this.imgUpdatedeviceStep2.Image = ResourcesHelper.GetImage("howto-button.png");
                this.imgUpdatedeviceStep3.Image = ResourcesHelper.GetImage("howto-button.png");
                ((tbSpecialButton)this.btnClose).MouseHoverImage = ResourcesHelper.GetImage("btn_close-h.png");
                ((tbSpecialButton)this.btnClose).MouseExitImage = ResourcesHelper.GetImage("btn_close.png");

                ((tbButton)this.btnGotoUpdate).EnableBackgroundImage = ResourcesHelper.GetImage("Button_Normal_Green.png");
                ((tbButton)this.btnGotoUpdate).EnableAlternateImage = ResourcesHelper.GetImage("Button_Alternate_Green.png");
                ((tbButton)this.btnGotoUpdate).DisableBackgroundImage = ResourcesHelper.GetImage("Button_Normal_Gray.png");
                ((tbButton)this.btnCheckUpdateDevices).EnableBackgroundImage = ResourcesHelper.GetImage("Button_Normal_Green.png");
                ((tbButton)this.btnCheckUpdateDevices).EnableAlternateImage = ResourcesHelper.GetImage("Button_Alternate_Green.png");
                ((tbButton)this.btnCheckUpdateDevices).DisableBackgroundImage = ResourcesHelper.GetImage("Button_Normal_Gray.png");

                this.btnMoveLeft.Image = ResourcesHelper.GetImage("move-left.png");
                this.btnMoveRight.Image = ResourcesHelper.GetImage("move-right.png");
                // The background is rounded with an 8-point corner, and the same image instance is
                // shared by both screens' backdrops.
                NSImage bgImage = ImageHelper.GetCornerImage(ResourcesHelper.GetImage("login_bg_2.png"), 8);
                this.imgShowUpdateDevicesBack.Image = bgImage;
                this.imgUpdateDevicesBg.Image = bgImage;
            }
        }

        /// <summary>
        /// Cancel and Check are wired by Objective-C selector, so these strings must match the
        /// Export names on their handlers. The other buttons use the managed Activated event.
        /// </summary>
        private void initControlActions()
        {
            this.btnCancelUpdate.Action = new Selector("btnCancelUpdate_Action:");
            this.btnCheckUpdateDevices.Action = new Selector("btnCheckUpdateDevices_Action:");
            this.btnExitUpdateDevices.Activated += btnExitUpdateDevices_Action;
            this.btnGotoUpdate.Activated += btnGotoUpdate_Action;
            this.btnMoveLeft.Activated += btnMoveLeft_Action;
            this.btnMoveRight.Activated += btnMoveRight_Action;
            this.btnClose.Activated += btnClose_Action;
        }

        /// <summary>
        /// Closes the window through the controller.
        /// </summary>
        void btnClose_Action(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// These are the devices that AirHelper.IsGarroVik2x flags. If the socket is invalid the
        /// list is empty, so the refresh handler closes the window.
        /// </summary>
        List<AirDevice> getNeedUpdateDevices()
        {
            // Only the Count of this list is used by the caller's layout, because
            // loadUpdateDevices lays out every user device rather than just the flagged ones.
            List<AirDevice> lstDevices = new List<AirDevice>();
            if (_airSocket.Invalid())
            {
                return lstDevices;
            }
            this._airSocket.UserDevices.ForEach((dev) =>
            {
                if (AirHelper.IsGarroVik2x(dev))
                {
                    lstDevices.Add(dev);
                }
            });
            return lstDevices;
        }

        /// <summary>
        /// Steps one page back. The guard rejects only negative numbers; at page 1 the left arrow
        /// is already hidden by the page setter.
        /// </summary>
        void btnMoveLeft_Action(object sender, EventArgs e)
        {
            int currImgPageIdx = this._currUpdateDevImgPgIdx;
            currImgPageIdx--;
            if (currImgPageIdx < 0)
            {
                return;
            }
            this.CurrentUpdateDeviceImagePageIndex = currImgPageIdx;
        }

        /// <summary>
        /// Steps one page forward. The request is dropped when it would exceed the page count.
        /// </summary>
        void btnMoveRight_Action(object sender, EventArgs e)
        {
            int currImgPageIdx = this._currUpdateDevImgPgIdx;
            currImgPageIdx++;
            if (currImgPageIdx > _maxUpdateDevImgPgCnt)
            {
                return;
            }
            this.CurrentUpdateDeviceImagePageIndex = currImgPageIdx;
        }

        /// <summary>
        /// Closes the device-list screen's window through the controller.
        /// </summary>
        void btnExitUpdateDevices_Action(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Returns to the guide screen inside a 0.3-second ease-in-ease-out transaction.
        /// </summary>
        void btnGotoUpdate_Action(object sender, EventArgs e)
        {
            using (new NSAutoreleasePool())
            {
                CATransaction.Begin();
                CATransaction.AnimationDuration = .3f;
                CATransaction.AnimationTimingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseInEaseOut);
                this.CurrentView = this.viewUpdateDevices;
                CATransaction.Commit();
            }
        }

        /// <summary>
        /// Disables the check button and shows a checking title until afterRefreshUpdateDevices
        /// restores both. The refresh runs on a thread started by the socket, with that handler as
        /// its callback.
        /// </summary>
        [Export("btnCheckUpdateDevices_Action:")]
        void btnCheckUpdateDevices_Action(NSButton sender)
        {
            this.btnCheckUpdateDevices.Enabled = false;
            ((tbButton)this.btnCheckUpdateDevices).Title = ResourcesHelper.GetString("Main_Bind_Checking_Text");
            this._airSocket.RefreshDevicesThread(new EventHandler(afterRefreshUpdateDevices), true, true);
        }

        /// <summary>
        /// Loads an image file and badges it. A file that does not load yields null, and the badge
        /// step is skipped.
        /// </summary>
        private NSImage createUpdateDeviceImage(string imageFile, bool flag)
        {
            NSImage image = imageFile.ToImage(false);
            if (image!=null)
            {
                image = this.createUpdateDeviceImage(image, flag);
            }
            return image;
        }

        /// <summary>
        /// Draws the source image into a new image of the same size, then overlays a badge at the
        /// origin. The badge is the OK image when flag is false (the device is not flagged) and the
        /// cancel image when it is true. An invalid source returns null. An exception is logged,
        /// and whatever image was created so far is returned.
        /// </summary>
        private NSImage createUpdateDeviceImage(NSImage sourceImage, bool flag)
        {
            NSImage newImage = null;
            if (!sourceImage.IsValid())
            {
                return null;
            }
            try
            {
                using (new NSAutoreleasePool())
                {

                    NSImage resourceImage = null;
                    NSImage image = sourceImage;
                    NSDictionary dicEmpty = new NSDictionary();
                    CGSize size = CGSize.Empty;
                    if (!image.Invalid())
                    {
                        size = image.Size;
                        newImage = new NSImage(size);
                        // Drawing goes into newImage only between LockFocus and UnlockFocus.
                        newImage.LockFocus();
                        CGRect drawRect = new CGRect(0, 0, size.Width, size.Height);
                        CGRect fromRect = new CGRect(0, 0, size.Width, size.Height);
                        image.Draw(fromRect, drawRect, NSCompositingOperation.SourceOver, 1, true, dicEmpty);
                        if(!flag)
                            resourceImage = ResourcesHelper.GetImage ("Ok-3.png"); 
                        else
                            resourceImage = ResourcesHelper.GetImage ("Cancel-3.png");
                        // If the badge resource is missing, the result is the plain copy of the
                        // source.
                        if (resourceImage != null)
                        {
                            CGSize sizeResourceImage = resourceImage.Size;
                            // The badge is drawn at the origin, the lower-left of the icon. The
                            // source rectangle covers the whole badge image.
                            fromRect = new CGRect(0, 0, sizeResourceImage.Width, sizeResourceImage.Height);
                            drawRect = new CGRect(0, 0, sizeResourceImage.Width, sizeResourceImage.Height);
                            resourceImage.Draw(fromRect, drawRect, NSCompositingOperation.SourceOver, 1, true, dicEmpty);
                        }
                        newImage.UnlockFocus();
                        dicEmpty.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MainWindowController.createUpdateDeviceImage");
            }
            return newImage;
        }

        /// <summary>
        /// Rebuilds all device tiles in viewDeviceList. It clears old tiles, sets the exit and
        /// cancel titles, and computes the page count and spacing. It then creates one tile per
        /// device in descending AppVersion order, adds them to the view and dictionary, and shows
        /// page 1. Any exception is logged and ends the rebuild at that point.
        /// </summary>
        private void loadUpdateDevices(List<AirDevice> needupdatedevices)
        {
            try
            {
                using (new NSAutoreleasePool())
                {
                    int cntDev = 0;
                    int cntMaxShowDeviceCount = _cntMaxShowDeviceCount;
                    nfloat imgWidth = _cntDeviceImageViewWidth;
                    nfloat imgHeight = _cntDeviceImageViewHeight;
                    nfloat imgPaddingTop = 0;
                    nfloat imgPaddingLeft = 0;
                    // Old tiles are removed from both the view and the dictionary before new ones
                    // are added. This keeps keys starting at 0 and stops duplicate-key failures on
                    // Add.
                    if (this._dictImageViewOfDevices.Count > 0)
                    {
                        this.viewDeviceList.Subviews = new NSView[] { };
                        this._dictImageViewOfDevices.Clear();
                    }
                    cntDev = this._airSocket.DeviceCount;
                    // When only some connected devices are flagged, both leave buttons read
                    // Ignore; when all are flagged they read Exit.
                    if (needupdatedevices.Count < cntDev)
                    {
                        ((tbFlatButton)this.btnExitUpdateDevices).Title = ResourcesHelper.GetString("Main_Update_Ignore_Button");
                        this.btnCancelUpdate.Title = ResourcesHelper.GetString("Main_Update_Ignore_Button");
                    }
                    else
                    {
                        ((tbFlatButton)this.btnExitUpdateDevices).Title = ResourcesHelper.GetString("Main_Update_Exit_Button");
                        this.btnCancelUpdate.Title = ResourcesHelper.GetString("Main_Update_Exit_Button");
                    }
                    #region Calc sizes & origins
                    // Integer division rounds down. For example, 5 devices give 4/4 + 1 = 2 pages,
                    // 4 give 1, and 0 give 0 + 1 = 1, because C# truncates -1/4 to 0.
                    this._maxUpdateDevImgPgCnt = ((cntDev - 1) / 4) + 1;
                    // Centers tiles vertically. For example, a 400-point list height gives (400 -
                    // 300) / 2 = 50.
                    imgPaddingTop = (this.viewDeviceList.Frame.Height - imgHeight) / 2;
                    // With four or more devices, spacing fits exactly one full page. For example,
                    // a 600-point width gives (600 - 480) / 5 = 24.
                    if (cntDev >= cntMaxShowDeviceCount)
                    {
                        imgPaddingLeft = (this.viewDeviceList.Frame.Width - 4 * imgWidth) / (4 + 1);
                    }
                    else
                    {
                        // With fewer devices, they are spread evenly. For example, 2 devices in
                        // 600 points give (600 - 240) / 3 = 120, so tiles start at 120 and 360.
                        imgPaddingLeft = (this.viewDeviceList.Frame.Width - cntDev * imgWidth) / (cntDev + 1);
                    }
                    #endregion
                    List<AirDevice> Useradh = new List<AirDevice>();
                    Useradh.AddRange(this._airSocket.UserDevices.ToArray());
                    // Sorts a copy of the user devices by AppVersion, highest first. For example,
                    // versions 3 and 5 give val 5 and val2 3, the comparer returns 1, and 5 is
                    // placed first. If a version cannot be converted, Convert.ToInt32 throws and
                    // the outer catch logs it.
                    Useradh.Sort(delegate(AirDevice x, AirDevice y)
                        {
                            int val = Convert.ToInt32(y.AppVersion);
                            int val2 = Convert.ToInt32(x.AppVersion);
                            if (val < val2)
                            {
                                return -1;
                            }
                            if (val == val2)
                            {
                                return 0;
                            }
                            return 1;
                        });
                    nfloat drawX = imgPaddingLeft;
                    for (int i = 0; i < cntDev; i++)
                    {
                        AirDevice dev = Useradh[i];
                        // The cached picture file is named by DeviceID inside the device-image
                        // cache folder.
                        string devImgPath = Path.Combine(Folder.DeviceImageCacheFolder, dev.DeviceID);
                        bool needUpdateFlag = AirHelper.IsGarroVik2x(dev);
                        tbDrawItemsImage imgView = new tbDrawItemsImage();
                        imgView.SetFrameOrigin(new CGPoint(drawX, imgPaddingTop));
                        imgView.SetFrameSize(new CGSize(imgWidth, imgHeight));
                        if (Common.GetMacOSVersion().IndexOf("10.10") >= 0)
                        {
                            imgView.Cell.Bordered = true; //由于10.10里没有出网格线,所以在10.10里设置此属性,在个别机子上会出现网格线.
                        }
                        imgView.ImageScaling = NSImageScale.None;
                        imgView.MarginTop = 20;
                        // Every tile first gets the default icon, badged by the flag check, plus
                        // the device name in 14-point white text.
                        imgView.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = this.createUpdateDeviceImage(ResourcesHelper.GetImage("Android_Icon.png"), needUpdateFlag) });
                        imgView.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = dev.Name, TextFont = ThemeFont.SystemFontOfSize(14), TextColor = ThemeColor.White });
                        // A cached file that fails the image check is deleted, so the File.Exists
                        // test below falls through to the download branch.
                        if (!devImgPath.IsValidImageFile())
                        {
                            devImgPath.DeleteFile();
                        }
                        if (File.Exists(devImgPath))     //原先在本地已有图片缓存
                        {
                            // The items are reset before the cached picture and name are added, so
                            // the tile shows these instead of the defaults added above.
                            imgView.Reset();
                            imgView.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = this.createUpdateDeviceImage(devImgPath, needUpdateFlag) });
                            imgView.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = dev.Name, TextFont = ThemeFont.SystemFontOfSize(14), TextColor = ThemeColor.White });
                        }
                        else if(dev.PictureUrl.IsNotEmpty())  //未找到本地的图片缓存就重新下载否则加载内建图片.
                        {
                            // Each device gets its own task key built from its DeviceID.
                            string id = "udgc.ld.downdi." + dev.DeviceID;//ldi=load device image.
                            ThreadStart ts = delegate
                            {
                                dev.DownloadDeviceIcon(new EventHandler<AirDeviceIconArgs>((s, e) =>
                                {
                                    if (File.Exists(e.DeviceImageFile))
                                    {
                                        // The download callback is not assumed to run on the main
                                        // thread, so the tile redraw is posted there; AppKit views
                                        // must be changed on the main thread.
                                        imgView.BeginInvokeOnMainThread(delegate
                                        {
                                            imgView.Reset();
                                            imgView.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = this.createUpdateDeviceImage(e.DeviceImageFile, needUpdateFlag) });
                                            imgView.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = dev.Name, TextFont = ThemeFont.SystemFontOfSize(14), TextColor = ThemeColor.White });
                                        });
                                    }
                                }));
                            };
                            // The download runs on a thread from ThreadManager, and the tile keeps
                            // its default icon until the callback redraws it.
                            ThreadManager.Shares.Add(id, ts);//获取图片缓存在别的线程里.
                        }

                        this.viewDeviceList.AddSubview(imgView);
                        this._dictImageViewOfDevices.Add(i, imgView);
                        // Tiles beyond the first page start past the right edge; flipDeviceImage
                        // then repositions all of them for the current page.
                        drawX = drawX + imgWidth + imgPaddingLeft;
                    }
                    // The index is reset to 0 first, so setting page 1 here always differs and
                    // triggers the layout and button update on every load.
                    this._currUpdateDevImgPgIdx = 0;
                    this.CurrentUpdateDeviceImagePageIndex = 1;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MainWindowController.loadUpdateDevices");
            }
        }

        /// <summary>
        /// The setter acts only when the page changes. It hides the left arrow on page 1 and the
        /// right arrow on the last page; both are hidden when there is one page. It then flips to
        /// the first tile of that page. For example, page 2 gives position (2 - 1) * 4 = 4.
        /// </summary>
        private int CurrentUpdateDeviceImagePageIndex
        {
            get
            {
                return _currUpdateDevImgPgIdx;
            }
            set
            {
                if (this._currUpdateDevImgPgIdx != value)
                {
                    this._currUpdateDevImgPgIdx = value;
                    this.btnMoveLeft.Hidden = value == 1;
                    this.btnMoveRight.Hidden = value == _maxUpdateDevImgPgCnt;
                    int currentIndex = (value - 1) * _cntMaxShowDeviceCount;
                    this.flipDeviceImage(currentIndex);
                }
            }
        }

        /// <summary>
        /// Animates every tile into place so the tile at currentIndex sits at the left padding.
        /// Later tiles follow at one tile width plus padding each, and earlier tiles are moved to
        /// negative x, out of view to the left. The transaction lasts 0.4 seconds and re-enables
        /// both arrows when it completes.
        /// </summary>
        private void flipDeviceImage(int currentIndex)
        {
            using (new NSAutoreleasePool())
            {
                try
                {
                    nfloat padding = 0;
                    nfloat paddingTop = (this.viewDeviceList.Frame.Height - _cntDeviceImageViewHeight) / 2;
                    int cntDevice = this._airSocket.DeviceCount;
                    // At exactly four devices both formulas give the same spacing, (W - 480) / 5,
                    // matching loadUpdateDevices.
                    if (cntDevice > 4)
                    {
                        padding = (this.viewDeviceList.Frame.Width - (4 * _cntDeviceImageViewWidth)) / (4 + 1);
                    }
                    else
                    {
                        padding = (this.viewDeviceList.Frame.Width - (cntDevice * _cntDeviceImageViewWidth)) / (cntDevice + 1);
                    }
                    CATransaction.Begin();
                    CATransaction.CompletionBlock = delegate
                    {
                        this.btnMoveLeft.Enabled = true;
                        this.btnMoveRight.Enabled = true;
                    };
                    CATransaction.AnimationDuration = .4f;
                    CATransaction.AnimationTimingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseInEaseOut);
                    for (int i = 0; i < this._dictImageViewOfDevices.Count; i++)
                    {
                        NSImageView imgView = this._dictImageViewOfDevices[i];
                        if (i == currentIndex)
                        {
                            ((NSImageView)imgView.Animator).SetFrameOrigin(new CGPoint(padding, paddingTop));
                        }
                        else if (i < currentIndex)
                        {
                            ((NSImageView)imgView.Animator).SetFrameOrigin(new CGPoint(padding - (currentIndex - i) * imgView.Frame.Width - i * padding, paddingTop));
                        }
                        else if (i > currentIndex)
                        {
                            ((NSImageView)imgView.Animator).SetFrameOrigin(new CGPoint(padding + (imgView.Frame.Width + padding) * (i - currentIndex), paddingTop));
                        }
                    }
                    CATransaction.Commit();
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "flipDeviceImage");
                }
            }
        }

        /// <summary>
        /// Refresh callback, re-posted to the main thread when needed. It restores the check button
        /// in every case. Then it either shows the device screen and builds the tiles or, when
        /// nothing is flagged, closes the window.
        /// </summary>
        void afterRefreshUpdateDevices(object sender, EventArgs e)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(delegate
                {
                    this.afterRefreshUpdateDevices(sender, e);
                });
                return;
            }
            List<AirDevice> needUpdateDevices = new List<AirDevice>();
            this.btnCheckUpdateDevices.Enabled = true;
            ((tbButton)this.btnCheckUpdateDevices).Title = ResourcesHelper.GetString("Main_Update_Check_Button");
            needUpdateDevices = this.getNeedUpdateDevices();
            if (needUpdateDevices.Count > 0)
            {
                // The screen is switched before the tiles are built.
                this.switchViewUpdateDevices();
                loadUpdateDevices(needUpdateDevices);
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// Screen switcher. The previous view moves one window width to the left (off-screen) and
        /// the new one moves to the origin. If the same view is assigned again, the second move
        /// wins and it stays at the origin.
        /// </summary>
        private NSView CurrentView
        {
            get
            {
                return _currView;
            }
            set
            {
                if (_currView != null)
                {
                    _currView.SetFrameOrigin(new CGPoint((-1) * Window.Frame.Width, 0));
                }
                if (value != null)
                {
                    value.SetFrameOrigin(new CGPoint(0, 0));
                }
                _currView = value;
            }
        }

        /// <summary>
        /// Slides to the device-list screen inside a 0.3-second ease-in-ease-out transaction.
        /// </summary>
        private void switchViewUpdateDevices()
        {
            using (new NSAutoreleasePool())
            {
                CATransaction.Begin();
                CATransaction.AnimationDuration = .3f;
                CATransaction.AnimationTimingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseInEaseOut);
                this.CurrentView = this.viewShowUpdateDevices;
                CATransaction.Commit();
            }
        }
        #region Action

        /// <summary>
        /// Closes the panel directly through its Window property.
        /// </summary>
        [Export("btnCancelUpdate_Action:")]
        private void btnCancelUpdate_Action(NSButton sender)
        {
            Window.Close();
        }

        #endregion

        /// <summary>
        /// Makes the window a transparent, shadowed, background-draggable panel that does not
        /// cascade. It inserts both screens below the close button and starts with the guide screen
        /// visible.
        /// </summary>
        private void initControls()
        {
            using (new NSAutoreleasePool())
            {
                //Window 属性
                NSWindow window = Window;
                CGRect rectWindow = Window.Frame;
                NSColor colorDoderBlue = ThemeColor.DoderBlue;
                window.AcceptsMouseMovedEvents = true;
                window.Level = NSWindowLevel.Normal;
                window.BackgroundColor = NSColor.Clear;
                window.HasShadow = true;
                window.IsOpaque = false;
                window.MovableByWindowBackground = true;
                this.ShouldCascadeWindows = false;
                Window.Center();

                //关闭按钮
                ((tbSpecialButton)this.btnClose).CanMouseDownBackground = false;
                ((tbSpecialButton)this.btnClose).CanMouseHoverBackground = false;

                // Both screens are inserted below btnClose so the close button stays on top. Each
                // starts one window width to the left, out of view, until the CurrentView setter
                // brings one to the origin.
                Window.ContentView.AddSubview(viewUpdateDevices, NSWindowOrderingMode.Below, btnClose);
                viewUpdateDevices.SetFrameOrigin(new CGPoint((-1) * rectWindow.Width, 0));
                Window.ContentView.AddSubview(viewShowUpdateDevices, NSWindowOrderingMode.Below, btnClose);
                viewShowUpdateDevices.SetFrameOrigin(new CGPoint((-1) * rectWindow.Width, 0));

                this.imgUpdateDevices2.AllowAddHandCursor = true;
                // Clicking the second step image opens a download link chosen by language and beta
                // flag. The zh_CN language gets the APK links; any other language gets the store
                // links.
                this.imgUpdateDevices2.Activated += new EventHandler(delegate(object sender, EventArgs e)
                {
                    string url = (AirConfig.Share.Language == LanguageEnum.zh_CN ? (
                        Common.IsBeta ? AirSetting.UrlApkBeta : AirSetting.UrlApkRelease) : (
                        Common.IsBeta ? AirSetting.UrlGooglePlayBeta : AirSetting.UrlGooglePlayRelease));
                    AirHelper.OpenUrl(url, false);
                });
                ((tbButton)this.btnCheckUpdateDevices).SetStyle(true, "3,3,3,3", ThemeColor.White, ThemeColor.White, true, true);
                ((tbButton)this.btnGotoUpdate).SetStyle(true, "3,3,3,3", ThemeColor.White, ThemeColor.White, true, true);
                ((tbFlatButton)this.btnExitUpdateDevices).SetStyle(null, colorDoderBlue, false, true, true);
                this.btnCancelUpdate.SetStyle(null, colorDoderBlue, false, true, true);
                
                // Shows the guide screen. No current view exists yet, so nothing else is moved.
                this.CurrentView = this.viewUpdateDevices;
            }
        }
    }
}
