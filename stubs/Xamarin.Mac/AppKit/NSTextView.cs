// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's text views. The text is kept in Value;
// inserted text is appended and the delegate is told of the change.
using System;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public partial class NSTextView : NSText
	{
		public NSTextView () { }
		public NSTextView (CGRect frameRect) : base (frameRect) { }
		public NSTextView (IntPtr handle) : base (handle) { }
		public NSTextView (NSCoder coder) : base (coder) { }
		protected NSTextView (NSObjectFlag t) : base (t) { }

		NSTextStorage textStorage;
		NSTextContainer textContainer;

		public virtual NSTextViewDelegate Delegate { get; set; }
		public virtual NSParagraphStyle DefaultParagraphStyle { get; set; }
		public virtual NSDictionary TypingAttributes { get; set; }
		// A text view has link attributes from the start.
		public virtual NSDictionary LinkTextAttributes { get; set; } = new NSDictionary ();
		public virtual bool ContinuousSpellCheckingEnabled { get; set; }
		public virtual bool ShouldDrawInsertionPoint { get { return Editable; } }

		// The text is the text storage's.
		public override string Value {
			get { return TextStorage.Value; }
			set { TextStorage.Replace (new NSRange (0, TextStorage.Length), value ?? ""); }
		}

		public virtual NSRange SelectionRange (NSRange proposedCharRange, NSSelectionGranularity granularity)
		{
			return proposedCharRange;
		}

		public virtual NSTextStorage TextStorage {
			get {
				if (textStorage == null)
					textStorage = new NSTextStorage ();
				return textStorage;
			}
		}

		public virtual NSTextContainer TextContainer {
			get {
				// A text view made plainly has its text system: a container in a layout manager.
				if (textContainer == null)
					new NSLayoutManager ().AddTextContainer (textContainer = new NSTextContainer (Frame.Size));
				return textContainer;
			}
			set { textContainer = value; }
		}

		public virtual NSLayoutManager LayoutManager {
			get { return TextContainer.LayoutManager; }
		}

		// The text is not laid out: the point is read against lines 1.2 and characters 0.6 of the
		// font size (13 without a font), as strings are measured; below the last line gives the length.
		public virtual nint CharacterIndex (CGPoint point)
		{
			double size = Font == null ? 13.0 : (double)Font.PointSize;
			var lines = Value.Split ('\n');
			int line = Math.Max (0, (int)(point.Y / (size * 1.2)));
			if (line >= lines.Length)
				return Value.Length;
			int start = 0;
			for (int i = 0; i < line; i++)
				start += lines [i].Length + 1;
			int column = Math.Max (0, (int)(point.X / (size * 0.6)));
			return start + Math.Min (column, lines [line].Length);
		}

		public virtual void InsertText (NSObject insertString)
		{
			Value += insertString == null ? "" : insertString.ToString ();
			DidChangeText ();
		}

		public event EventHandler TextDidChange;

		public virtual void DidChangeText ()
		{
			if (Delegate != null)
				Delegate.TextDidChange (NSNotification.FromName ("NSTextDidChangeNotification", this));
			if (TextDidChange != null)
				TextDidChange (this, EventArgs.Empty);
		}
	}

	public partial class NSTextViewDelegate : NSObject
	{
		public NSTextViewDelegate () { }
		public NSTextViewDelegate (IntPtr handle) : base (handle) { }
		protected NSTextViewDelegate (NSObjectFlag t) : base (t) { }

		public virtual void TextDidChange (NSNotification notification) { }
		public virtual void DidChangeTypingAttributes (NSNotification notification) { }
		public virtual bool LinkClicked (NSTextView textView, NSObject link, nuint charIndex) { return false; }
		public virtual bool DoCommandBySelector (NSTextView textView, Selector commandSelector) { return false; }
		public virtual NSMenu MenuForEvent (NSTextView view, NSMenu menu, NSEvent theEvent, nuint charIndex) { return menu; }
	}

	public enum NSSelectionGranularity : ulong
	{
		Character,
		Word,
		Paragraph,
	}
}
