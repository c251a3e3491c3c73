/*
 * A minimal publish/subscribe hub. Each listener object is registered once, and reflection
 * collects its public instance methods named OnEvent that take one parameter. Post calls each such
 * method whose parameter type exactly equals the event's runtime type, synchronously on the
 * caller's thread and while holding the listener-list lock. Base types and interfaces of the event
 * do not match. An exception in one handler is logged, and the remaining handlers still run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GarroVik;
namespace GarroVik
{
	public class EventBus
	{
		private readonly List<EventListener> listeners = new List<EventListener>();
		private static EventBus _instance = null;
		private static readonly object _locker = new object();
		public static EventBus Shares
		{
			get
			{
				if (_instance == null)
				{
					lock (_locker)
					{
						if (_instance == null)
						{
							_instance = new EventBus();
						}
					}
				}
				return _instance;
			}
		}
		public void Register(object listener)
		{
			lock (Shares.listeners)
			{
				// Registration is deduplicated by reference, so registering the same object twice
				// has no effect.
				if (!Shares.listeners.Any(l => l.Listener == listener))
				{
					Shares.listeners.Add(new EventListener(listener));
				}
			}
		}
		public void Unregister(object listener)
		{
			lock (Shares.listeners)
			{
				Shares.listeners.RemoveAll(entry => entry.Listener == listener);
			}
		}
		public void Post(object e)
		{
			try
			{
				lock (Shares.listeners)
				{
					// A snapshot is iterated because the lock is re-entrant: a handler on this
					// thread that calls Register or Unregister would otherwise change the list
					// during enumeration and throw.
					foreach (var entry in Shares.listeners.ToArray())
					{
						foreach (var method in entry.Methods)
						{
							// Exact type match; an event of a derived type does not reach a
							// handler declared for its base type.
							if (method.GetParameters()[0].ParameterType == e.GetType())
							{
								try
								{
									Shares.invoke(entry, method, e);
								}
								catch (Exception ex)
								{
									Log.Warning(ex, "Post");
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Handler exceptions are caught above, so only an error outside a handler ends
				// this post.
				Log.Warning(ex, "Post");
			}
		}
		private void invoke(EventListener listener, MethodInfo method, object e)
		{
			// MethodInfo.Invoke wraps a handler's exception in TargetInvocationException, and that
			// wrapper is what Post logs.
			new Action(() => { method.Invoke(listener.Listener, new[] { e }); }).Invoke();
		}
		private class EventListener
		{
			public readonly object Listener;
			public readonly List<MethodInfo> Methods;
			public EventListener(object listener)
			{
				Listener = listener;
				try
				{
					// Several OnEvent overloads for different event types are all collected, and
					// each post picks among them by parameter type.
					Methods = listener.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
						.Where(m => m.Name == "OnEvent" && m.GetParameters().Length == 1).ToList();
				}
				catch (Exception e)
				{
					Log.Warning(e, "EventListener");
				}
			}
		}
	}
}
