using Foundation;

namespace GarroVik
{
	[Register ("DialInputController")]
	partial class DialInputController
	{
		[Outlet]
		AppKit.NSButton btnClose { get; set; }

		[Outlet]
		AppKit.NSButton btnOk { get; set; }

		[Outlet]
		AppKit.NSTextField lblStatus { get; set; }

		[Outlet]
		AppKit.NSTextField lblTitle { get; set; }

		[Outlet]
		AppKit.NSTextView txtNumbers { get; set; }

		[Outlet]
		AppKit.NSView viewContent { get; set; }

		[Outlet]
		AppKit.NSView viewMain { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (lblStatus != null) {
				lblStatus.Dispose ();
				lblStatus = null;
			}

			if (btnClose != null) {
				btnClose.Dispose ();
				btnClose = null;
			}

			if (btnOk != null) {
				btnOk.Dispose ();
				btnOk = null;
			}

			if (lblTitle != null) {
				lblTitle.Dispose ();
				lblTitle = null;
			}

			if (txtNumbers != null) {
				txtNumbers.Dispose ();
				txtNumbers = null;
			}

			if (viewContent != null) {
				viewContent.Dispose ();
				viewContent = null;
			}

			if (viewMain != null) {
				viewMain.Dispose ();
				viewMain = null;
			}
		}
	}
}
