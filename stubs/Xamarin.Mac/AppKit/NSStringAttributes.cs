// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's string attributes.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public static partial class NSStringAttributeKey
	{
	}

	public enum NSUnderlineStyle : long
	{
		None = 0,
		Single = 1,
		Thick = 2,
		Double = 9,
	}

	public enum NSLigatureType : long
	{
		None,
		Default,
		All,
	}

	public enum NSTextLayoutOrientation : long
	{
		Horizontal,
		Vertical,
	}

	[Flags]
	public enum NSStringDrawingOptions : ulong
	{
		UsesLineFragmentOrigin = 1,
		UsesFontLeading = 2,
		DisableScreenFontSubstitution = 4,
		UsesDeviceMetrics = 8,
		OneShot = 16,
		TruncatesLastVisibleLine = 32,
	}
}
