// Stand-in for Apple's frameworks (Xamarin.Mac): key-value observing. The stand-in's properties
// send no change, so an observer is registered and never called.
using System;

namespace Foundation
{
	[Flags]
	public enum NSKeyValueObservingOptions : ulong
	{
		New = 1,
		Old = 2,
		OldNew = 3,
		Initial = 4,
		Prior = 8,
	}

	public partial class NSObject
	{
		public void AddObserver (NSObject observer, NSString keyPath, NSKeyValueObservingOptions options, IntPtr context) { }
		public void RemoveObserver (NSObject observer, string keyPath) { }

		public virtual void ObserveValue (NSString keyPath, NSObject ofObject, NSDictionary change, IntPtr context) { }
	}
}
