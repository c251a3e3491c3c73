// Stand-in for Apple's frameworks (Xamarin.Mac): Dlfcn opens a shared library and reads the value
// of one of its symbols, through the system's dlopen and dlsym.
using System;
using System.Runtime.InteropServices;

namespace ObjCRuntime
{
	public static class Dlfcn
	{
		[DllImport ("libdl.so.2", EntryPoint = "dlopen")]
		static extern IntPtr Open (string path, int mode);

		[DllImport ("libdl.so.2", EntryPoint = "dlsym")]
		static extern IntPtr Symbol (IntPtr handle, string symbol);

		// IntPtr.Zero when the library is not on this system.
		public static IntPtr dlopen (string path, int mode) { return Open (path, mode); }

		public static IntPtr GetIntPtr (IntPtr handle, string symbol)
		{
			if (handle == IntPtr.Zero)
				return IntPtr.Zero;
			var address = Symbol (handle, symbol);
			return address == IntPtr.Zero ? IntPtr.Zero : Marshal.ReadIntPtr (address);
		}
	}
}
