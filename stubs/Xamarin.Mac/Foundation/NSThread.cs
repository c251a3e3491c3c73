// Stand-in for Apple's frameworks (Xamarin.Mac): NSThread over System.Threading.Thread; the main
// thread is the one that runs the main loop. Each thread has its own run loop.
using System;
using System.Threading;
using ObjCRuntime;

namespace Foundation
{
	public partial class NSThread : NSObject
	{
		static readonly NSThread main = new NSThread ();
		[ThreadStatic] static NSThread current;

		readonly object gate = new object ();
		readonly Action action;
		volatile bool cancelled;
		NSRunLoop runLoop;

		public NSThread () { }

		// The thread calls the target's method whose [Export] name is the selector's.
		public NSThread (NSObject target, Selector selector, NSObject argument)
		{
			action = () => target.CallExported (selector, argument);
		}

		public static bool IsMain { get { return MainLoop.IsMainThread; } }

		public static NSThread Current {
			get {
				if (MainLoop.IsLoopThread)
					return main;
				return current ?? (current = new NSThread ());
			}
		}

		// The thread's run loop; the main thread's is the main loop.
		internal NSRunLoop RunLoop {
			get {
				if (this == main)
					return NSRunLoop.Main;
				lock (gate)
					return runLoop ?? (runLoop = new NSRunLoop ());
			}
		}

		// As Cocoa's, Cancel only marks the thread; its code reads the mark through IsCancelled.
		public void Cancel () { cancelled = true; }

		public bool IsCancelled { get { return cancelled; } }

		public void Start ()
		{
			if (action != null)
				new Thread (() => { current = this; action (); }) { IsBackground = true }.Start ();
		}
	}
}
