// Stand-in for Apple's frameworks (Xamarin.Mac): members the app's own controls call that the other stand-in files do not hold yet.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSTableRowView
	{
		public virtual bool Selected { get; set; }
	}

	public partial class NSPopover
	{
		public virtual NSAppearance Appearance { get; set; }
	}

	public partial class NSBezierPath
	{
		public static NSBezierPath FromOvalInRect (CGRect rect) { return FromRect (rect); }
	}
}
