// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's table headers.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSTableHeaderView : NSView
	{
		public NSTableHeaderView () { }
		public NSTableHeaderView (CGRect frameRect) : base (frameRect) { }
		public NSTableHeaderView (IntPtr handle) : base (handle) { }
		public NSTableHeaderView (NSCoder coder) : base (coder) { }
		protected NSTableHeaderView (NSObjectFlag t) : base (t) { }

		public virtual NSTableView TableView { get; set; }
	}

	public partial class NSTableHeaderCell : NSTextFieldCell
	{
		public NSTableHeaderCell () { }
		public NSTableHeaderCell (IntPtr handle) : base (handle) { }
		public NSTableHeaderCell (NSCoder coder) : base (coder) { }
		protected NSTableHeaderCell (NSObjectFlag t) : base (t) { }
		public NSTableHeaderCell (string aString) : base (aString) { }
	}
}
