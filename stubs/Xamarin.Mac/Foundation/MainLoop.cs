// Stand-in for Apple's frameworks (Xamarin.Mac): the main run loop. A queue fed by
// InvokeOnMainThread, BeginInvokeOnMainThread, timers and PerformSelector; NSApplication.Main
// runs it on the thread that called it until Terminate.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Foundation
{
	internal static class MainLoop
	{
		static readonly object gate = new object ();
		static readonly Queue<Action> queue = new Queue<Action> ();
		static readonly List<KeyValuePair<DateTime, Action>> timed = new List<KeyValuePair<DateTime, Action>> ();
		static Thread mainThread;
		static bool stopped;

		public static bool IsMainThread {
			get { return mainThread == null || Thread.CurrentThread == mainThread; }
		}

		// The loop's thread once it runs; before, the process's first thread.
		public static bool IsLoopThread {
			get { return mainThread == null ? Thread.CurrentThread.ManagedThreadId == 1 : Thread.CurrentThread == mainThread; }
		}

		public static void Post (Action action)
		{
			lock (gate) {
				queue.Enqueue (action);
				Monitor.PulseAll (gate);
			}
		}

		public static void PostAfter (double seconds, Action action)
		{
			lock (gate) {
				timed.Add (new KeyValuePair<DateTime, Action> (DateTime.UtcNow.AddSeconds (Math.Max (0, seconds)), action));
				Monitor.PulseAll (gate);
			}
		}

		// Runs the action on the main loop and waits for it, unless this is the main thread.
		public static void Invoke (Action action)
		{
			if (IsMainThread) {
				action ();
				return;
			}
			using (var done = new ManualResetEventSlim ()) {
				Exception error = null;
				Post (() => {
					try { action (); } catch (Exception e) { error = e; } finally { done.Set (); }
				});
				done.Wait ();
				if (error != null)
					throw error;
			}
		}

		public static void Stop ()
		{
			lock (gate) {
				stopped = true;
				Monitor.PulseAll (gate);
			}
		}

		public static void Run ()
		{
			mainThread = Thread.CurrentThread;
			while (true) {
				Action next = null;
				lock (gate) {
					while (next == null) {
						if (stopped)
							return;
						var now = DateTime.UtcNow;
						var wait = TimeSpan.FromMilliseconds (500);
						for (int i = 0; i < timed.Count; i++) {
							if (timed [i].Key <= now) {
								queue.Enqueue (timed [i].Value);
								timed.RemoveAt (i--);
							} else if (timed [i].Key - now < wait) {
								wait = timed [i].Key - now;
							}
						}
						if (queue.Count > 0)
							next = queue.Dequeue ();
						else
							Monitor.Wait (gate, wait);
					}
				}
				try {
					next ();
				} catch (Exception e) {
					Console.Error.WriteLine ("Unhandled exception on the main loop: " + e);
				}
			}
		}
	}
}
