// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's image names.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public static partial class NSImageName
	{
	}
}
