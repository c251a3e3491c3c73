// Stand-in for Apple's frameworks (Xamarin.Mac): NSRunLoop. The main thread's run loop is the
// main loop; another thread's run loop serves the timers scheduled on that thread, and the
// selectors performed on that thread, while its Run or RunUntil goes on, as Cocoa's does.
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

		readonly object gate = new object ();
		readonly List<NSTimer> timers = new List<NSTimer> ();
		readonly Queue<Action> performed = new Queue<Action> ();
		bool stopped;

		public static NSRunLoop Main { get { return main; } }

		public static NSRunLoop Current {
			get {
				if (MainLoop.IsLoopThread)
					return main;
				return NSThread.Current.RunLoop;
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

		// A selector performed on this loop's thread: it runs when the loop next runs.
		internal void Perform (Action action)
		{
			if (this == main) {
				MainLoop.Post (action);
				return;
			}
			lock (gate) {
				performed.Enqueue (action);
				Monitor.PulseAll (gate);
			}
		}

		// On a thread other than the main one: fires this loop's timers and runs the performed
		// selectors until none is left or Stop.
		public void Run ()
		{
			if (this == main) {
				MainLoop.Run ();
				return;
			}
			Serve (DateTime.MaxValue, false);
		}

		// On a thread other than the main one: runs the loop until the date, or until none is left
		// or Stop. The main loop is run by NSApplication.Main only.
		public void RunUntil (NSDate date)
		{
			if (this != main)
				Serve (date.Utc, false);
		}

		// On a thread other than the main one: runs the loop once, until a performed selector has
		// run, the date comes or Stop; false when the loop has nothing to serve, so it could not run.
		public bool RunUntil (NSRunLoopMode mode, NSDate limitDate)
		{
			return this != main && Serve (limitDate.Utc, true);
		}

		bool Serve (DateTime limit, bool once)
		{
			lock (gate)
				stopped = false;
			while (true) {
				NSTimer due = null;
				Action work = null;
				lock (gate) {
					while (due == null && work == null) {
						timers.RemoveAll (t => !t.IsValid);
						if (stopped)
							return true;
						if (performed.Count > 0) {
							work = performed.Dequeue ();
							break;
						}
						if (timers.Count == 0)
							return false;
						var now = DateTime.UtcNow;
						if (now >= limit)
							return true;
						var next = limit;
						foreach (var t in timers) {
							if (t.FireDate <= now) {
								due = t;
								break;
							}
							if (t.FireDate < next)
								next = t.FireDate;
						}
						if (due == null)
							Monitor.Wait (gate, (int)Math.Min (Math.Ceiling ((next - now).TotalMilliseconds), int.MaxValue));
					}
				}
				if (work == null) {
					due.FireScheduled ();
					continue;
				}
				work ();
				if (once)
					return true;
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
