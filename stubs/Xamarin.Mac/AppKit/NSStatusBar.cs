// Stand-in for Apple's frameworks (Xamarin.Mac): the menu bar's status items. There is no menu bar
// here: making a status item writes one line to standard error (NSStatusItem shown: ...), and the
// item keeps what is set on it.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSStatusBar : NSObject
	{
		static readonly NSStatusBar system = new NSStatusBar ();

		public static NSStatusBar SystemStatusBar { get { return system; } }

		public virtual nfloat Thickness { get { return 22; } }

		public virtual NSStatusItem CreateStatusItem (nfloat length)
		{
			var item = new NSStatusItem { Length = length };
			Console.Error.WriteLine ("NSStatusItem shown: " + item.GetType ().Name + " \"" + item.Title + "\"");
			return item;
		}

	}

	public partial class NSStatusItem : NSObject
	{
		public virtual nfloat Length { get; set; }
		public virtual string Title { get; set; } = string.Empty;
		public virtual string ToolTip { get; set; }
		// A custom view is the content of the item's own window at the top of the screen.
		NSView view;
		public virtual NSView View {
			get { return view; }
			set {
				view = value;
				if (value != null)
					new NSWindow (new CGRect (0, NSScreen.MainScreen.Frame.Height - NSStatusBar.SystemStatusBar.Thickness, Length, NSStatusBar.SystemStatusBar.Thickness), NSWindowStyle.Borderless, NSBackingStore.Buffered, false).ContentView = value;
			}
		}
		public virtual NSMenu Menu { get; set; }

		public virtual void DrawStatusBarBackground (CGRect rect, bool highlight) { }
	}
}
