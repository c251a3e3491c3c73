using Foundation;
using System.CodeDom.Compiler;

namespace GarroVik
{
    [Register ("AirCloudViewController")]
    partial class AirCloudViewController
    {
        [Outlet]
        AppKit.NSButton btnDoneForCloud { get; set; }

        [Outlet]
        AppKit.NSButton btnDoneForFirstGuid { get; set; }

        [Outlet]
        AppKit.NSButton btnDoneForPhoneGuid { get; set; }

        [Outlet]
        AppKit.NSButton btnNextDoneForPhoneGuid { get; set; }

        [Outlet]
        AppKit.NSButton btnOpenFolder { get; set; }

        [Outlet]
        AppKit.NSButton btnOpenForCloud { get; set; }

        [Outlet]
        AppKit.NSImageView imgForCloud { get; set; }

        [Outlet]
        AppKit.NSImageView imgForFirstGuid { get; set; }

        [Outlet]
        AppKit.NSImageView imgForPhoneGuid { get; set; }

        [Outlet]
        AppKit.NSImageView imgGuidTip { get; set; }

        [Outlet]
        AppKit.NSImageView imgGuidTipBg { get; set; }

        [Outlet]
        AppKit.NSTextField lblDescripForFirstGuid { get; set; }

        [Outlet]
        AppKit.NSTextField lblDescripForGuid { get; set; }

        [Outlet]
        AppKit.NSTextField lblDescripForPhoneGuid { get; set; }

        [Outlet]
        AppKit.NSTextField lblDescripForPhoneGuid2 { get; set; }

        [Outlet]
        AppKit.NSTextField lblGuidTip { get; set; }

        [Outlet]
        AppKit.NSTextField lblTitleForCloud { get; set; }

        [Outlet]
        AppKit.NSTextField lblTitleForCloudFirst { get; set; }

        [Outlet]
        AppKit.NSTextField lblTitleForFirstGuid { get; set; }

        [Outlet]
        AppKit.NSTextField lblTitleForPhoneGuid { get; set; }

        [Outlet]
        AppKit.NSScrollView scrDownloadVideoTip { get; set; }

        [Outlet]
        AppKit.NSScrollView scrTextGuid { get; set; }

        [Outlet]
        AppKit.NSTextView txtDownloadVideoTip { get; set; }

        [Outlet]
        AppKit.NSTextView txtGuidTip { get; set; }

        [Outlet]
        AppKit.NSView viewCloud { get; set; }

        [Outlet]
        AppKit.NSView viewFirstGuid { get; set; }

        [Outlet]
        AppKit.NSView viewGuidTip { get; set; }

        [Outlet]
        AppKit.NSView viewPhoneGuid { get; set; }

        void ReleaseDesignerOutlets ()
        {
            if (btnOpenFolder != null) {
                btnOpenFolder.Dispose ();
                btnOpenFolder = null;
            }

            if (btnDoneForCloud != null) {
                btnDoneForCloud.Dispose ();
                btnDoneForCloud = null;
            }

            if (btnDoneForFirstGuid != null) {
                btnDoneForFirstGuid.Dispose ();
                btnDoneForFirstGuid = null;
            }

            if (btnDoneForPhoneGuid != null) {
                btnDoneForPhoneGuid.Dispose ();
                btnDoneForPhoneGuid = null;
            }

            if (btnNextDoneForPhoneGuid != null) {
                btnNextDoneForPhoneGuid.Dispose ();
                btnNextDoneForPhoneGuid = null;
            }

            if (btnOpenForCloud != null) {
                btnOpenForCloud.Dispose ();
                btnOpenForCloud = null;
            }

            if (imgForCloud != null) {
                imgForCloud.Dispose ();
                imgForCloud = null;
            }

            if (imgForFirstGuid != null) {
                imgForFirstGuid.Dispose ();
                imgForFirstGuid = null;
            }

            if (imgForPhoneGuid != null) {
                imgForPhoneGuid.Dispose ();
                imgForPhoneGuid = null;
            }

            if (imgGuidTip != null) {
                imgGuidTip.Dispose ();
                imgGuidTip = null;
            }

            if (imgGuidTipBg != null) {
                imgGuidTipBg.Dispose ();
                imgGuidTipBg = null;
            }

            if (lblDescripForFirstGuid != null) {
                lblDescripForFirstGuid.Dispose ();
                lblDescripForFirstGuid = null;
            }

            if (lblDescripForGuid != null) {
                lblDescripForGuid.Dispose ();
                lblDescripForGuid = null;
            }

            if (lblDescripForPhoneGuid != null) {
                lblDescripForPhoneGuid.Dispose ();
                lblDescripForPhoneGuid = null;
            }

            if (lblDescripForPhoneGuid2 != null) {
                lblDescripForPhoneGuid2.Dispose ();
                lblDescripForPhoneGuid2 = null;
            }

            if (lblGuidTip != null) {
                lblGuidTip.Dispose ();
                lblGuidTip = null;
            }

            if (lblTitleForCloud != null) {
                lblTitleForCloud.Dispose ();
                lblTitleForCloud = null;
            }

            if (lblTitleForCloudFirst != null) {
                lblTitleForCloudFirst.Dispose ();
                lblTitleForCloudFirst = null;
            }

            if (lblTitleForFirstGuid != null) {
                lblTitleForFirstGuid.Dispose ();
                lblTitleForFirstGuid = null;
            }

            if (lblTitleForPhoneGuid != null) {
                lblTitleForPhoneGuid.Dispose ();
                lblTitleForPhoneGuid = null;
            }

            if (scrDownloadVideoTip != null) {
                scrDownloadVideoTip.Dispose ();
                scrDownloadVideoTip = null;
            }

            if (scrTextGuid != null) {
                scrTextGuid.Dispose ();
                scrTextGuid = null;
            }

            if (txtDownloadVideoTip != null) {
                txtDownloadVideoTip.Dispose ();
                txtDownloadVideoTip = null;
            }

            if (txtGuidTip != null) {
                txtGuidTip.Dispose ();
                txtGuidTip = null;
            }

            if (viewCloud != null) {
                viewCloud.Dispose ();
                viewCloud = null;
            }

            if (viewFirstGuid != null) {
                viewFirstGuid.Dispose ();
                viewFirstGuid = null;
            }

            if (viewGuidTip != null) {
                viewGuidTip.Dispose ();
                viewGuidTip = null;
            }

            if (viewPhoneGuid != null) {
                viewPhoneGuid.Dispose ();
                viewPhoneGuid = null;
            }
        }
    }
}
