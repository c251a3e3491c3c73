// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's image representations. A bitmap is blank:
// every pixel is clear.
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

		public virtual CGSize Size { get; set; }
	}

	public partial class NSBitmapImageRep : NSImageRep
	{
		public NSBitmapImageRep () { }
		public NSBitmapImageRep (IntPtr handle) : base (handle) { }
		public NSBitmapImageRep (NSCoder coder) : base (coder) { }
		protected NSBitmapImageRep (NSObjectFlag t) : base (t) { }

		public NSBitmapImageRep (NSData data)
		{
			Size = new NSImage (data).Size;
		}

		public NSBitmapImageRep (CGImage cgImage)
		{
			Size = new CGSize ((nfloat)cgImage.Width, (nfloat)cgImage.Height);
		}

		public virtual NSColor ColorAt (nint x, nint y)
		{
			return NSColor.Clear;
		}

		public virtual NSData RepresentationUsingTypeProperties (NSBitmapImageFileType storageType, NSDictionary properties)
		{
			return NSData.FromArray (new byte [0]);
		}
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
