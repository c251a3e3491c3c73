// Stand-in for Apple's frameworks (Xamarin.Mac): ObjCRuntime.Runtime. An object's handle is a
// number given to it on first use, by which GetNSObject finds it again. No exception crosses into
// Objective-C code here, so MarshalManagedException is never raised.
using System;
using System.Collections.Generic;
using Foundation;

namespace ObjCRuntime
{
	public enum MarshalManagedExceptionMode
	{
		Default,
		UnwindNativeCode,
		ThrowObjectiveCException,
		Abort,
		Disable,
	}

	public class MarshalManagedExceptionEventArgs
	{
		public Exception Exception { get; set; }
		public MarshalManagedExceptionMode ExceptionMode { get; set; }
	}

	public delegate void MarshalManagedExceptionHandler (object sender, MarshalManagedExceptionEventArgs args);

	public static partial class Runtime
	{
		static readonly Dictionary<IntPtr, WeakReference> objects = new Dictionary<IntPtr, WeakReference> ();
		static long lastHandle = 0x1000;

		public static event MarshalManagedExceptionHandler MarshalManagedException;

		internal static IntPtr Register (NSObject obj)
		{
			lock (objects) {
				lastHandle += 0x10;
				var handle = new IntPtr (lastHandle);
				objects [handle] = new WeakReference (obj);
				return handle;
			}
		}

		public static NSObject GetNSObject (IntPtr ptr)
		{
			WeakReference obj;
			lock (objects)
				return objects.TryGetValue (ptr, out obj) ? obj.Target as NSObject : null;
		}
	}
}
