// Stand-in for Apple's frameworks (Xamarin.Mac): NSDate, a point in time.
using System;

namespace Foundation
{
	public partial class NSDate : NSObject
	{
		public NSDate () : this (DateTime.UtcNow) { }

		internal NSDate (DateTime utc) { Utc = utc; }

		// The point in time, in UTC.
		internal DateTime Utc { get; private set; }

		public static NSDate DistantFuture { get { return new NSDate (DateTime.MaxValue); } }

		public static NSDate FromTimeIntervalSinceNow (double secs)
		{
			return new NSDate (DateTime.UtcNow.AddSeconds (secs));
		}
	}
}
