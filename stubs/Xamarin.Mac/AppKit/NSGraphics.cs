// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's drawing helpers.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public static partial class NSGraphics
	{
	}

	public enum NSRectEdge : ulong
	{
		MinXEdge,
		MinYEdge,
		MaxXEdge,
		MaxYEdge,
	}
}
