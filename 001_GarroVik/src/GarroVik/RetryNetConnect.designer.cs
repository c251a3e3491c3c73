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
	[Register ("RetryNetConnect")]
	partial class RetryNetConnect
	{
		
		void ReleaseDesignerOutlets ()
		{
		}
	}

	[Register ("RetryNetConnectController")]
	partial class RetryNetConnectController
	{
		[Outlet]
		AppKit.NSImageView imgProgress { get; set; }

		[Outlet]
		AppKit.NSTextField lblPrompt { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (lblPrompt != null) {
				lblPrompt.Dispose ();
				lblPrompt = null;
			}

			if (imgProgress != null) {
				imgProgress.Dispose ();
				imgProgress = null;
			}
		}
	}
}
