using Foundation;

namespace GarroVik
{
	[Register ("DialFeedbackController")]
	partial class DialFeedbackController
	{
		[Outlet]
		AppKit.NSButton btnCancel { get; set; }

		[Outlet]
		AppKit.NSButton btnClose { get; set; }

		[Outlet]
		AppKit.NSButton btnOk { get; set; }

		[Outlet]
		AppKit.NSImageView imgSumbitOk { get; set; }

		[Outlet]
		AppKit.NSTextField lblDescription { get; set; }

		[Outlet]
		AppKit.NSTextField lblStatus { get; set; }

		[Outlet]
		AppKit.NSTextField lblSumbitOk { get; set; }

		[Outlet]
		AppKit.NSTextField lblTitle { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator prgSubmit { get; set; }

		[Outlet]
		AppKit.NSTextView txtContent { get; set; }

		[Outlet]
		AppKit.NSView viewContent { get; set; }

		[Outlet]
		AppKit.NSView viewMain { get; set; }

		[Outlet]
		AppKit.NSView viewSumbitOk { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (imgSumbitOk != null) {
				imgSumbitOk.Dispose ();
				imgSumbitOk = null;
			}

			if (lblSumbitOk != null) {
				lblSumbitOk.Dispose ();
				lblSumbitOk = null;
			}

			if (btnCancel != null) {
				btnCancel.Dispose ();
				btnCancel = null;
			}

			if (btnClose != null) {
				btnClose.Dispose ();
				btnClose = null;
			}

			if (btnOk != null) {
				btnOk.Dispose ();
				btnOk = null;
			}

			if (lblDescription != null) {
				lblDescription.Dispose ();
				lblDescription = null;
			}

			if (lblStatus != null) {
				lblStatus.Dispose ();
				lblStatus = null;
			}

			if (lblTitle != null) {
				lblTitle.Dispose ();
				lblTitle = null;
			}

			if (prgSubmit != null) {
				prgSubmit.Dispose ();
				prgSubmit = null;
			}

			if (txtContent != null) {
				txtContent.Dispose ();
				txtContent = null;
			}

			if (viewContent != null) {
				viewContent.Dispose ();
				viewContent = null;
			}

			if (viewMain != null) {
				viewMain.Dispose ();
				viewMain = null;
			}

			if (viewSumbitOk != null) {
				viewSumbitOk.Dispose ();
				viewSumbitOk = null;
			}
		}
	}
}
