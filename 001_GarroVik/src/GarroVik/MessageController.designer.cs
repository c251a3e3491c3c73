using AppKit;
using Foundation;
using SeldeVia;

namespace GarroVik
{
    [Register("MessageController")]
    partial class MessageController
    {
        [Outlet]
        tbSpecialButton btnCancel { get; set; }

        [Outlet]
        NSButton btnClearContent { get; set; }

        [Outlet]
        tbSpecialButton btnClose { get; set; }

        [Outlet]
        tbSpecialButton btnCloseSMS { get; set; }

        [Outlet]
        NSButton btnCopy { get; set; }

        [Outlet]
        tbSpecialButton btnDelete { get; set; }

        [Outlet]
        tbSpecialButton btnOkDel { get; set; }

        [Outlet]
        tbSpecialButton btnReplay { get; set; }

        [Outlet]
        tbSpecialButton btnSend { get; set; }

        [Outlet]
        NSImageView img_bg { get; set; }

        [Outlet]
        NSImageView imgIcon { get; set; }

        [Outlet]
        tbImageView imgInfo { get; set; }

        [Outlet]
        NSTextField lblFromDevice { get; set; }

        [Outlet]
        NSTextField lblInfo { get; set; }

        [Outlet]
        NSTextField lblMessage { get; set; }

        [Outlet]
        NSTextField lblTime { get; set; }

        [Outlet]
        NSTextField lblTitle { get; set; }

        [Outlet]
        NSScrollView scrViewContent { get; set; }

        [Outlet]
        NSScrollView scrViewMessage { get; set; }

        [Outlet]
        NSProgressIndicator syncSent { get; set; }

        [Outlet]
        tbTextView txtContent { get; set; }

        [Outlet]
        NSTextView txtMessage { get; set; }

        [Outlet]
        NSView viewContent { get; set; }

        [Outlet]
        NSView viewDeleteTip { get; set; }

        [Outlet]
        NSView viewDisplayText { get; set; }

        [Outlet]
        NSView viewTool { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (btnCopy != null)
            {
                btnCopy.Dispose();
                btnCopy = null;
            }

            if (btnCancel != null)
            {
                btnCancel.Dispose();
                btnCancel = null;
            }

            if (btnClearContent != null)
            {
                btnClearContent.Dispose();
                btnClearContent = null;
            }

            if (btnClose != null)
            {
                btnClose.Dispose();
                btnClose = null;
            }

            if (btnCloseSMS != null)
            {
                btnCloseSMS.Dispose();
                btnCloseSMS = null;
            }

            if (btnDelete != null)
            {
                btnDelete.Dispose();
                btnDelete = null;
            }

            if (btnOkDel != null)
            {
                btnOkDel.Dispose();
                btnOkDel = null;
            }

            if (btnReplay != null)
            {
                btnReplay.Dispose();
                btnReplay = null;
            }

            if (btnSend != null)
            {
                btnSend.Dispose();
                btnSend = null;
            }

            if (img_bg != null)
            {
                img_bg.Dispose();
                img_bg = null;
            }

            if (imgIcon != null)
            {
                imgIcon.Dispose();
                imgIcon = null;
            }

            if (imgInfo != null)
            {
                imgInfo.Dispose();
                imgInfo = null;
            }

            if (lblFromDevice != null)
            {
                lblFromDevice.Dispose();
                lblFromDevice = null;
            }

            if (lblInfo != null)
            {
                lblInfo.Dispose();
                lblInfo = null;
            }

            if (lblMessage != null)
            {
                lblMessage.Dispose();
                lblMessage = null;
            }

            if (lblTime != null)
            {
                lblTime.Dispose();
                lblTime = null;
            }

            if (lblTitle != null)
            {
                lblTitle.Dispose();
                lblTitle = null;
            }

            if (scrViewContent != null)
            {
                scrViewContent.Dispose();
                scrViewContent = null;
            }

            if (scrViewMessage != null)
            {
                scrViewMessage.Dispose();
                scrViewMessage = null;
            }

            if (syncSent != null)
            {
                syncSent.Dispose();
                syncSent = null;
            }

            if (txtContent != null)
            {
                txtContent.Dispose();
                txtContent = null;
            }

            if (txtMessage != null)
            {
                txtMessage.Dispose();
                txtMessage = null;
            }

            if (viewContent != null)
            {
                viewContent.Dispose();
                viewContent = null;
            }

            if (viewDeleteTip != null)
            {
                viewDeleteTip.Dispose();
                viewDeleteTip = null;
            }

            if (viewDisplayText != null)
            {
                viewDisplayText.Dispose();
                viewDisplayText = null;
            }

            if (viewTool != null)
            {
                viewTool.Dispose();
                viewTool = null;
            }
        }
    }
}
