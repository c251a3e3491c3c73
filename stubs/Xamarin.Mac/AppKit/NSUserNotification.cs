// Stand-in for Apple's frameworks (Xamarin.Mac): user notifications. Delivering one writes one line
// to standard error (NSUserNotification shown: <Class> "<title>").
using System;
using System.Collections.Generic;
using Foundation;

namespace AppKit
{
	public partial class NSUserNotification : NSObject
	{
		public virtual string Title { get; set; } = string.Empty;
		public virtual string Subtitle { get; set; }
		public virtual string InformativeText { get; set; }
		public virtual string SoundName { get; set; }
	}

	public partial class NSUserNotificationCenter : NSObject
	{
		static readonly NSUserNotificationCenter defaultCenter = new NSUserNotificationCenter ();

		readonly List<NSUserNotification> delivered = new List<NSUserNotification> ();

		public static NSUserNotificationCenter DefaultUserNotificationCenter { get { return defaultCenter; } }

		public virtual NSUserNotification [] DeliveredNotifications { get { return delivered.ToArray (); } }

		public virtual void DeliverNotification (NSUserNotification notification)
		{
			Console.Error.WriteLine ("NSUserNotification shown: " + notification.GetType ().Name + " \"" + notification.Title + "\"");
			delivered.Add (notification);
		}
	}
}
