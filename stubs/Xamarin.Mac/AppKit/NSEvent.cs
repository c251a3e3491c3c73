// Stand-in for Apple's frameworks (Xamarin.Mac): NSEvent. No events come from a screen here; an
// event holds what it was made with.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public enum NSEventType : ulong
	{
		LeftMouseDown = 1,
		LeftMouseUp = 2,
		RightMouseDown = 3,
		RightMouseUp = 4,
		MouseMoved = 5,
		LeftMouseDragged = 6,
		RightMouseDragged = 7,
		MouseEntered = 8,
		MouseExited = 9,
		KeyDown = 10,
		KeyUp = 11,
		FlagsChanged = 12,
		ApplicationDefined = 15,
		ScrollWheel = 22,
	}

	[Flags]
	public enum NSEventModifierMask : ulong
	{
		AlphaShiftKeyMask = 1 << 16,
		ShiftKeyMask = 1 << 17,
		ControlKeyMask = 1 << 18,
		AlternateKeyMask = 1 << 19,
		CommandKeyMask = 1 << 20,
		NumericPadKeyMask = 1 << 21,
		HelpKeyMask = 1 << 22,
		FunctionKeyMask = 1 << 23,
		DeviceIndependentModifierFlagsMask = 0xffff0000,
	}

	[Flags]
	public enum NSEventMask : ulong
	{
		LeftMouseDown = 1 << 1,
		LeftMouseUp = 1 << 2,
		RightMouseDown = 1 << 3,
		RightMouseUp = 1 << 4,
		MouseMoved = 1 << 5,
		LeftMouseDragged = 1 << 6,
		RightMouseDragged = 1 << 7,
	}

	[Flags]
	public enum NSEventPhase : ulong
	{
		None = 0,
		Began = 1,
		Stationary = 2,
		Changed = 4,
		Ended = 8,
		Cancelled = 16,
		MayBegin = 32,
	}

	public enum NSKey : ulong
	{
		Return = 0x24,
		KeypadEnter = 0x4C,
	}

	public partial class NSEvent : NSObject
	{
		public NSEvent () { }
		public NSEvent (IntPtr handle) : base (handle) { }

		public virtual NSEventType Type { get; private set; }
		public virtual CGPoint LocationInWindow { get; private set; }
		public virtual NSEventModifierMask ModifierFlags { get; private set; }
		public virtual double Timestamp { get; private set; }
		public virtual nint WindowNumber { get; private set; }
		public virtual nint ClickCount { get; private set; }
		public virtual ushort KeyCode { get; private set; }
		public virtual string Characters { get; private set; }
		public virtual string CharactersIgnoringModifiers { get; private set; }
		public virtual nfloat ScrollingDeltaX { get; private set; }
		public virtual nfloat ScrollingDeltaY { get; private set; }
		public virtual NSEventPhase Phase { get; private set; }
		public virtual NSEventPhase MomentumPhase { get; private set; }

		// No trackpad is read here: an event holds no touches.
		public virtual NSSet TouchesMatchingPhase (NSTouchPhase phase, NSView view) { return new NSSet (); }

		// The pointer has no place on a screen here: the origin.
		public static CGPoint CurrentMouseLocation { get { return CGPoint.Empty; } }

		public static NSEvent OtherEvent (NSEventType type, CGPoint location, NSEventModifierMask flags, double time, nint wnum, NSGraphicsContext context, short subtype, nint d1, nint d2)
		{
			return new NSEvent { Type = type, LocationInWindow = location, ModifierFlags = flags, Timestamp = time, WindowNumber = wnum };
		}

		public static NSEvent MouseEvent (NSEventType type, CGPoint location, NSEventModifierMask flags, double time, nint wnum, NSGraphicsContext context, nint eNum, nint cCount, float pressure)
		{
			return new NSEvent { Type = type, LocationInWindow = location, ModifierFlags = flags, Timestamp = time, WindowNumber = wnum, ClickCount = cCount };
		}
	}
}
