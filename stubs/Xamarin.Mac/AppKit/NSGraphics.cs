// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's drawing functions. They draw nothing.
using System;
using CoreGraphics;

namespace AppKit
{
	public static partial class NSGraphics
	{
		public static void RectFill (CGRect rect) { }
		public static void FrameRect (CGRect rect, nfloat frameWidth) { }
	}

	public enum NSRectEdge : ulong
	{
		MinXEdge,
		MinYEdge,
		MaxXEdge,
		MaxYEdge,
	}

	public enum NSFocusRingType : ulong
	{
		Default,
		None,
		Exterior,
	}
}
