using Foundation;

namespace GarroVik
{
    [Register("ShowLoginController")]
    partial class ShowLoginController
    {
        [Outlet]
        AppKit.NSImageView imgBackground { get; set; }

        [Outlet]
        AppKit.NSImageView imgIcon { get; set; }

        [Outlet]
        AppKit.NSTextField lblTip { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (imgBackground != null)
            {
                imgBackground.Dispose();
                imgBackground = null;
            }

            if (lblTip != null)
            {
                lblTip.Dispose();
                lblTip = null;
            }

            if (imgIcon != null)
            {
                imgIcon.Dispose();
                imgIcon = null;
            }
        }
    }
}
