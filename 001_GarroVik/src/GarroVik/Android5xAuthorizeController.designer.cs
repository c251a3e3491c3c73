using Foundation;

namespace GarroVik
{
	partial class Android5xAuthorizeController
	{
		[Outlet]
		AppKit.NSButton btnDoneSDAuth { get; set; }

		[Outlet]
		AppKit.NSButton btnNextSDAuth { get; set; }

		[Outlet]
		AppKit.NSImageView imgSDAuthGuid1 { get; set; }

		[Outlet]
		AppKit.NSImageView imgSDAuthGuid2 { get; set; }

		[Outlet]
		AppKit.NSTextField lblAuthorizeTitle { get; set; }

		[Outlet]
		AppKit.NSTextField lblSDAuthFail { get; set; }

		[Outlet]
		AppKit.NSTextField lblSDAuthGuid1 { get; set; }

		[Outlet]
		AppKit.NSTextField lblSDAuthGuid2 { get; set; }

		[Outlet]
		AppKit.NSTextField lblSDPrompt { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator progIndicatorAuth { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (lblSDPrompt != null) {
				lblSDPrompt.Dispose ();
				lblSDPrompt = null;
			}

			if (btnDoneSDAuth != null) {
				btnDoneSDAuth.Dispose ();
				btnDoneSDAuth = null;
			}

			if (btnNextSDAuth != null) {
				btnNextSDAuth.Dispose ();
				btnNextSDAuth = null;
			}

			if (imgSDAuthGuid1 != null) {
				imgSDAuthGuid1.Dispose ();
				imgSDAuthGuid1 = null;
			}

			if (imgSDAuthGuid2 != null) {
				imgSDAuthGuid2.Dispose ();
				imgSDAuthGuid2 = null;
			}

			if (lblAuthorizeTitle != null) {
				lblAuthorizeTitle.Dispose ();
				lblAuthorizeTitle = null;
			}

			if (lblSDAuthFail != null) {
				lblSDAuthFail.Dispose ();
				lblSDAuthFail = null;
			}

			if (lblSDAuthGuid1 != null) {
				lblSDAuthGuid1.Dispose ();
				lblSDAuthGuid1 = null;
			}

			if (lblSDAuthGuid2 != null) {
				lblSDAuthGuid2.Dispose ();
				lblSDAuthGuid2 = null;
			}

			if (progIndicatorAuth != null) {
				progIndicatorAuth.Dispose ();
				progIndicatorAuth = null;
			}
		}
	}
}
