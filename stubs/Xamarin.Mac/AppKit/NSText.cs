// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's NSText, the base of text views.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSText : NSView
	{
		public NSText () { }
		public NSText (CGRect frameRect) : base (frameRect) { }
		public NSText (IntPtr handle) : base (handle) { }
		public NSText (NSCoder coder) : base (coder) { }
		protected NSText (NSObjectFlag t) : base (t) { }

		string value = "";

		public virtual string Value {
			get { return value; }
			set { this.value = value ?? ""; }
		}

		public virtual NSFont Font { get; set; }
		public virtual NSColor TextColor { get; set; }
		public virtual NSColor BackgroundColor { get; set; }
		public virtual bool DrawsBackground { get; set; } = true;
		public virtual NSTextAlignment Alignment { get; set; }
		public virtual bool Editable { get; set; } = true;
		public virtual bool Selectable { get; set; } = true;
		public virtual bool UsesFontPanel { get; set; }
		public virtual NSRange SelectedRange { get; set; }

		public virtual void ScrollRangeToVisible (NSRange range) { }

		// Colours are not drawn: the text keeps its characters.
		public virtual void SetTextColor (NSColor color, NSRange range) { }
	}

	public enum NSTextAlignment : ulong
	{
		Left = 0,
		Right = 1,
		Center = 2,
		Justified = 3,
		Natural = 4,
	}
}
