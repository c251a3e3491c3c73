using Foundation;

namespace GarroVik
{
    [Register("BusinessSOSController")]
    partial class BusinessSOSController
    {
        [Outlet]
        AppKit.NSButton btnRetry { get; set; }

        [Outlet]
        AppKit.NSButton btnSharingConnect { get; set; }

        [Outlet]
        AppKit.NSImageView imgConnect { get; set; }

        [Outlet]
        AppKit.NSImageView imgFailIcon { get; set; }

        [Outlet]
        AppKit.NSImageView imgLink { get; set; }

        [Outlet]
        AppKit.NSTextField lblFailTip { get; set; }

        [Outlet]
        AppKit.NSTextField lblLink { get; set; }

        [Outlet]
        AppKit.NSTextField lblTitle { get; set; }

        [Outlet]
        AppKit.NSTextField txtSharingCode { get; set; }

        [Outlet]
        AppKit.NSView viewFail { get; set; }

        [Outlet]
        AppKit.NSView viewInit { get; set; }

        [Outlet]
        AppKit.NSView viewInputBg { get; set; }

        [Outlet]
        AppKit.NSView viewInputCode { get; set; }

        [Outlet]
        AppKit.NSView viewMain { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (imgConnect != null)
            {
                imgConnect.Dispose();
                imgConnect = null;
            }

            if (btnRetry != null)
            {
                btnRetry.Dispose();
                btnRetry = null;
            }

            if (btnSharingConnect != null)
            {
                btnSharingConnect.Dispose();
                btnSharingConnect = null;
            }

            if (imgFailIcon != null)
            {
                imgFailIcon.Dispose();
                imgFailIcon = null;
            }

            if (imgLink != null)
            {
                imgLink.Dispose();
                imgLink = null;
            }

            if (lblFailTip != null)
            {
                lblFailTip.Dispose();
                lblFailTip = null;
            }

            if (lblLink != null)
            {
                lblLink.Dispose();
                lblLink = null;
            }

            if (lblTitle != null)
            {
                lblTitle.Dispose();
                lblTitle = null;
            }

            if (txtSharingCode != null)
            {
                txtSharingCode.Dispose();
                txtSharingCode = null;
            }

            if (viewFail != null)
            {
                viewFail.Dispose();
                viewFail = null;
            }

            if (viewInit != null)
            {
                viewInit.Dispose();
                viewInit = null;
            }

            if (viewInputBg != null)
            {
                viewInputBg.Dispose();
                viewInputBg = null;
            }

            if (viewInputCode != null)
            {
                viewInputCode.Dispose();
                viewInputCode = null;
            }

            if (viewMain != null)
            {
                viewMain.Dispose();
                viewMain = null;
            }
        }
    }
}
