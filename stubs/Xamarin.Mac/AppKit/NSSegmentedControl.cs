// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's segmented controls. They keep the selected
// segment and each segment's image.
using System;
using System.Collections.Generic;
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

		readonly Dictionary<nint, NSImage> images = new Dictionary<nint, NSImage> ();

		public virtual nint SegmentCount { get; set; }
		public virtual nint SelectedSegment { get; set; } = -1;

		public virtual bool SelectSegment (nint tag)
		{
			if (tag < 0 || tag >= SegmentCount)
				return false;
			SelectedSegment = tag;
			return true;
		}

		public virtual void SetImage (NSImage image, nint segment)
		{
			images [segment] = image;
		}

		public virtual NSImage GetImage (nint segment)
		{
			NSImage image;
			images.TryGetValue (segment, out image);
			return image;
		}
	}
}
