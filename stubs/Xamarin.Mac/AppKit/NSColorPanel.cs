// Stand-in for Apple's frameworks (Xamarin.Mac): the shared colour panel. It keeps what is set and draws nothing.
using System;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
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
