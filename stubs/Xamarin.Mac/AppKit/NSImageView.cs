// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's image views. They keep their image.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSImageView : NSControl
	{
		public NSImageView () { }
		public NSImageView (CGRect frameRect) : base (frameRect) { }
		public NSImageView (IntPtr handle) : base (handle) { }
		public NSImageView (NSCoder coder) : base (coder) { }
		protected NSImageView (NSObjectFlag t) : base (t) { }

		public virtual NSImage Image { get; set; }
		public virtual bool Animates { get; set; }
		public virtual bool Editable { get; set; }
		public virtual NSImageScale ImageScaling { get; set; }
	}

	public enum NSImageAlignment : ulong
	{
		Center,
		Top,
		TopLeft,
		TopRight,
		Left,
		Bottom,
		BottomLeft,
		BottomRight,
		Right,
	}

	public enum NSImageScale : ulong
	{
		ProportionallyDown,
		AxesIndependently,
		None,
		ProportionallyUpOrDown,
	}
}
