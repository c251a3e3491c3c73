// Stand-in for Apple's frameworks (Xamarin.Mac): NSArray, NSMutableArray and NSSet, lists of
// NSObjects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
	public partial class NSArray : NSObject, IEnumerable<NSObject>
	{
		internal readonly List<NSObject> items = new List<NSObject> ();

		public NSArray () { }

		public static NSArray FromStrings (params string [] items)
		{
			var a = new NSArray ();
			foreach (var s in items)
				a.items.Add (s == null ? null : new NSString (s));
			return a;
		}

		public static T [] FromArray<T> (NSArray weakArray) where T : NSObject
		{
			return weakArray == null ? null : weakArray.items.Cast<T> ().ToArray ();
		}

		public static T [] ArrayFromHandle<T> (IntPtr handle) where T : class
		{
			var array = ObjCRuntime.Runtime.GetNSObject (handle) as NSArray;
			return array == null ? null : array.items.Cast<T> ().ToArray ();
		}

		public IntPtr ValueAt (nuint idx) { return items [(int)(ulong)idx].Handle; }

		public nuint Count { get { return (nuint)(ulong)items.Count; } }

		public IEnumerator<NSObject> GetEnumerator () { return items.ToList ().GetEnumerator (); }
		IEnumerator IEnumerable.GetEnumerator () { return GetEnumerator (); }
	}

	public partial class NSMutableArray : NSArray
	{
		public NSMutableArray () { }

		public void Add (NSObject obj) { items.Add (obj); }
	}

	public partial class NSSet : NSObject, IEnumerable<NSObject>
	{
		internal readonly List<NSObject> items = new List<NSObject> ();

		public NSSet () { }

		public nuint Count { get { return (nuint)(ulong)items.Count; } }

		public T [] ToArray<T> () where T : NSObject { return items.OfType<T> ().ToArray (); }

		public IEnumerator<NSObject> GetEnumerator () { return items.ToList ().GetEnumerator (); }
		IEnumerator IEnumerable.GetEnumerator () { return GetEnumerator (); }
	}
}
