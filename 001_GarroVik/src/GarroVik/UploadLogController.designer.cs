using Foundation;

namespace GarroVik
{
    [Register("UploadLogController")]
    partial class UploadLogController
    {
        [Outlet]
        AppKit.NSButton btnUpload { get; set; }

        [Outlet]
        AppKit.NSTextField lblStatus { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (btnUpload != null)
            {
                btnUpload.Dispose();
                btnUpload = null;
            }

            if (lblStatus != null)
            {
                lblStatus.Dispose();
                lblStatus = null;
            }
        }
    }
}
