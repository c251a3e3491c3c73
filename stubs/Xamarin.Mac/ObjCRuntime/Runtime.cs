// Stand-in for Apple's frameworks (Xamarin.Mac): ObjCRuntime.Runtime. No exception crosses into
// Objective-C code here, so MarshalManagedException is never raised.
using System;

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
		public static event MarshalManagedExceptionHandler MarshalManagedException;
	}
}
