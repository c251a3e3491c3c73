/*
 * A reusable message dialog. The caller sets WindowSize, Title, Description, Icon, the button
 * texts and Action before AwakeFromNib, because initControls reads them only once. Layout widens
 * the window to fit the title, grows it to fit the wrapped description, and widens it again if a
 * visible exchange button needs more room. Every button ends the sheet, closes the window and
 * reports a code: 0 for default, 1 for alternate or close, 2 for exchange.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    [Register("DialMessageController")]
    public class DialMessageController : NSWindowController
    {
        /// <summary>
        /// Receives 0, 1 or 2 from closeWindow after the window is gone.
        /// </summary>
        public Action<int> Action;

        /// <summary>
        /// 视窗大小
        /// </summary>
        public CGSize? WindowSize { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 图标
        /// </summary>
        public NSImage Icon { get; set; }

        /// <summary>
        /// 预设按纽
        /// </summary>
        public string DefaultButton { get; set; }

        /// <summary>
        /// 备用按纽
        /// </summary>
        public string AlternateButton { get; set; }

        /// <summary>
        /// 变更按纽
        /// </summary>
        public string ExchangeButton { get; set; }

        /// <summary>
        /// These outlets are declared here rather than in a designer file; ReleaseDesignerOutlets
        /// below disposes them.
        /// </summary>
        [Outlet]
        private NSButton btnAlternate { get; set; }

        [Outlet]
        private NSButton btnClose { get; set; }

        [Outlet]
        private NSButton btnDefault { get; set; }

        [Outlet]
        private NSButton btnExchange { get; set; }

        [Outlet]
        private NSImageView imgIcon { get; set; }

        [Outlet]
        private NSTextField lblDescription { get; set; }

        [Outlet]
        private NSTextField lblTitle { get; set; }

        [Outlet]
        private NSView viewMain { get; set; }

        #region Constructors

        // Called when created from unmanaged code
        public DialMessageController(IntPtr handle) : base(handle)
        {
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public DialMessageController(NSCoder coder) : base(coder)
        {
        }
        // Call to load from the XIB/NIB file
        public DialMessageController() : base("DialMessage")
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            using (var pool = new NSAutoreleasePool())
            {
                initControls();
            }
        }

        /// <summary>
        /// Only centers the window on the main controller's window, if there is one.
        /// </summary>
        public override void ShowWindow(NSObject sender)
        {
            this.ToCenter(AppDelegate.Share.MC?.Window);
        }
        #endregion

        //strongly typed window accessor
        public new DialMessage Window
        {
            get
            {
                return (DialMessage)base.Window;
            }
        }

        private void initControls()
        {
            // The requested size is applied before any measuring, so the later width and height
            // checks start from it.
            if (WindowSize != null)
            {
                Window.SetContentSize((CGSize)WindowSize);
            }

            Window.HideTitleBar();
            Window.HideStandardButtons();
            Window.MovableByWindowBackground = true;//可透过背景移动视窗
            Window.SetTitleView(viewMain, true); //直接加到TitleView，不然NSTextField没办法显示

            //预设按纽
            btnDefault.ToObject<tbButton>().SetStyle(true, "3,3,3,3",
                              ThemeColor.White, ThemeColor.DarkGray, true,
                              ResourcesHelper.GetImage("Button_Normal_Green.png"),
                              ResourcesHelper.GetImage("Button_Normal_Green.png"),
                              ResourcesHelper.GetImage("Button_Alternate_Green.png"));

            //备用按纽
            btnAlternate.ToObject<tbButton>().SetStyle(true, "3,3,3,3",
                                  ThemeColor.BlackTextColor, ThemeColor.DarkGray, true,
                                  ResourcesHelper.GetImage("Button_Normal_White.png"),
                                  ResourcesHelper.GetImage("Button_Normal_White.png"),
                                  ResourcesHelper.GetImage("Button_Normal_Gray.png"));

            //变更按纽
            if (ExchangeButton.IsNotEmpty())
            {
                // The exchange button gets link-style colors only when it has text; otherwise it
                // is hidden below.
                btnExchange.ToObject<tbFlatButton>().SetStyle(ThemeColor.LinkUrlColor, ThemeColor.LinkUrlColor, false, true, true);
            }

            var rect = Window.Frame; //视窗大小

            nfloat width = 80;

            imgIcon.Image = Icon;

            lblTitle.StringValue = Title;
            lblTitle.SizeToFit();

            //change width if necessary
            if (lblTitle.Frame.Left + lblTitle.Frame.Width + 20 > rect.Width)
            {
                // Widens the content to the title's right edge plus 20: a title at x 88 that is
                // 400 wide needs 508.
                var size = new CGSize(lblTitle.Frame.Left + lblTitle.Frame.Width + 20, rect.Height);
                Window.SetContentSize(size);
            }

            //change rect
            rect = Window.Frame;

            //描述
            lblDescription.StringValue = Description;
            lblDescription.TextColor = ThemeColor.BlackTextColor;

            // The description wraps to the window width minus 108, which is its 88-point left
            // offset plus a 20-point right margin.
            width = rect.Width - 108;
            var r = lblDescription.TextBounds(200, (float)width);
            r = new CGRect(0, 0, r.Width, r.Height + 17); //确保不会文字被截断

            //change window height if necessary
            if (r.Height > lblDescription.Frame.Height)
            {
                var size = Window.ContentView.Frame.Size;
                // The window grows by exactly the shortfall: a 40-high label needing 77 adds 37
                // points.
                size = new CGSize(size.Width, size.Height + (r.Height - lblDescription.Frame.Height));
                Window.SetContentSize(size);
            }

            //relayout
            lblDescription.Frame = new CGRect(88, lblTitle.Frame.Y - r.Height - 14, width, r.Height).ToInt();

            //预设按纽Title
            btnDefault.Title = DefaultButton;
            //备用按纽Title
            btnAlternate.Title = AlternateButton;
            //更变按纽Title
            btnExchange.Title = ExchangeButton ?? "";
            btnExchange.Hidden = ExchangeButton.IsEmpty();


            btnDefault.SizeToFit();
            // Same width rule as the Ok buttons elsewhere: title plus 20, but at least 80.
            width = btnDefault.AttributedTitle.Size.Width + 20;
            if (width < 80)
            {
                width = 80;
            }
            btnDefault.Frame = new CGRect(rect.Width - width - 20, 20, width, 28).ToInt();
            btnDefault.ToObject<tbButton>().Refresh();

            btnAlternate.SizeToFit();
            width = btnAlternate.AttributedTitle.Size.Width + 20;
            if (width < 80)
            {
                width = 80;
            }

            btnExchange.SizeToFit();
            // The exchange link is left-aligned at 20 and centered vertically on the default
            // button.
            btnExchange.Frame = new CGRect(20, btnDefault.Frame.Y + (btnDefault.Frame.Height - btnExchange.Frame.Height) / 2f, btnExchange.Frame.Width, btnExchange.Frame.Height).ToInt();

            btnAlternate.Frame = new CGRect(btnDefault.Frame.Left - width - 14, 20, width, 28).ToInt();
            btnAlternate.ToObject<tbButton>().Refresh();

            btnDefault.Activated += btnDefault_Activated;
            btnAlternate.Activated += btnAlternate_Activated;
            btnClose.Activated += btnClose_Activated;
            btnExchange.Activated += btnExchange_Activated;

            // With the exchange link visible, the minimum width is the three buttons plus 80 for
            // margins and gaps, e.g. 60 + 80 + 80 + 80 = 300. When it is hidden this is 0, so the
            // window is never widened.
            var width2 = btnExchange.Hidden ? 0 : btnExchange.Frame.Width + btnDefault.Frame.Width + btnAlternate.Frame.Width + 80;

            //set min resize width
            if (Window.Frame.Width < width2)
            {
                var size = Window.ContentView.Frame.Size;
                Window.SetContentSize(new CGSize(width2, size.Height));
            }
        }

        private void btnExchange_Activated(object sender, EventArgs e)
        {
            closeWindow(2);
        }

        /// <summary>
        /// Close reports the same code as the alternate button, so callers can't tell the two
        /// apart.
        /// </summary>
        private void btnClose_Activated(object sender, EventArgs e)
        {
            closeWindow(1);
        }

        private void btnAlternate_Activated(object sender, EventArgs e)
        {
            closeWindow(1);
        }

        private void btnDefault_Activated(object sender, EventArgs e)
        {
            closeWindow(0);
        }

        /// <summary>
        /// Ends the sheet and closes before invoking Action, the same order the other dialogs use.
        /// </summary>
        private void closeWindow(int code)
        {
            AppDelegate.Share.EndSheet(this.Window);
            this.Window.Close();
            Action?.Invoke(code);
        }

        /// <summary>
        /// Disposes each outlet that is not null and clears its property.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (btnExchange != null)
            {
                btnExchange.Dispose();
                btnExchange = null;
            }

            if (btnAlternate != null)
            {
                btnAlternate.Dispose();
                btnAlternate = null;
            }

            if (btnClose != null)
            {
                btnClose.Dispose();
                btnClose = null;
            }

            if (btnDefault != null)
            {
                btnDefault.Dispose();
                btnDefault = null;
            }

            if (imgIcon != null)
            {
                imgIcon.Dispose();
                imgIcon = null;
            }

            if (lblDescription != null)
            {
                lblDescription.Dispose();
                lblDescription = null;
            }

            if (lblTitle != null)
            {
                lblTitle.Dispose();
                lblTitle = null;
            }

            if (viewMain != null)
            {
                viewMain.Dispose();
                viewMain = null;
            }
        }
    }
}
