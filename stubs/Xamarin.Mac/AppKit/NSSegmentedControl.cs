// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's segmented controls. They keep the selected
// segment; segment images are not drawn.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSSegmentedControl : NSControl
	{
		public NSSegmentedControl () { }
		public NSSegmentedControl (CGRect frameRect) : base (frameRect) { }
		public NSSegmentedControl (IntPtr handle) : base (handle) { }
		public NSSegmentedControl (NSCoder coder) : base (coder) { }
		protected NSSegmentedControl (NSObjectFlag t) : base (t) { }

		public virtual nint SelectedSegment { get; set; } = -1;

		public virtual bool SelectSegment (nint tag)
		{
			if (tag < 0)
				return false;
			SelectedSegment = tag;
			return true;
		}

		public virtual void SetImage (NSImage image, nint segment) { }
	}
}
