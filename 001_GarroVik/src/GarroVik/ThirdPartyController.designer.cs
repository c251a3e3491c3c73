using Foundation;

namespace GarroVik
{
    [Register("ThirdPartyController")]
    partial class ThirdPartyController
    {
        [Outlet]
        AppKit.NSButton btnRetry { get; set; }

        [Outlet]
        AppKit.NSImageView imgIcon { get; set; }

        [Outlet]
        AppKit.NSTextField lblPrompt { get; set; }

        [Outlet]
        AppKit.NSView viewPrompt { get; set; }

        [Outlet]
        WebKit.WebView webLogin { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (webLogin != null)
            {
                webLogin.Dispose();
                webLogin = null;
            }

            if (viewPrompt != null)
            {
                viewPrompt.Dispose();
                viewPrompt = null;
            }

            if (imgIcon != null)
            {
                imgIcon.Dispose();
                imgIcon = null;
            }

            if (lblPrompt != null)
            {
                lblPrompt.Dispose();
                lblPrompt = null;
            }

            if (btnRetry != null)
            {
                btnRetry.Dispose();
                btnRetry = null;
            }
        }
    }
}
