// Stand-in for Apple's frameworks (Xamarin.Mac): trackpad touches. No trackpad is read here, so no
// event holds touches.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Flags]
	public enum NSTouchPhase : ulong
	{
		Began = 1 << 0,
		Moved = 1 << 1,
		Stationary = 1 << 2,
		Ended = 1 << 3,
		Cancelled = 1 << 4,
		Touching = Began | Moved | Stationary,
		Any = ulong.MaxValue,
	}

	public partial class NSTouch : NSObject
	{
		public virtual NSObject Identity { get; private set; }
		public virtual CGPoint NormalizedPosition { get; private set; }
		public virtual CGSize DeviceSize { get; private set; }
	}
}
