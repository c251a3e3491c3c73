// WARNING
//
// This file has been generated automatically by Xamarin Studio to store outlets and
// actions made in the UI designer. If it is removed, they will be lost.
// Manual changes to this file may not be handled correctly.
//
using Foundation;
using System.CodeDom.Compiler;

namespace GarroVik
{
	[Register ("NonRootController")]
	partial class NonRootController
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
		WebKit.WebView webViewSOS { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (imgIcon != null) {
				imgIcon.Dispose ();
				imgIcon = null;
			}

			if (lblPrompt != null) {
				lblPrompt.Dispose ();
				lblPrompt = null;
			}

			if (btnRetry != null) {
				btnRetry.Dispose ();
				btnRetry = null;
			}

			if (webViewSOS != null) {
				webViewSOS.Dispose ();
				webViewSOS = null;
			}
			if (viewPrompt != null) {
				viewPrompt.Dispose ();
				viewPrompt = null;
			}
		}
	}
}
