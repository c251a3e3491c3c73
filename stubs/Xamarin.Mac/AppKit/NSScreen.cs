// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's screens. There is one screen, of a common
// laptop size, at scale 1.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSScreen : NSObject
	{
		public NSScreen () { }
		public NSScreen (IntPtr handle) : base (handle) { }
		public NSScreen (NSCoder coder) : base (coder) { }
		protected NSScreen (NSObjectFlag t) : base (t) { }

		static readonly NSScreen main = new NSScreen ();

		public static NSScreen MainScreen { get { return main; } }
		public static NSScreen [] Screens { get { return new [] { main }; } }

		public virtual CGRect Frame { get { return new CGRect (0.0, 0.0, 1440.0, 900.0); } }
		public virtual CGRect VisibleFrame { get { return new CGRect (0.0, 0.0, 1440.0, 877.0); } }
		public virtual nfloat BackingScaleFactor { get { return 1; } }
	}
}
