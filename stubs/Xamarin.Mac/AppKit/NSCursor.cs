// Stand-in for Apple's frameworks (Xamarin.Mac): cursors. Setting one makes it the current cursor;
// nothing is drawn.
using System;
using Foundation;

namespace AppKit
{
	public partial class NSCursor : NSObject
	{
		static readonly NSCursor arrow = new NSCursor ();
		static readonly NSCursor pointingHand = new NSCursor ();
		static readonly NSCursor resizeLeft = new NSCursor ();
		static readonly NSCursor resizeRight = new NSCursor ();
		static readonly NSCursor resizeLeftRight = new NSCursor ();

		public static NSCursor ArrowCursor { get { return arrow; } }
		public static NSCursor PointingHandCursor { get { return pointingHand; } }
		public static NSCursor ResizeLeftCursor { get { return resizeLeft; } }
		public static NSCursor ResizeRightCursor { get { return resizeRight; } }
		public static NSCursor ResizeLeftRightCursor { get { return resizeLeftRight; } }
		public static NSCursor CurrentCursor { get; private set; } = arrow;

		public virtual void Set () { CurrentCursor = this; }
	}
}
