// Stand-in for Apple's frameworks (Xamarin.Mac): NSThread over System.Threading.Thread; the main
// thread is the one that runs the main loop.
using System;
using System.Threading;
using ObjCRuntime;

namespace Foundation
{
	public partial class NSThread : NSObject
	{
		readonly Action action;

		public NSThread () { }

		// The thread calls the target's method whose [Export] name is the selector's.
		public NSThread (NSObject target, Selector selector, NSObject argument)
		{
			action = () => target.CallExported (selector, argument);
		}

		public static bool IsMain { get { return MainLoop.IsMainThread; } }

		public static NSThread Current { get { return new NSThread (); } }

		public bool IsMainThread { get { return MainLoop.IsMainThread; } }

		public static void SleepFor (double timeInterval) { Thread.Sleep (TimeSpan.FromSeconds (timeInterval)); }

		public bool IsCancelled { get; private set; }

		public void Cancel () { IsCancelled = true; }

		public void Start ()
		{
			if (action != null)
				new Thread (() => action ()) { IsBackground = true }.Start ();
		}
	}
}
