using Foundation;

namespace GarroVik
{
	[Register ("CallRecordController")]
	partial class CallRecordController
	{
		[Outlet]
		AppKit.NSButton btnAllRecord { get; set; }

		[Outlet]
		AppKit.NSButton btnBack { get; set; }

		[Outlet]
		AppKit.NSButton btnMissedRecord { get; set; }

		[Outlet]
		AppKit.NSButton btnRefreshDevices { get; set; }

		[Outlet]
		tbTwoIconButton btnSelectedDevice { get; set; }

		[Outlet]
		AppKit.NSSplitView contactSplitView { get; set; }

		[Outlet]
		TBWebView contactWebView { get; set; }

		[Outlet]
		AppKit.NSImageView imgError { get; set; }

		[Outlet]
		AppKit.NSImageView imgNoRecord { get; set; }

		[Outlet]
		AppKit.NSTextField lblLoadding { get; set; }

		[Outlet]
		AppKit.NSTextField lblTitle { get; set; }

		[Outlet]
		AppKit.NSScrollView scrViewCallRecord { get; set; }

		[Outlet]
		AppKit.NSScrollView scrViewDevices { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator syncLoadding { get; set; }

		[Outlet]
		AppKit.NSTableView tbvCallRecord { get; set; }

		[Outlet]
		AppKit.NSTableView tbvDevices { get; set; }

		[Outlet]
		AppKit.NSView viewBack { get; set; }

		[Outlet]
		AppKit.NSView viewCallRecord { get; set; }

		[Outlet]
		AppKit.NSView viewLoadding { get; set; }

		[Outlet]
		AppKit.NSView viewNoRecord { get; set; }

		[Outlet]
		AppKit.NSView viewTitle { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (btnAllRecord != null) {
				btnAllRecord.Dispose ();
				btnAllRecord = null;
			}

			if (btnBack != null) {
				btnBack.Dispose ();
				btnBack = null;
			}

			if (btnMissedRecord != null) {
				btnMissedRecord.Dispose ();
				btnMissedRecord = null;
			}

			if (btnRefreshDevices != null) {
				btnRefreshDevices.Dispose ();
				btnRefreshDevices = null;
			}

			if (btnSelectedDevice != null) {
				btnSelectedDevice.Dispose ();
				btnSelectedDevice = null;
			}

			if (contactSplitView != null) {
				contactSplitView.Dispose ();
				contactSplitView = null;
			}

			if (contactWebView != null) {
				contactWebView.Dispose ();
				contactWebView = null;
			}

			if (imgError != null) {
				imgError.Dispose ();
				imgError = null;
			}

			if (imgNoRecord != null) {
				imgNoRecord.Dispose ();
				imgNoRecord = null;
			}

			if (lblLoadding != null) {
				lblLoadding.Dispose ();
				lblLoadding = null;
			}

			if (lblTitle != null) {
				lblTitle.Dispose ();
				lblTitle = null;
			}

			if (scrViewCallRecord != null) {
				scrViewCallRecord.Dispose ();
				scrViewCallRecord = null;
			}

			if (scrViewDevices != null) {
				scrViewDevices.Dispose ();
				scrViewDevices = null;
			}

			if (syncLoadding != null) {
				syncLoadding.Dispose ();
				syncLoadding = null;
			}

			if (tbvCallRecord != null) {
				tbvCallRecord.Dispose ();
				tbvCallRecord = null;
			}

			if (tbvDevices != null) {
				tbvDevices.Dispose ();
				tbvDevices = null;
			}

			if (viewBack != null) {
				viewBack.Dispose ();
				viewBack = null;
			}

			if (viewCallRecord != null) {
				viewCallRecord.Dispose ();
				viewCallRecord = null;
			}

			if (viewLoadding != null) {
				viewLoadding.Dispose ();
				viewLoadding = null;
			}

			if (viewNoRecord != null) {
				viewNoRecord.Dispose ();
				viewNoRecord = null;
			}

			if (viewTitle != null) {
				viewTitle.Dispose ();
				viewTitle = null;
			}
		}
	}
}
