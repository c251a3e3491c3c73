// Stand-in for Apple's frameworks (Xamarin.Mac): user notifications. Delivering one writes a line
// with its class and title to standard error.
using System;

namespace Foundation
{
	public partial class NSUserNotification : NSObject
	{
		public NSUserNotification () { }

		public string Title { get; set; }
		public string InformativeText { get; set; }
		public string SoundName { get; set; }
	}

	public partial class NSUserNotificationCenter : NSObject
	{
		static readonly NSUserNotificationCenter defaultCenter = new NSUserNotificationCenter ();

		public static NSUserNotificationCenter DefaultUserNotificationCenter { get { return defaultCenter; } }

		public void DeliverNotification (NSUserNotification notification)
		{
			Console.Error.WriteLine ("NSUserNotification shown: " + notification.Title + ": " + notification.InformativeText);
		}
	}
}
