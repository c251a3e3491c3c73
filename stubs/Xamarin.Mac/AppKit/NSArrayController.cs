// Stand-in for Apple's frameworks (Xamarin.Mac): array controllers. Nothing binds to one here; it
// keeps the objects added to it, in order.
using System;
using System.Collections.Generic;
using Foundation;

namespace AppKit
{
	public partial class NSArrayController : NSObject
	{
		readonly List<NSObject> objects = new List<NSObject> ();

		public NSArrayController () { }
		public NSArrayController (IntPtr handle) : base (handle) { }

		public virtual void AddObject (NSObject aObject) { objects.Add (aObject); }

		public virtual NSObject [] ArrangedObjects () { return objects.ToArray (); }
	}
}
