/*
 * A view registered with Objective-C as "NotifyRecords", whose three constructors each call
 * Initialize, which does nothing.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;
using objc_id = System.IntPtr;
using objc_sel = System.IntPtr;

namespace GarroVik
{
	[Register ("NotifyRecords")]
	public class NotifyRecords : NSView
	{
		public NotifyRecords ()
		{
			Initialize ();
		}

		public NotifyRecords (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public NotifyRecords (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		void ReleaseDesignerOutlets ()
		{
		}
	}
}
