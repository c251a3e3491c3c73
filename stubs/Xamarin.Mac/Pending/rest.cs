// Stand-in for Apple's frameworks (Xamarin.Mac): members the app's screens and cells call that the other stand-in files do not hold yet.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSView
	{
		public virtual string AccessibilityIdentifier { get; set; }
	}

	public partial class NSCell
	{
		public virtual NSMenu Menu { get; set; }
		public virtual NSView ControlView { get; set; }
		public virtual NSAttributedString AttributedStringValue {
			get { return new NSAttributedString (StringValue); }
			set { StringValue = value == null ? "" : value.Value; }
		}
	}

	public partial class NSButtonCell
	{
		public virtual void SetButtonType (NSButtonType aType) { }
	}

	public partial class NSWindow
	{
		public virtual NSWindow AttachedSheet { get; set; }
	}

	public partial class NSTextView
	{
		// Text is not laid out: every point is over the first character.
		public virtual nint CharacterIndex (CGPoint point) { return 0; }
	}

	[Flags]
	public enum NSTableViewAnimation : ulong
	{
		None = 0,
		Fade = 1,
		Gap = 2,
		SlideUp = 16,
		SlideDown = 32,
		SlideLeft = 48,
		SlideRight = 64,
	}

	public partial class NSTableView
	{
		public virtual NSColor BackgroundColor { get; set; }

		// Rows come from the data source: the screens remove the item first, then the row.
		public virtual void RemoveRows (NSIndexSet indexes, NSTableViewAnimation animationOptions) { }
	}

	public partial class NSTableViewDelegate
	{
		public virtual void WillDisplayCell (NSTableView tableView, NSObject cell, NSTableColumn tableColumn, nint row) { }
		public virtual bool ShouldEditTableColumn (NSTableView tableView, NSTableColumn tableColumn, nint row) { return false; }
	}

	public static partial class NSTableViewDelegate_Extensions
	{
		public static void DidClickTableColumn (this INSTableViewDelegate This, NSTableView tableView, NSTableColumn tableColumn)
		{
			var d = This as NSTableViewDelegate;
			if (d != null)
				d.DidClickTableColumn (tableView, tableColumn);
		}
	}

	public partial class NSFont
	{
		public virtual nfloat Ascender { get { return PointSize * 3 / 4; } }
	}

	public partial class NSBezierPath
	{
		public virtual void AppendPathWithArc (CGPoint center, nfloat radius, nfloat startAngle, nfloat endAngle, bool clockwise)
		{
			AppendPathWithArc (center, radius, startAngle, endAngle);
		}
	}
}

namespace Foundation
{
	public partial class NSString
	{
		public void DrawString (CGRect rect, AppKit.NSStringDrawingOptions options, NSDictionary attributes) { }
	}

	public partial class NSAttributedString
	{
		// The object replacement character that carries the attachment.
		public static NSAttributedString FromAttachment (AppKit.NSTextAttachment attachment)
		{
			return new NSAttributedString ("\uFFFC", attachment: attachment);
		}
	}
}

namespace CoreGraphics
{
	public partial struct CGSize
	{
		public System.Drawing.Size ToSize () { return new System.Drawing.Size ((int)Width, (int)Height); }
	}
}
