// Stand-in for Apple's frameworks (Xamarin.Mac): tracking areas. An area keeps what it was made
// with; no pointer moves over it here.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Flags]
	public enum NSTrackingAreaOptions : ulong
	{
		MouseEnteredAndExited = 0x01,
		MouseMoved = 0x02,
		CursorUpdate = 0x04,
		ActiveWhenFirstResponder = 0x10,
		ActiveInKeyWindow = 0x20,
		ActiveInActiveApp = 0x40,
		ActiveAlways = 0x80,
		AssumeInside = 0x100,
		InVisibleRect = 0x200,
		EnabledDuringMouseDrag = 0x400,
	}

	public partial class NSTrackingArea : NSObject
	{
		public NSTrackingArea (CGRect rect, NSTrackingAreaOptions options, NSObject owner, NSDictionary userInfo)
		{
			Rect = rect;
			Options = options;
			Owner = owner;
			UserInfo = userInfo;
		}

		public virtual CGRect Rect { get; private set; }
		public virtual NSTrackingAreaOptions Options { get; private set; }
		public virtual NSObject Owner { get; private set; }
		public virtual NSDictionary UserInfo { get; private set; }
	}
}
