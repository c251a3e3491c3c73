// Stand-in for Apple's frameworks (Xamarin.Mac): members the mirror screens call that the other stand-in files do not hold yet.
using System;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public partial class NSText
	{
		public virtual bool DrawsBackground { get; set; } = true;

		// Colours are not drawn: the text keeps its characters.
		public virtual void SetTextColor (NSColor color, NSRange range) { }
	}

	public partial class NSAlert
	{
		NSButton suppressionButton;

		public virtual bool ShowsSuppressionButton { get; set; }

		public virtual NSButton SuppressionButton {
			get { return suppressionButton ?? (suppressionButton = new NSButton ()); }
		}

		// As a sheet on the window, answered at once with the first button.
		public virtual nint RunSheetModal (NSWindow window)
		{
			return RunModal ();
		}
	}

	public partial class NSTextAttachment
	{
		public virtual NSFileWrapper FileWrapper { get; set; }
	}

	public enum NSColorPanelMode : long
	{
		None = -1,
		Gray = 0,
		RGB = 1,
		CMYK = 2,
		HSB = 3,
		CustomPalette = 4,
		ColorList = 5,
		Wheel = 6,
		Crayon = 7
	}

	public partial class NSColorPanel : NSPanel
	{
		static NSColorPanel shared;

		public static NSColorPanel SharedColorPanel {
			get { return shared ?? (shared = new NSColorPanel ()); }
		}

		public virtual NSColorPanelMode Mode { get; set; } = NSColorPanelMode.Wheel;
		public virtual bool ShowsAlpha { get; set; }
		public virtual NSColor Color { get; set; } = NSColor.White;

		Selector action;
		NSObject target;

		public virtual void SetAction (Selector selector) { action = selector; }
		public virtual void SetTarget (NSObject anObject) { target = anObject; }
	}
}

namespace Foundation
{
	// A file held in memory: its name and its bytes.
	public partial class NSFileWrapper : NSObject
	{
		NSData contents;

		public NSFileWrapper () { }

		public NSFileWrapper (NSData contents)
		{
			this.contents = contents;
		}

		public virtual string PreferredFilename { get; set; }

		public virtual NSData GetRegularFileContents () { return contents; }
	}

	public partial class NSAttributedString
	{
		// Text is not laid out: an empty string takes no room, any other the asked size.
		public virtual CGRect BoundingRectWithSize (CGSize size, AppKit.NSStringDrawingOptions options)
		{
			return Length == 0 ? CGRect.Empty : new CGRect (CGPoint.Empty, size);
		}
	}

	public partial class NSAffineTransform
	{
		// Nothing is drawn, so there is no graphics context to transform.
		public virtual void Concat () { }
	}
}
