using Foundation;

namespace GarroVik
{
    [Register("MCController")]
    partial class MCController
    {
        [Outlet]
        AppKit.NSButton btnCallRecord { get; set; }

        [Outlet]
        AppKit.NSButton btnContact { get; set; }

        [Outlet]
        AppKit.NSButton btnFileTrans { get; set; }

        [Outlet]
        AppKit.NSButton btnSMSRecord { get; set; }

        [Outlet]
        AppKit.NSView viewContent { get; set; }

        [Outlet]
        AppKit.NSView viewPushFailed { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (btnCallRecord != null)
            {
                btnCallRecord.Dispose();
                btnCallRecord = null;
            }

            if (btnContact != null)
            {
                btnContact.Dispose();
                btnContact = null;
            }

            if (btnFileTrans != null)
            {
                btnFileTrans.Dispose();
                btnFileTrans = null;
            }

            if (btnSMSRecord != null)
            {
                btnSMSRecord.Dispose();
                btnSMSRecord = null;
            }

            if (viewContent != null)
            {
                viewContent.Dispose();
                viewContent = null;
            }

            if (viewPushFailed != null)
            {
                viewPushFailed.Dispose();
                viewPushFailed = null;
            }
        }
    }
}
