// Stand-in for Apple's frameworks (Xamarin.Mac): NSIndexSet, a sorted set of indexes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
	public partial class NSIndexSet : NSObject, IEnumerable<nuint>
	{
		internal readonly SortedSet<ulong> indexes = new SortedSet<ulong> ();

		public NSIndexSet () { }
		public NSIndexSet (nuint value) { indexes.Add ((ulong)value); }
		public NSIndexSet (nint value) { indexes.Add ((ulong)(long)value); }
		public NSIndexSet (int value) { indexes.Add ((ulong)value); }

		public static NSIndexSet FromIndex (nint idx) { return new NSIndexSet (idx); }

		public static NSIndexSet FromArray (nuint [] items)
		{
			var set = new NSIndexSet ();
			foreach (var i in items)
				set.indexes.Add ((ulong)i);
			return set;
		}

		public static NSIndexSet FromArray (int [] items)
		{
			var set = new NSIndexSet ();
			foreach (var i in items)
				set.indexes.Add ((ulong)i);
			return set;
		}

		public static NSIndexSet FromNSRange (NSRange indexRange)
		{
			var set = new NSIndexSet ();
			for (long i = 0; i < (long)indexRange.Length; i++)
				set.indexes.Add ((ulong)((long)indexRange.Location + i));
			return set;
		}

		public nuint Count { get { return (nuint)(ulong)indexes.Count; } }
		public nuint FirstIndex { get { return indexes.Count == 0 ? (nuint)ulong.MaxValue : (nuint)indexes.Min; } }

		public IEnumerator<nuint> GetEnumerator () { return indexes.Select (i => (nuint)i).ToList ().GetEnumerator (); }
		IEnumerator IEnumerable.GetEnumerator () { return GetEnumerator (); }
	}
}
