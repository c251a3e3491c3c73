// Stand-in for Apple's frameworks (Xamarin.Mac): NSAttributedString and NSMutableAttributedString
// keep their text and, for each character, the dictionary of its attributes. Drawing does nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;

namespace Foundation
{
	public partial class NSAttributedString : NSObject
	{
		internal string text = string.Empty;
		// The attributes of each character; neighbours with the same attributes share one dictionary.
		internal List<NSDictionary> attributes = new List<NSDictionary> ();

		public static readonly NSString FontAttributeName = new NSString ("NSFont");
		public static readonly NSString ForegroundColorAttributeName = new NSString ("NSColor");
		public static readonly NSString ParagraphStyleAttributeName = new NSString ("NSParagraphStyle");
		public static readonly NSString UnderlineStyleAttributeName = new NSString ("NSUnderline");
		public static readonly NSString StrokeWidthAttributeName = new NSString ("NSStrokeWidth");
		public static readonly NSString LinkAttributeName = new NSString ("NSLink");
		public static readonly NSString AttachmentAttributeName = new NSString ("NSAttachment");

		public NSAttributedString () { }

		public NSAttributedString (string str) : this (str, null) { }

		public NSAttributedString (string str, NSDictionary attributes)
		{
			text = str ?? string.Empty;
			var shared = attributes ?? new NSDictionary ();
			this.attributes = Enumerable.Repeat (shared, text.Length).ToList ();
		}

		public NSAttributedString (NSAttributedString other)
		{
			if (other != null) {
				text = other.text;
				attributes = new List<NSDictionary> (other.attributes);
			}
		}

		// One attachment character (U+FFFC) that carries the attachment.
		public static NSAttributedString FromAttachment (AppKit.NSTextAttachment attachment)
		{
			var attributes = new NSMutableDictionary ();
			attributes.Add (AttachmentAttributeName, attachment);
			return new NSAttributedString ("\uFFFC", attributes);
		}

		public string Value { get { return text; } }
		public nint Length { get { return text.Length; } }

		public NSDictionary GetAttributes (nint location, out NSRange effectiveRange)
		{
			int i = (int)location;
			if (i < 0 || i >= text.Length) {
				effectiveRange = new NSRange (location, 0);
				return new NSDictionary ();
			}
			var d = attributes [i];
			int start = i, end = i;
			while (start > 0 && attributes [start - 1] == d)
				start--;
			while (end + 1 < text.Length && attributes [end + 1] == d)
				end++;
			effectiveRange = new NSRange (start, end - start + 1);
			return d;
		}

		public NSObject GetAttribute (string attribute, nint location, out NSRange effectiveRange)
		{
			return GetAttributes (location, out effectiveRange).ObjectForKey (new NSString (attribute));
		}

		// The size that the text takes up, measured with the attributes of its first character.
		public CGSize Size { get { return TextMetrics.Measure (text, attributes.Count > 0 ? attributes [0] : null); } }

		// Text is not laid out: the measured size, wrapped into lines of the asked width and cut at
		// the asked height.
		public virtual CGRect BoundingRectWithSize (CGSize size, AppKit.NSStringDrawingOptions options)
		{
			var measured = Size;
			if (measured.Width <= 0 || size.Width <= 0)
				return new CGRect (CGPoint.Empty, measured);
			var lines = Math.Ceiling ((double)measured.Width / (double)size.Width);
			var height = Math.Min (lines * (double)measured.Height, (double)size.Height);
			return new CGRect (0, 0, lines > 1 ? size.Width : measured.Width, height);
		}

		public void DrawAtPoint (CGPoint point) { }
		public void DrawInRect (CGRect rect) { }

		public override string ToString () { return text; }
	}

	public partial class NSMutableAttributedString : NSAttributedString
	{
		public NSMutableAttributedString () { }
		public NSMutableAttributedString (string str) : base (str) { }
		public NSMutableAttributedString (string str, NSDictionary attributes) : base (str, attributes) { }
		public NSMutableAttributedString (NSAttributedString other) : base (other) { }

		public void AddAttribute (NSString attributeName, NSObject value, NSRange range)
		{
			Change (range, d => d.Add (attributeName, value));
		}

		public void RemoveAttribute (string name, NSRange range)
		{
			Change (range, d => d.Remove (new NSString (name)));
		}

		// Changes a copy of the attributes of each character in range; characters that shared
		// attributes go on sharing the changed copy, and neighbours left with the same attributes
		// share one again.
		void Change (NSRange range, Action<NSMutableDictionary> change)
		{
			int start = (int)range.Location, end = Math.Min (text.Length, start + (int)range.Length);
			var changed = new Dictionary<NSDictionary, NSDictionary> ();
			for (int i = start; i < end; i++) {
				var old = attributes [i];
				NSDictionary updated;
				if (!changed.TryGetValue (old, out updated)) {
					var d = new NSMutableDictionary ();
					foreach (var p in old)
						d.Add (p.Key, p.Value);
					change (d);
					changed [old] = updated = d;
				}
				attributes [i] = updated;
			}
			for (int i = Math.Max (1, start); i < Math.Min (text.Length, end + 1); i++) {
				var before = attributes [i - 1];
				var current = attributes [i];
				if (before != current && before.Count == current.Count && before.All (p => Equals (current.ObjectForKey (p.Key), p.Value)))
					for (int j = i; j < text.Length && attributes [j] == current; j++)
						attributes [j] = before;
			}
		}

		public void Append (NSAttributedString attrString)
		{
			text += attrString.text;
			attributes.AddRange (attrString.attributes);
		}

		public void Insert (NSAttributedString attrString, nint location)
		{
			text = text.Insert ((int)location, attrString.text);
			attributes.InsertRange ((int)location, attrString.attributes);
		}

		// The new text takes the attributes of the first character it replaces.
		public void Replace (NSRange range, string value)
		{
			int start = (int)range.Location, len = (int)range.Length;
			var d = start < attributes.Count ? attributes [start] : (start > 0 ? attributes [start - 1] : new NSDictionary ());
			text = text.Remove (start, len).Insert (start, value);
			attributes.RemoveRange (start, len);
			attributes.InsertRange (start, Enumerable.Repeat (d, value.Length));
		}

		// The stand-in draws no glyph, so no font has to be put in place of another.
		public void FixFontAttributeInRange (NSRange range) { }

		public void BeginEditing () { }
		public void EndEditing () { }
	}
}
