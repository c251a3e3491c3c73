/*
 * Shows an alert sheet whose message, icons and up to four buttons come from an AlertInfo, then
 * reports which button was clicked and whether "apply to all" was ticked. The nib-loading
 * constructor stores the AlertInfo and callback, and AwakeFromNib then builds the controls, sizes
 * the window to fit the visible buttons and the message, and wires the buttons. Each click goes
 * through onClickAction, which calls ClickAction first and then, if AllowCloseWindow is set,
 * hides, closes and ends the sheet.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
	[Register("DownloadOptionWindowController")]
	public class DownloadOptionWindowController : NSWindowController
	{
        #region 建構函數

        public DownloadOptionWindowController(IntPtr handle) : base(handle)
		{
        }

        [Export("initWithCoder:")]
        public DownloadOptionWindowController(NSCoder coder) : base(coder)
        {
        }

        /// <summary>
        /// Loads the nib named "DownloadOptionWindow". initControls reads _alertInfo without a null
        /// check, so a window built through the other two constructors would fail there.
        /// </summary>
        public DownloadOptionWindowController(Action<nint, bool> clickAction, AlertInfo alertInfo) : base("DownloadOptionWindow")
        {
            ClickAction = clickAction;
            _alertInfo = alertInfo;
        }

        #endregion

        #region 參數編輯
        
        public Action<nint, bool> ClickAction;
        
        private AlertInfo _alertInfo;

        #endregion

        #region 方法編輯

        /// <summary>
        /// Does not call the base method; it positions the window with ToCenter against the
        /// MCController window, which may be null.
        /// </summary>
        public override void ShowWindow(NSObject sender)
        {
            this.ToCenter(AppDelegate.Share.MCController?.Window);
        }

        private void initControls()
        {
            Window.Center();

            // An empty or null title keeps the title set in the nib.
            if (_alertInfo.Title.IsNotEmpty())
            {
                Window.Title = _alertInfo.Title;
            }

            lblTitle.StringValue = _alertInfo.Message;
            lblTitle.Font = ThemeFont.SystemFontOfSize(12);
            lblTitle.Editable = false;
            lblTitle.Selectable = true;

            var iconImage = _alertInfo.Icon;
            imgFile.Image = iconImage;

            if (_alertInfo.MarkIcon != null && _alertInfo.MarkIcon.IsValid)
            {
                imgType.Image = _alertInfo.MarkIcon;
            }
            else
            {
                imgType.Hidden = true;
            }

            // Null captions become "" for the title, and the button is hidden whenever its caption
            // is empty.
            btnDefault.Title = _alertInfo.DefaultButton ?? "";
            btnAlternate.Title = _alertInfo.AlternateButton ?? "";
            btnOther.Title = _alertInfo.OtherButton ?? "";
            btnExchange.Title = _alertInfo.ExchangeButton ?? "";

            btnDefault.Hidden = _alertInfo.DefaultButton.IsEmpty();
            btnAlternate.Hidden = _alertInfo.AlternateButton.IsEmpty();
            btnOther.Hidden = _alertInfo.OtherButton.IsEmpty();
            btnExchange.Hidden = _alertInfo.ExchangeButton.IsEmpty();

            if (_alertInfo.ExchangeButton.IsNotEmpty())
            {
                btnExchange.ToObject<tbFlatButton>().SetStyle(ThemeColor.LinkUrlColor, ThemeColor.LinkUrlColor, false, true, true);
            }

            // The checkbox is localized and sized here because its width is added to the space the
            // buttons need further down.
            chkUseAll.Title = "File_Rep_Option_ApplyAll_Button".LocalString();
            chkUseAll.SizeToFit();
            chkUseAll.Hidden = !_alertInfo.AllowApply;

            // Array order sets the right-to-left order: Default is placed at the far right, then
            // Alternate, then Other. Exchange is set apart on the left. viewY and viewHeight are
            // taken from btnDefault before SizeToFit changes it.
            NSButton[] btns = new NSButton[] { btnDefault, btnAlternate, btnOther, btnExchange };
            nfloat viewWidth = 0;
            nfloat viewY = btnDefault.Frame.Top;
            nfloat viewHeight = btnDefault.Frame.Height;
            nfloat viewLeftGap = btnDefault.Frame.Width;
            nfloat rightBottomSpace = 0;
            nfloat rightBottomMinWidth = 90;
            // Every visible button, Exchange included, counts for at least 90 points. For example,
            // a Default caption 70 wide counts as 90 and an Alternate caption 110 wide counts as
            // 110, giving 200.
            foreach (NSButton btn in btns)
            {
                btn.SizeToFit();
                if (!btn.Hidden)
                {
                    if (btn.Frame.Width < rightBottomMinWidth)
                    {
                        rightBottomSpace += rightBottomMinWidth;
                    }
                    else
                    {
                        rightBottomSpace += btn.Frame.Width;
                    }
                }
            }
            if (_alertInfo.AllowApply)
            {
                rightBottomSpace += chkUseAll.Frame.Width;
            }
            var titleFrame = lblTitle.Frame;
            var titleHeight = 200f;
            // Measures the height the message needs at the label's width less 5, capped at 200. A
            // negative titleChangeHeight means the text needs more room; it is clamped to 0, so
            // the label only grows and never shrinks.
            var titleAttBoundHeight = lblTitle.AttributedStringValue.BoundingRectWithSize(new CGSize(titleFrame.Width - 5, titleHeight),
                NSStringDrawingOptions.UsesLineFragmentOrigin | NSStringDrawingOptions.TruncatesLastVisibleLine).Height;
            var titleChangeHeight = titleFrame.Height - titleAttBoundHeight;
            var windowFrame = Window.Frame;
            // Adds 20 on each side, plus 40 more when Exchange is shown. With 200 for the buttons
            // and a checkbox 120 wide, the result is 360, and the next step raises it to the
            // window's current width if that is larger.
            var windowWidth = rightBottomSpace + 20 + 20 + (btnExchange.Hidden ? 0 : 40);

            if (titleChangeHeight > 0)
            {
                titleChangeHeight = 0;
            }

            if (windowWidth < windowFrame.Width)
            {
                windowWidth = windowFrame.Width;
            }

            // Resizes only when the window needs to grow. The width and height deltas go to both
            // the window and the label. For example, a label 40 high whose text needs 60 gives
            // titleChangeHeight -20, so both grow 20 taller. The new frame has origin 0,0, and
            // ShowWindow places it afterwards.
            if (windowWidth > windowFrame.Width || titleChangeHeight < 0)
            {
                Window.SetFrame(new CGRect(0, 0, windowFrame.Width + (windowWidth - windowFrame.Width), windowFrame.Height - titleChangeHeight), true);
                lblTitle.Frame = new CGRect(titleFrame.Left, titleFrame.Top, titleFrame.Width + (windowWidth - windowFrame.Width), titleFrame.Height - titleChangeHeight);
            }

            // Each visible right-side button is placed so its right edge meets viewWidth, and
            // viewWidth then moves left by that button's width. For a 400-wide window, viewWidth
            // starts at 390. Default, widened to 90, lands at x 300, and Alternate at 110 wide
            // lands at x 190.
            viewWidth = Window.Frame.Width - 10;
            for (int i = 0; i < btns.Length; i++)
            {
                NSButton current = btns[i];
                if (current.Hidden)
                {
                    continue;
                }

                if (current == btnExchange)
                {
                    // Exchange sits 24 from the left edge, centred vertically on btnDefault, which
                    // is already placed because it comes first in the array.
                    current.Frame = new CGRect(24, btnDefault.Frame.Y + (btnDefault.Frame.Height - current.Frame.Height) / 2, 
                        current.Frame.Width, current.Frame.Height).ToInt();
                }
                else
                {
                    // Narrow buttons are forced to the 90-point minimum and to the original height
                    // of btnDefault.
                    if (current.Frame.Width < rightBottomMinWidth)
                    {
                        current.Frame = new CGRect(viewWidth - rightBottomMinWidth, viewY, rightBottomMinWidth, viewHeight);
                    }
                    else
                    {
                        current.SetFrameOrigin(new CGPoint(viewWidth - current.Frame.Width, viewY));
                    }
                    viewWidth -= current.Frame.Width;
                }
            }

            // Makes btnDefault the window's default button, so it responds to the Return key.
            Window.DefaultButtonCell = btnDefault.Cell;
        }

        private void initControlsAction()
        {
            // Each handler passes its AirAlert code to onClickAction, so the callback gets the
            // same value whichever button is pressed.
            btnDefault.Activated += (sender, e) =>
            {
                onClickAction(AirAlert.DefaultButton);
            };
            btnAlternate.Activated += (sender, e) =>
            {
                onClickAction(AirAlert.AlternateButton);
            };
            btnOther.Activated += (sender, e) =>
            {
                onClickAction(AirAlert.OtherButton);
            };
            btnExchange.Activated += (sender, e) =>
            {
                onClickAction(AirAlert.ExchangeButton);
            };
        }

        /// <summary>
        /// The outlets are connected only after the nib loads, so the controls can be set up only
        /// here.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            initControls();
            initControlsAction();
        }

        private void onClickAction(nint code)
        {
            // The checkbox state is read even when AllowApply has hidden the checkbox.
            bool isUseAll = chkUseAll.State == NSCellStateValue.On;
            ClickAction?.Invoke(code, isUseAll);
            // When AllowCloseWindow is false, the sheet stays up after the callback and the caller
            // has to dismiss it. ReleasedWhenClosed is cleared so that Close does not release a
            // window this controller still refers to.
            if (_alertInfo.AllowCloseWindow)
            {
                Window.ReleasedWhenClosed = false;
                Window.OrderOut(null);
                Window.Close();
                AppDelegate.Share.EndSheet(Window);
            }
        }

        #endregion

        #region 屬性

        /// <summary>
        /// Hides the base Window property and casts it to the nib's DownloadOptionWindow type.
        /// </summary>
        public new DownloadOptionWindow Window
        {
            get { return (DownloadOptionWindow)base.Window; }
        }

        [Outlet]
        private NSButton btnAlternate { get; set; }

        [Outlet]
        private NSButton btnDefault { get; set; }

        [Outlet]
        private NSButton btnExchange { get; set; }

        [Outlet]
        private NSButton btnOther { get; set; }

        [Outlet]
        private NSButton chkUseAll { get; set; }

        [Outlet]
        private NSImageView imgFile { get; set; }

        [Outlet]
        private NSImageView imgType { get; set; }

        [Outlet]
        private NSTextField lblTitle { get; set; }

        /// <summary>
        /// Disposes each connected outlet and clears its reference, so no outlet is disposed twice.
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

            if (btnDefault != null)
            {
                btnDefault.Dispose();
                btnDefault = null;
            }

            if (btnOther != null)
            {
                btnOther.Dispose();
                btnOther = null;
            }

            if (chkUseAll != null)
            {
                chkUseAll.Dispose();
                chkUseAll = null;
            }

            if (imgFile != null)
            {
                imgFile.Dispose();
                imgFile = null;
            }

            if (imgType != null)
            {
                imgType.Dispose();
                imgType = null;
            }

            if (lblTitle != null)
            {
                lblTitle.Dispose();
                lblTitle = null;
            }
        }

        #endregion
    }
}
