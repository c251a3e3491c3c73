/*
 * Declares an empty window class registered with the Objective-C runtime; each of its three
 * constructors calls an Initialize method whose body is empty.
 */
using System;

using Foundation;
using AppKit;

namespace GarroVik
{
	[Register ("Feedback")]
	public class Feedback : tbNSWindow
	{
		public Feedback ()
		{
			Initialize ();
		}

		public Feedback (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public Feedback (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		private void Initialize ()
		{
		}

		private void ReleaseDesignerOutlets ()
		{
		}
	}
}
