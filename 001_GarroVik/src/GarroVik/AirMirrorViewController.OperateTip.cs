/*
 * Shows a tip banner directly below the toolbar, either in the root view (full screen) or in the
 * screenshot view. The banner can hide itself after a delay. showViewOperateTip moves the banner
 * into the right parent, sets its text and action code, and lays out the label. It then optionally
 * schedules a timer in _tmrCloseOperateTip that calls hideviewOperateTip. resizeviewOperateTip
 * keeps the banner in place when the toolbar moves. Each entry point re-posts itself to the main
 * thread, because AppKit views may only be changed there.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    public partial class AirMirrorViewController : NSViewController
    {
        /// <summary>
        /// Stored as an int in the banner's WhiteView.ActionCode, so the numeric values must stay
        /// stable.
        /// </summary>
        enum AirMirrorTipActionCodeEnum : int
        {
            /// <summary>
            /// 无动作
            /// </summary>
            None = 0,
            /// <summary>
            /// 打开图片地址
            /// </summary>
            OpenFile = 1,
        }

        private void resizelblOperateTip()
        {
            if (!NSThread.IsMain)
            {
                // Posted asynchronously, so the caller continues before the layout happens.
                BeginInvokeOnMainThread(new Action(resizelblOperateTip));
                return;
            }
            // When no tip is shown, the banner is detached and is not laid out.
            if (viewOperateTip.Superview == null)
            {
                return;
            }
            lblOperateTip.Font = ThemeFont.SystemFontRegular;
            nfloat lblTipMaxHeight = viewOperateTip.Frame.Height;
            float lblTipMaxWidth = (float)viewOperateTip.Frame.Width;
            CGRect lblTipSize = lblOperateTip.TextBounds(100, lblTipMaxWidth);
            // If the text does not fit at the regular font, it is measured again at the small
            // font. No further shrink is tried, so the text can still overflow.
            if (lblTipSize.Height > lblTipMaxHeight)
            {
                lblOperateTip.Font = ThemeFont.SystemFontSmall;
                lblTipSize = lblOperateTip.TextBounds(100, lblTipMaxWidth);
            }
            // Centers the label with 10 points of extra width. For example, a 400x30 banner and
            // 200x20 text give x=(400-200-10)/2=95, y=5 and width 210.
            lblOperateTip.Frame = new CGRect((lblTipMaxWidth - lblTipSize.Width - 10) / 2, (lblTipMaxHeight - lblTipSize.Height) / 2, lblTipSize.Width + 10, lblTipSize.Height).ToInt();
        }

        private void resizeviewOperateTip(bool resetlabel = false)
        {
            if (viewOperateTip.Superview != null)
            {
                CGRect toolbarFrame = viewTools.Frame;
                nfloat tipHeight = viewOperateTip.Frame.Height;
                // The banner keeps its own height and takes the toolbar's x and width. Its top
                // sits at the toolbar's bottom edge, toolbar.Y + toolbar.Height.
                viewOperateTip.Frame = new CGRect(new CGPoint(toolbarFrame.X, toolbarFrame.Height + toolbarFrame.Y), new CGSize(toolbarFrame.Width, tipHeight)).ToInt();
                if (resetlabel)
                {
                    resizelblOperateTip();
                }
            }
        }

        private void showViewOperateTip(string tip, double staySeconds = 5, AirMirrorTipActionCodeEnum actionCode = AirMirrorTipActionCodeEnum.None)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(new Action(() =>
                {
                    showViewOperateTip(tip, staySeconds, actionCode);
                }));
                return;
            }
            // Cancels any pending auto-hide first, so an earlier timer cannot close this new tip
            // early.
            setInvalidateCloseTipTimer();
            NSView superv = _isFullScreen ? View : viewScreenshot;
            var tipHeight = viewOperateTip.Frame.Height;
            var toolbarFrame = viewTools.Frame;
            // Detaching first lets the same banner move between parents when the full-screen state
            // changes.
            viewOperateTip.RemoveFromSuperview();
            superv.AddSubview(viewOperateTip);
            viewOperateTip.Frame = new CGRect(new CGPoint(toolbarFrame.X, toolbarFrame.Height + toolbarFrame.Y), new CGSize(toolbarFrame.Width, tipHeight)).ToInt();
            lblOperateTip.StringValue = tip;
            lblOperateTip.Font = ThemeFont.SystemFontOfSizeThin(13);
            viewOperateTip.ToObject<WhiteView>().ActionCode = (int)actionCode;
            resizelblOperateTip();
            // If staySeconds is zero or negative, no timer is set and the tip stays until
            // something else hides it.
            if (staySeconds > 0)
            {
                _tmrCloseOperateTip = NSTimer.CreateScheduledTimer(staySeconds, (timer) =>
                {
                    // The field is cleared when the timer is invalidated, so a callback that runs
                    // after cancellation does nothing.
                    if (_tmrCloseOperateTip == null)
                    {
                        return;
                    }
                    hideviewOperateTip("showViewOperateTip");
                    setInvalidateCloseTipTimer();
                });
            }
        }

        /// <summary>
        /// Shows the connecting view until the first picture arrives (the remote-support window
        /// starts the stream itself, then calls this).
        /// </summary>
        public void ShowConnecting()
        {
            if (!NSThread.IsMain)
            {
                // Unlike the other methods, this is a synchronous call, so the caller waits until
                // the view has switched.
                InvokeOnMainThread(ShowConnecting);
                return;
            }
            CurrentView = viewInit;
        }
    }
}
