// Stand-in for Apple's frameworks (Xamarin.Mac): NSTimer fires on the run loop it is scheduled
// on (the main loop for the main thread) until it is invalidated.
using System;
using ObjCRuntime;

namespace Foundation
{
	public partial class NSTimer : NSObject
	{
		readonly bool repeats;
		readonly Action<NSTimer> fire;
		NSRunLoop runLoop;

		internal NSTimer (double seconds, bool repeats, Action<NSTimer> action)
		{
			Interval = Math.Max (seconds, 0.0001);
			this.repeats = repeats;
			fire = action;
			IsValid = true;
		}

		public static NSTimer CreateScheduledTimer (double seconds, NSObject target, Selector selector, NSObject userInfo, bool repeats)
		{
			return Schedule (new NSTimer (seconds, repeats, t => target.CallExported (selector, t)));
		}

		public static NSTimer CreateScheduledTimer (double seconds, Action<NSTimer> action) { return CreateScheduledTimer (seconds, false, action); }
		public static NSTimer CreateScheduledTimer (double seconds, bool repeats, Action<NSTimer> action) { return Schedule (new NSTimer (seconds, repeats, action)); }
		public static NSTimer CreateRepeatingScheduledTimer (double seconds, Action<NSTimer> action) { return CreateScheduledTimer (seconds, true, action); }

		static NSTimer Schedule (NSTimer timer)
		{
			NSRunLoop.Current.Add (timer);
			return timer;
		}

		internal double Interval { get; private set; }
		internal DateTime FireDate { get; private set; }

		// A timer is on one run loop only.
		internal bool Attach (NSRunLoop loop)
		{
			if (runLoop != null || !IsValid)
				return false;
			runLoop = loop;
			FireDate = DateTime.UtcNow.AddSeconds (Interval);
			return true;
		}

		// Fires the timer from its run loop; true when it is to fire again.
		internal bool FireScheduled ()
		{
			if (!IsValid)
				return false;
			if (!repeats)
				IsValid = false;
			FireDate = DateTime.UtcNow.AddSeconds (Interval);
			fire (this);
			return IsValid;
		}

		public bool IsValid { get; private set; }

		// Adds the timer to the current thread's run loop for that mode too; a timer already on a
		// run loop stays there.
		public void Run (NSRunLoopMode mode) { NSRunLoop.Current.AddTimer (this, mode); }

		public void Invalidate ()
		{
			IsValid = false;
			if (runLoop != null)
				runLoop.Wake ();
		}
	}
}
