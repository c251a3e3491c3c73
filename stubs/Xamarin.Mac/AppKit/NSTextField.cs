// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's text fields and their cells. They keep what
// is set; drawing does nothing.
using System;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public partial class NSTextField : NSControl
	{
		public NSTextField () { }
		public NSTextField (CGRect frameRect) : base (frameRect) { }
		public NSTextField (IntPtr handle) : base (handle) { }
		public NSTextField (NSCoder coder) : base (coder) { }
		protected NSTextField (NSObjectFlag t) : base (t) { }

		public new NSTextFieldCell Cell {
			get {
				if (!(base.Cell is NSTextFieldCell))
					base.Cell = new NSTextFieldCell ();
				return (NSTextFieldCell)base.Cell;
			}
			set { base.Cell = value; }
		}

		public virtual NSColor TextColor { get; set; }
		public virtual NSColor BackgroundColor { get; set; }
		public virtual bool DrawsBackground { get; set; }
		public virtual bool Bordered { get; set; }
		public virtual bool Editable { get; set; }
		public virtual bool Selectable { get; set; }
		public virtual bool AllowsEditingTextAttributes { get; set; }
		public virtual string PlaceholderString { get; set; }
		public virtual NSLineBreakMode LineBreakMode { get; set; }
		public virtual NSFormatter Formatter { get; set; }
		public virtual NSText CurrentEditor { get { return null; } }

		public NSControlCommand DoCommandBySelector { get; set; }

		public virtual void SelectText (NSObject sender) { }
		public virtual void DidChange (NSNotification notification) { }
		public virtual void DidEndEditing (NSNotification notification) { }
	}

	public delegate bool NSControlCommand (NSControl control, NSTextView textView, Selector commandSelector);

	public partial class NSSecureTextField : NSTextField
	{
		public NSSecureTextField () { }
		public NSSecureTextField (CGRect frameRect) : base (frameRect) { }
		public NSSecureTextField (IntPtr handle) : base (handle) { }
		public NSSecureTextField (NSCoder coder) : base (coder) { }
		protected NSSecureTextField (NSObjectFlag t) : base (t) { }
	}

	public partial class NSTextFieldCell : NSActionCell
	{
		public NSTextFieldCell () { }
		public NSTextFieldCell (IntPtr handle) : base (handle) { }
		public NSTextFieldCell (NSCoder coder) : base (coder) { }
		protected NSTextFieldCell (NSObjectFlag t) : base (t) { }
		public NSTextFieldCell (string aString) : base (aString) { }
		public NSTextFieldCell (NSImage image) : base (image) { }

		public virtual NSColor TextColor { get; set; }
		public virtual NSColor BackgroundColor { get; set; }
		public virtual bool DrawsBackground { get; set; }
		public virtual string PlaceholderString { get; set; }
		public virtual NSAttributedString PlaceholderAttributedString { get; set; }
	}
}
