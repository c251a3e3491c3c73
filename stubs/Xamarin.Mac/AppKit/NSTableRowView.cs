// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's table rows. Drawing does nothing.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSTableRowView : NSView
	{
		public NSTableRowView () { }
		public NSTableRowView (CGRect frameRect) : base (frameRect) { }
		public NSTableRowView (IntPtr handle) : base (handle) { }
		public NSTableRowView (NSCoder coder) : base (coder) { }
		protected NSTableRowView (NSObjectFlag t) : base (t) { }

		public virtual NSColor BackgroundColor { get; set; }
		public virtual bool Selected { get; set; }

		public virtual void DrawBackground (CGRect dirtyRect) { }
	}
}
