using Foundation;

namespace GarroVik
{
	partial class AirMirrorQualityController
	{
		[Outlet]
		AppKit.NSButton btnCancel { get; set; }

		[Outlet]
		AppKit.NSButton btnOk { get; set; }

		[Outlet]
		AppKit.NSTextField lblTitle { get; set; }

		[Outlet]
		AppKit.NSButton optHD { get; set; }

		[Outlet]
		AppKit.NSButton optLD { get; set; }

		[Outlet]
		AppKit.NSButton optSD { get; set; }

		[Outlet]
		AppKit.NSView viewQuality { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (lblTitle != null) {
				lblTitle.Dispose ();
				lblTitle = null;
			}

			if (btnCancel != null) {
				btnCancel.Dispose ();
				btnCancel = null;
			}

			if (btnOk != null) {
				btnOk.Dispose ();
				btnOk = null;
			}

			if (optHD != null) {
				optHD.Dispose ();
				optHD = null;
			}

			if (optLD != null) {
				optLD.Dispose ();
				optLD = null;
			}

			if (optSD != null) {
				optSD.Dispose ();
				optSD = null;
			}

			if (viewQuality != null) {
				viewQuality.Dispose ();
				viewQuality = null;
			}
		}
	}
}
