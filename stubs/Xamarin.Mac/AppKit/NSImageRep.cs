// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's image representations.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSImageRep : NSObject
	{
		public NSImageRep () { }
		public NSImageRep (IntPtr handle) : base (handle) { }
		public NSImageRep (NSCoder coder) : base (coder) { }
		protected NSImageRep (NSObjectFlag t) : base (t) { }
	}

	public partial class NSBitmapImageRep : NSImageRep
	{
		public NSBitmapImageRep () { }
		public NSBitmapImageRep (IntPtr handle) : base (handle) { }
		public NSBitmapImageRep (NSCoder coder) : base (coder) { }
		protected NSBitmapImageRep (NSObjectFlag t) : base (t) { }
	}

	public enum NSBitmapImageFileType : ulong
	{
		Tiff,
		Bmp,
		Gif,
		Jpeg,
		Png,
		Jpeg2000,
	}
}
