// Stand-in for Apple's frameworks (Xamarin.Mac): screens. There is one plain screen here, of a
// common laptop size.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSScreen : NSObject
	{
		static readonly NSScreen main = new NSScreen (new CGRect (0d, 0d, 1440d, 900d));

		NSScreen (CGRect frame) { Frame = frame; }

		public static NSScreen MainScreen { get { return main; } }
		public static NSScreen [] Screens { get { return new [] { main }; } }

		public virtual CGRect Frame { get; private set; }

		// The frame less the menu bar.
		public virtual CGRect VisibleFrame { get { return new CGRect (Frame.X, Frame.Y, Frame.Width, Frame.Height - 22); } }

		public virtual nfloat BackingScaleFactor { get { return 1; } }
	}
}
