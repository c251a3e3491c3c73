// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's search fields.
using System;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public partial class NSSearchField : NSTextField
	{
		public NSSearchField () { }
		public NSSearchField (CGRect frameRect) : base (frameRect) { }
		public NSSearchField (IntPtr handle) : base (handle) { }
		public NSSearchField (NSCoder coder) : base (coder) { }
		protected NSSearchField (NSObjectFlag t) : base (t) { }

		public new NSSearchFieldCell Cell {
			get {
				if (!(base.Cell is NSSearchFieldCell))
					base.Cell = new NSSearchFieldCell ();
				return (NSSearchFieldCell)base.Cell;
			}
			set { base.Cell = value; }
		}

		public virtual NSSearchFieldDelegate Delegate { get; set; }

		public virtual void DrawWithExpansionFrame (CGRect cellFrame, NSView view) { }
	}

	public partial class NSSearchFieldCell : NSTextFieldCell
	{
		public NSSearchFieldCell () { }
		public NSSearchFieldCell (IntPtr handle) : base (handle) { }
		public NSSearchFieldCell (NSCoder coder) : base (coder) { }
		protected NSSearchFieldCell (NSObjectFlag t) : base (t) { }

		public virtual NSButtonCell SearchButtonCell { get; set; } = new NSButtonCell ();
		public virtual NSButtonCell CancelButtonCell { get; set; } = new NSButtonCell ();
		public virtual NSMenu SearchMenuTemplate { get; set; }
	}

	public partial class NSSearchFieldDelegate : NSObject
	{
		public NSSearchFieldDelegate () { }
		public NSSearchFieldDelegate (IntPtr handle) : base (handle) { }
		protected NSSearchFieldDelegate (NSObjectFlag t) : base (t) { }

		public virtual bool DoCommandBySelector (NSControl control, NSTextView textView, Selector commandSelector) { return false; }
	}
}
