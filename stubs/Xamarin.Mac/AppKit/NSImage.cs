// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's images. An image is a blank placeholder of
// the asked size; one read from a file or data keeps its name and the size its header gives, else it
// is 0×0. Drawing does nothing.
using System;
using System.IO;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSImage : NSObject
	{
		public NSImage () { }
		public NSImage (IntPtr handle) : base (handle) { }
		public NSImage (NSCoder coder) : base (coder) { }
		protected NSImage (NSObjectFlag t) : base (t) { }
		public NSImage (CGSize aSize) { Size = aSize; }

		public NSImage (string fileName)
		{
			Name = fileName;
			if (File.Exists (fileName))
				ReadSize (File.ReadAllBytes (fileName));
		}

		public NSImage (NSData data)
		{
			if (data != null)
				ReadSize (data.ToArray ());
		}

		public NSImage (CGImage cgImage, CGSize size)
		{
			this.cgImage = cgImage;
			Size = size;
		}

		CGImage cgImage;

		public virtual CGSize Size { get; set; }
		public virtual string Name { get; set; }
		public virtual bool IsValid { get { return Size.Width > 0 && Size.Height > 0; } }

		// The image it was made from, else a blank one of its size.
		public virtual CGImage CGImage {
			get { return cgImage ?? new CGImage ((nint)(long)Math.Round ((double)Size.Width), (nint)(long)Math.Round ((double)Size.Height)); }
		}

		public static NSImage ImageNamed (string name)
		{
			if (string.IsNullOrEmpty (name))
				return null;
			string dir = NSBundle.MainBundle.ResourcePath;
			foreach (var ext in new [] { "", ".png", ".tiff", ".tif", ".jpg", ".icns", ".gif", ".pdf" }) {
				string file = Path.Combine (dir, name + ext);
				if (File.Exists (file))
					return new NSImage (file) { Name = name };
			}
			// AppKit's own named images (NSImageName) are always there.
			if (name.StartsWith ("NS", StringComparison.Ordinal))
				return new NSImage (new CGSize (32.0, 32.0)) { Name = name };
			return null;
		}

		public virtual void LockFocus () { }
		public virtual void UnlockFocus () { }

		public virtual void Draw (CGRect dstSpacePortionRect, CGRect srcSpacePortionRect, NSCompositingOperation op, nfloat requestedAlpha) { }
		public virtual void Draw (CGRect dstSpacePortionRect, CGRect srcSpacePortionRect, NSCompositingOperation op, nfloat requestedAlpha, bool respectContextIsFlipped, NSDictionary hints) { }
		public virtual void Draw (CGPoint point, CGRect fromRect, NSCompositingOperation op, nfloat fraction) { }
		public virtual void DrawInRect (CGRect dstRect, CGRect srcRect, NSCompositingOperation operation, nfloat delta) { }

		public virtual NSData AsTiff ()
		{
			return NSData.FromArray (new byte [0]);
		}

		// The pixel size from the header of a PNG, GIF, BMP or JPEG file.
		void ReadSize (byte [] b)
		{
			if (b.Length >= 24 && b [0] == 0x89 && b [1] == 'P' && b [2] == 'N' && b [3] == 'G') {
				Size = new CGSize ((double)BigEndian (b, 16), BigEndian (b, 20));
			} else if (b.Length >= 10 && b [0] == 'G' && b [1] == 'I' && b [2] == 'F') {
				Size = new CGSize ((double)(b [6] | b [7] << 8), b [8] | b [9] << 8);
			} else if (b.Length >= 26 && b [0] == 'B' && b [1] == 'M') {
				Size = new CGSize ((double)BitConverter.ToInt32 (b, 18), Math.Abs (BitConverter.ToInt32 (b, 22)));
			} else if (b.Length >= 4 && b [0] == 0xFF && b [1] == 0xD8) {
				int i = 2;
				while (i + 9 < b.Length && b [i] == 0xFF) {
					int marker = b [i + 1];
					int length = b [i + 2] << 8 | b [i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC) {
						Size = new CGSize ((double)(b [i + 7] << 8 | b [i + 8]), b [i + 5] << 8 | b [i + 6]);
						return;
					}
					i += 2 + length;
				}
			}
		}

		static int BigEndian (byte [] b, int offset)
		{
			return b [offset] << 24 | b [offset + 1] << 16 | b [offset + 2] << 8 | b [offset + 3];
		}
	}

	public static partial class NSImageName
	{
		public static string Folder { get { return "NSFolder"; } }
		public static string User { get { return "NSUser"; } }
		public static string SmartBadgeTemplate { get { return "NSSmartBadgeTemplate"; } }
	}

	public enum NSCompositingOperation : ulong
	{
		Clear,
		Copy,
		SourceOver,
		SourceIn,
		SourceOut,
		SourceAtop,
		DestinationOver,
		DestinationIn,
		DestinationOut,
		DestinationAtop,
		Xor,
		PlusDarker,
		Highlight,
		PlusLighter,
		Multiply,
		Screen,
		Overlay,
		Darken,
		Lighten,
		ColorDodge,
		ColorBurn,
		SoftLight,
		HardLight,
		Difference,
		Exclusion,
		Hue,
		Saturation,
		Color,
		Luminosity,
		Source = Copy,
		HighlightInterpolation = Highlight,
	}
}
