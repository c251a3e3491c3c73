// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's layout managers. Nothing is laid out: there
// are no glyphs.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSLayoutManager : NSObject
	{
		public NSLayoutManager () { }
		public NSLayoutManager (IntPtr handle) : base (handle) { }
		public NSLayoutManager (NSCoder coder) : base (coder) { }
		protected NSLayoutManager (NSObjectFlag t) : base (t) { }

		readonly List<NSTextContainer> textContainers = new List<NSTextContainer> ();

		public virtual NSTypesetterBehavior TypesetterBehavior { get; set; }
		public virtual nint NumberOfGlyphs { get { return 0; } }

		public virtual void AddTextContainer (NSTextContainer container)
		{
			textContainers.Add (container);
			container.LayoutManager = this;
		}

		public virtual void EnsureLayoutForTextContainer (NSTextContainer container) { }

		public virtual CGRect BoundingRectForGlyphRange (NSRange glyphRange, NSTextContainer container) { return CGRect.Empty; }

		public virtual CGRect GetUsedRectForTextContainer (NSTextContainer container) { return CGRect.Empty; }

		public virtual nuint GlyphIndexForPoint (CGPoint point, NSTextContainer container) { return 0; }

		public virtual nuint CharacterIndexForGlyphAtIndex (nint glyphIndex) { return (nuint)(ulong)(long)glyphIndex; }
	}

	public enum NSTypesetterBehavior : long
	{
		LatestBehavior = -1,
		OriginalBehavior = 0,
	}
}
