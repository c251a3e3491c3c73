// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's cells. They keep what is set; drawing does
// nothing.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSCell : NSObject
	{
		public NSCell () { }
		public NSCell (IntPtr handle) : base (handle) { }
		public NSCell (NSCoder coder) : base (coder) { }
		protected NSCell (NSObjectFlag t) : base (t) { }
		public NSCell (string aString) { Title = aString; }
		public NSCell (NSImage image) { Image = image; }

		string title = "";

		public virtual string Title {
			get { return title; }
			set { title = value ?? ""; }
		}

		public virtual string StringValue {
			get { return Title; }
			set { Title = value; }
		}

		public virtual NSObject ObjectValue { get; set; }
		public virtual NSMenu Menu { get; set; }
		public virtual NSView ControlView { get; set; }

		NSAttributedString attributedStringValue;

		// The attributed value is kept while the plain value stays its text.
		public virtual NSAttributedString AttributedStringValue {
			get {
				if (attributedStringValue == null || attributedStringValue.Value != StringValue)
					return new NSAttributedString (StringValue);
				return attributedStringValue;
			}
			set {
				attributedStringValue = value;
				StringValue = value == null ? "" : value.Value;
			}
		}
		public virtual NSImage Image { get; set; }
		public virtual NSFont Font { get; set; }
		public virtual NSTextAlignment Alignment { get; set; }
		public virtual NSCellStateValue State { get; set; }
		public virtual bool Enabled { get; set; } = true;
		public virtual bool Bordered { get; set; }
		public virtual bool Editable { get; set; }
		public virtual bool Selectable { get; set; }
		public virtual NSLineBreakMode LineBreakMode { get; set; }
		public virtual NSControlSize ControlSize { get; set; }
		public virtual nint Tag { get; set; }
		public virtual NSFocusRingType FocusRingType { get; set; }
		public virtual string Identifier { get; set; }

		public virtual void DrawWithFrame (CGRect cellFrame, NSView inView) { DrawInteriorWithFrame (cellFrame, inView); }
		public virtual void DrawInteriorWithFrame (CGRect cellFrame, NSView inView) { }
		public virtual CGRect TitleRectForBounds (CGRect theRect) { return theRect; }
		public virtual CGRect ImageRectForBounds (CGRect theRect) { return theRect; }
		public virtual CGSize CellSizeForBounds (CGRect bounds) { return bounds.Size; }
		public virtual void EditWithFrame (CGRect aRect, NSView inView, NSText editor, NSObject delegateObject, NSEvent theEvent) { }
	}

	public partial class NSActionCell : NSCell
	{
		public NSActionCell () { }
		public NSActionCell (IntPtr handle) : base (handle) { }
		public NSActionCell (NSCoder coder) : base (coder) { }
		protected NSActionCell (NSObjectFlag t) : base (t) { }
		public NSActionCell (string aString) : base (aString) { }
		public NSActionCell (NSImage image) : base (image) { }

		public event EventHandler Activated;
	}

	public enum NSCellStateValue : long
	{
		Mixed = -1,
		Off = 0,
		On = 1,
	}

	public enum NSCellImagePosition : ulong
	{
		NoImage,
		ImageOnly,
		ImageLeft,
		ImageRight,
		ImageBelow,
		ImageAbove,
		ImageOverlaps,
		ImageLeading,
		ImageTrailing,
	}

	public enum NSControlSize : ulong
	{
		Regular,
		Small,
		Mini,
	}
}
