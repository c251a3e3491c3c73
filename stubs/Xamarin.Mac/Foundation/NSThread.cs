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

		// Cocoa's Cancel only marks the thread for its code to read; nothing here reads the mark.
		public void Cancel () { }

		public void Start ()
		{
			if (action != null)
				new Thread (() => action ()) { IsBackground = true }.Start ();
		}
	}
}
