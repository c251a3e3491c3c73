// Stand-in for Apple's frameworks (Xamarin.Mac): CoreFoundation's run loop and string. The run loop of a thread only names where a source is scheduled; the stand-in's sources deliver on their own.
using System;

namespace CoreFoundation
{
	public partial class CFRunLoop
	{
		public static readonly string ModeDefault = "kCFRunLoopDefaultMode";

		[ThreadStatic]
		static CFRunLoop current;

		CFRunLoop () { }

		public static CFRunLoop Current {
			get {
				if (current == null)
					current = new CFRunLoop ();
				return current;
			}
		}
	}

	// Keeps the string; it has no native handle.
	public partial class CFString
	{
		readonly string value;

		public CFString (string str) { value = str; }

		public IntPtr Handle { get { return IntPtr.Zero; } }

		public override string ToString () { return value; }
	}
}
