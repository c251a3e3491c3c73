// Stand-in for Apple's frameworks (Xamarin.Mac): NSRange, a location and a length, and NSValue
// that boxes one.
using System;

namespace Foundation
{
	public struct NSRange : IEquatable<NSRange>
	{
		public nint Location;
		public nint Length;

		public static readonly nint NotFound = long.MaxValue;

		public NSRange (nint start, nint len)
		{
			Location = start;
			Length = len;
		}

		public bool Equals (NSRange other) { return Location == other.Location && Length == other.Length; }
		public override bool Equals (object obj) { return obj is NSRange && Equals ((NSRange)obj); }
		public override int GetHashCode () { return Location.GetHashCode () ^ Length.GetHashCode (); }
		public override string ToString () { return string.Format ("[Location={0}, Length={1}]", Location, Length); }
	}

	public partial class NSValue : NSObject
	{
		public static NSValue FromRange (NSRange range) { return new NSValue { RangeValue = range }; }

		public NSRange RangeValue { get; private set; }
	}
}
