// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's table cell views. They keep their text
// field, image view and object value.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSTableCellView : NSView
	{
		public NSTableCellView () { }
		public NSTableCellView (CGRect frameRect) : base (frameRect) { }
		public NSTableCellView (IntPtr handle) : base (handle) { }
		public NSTableCellView (NSCoder coder) : base (coder) { }
		protected NSTableCellView (NSObjectFlag t) : base (t) { }

		public virtual NSTextField TextField { get; set; }
		public virtual NSImageView ImageView { get; set; }
		public virtual NSObject ObjectValue { get; set; }
	}
}
