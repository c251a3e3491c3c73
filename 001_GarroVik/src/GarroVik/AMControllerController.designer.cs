using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("AMControllerController")]
    partial class AMControllerController
    {
        [Outlet]
        NSButton btnMoveLeftAdv { get; set; }

        [Outlet]
        NSButton btnMoveRightAdv { get; set; }

        [Outlet]
        NSButton btnSharingBack { get; set; }

        [Outlet]
        NSButton btnSharingConnect { get; set; }

        [Outlet]
        NSButton btnStartSOS { get; set; }

        [Outlet]
        NSSplitView contactSplitView { get; set; }

        [Outlet]
        NSImageView imgAdv { get; set; }

        [Outlet]
        NSImageView imgNoRecord { get; set; }

        [Outlet]
        NSImageView imgSOS { get; set; }

        [Outlet]
        NSTextField lblSharingTitle { get; set; }

        [Outlet]
        NSTextField lblSOSExplain { get; set; }

        [Outlet]
        NSTextField lblSOSTitle { get; set; }

        [Outlet]
        NSScrollView scrViewDevices { get; set; }

        [Outlet]
        NSTableView tbvDevices { get; set; }

        [Outlet]
        NSTextField txtShareCode { get; set; }

        [Outlet]
        NSTextField txtSharingInputCode { get; set; }

        [Outlet]
        NSView viewAdv { get; set; }

        [Outlet]
        WhiteView viewInputBg { get; set; }

        [Outlet]
        NSView viewLeft { get; set; }

        [Outlet]
        NSView viewNoDevices { get; set; }

        [Outlet]
        NSView viewRight { get; set; }

        [Outlet]
        NSView viewSharing { get; set; }

        [Outlet]
        NSView viewSharingFirstGuid { get; set; }

        [Outlet]
        NSView viewSharingInputCode { get; set; }

        [Outlet]
        NSView viewSharingTools { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (viewAdv != null) {
                viewAdv.Dispose();
                viewAdv = null;
            }

            if (imgAdv != null) {
                imgAdv.Dispose();
                imgAdv = null;
            }

            if (btnMoveLeftAdv != null) {
                btnMoveLeftAdv.Dispose();
                btnMoveLeftAdv = null;
            }

            if (btnMoveRightAdv != null) {
                btnMoveRightAdv.Dispose();
                btnMoveRightAdv = null;
            }

            if (btnSharingBack != null) {
                btnSharingBack.Dispose();
                btnSharingBack = null;
            }

            if (btnSharingConnect != null) {
                btnSharingConnect.Dispose();
                btnSharingConnect = null;
            }

            if (btnStartSOS != null) {
                btnStartSOS.Dispose();
                btnStartSOS = null;
            }

            if (contactSplitView != null) {
                contactSplitView.Dispose();
                contactSplitView = null;
            }

            if (imgNoRecord != null) {
                imgNoRecord.Dispose();
                imgNoRecord = null;
            }

            if (imgSOS != null) {
                imgSOS.Dispose();
                imgSOS = null;
            }

            if (lblSharingTitle != null) {
                lblSharingTitle.Dispose();
                lblSharingTitle = null;
            }

            if (lblSOSExplain != null) {
                lblSOSExplain.Dispose();
                lblSOSExplain = null;
            }

            if (lblSOSTitle != null) {
                lblSOSTitle.Dispose();
                lblSOSTitle = null;
            }

            if (scrViewDevices != null) {
                scrViewDevices.Dispose();
                scrViewDevices = null;
            }

            if (tbvDevices != null) {
                tbvDevices.Dispose();
                tbvDevices = null;
            }

            if (txtShareCode != null) {
                txtShareCode.Dispose();
                txtShareCode = null;
            }

            if (txtSharingInputCode != null) {
                txtSharingInputCode.Dispose();
                txtSharingInputCode = null;
            }

            if (viewInputBg != null) {
                viewInputBg.Dispose();
                viewInputBg = null;
            }

            if (viewLeft != null) {
                viewLeft.Dispose();
                viewLeft = null;
            }

            if (viewNoDevices != null) {
                viewNoDevices.Dispose();
                viewNoDevices = null;
            }

            if (viewRight != null) {
                viewRight.Dispose();
                viewRight = null;
            }

            if (viewSharing != null) {
                viewSharing.Dispose();
                viewSharing = null;
            }

            if (viewSharingFirstGuid != null) {
                viewSharingFirstGuid.Dispose();
                viewSharingFirstGuid = null;
            }

            if (viewSharingInputCode != null) {
                viewSharingInputCode.Dispose();
                viewSharingInputCode = null;
            }

            if (viewSharingTools != null) {
                viewSharingTools.Dispose();
                viewSharingTools = null;
            }
        }
    }
}
