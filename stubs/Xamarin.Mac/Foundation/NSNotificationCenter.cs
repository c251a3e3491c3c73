// Stand-in for Apple's frameworks (Xamarin.Mac): NSNotificationCenter delivers each posted
// notification to the observers of its name (and object), on the thread that posts it.
using System;
using System.Collections.Generic;
using System.Linq;
using ObjCRuntime;

namespace Foundation
{
	public partial class NSNotificationCenter : NSObject
	{
		static readonly NSNotificationCenter defaultCenter = new NSNotificationCenter ();

		class Observer
		{
			public NSObject Target;
			public string Name;
			public NSObject Object;
			public Action<NSNotification> Handler;
		}

		readonly List<Observer> observers = new List<Observer> ();

		public static NSNotificationCenter DefaultCenter { get { return defaultCenter; } }

		public NSObject AddObserver (NSString aName, Action<NSNotification> notify, NSObject fromObject = null)
		{
			var token = new NSObject ();
			lock (observers)
				observers.Add (new Observer { Target = token, Name = aName, Object = fromObject, Handler = notify });
			return token;
		}

		public void AddObserver (NSObject observer, Selector aSelector, NSString aName, NSObject anObject)
		{
			lock (observers)
				observers.Add (new Observer { Target = observer, Name = aName, Object = anObject, Handler = n => observer.CallExported (aSelector, n) });
		}

		void PostNotification (NSNotification notification)
		{
			List<Observer> matching;
			lock (observers)
				matching = observers.Where (o => (o.Name == null || o.Name == notification.Name) && (o.Object == null || o.Object == notification.Object)).ToList ();
			foreach (var o in matching)
				o.Handler (notification);
		}

		public void PostNotificationName (string aName, NSObject anObject) { PostNotificationName (aName, anObject, null); }

		public void PostNotificationName (string aName, NSObject anObject, NSDictionary aUserInfo)
		{
			PostNotification (NSNotification.FromName (aName, anObject, aUserInfo));
		}
	}
}
