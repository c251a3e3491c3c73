using Foundation;

namespace GarroVik
{
	partial class NotifyController
	{
		[Outlet]
		AppKit.NSButton btnCancel { get; set; }

		[Outlet]
		AppKit.NSButton btnClearContent { get; set; }

		[Outlet]
		tbSpecialButton btnClose { get; set; }

		[Outlet]
		AppKit.NSButton btnCopy { get; set; }

		[Outlet]
		AppKit.NSButton btnSend { get; set; }

		[Outlet]
		AppKit.NSButton btnTool1 { get; set; }

		[Outlet]
		AppKit.NSButton btnTool2 { get; set; }

		[Outlet]
		AppKit.NSButton chkNotAgain { get; set; }

		[Outlet]
		AppKit.NSImageView img_bg { get; set; }

		[Outlet]
		tbImageView imgIcon { get; set; }

		[Outlet]
		AppKit.NSTextField lblFromDevice { get; set; }

		[Outlet]
		AppKit.NSTextField lblMessage { get; set; }

		[Outlet]
		AppKit.NSTextField lblTime { get; set; }

		[Outlet]
		AppKit.NSTextField lblTitle { get; set; }

		[Outlet]
		AppKit.NSScrollView scrViewContent { get; set; }

		[Outlet]
		AppKit.NSScrollView scrViewMessage { get; set; }

		[Outlet]
		AppKit.NSTextView txtContent { get; set; }

		[Outlet]
		AppKit.NSTextView txtMessage { get; set; }

		[Outlet]
		AppKit.NSView viewContent { get; set; }

		[Outlet]
		AppKit.NSView viewTool { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (btnCopy != null) {
				btnCopy.Dispose ();
				btnCopy = null;
			}

			if (btnCancel != null) {
				btnCancel.Dispose ();
				btnCancel = null;
			}

			if (btnClearContent != null) {
				btnClearContent.Dispose ();
				btnClearContent = null;
			}

			if (btnClose != null) {
				btnClose.Dispose ();
				btnClose = null;
			}

			if (btnSend != null) {
				btnSend.Dispose ();
				btnSend = null;
			}

			if (btnTool1 != null) {
				btnTool1.Dispose ();
				btnTool1 = null;
			}

			if (btnTool2 != null) {
				btnTool2.Dispose ();
				btnTool2 = null;
			}

			if (chkNotAgain != null) {
				chkNotAgain.Dispose ();
				chkNotAgain = null;
			}

			if (img_bg != null) {
				img_bg.Dispose ();
				img_bg = null;
			}

			if (imgIcon != null) {
				imgIcon.Dispose ();
				imgIcon = null;
			}

			if (lblFromDevice != null) {
				lblFromDevice.Dispose ();
				lblFromDevice = null;
			}

			if (lblMessage != null) {
				lblMessage.Dispose ();
				lblMessage = null;
			}

			if (lblTime != null) {
				lblTime.Dispose ();
				lblTime = null;
			}

			if (lblTitle != null) {
				lblTitle.Dispose ();
				lblTitle = null;
			}

			if (scrViewContent != null) {
				scrViewContent.Dispose ();
				scrViewContent = null;
			}

			if (scrViewMessage != null) {
				scrViewMessage.Dispose ();
				scrViewMessage = null;
			}

			if (txtContent != null) {
				txtContent.Dispose ();
				txtContent = null;
			}

			if (txtMessage != null) {
				txtMessage.Dispose ();
				txtMessage = null;
			}

			if (viewContent != null) {
				viewContent.Dispose ();
				viewContent = null;
			}

			if (viewTool != null) {
				viewTool.Dispose ();
				viewTool = null;
			}
		}
	}
}
