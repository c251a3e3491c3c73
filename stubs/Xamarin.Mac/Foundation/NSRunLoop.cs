// Stand-in for Apple's frameworks (Xamarin.Mac): NSRunLoop. The main thread's run loop is the
// main loop; another thread's run loop serves the timers scheduled on that thread while its Run
// goes on, as Cocoa's does.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Foundation
{
	public enum NSRunLoopMode
	{
		Default,
		Common,
		ConnectionReply,
		ModalPanel,
		EventTracking,
		Other = 1000,
	}

	public partial class NSRunLoop : NSObject
	{
		static readonly NSRunLoop main = new NSRunLoop ();
		[ThreadStatic] static NSRunLoop current;

		readonly object gate = new object ();
		readonly List<NSTimer> timers = new List<NSTimer> ();
		bool stopped;

		public static NSRunLoop Main { get { return main; } }

		public static NSRunLoop Current {
			get {
				if (MainLoop.IsLoopThread)
					return main;
				return current ?? (current = new NSRunLoop ());
			}
		}

		public static NSString NSDefaultRunLoopMode { get { return new NSString ("kCFRunLoopDefaultMode"); } }
		public static NSString NSRunLoopCommonModes { get { return new NSString ("kCFRunLoopCommonModes"); } }

		public void AddTimer (NSTimer timer, NSRunLoopMode forMode) { Add (timer); }
		public void AddTimer (NSTimer timer, NSString forMode) { Add (timer); }

		internal void Add (NSTimer timer)
		{
			if (!timer.Attach (this))
				return;
			if (this == main) {
				MainLoop.PostAfter (timer.Interval, () => FireOnMain (timer));
				return;
			}
			lock (gate) {
				timers.Add (timer);
				Monitor.PulseAll (gate);
			}
		}

		static void FireOnMain (NSTimer timer)
		{
			if (timer.FireScheduled ())
				MainLoop.PostAfter (timer.Interval, () => FireOnMain (timer));
		}

		internal void Wake ()
		{
			lock (gate)
				Monitor.PulseAll (gate);
		}

		// On a thread other than the main one: fires this loop's timers until none is left or Stop.
		public void Run ()
		{
			if (this == main) {
				MainLoop.Run ();
				return;
			}
			lock (gate)
				stopped = false;
			while (true) {
				NSTimer due = null;
				lock (gate) {
					while (due == null) {
						timers.RemoveAll (t => !t.IsValid);
						if (stopped || timers.Count == 0)
							return;
						var now = DateTime.UtcNow;
						var next = DateTime.MaxValue;
						foreach (var t in timers) {
							if (t.FireDate <= now) {
								due = t;
								break;
							}
							if (t.FireDate < next)
								next = t.FireDate;
						}
						if (due == null)
							Monitor.Wait (gate, next - now);
					}
				}
				due.FireScheduled ();
			}
		}

		// The main run loop goes on until the application terminates; another stops its Run.
		public void Stop ()
		{
			if (this == main)
				return;
			lock (gate) {
				stopped = true;
				Monitor.PulseAll (gate);
			}
		}
	}
}
