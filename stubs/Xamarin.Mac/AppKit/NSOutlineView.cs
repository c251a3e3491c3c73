// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's outline views.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSOutlineView : NSTableView
	{
		public NSOutlineView () { }
		public NSOutlineView (CGRect frameRect) : base (frameRect) { }
		public NSOutlineView (IntPtr handle) : base (handle) { }
		public NSOutlineView (NSCoder coder) : base (coder) { }
		protected NSOutlineView (NSObjectFlag t) : base (t) { }
	}

	public partial class NSOutlineViewDelegate : NSObject
	{
		public NSOutlineViewDelegate () { }
		public NSOutlineViewDelegate (IntPtr handle) : base (handle) { }
		public NSOutlineViewDelegate (NSCoder coder) : base (coder) { }
		protected NSOutlineViewDelegate (NSObjectFlag t) : base (t) { }
	}

	public partial class NSOutlineViewDataSource : NSObject
	{
		public NSOutlineViewDataSource () { }
		public NSOutlineViewDataSource (IntPtr handle) : base (handle) { }
		public NSOutlineViewDataSource (NSCoder coder) : base (coder) { }
		protected NSOutlineViewDataSource (NSObjectFlag t) : base (t) { }
	}
}
