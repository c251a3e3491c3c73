// Stand-in for Apple's frameworks (Xamarin.Mac): NSResponder. The event methods do nothing unless a
// subclass overrides them; no events come from a screen here.
using System;
using Foundation;

namespace AppKit
{
	public partial class NSResponder
	{
		public virtual NSResponder NextResponder { get; set; }
		public virtual NSMenu Menu { get; set; }

		public virtual bool AcceptsFirstResponder () { return false; }
		public virtual bool BecomeFirstResponder () { return true; }
		public virtual bool ResignFirstResponder () { return true; }

		public virtual void MouseDown (NSEvent theEvent) { }
		public virtual void MouseUp (NSEvent theEvent) { }
		public virtual void MouseDragged (NSEvent theEvent) { }
		public virtual void MouseEntered (NSEvent theEvent) { }
		public virtual void MouseExited (NSEvent theEvent) { }
		public virtual void MouseMoved (NSEvent theEvent) { }
		public virtual void RightMouseDown (NSEvent theEvent) { }
		public virtual void OtherMouseUp (NSEvent theEvent) { }
		public virtual void ScrollWheel (NSEvent theEvent) { }
		public virtual void KeyDown (NSEvent theEvent) { }
		public virtual void KeyUp (NSEvent theEvent) { }
		public virtual void FlagsChanged (NSEvent theEvent) { }
		public virtual void CursorUpdate (NSEvent theEvent) { }
		public virtual void TouchesBeganWithEvent (NSEvent theEvent) { }
		public virtual void TouchesMovedWithEvent (NSEvent theEvent) { }
		public virtual void TouchesEndedWithEvent (NSEvent theEvent) { }
		public virtual bool PerformKeyEquivalent (NSEvent theEvent) { return false; }
	}
}
