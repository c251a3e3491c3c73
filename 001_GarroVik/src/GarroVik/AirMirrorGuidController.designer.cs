using Foundation;

namespace GarroVik
{
    partial class AirMirrorGuidController
    {
        [Outlet]
        AppKit.NSButton btnClose { get; set; }

        [Outlet]
        AppKit.NSButton btnLeft { get; set; }

        [Outlet]
        AppKit.NSButton btnRight { get; set; }

        [Outlet]
        AppKit.NSTextField lblTip { get; set; }

        [Outlet]
        AppKit.NSTextField lblTitle { get; set; }

        [Outlet]
        AppKit.NSScrollView scrvGuid { get; set; }

        [Outlet]
        AppKit.NSView viewGuid { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (btnLeft != null)
            {
                btnLeft.Dispose();
                btnLeft = null;
            }

            if (btnClose != null)
            {
                btnClose.Dispose();
                btnClose = null;
            }

            if (btnRight != null)
            {
                btnRight.Dispose();
                btnRight = null;
            }

            if (lblTip != null)
            {
                lblTip.Dispose();
                lblTip = null;
            }

            if (lblTitle != null)
            {
                lblTitle.Dispose();
                lblTitle = null;
            }

            if (scrvGuid != null)
            {
                scrvGuid.Dispose();
                scrvGuid = null;
            }

            if (viewGuid != null)
            {
                viewGuid.Dispose();
                viewGuid = null;
            }
        }
    }
}
