// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's images.
using System;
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
