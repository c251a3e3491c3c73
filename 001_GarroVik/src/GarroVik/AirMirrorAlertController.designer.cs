using Foundation;

namespace GarroVik
{
    partial class AirMirrorAlertController
    {
        [Outlet]
        AppKit.NSButton btnClose { get; set; }

        [Outlet]
        AppKit.NSButton btnHow2Open { get; set; }

        [Outlet]
        AppKit.NSTextField lblStep1 { get; set; }

        [Outlet]
        AppKit.NSTextField lblStep1Tip { get; set; }

        [Outlet]
        AppKit.NSTextField lblStep2 { get; set; }

        [Outlet]
        AppKit.NSTextField lblStep2Tip { get; set; }

        [Outlet]
        AppKit.NSTextField lblTitle { get; set; }

        [Outlet]
        AppKit.NSView viewStep1 { get; set; }

        [Outlet]
        AppKit.NSView viewStep2 { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (btnClose != null)
            {
                btnClose.Dispose();
                btnClose = null;
            }

            if (btnHow2Open != null)
            {
                btnHow2Open.Dispose();
                btnHow2Open = null;
            }

            if (lblStep1 != null)
            {
                lblStep1.Dispose();
                lblStep1 = null;
            }

            if (lblStep1Tip != null)
            {
                lblStep1Tip.Dispose();
                lblStep1Tip = null;
            }

            if (lblStep2 != null)
            {
                lblStep2.Dispose();
                lblStep2 = null;
            }

            if (lblStep2Tip != null)
            {
                lblStep2Tip.Dispose();
                lblStep2Tip = null;
            }

            if (lblTitle != null)
            {
                lblTitle.Dispose();
                lblTitle = null;
            }

            if (viewStep1 != null)
            {
                viewStep1.Dispose();
                viewStep1 = null;
            }

            if (viewStep2 != null)
            {
                viewStep2.Dispose();
                viewStep2 = null;
            }
        }
    }
}
