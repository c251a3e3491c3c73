// Stand-in for Apple's frameworks (Xamarin.Mac): NSObject, the root of the Foundation and AppKit
// types. It runs code on the main loop and calls [Export]ed methods by selector name.
using System;
using System.Reflection;
using ObjCRuntime;

namespace Foundation
{
	[Register ("NSObject", true)]
	public partial class NSObject : IDisposable, IEquatable<NSObject>
	{
		public NSObject () { }
		public NSObject (IntPtr handle) { Handle = handle; }
		public NSObject (NSCoder coder) { }
		protected NSObject (NSObjectFlag t) { }

		IntPtr handle;

		// An object gets its handle when one is first asked for; Runtime.GetNSObject finds it by it.
		public IntPtr Handle {
			get {
				if (handle == IntPtr.Zero)
					handle = Runtime.Register (this);
				return handle;
			}
			protected set { handle = value; }
		}

		public static bool IsNewRefcountEnabled () { return true; }

		public void InvokeOnMainThread (Action action) { MainLoop.Invoke (action); }
		public void BeginInvokeOnMainThread (Action action) { MainLoop.Post (action); }
		public static void InvokeInBackground (Action action) { System.Threading.ThreadPool.QueueUserWorkItem (_ => action ()); }

		public virtual void PerformSelector (Selector selector, NSObject withObject, double afterDelay)
		{
			MainLoop.PostAfter (afterDelay, () => CallExported (selector, withObject));
		}

		public virtual void PerformSelector (Selector selector, NSObject withObject, bool waitUntilDone)
		{
			if (waitUntilDone)
				MainLoop.Invoke (() => CallExported (selector, withObject));
			else
				MainLoop.Post (() => CallExported (selector, withObject));
		}

		// Runs on the thread's run loop; the current thread runs it at once when waiting for it.
		public virtual void PerformSelector (Selector selector, NSThread onThread, NSObject withObject, bool waitUntilDone)
		{
			var loop = onThread.RunLoop;
			if (loop == NSRunLoop.Main) {
				PerformSelector (selector, withObject, waitUntilDone);
				return;
			}
			if (!waitUntilDone) {
				loop.Perform (() => CallExported (selector, withObject));
				return;
			}
			if (onThread == NSThread.Current) {
				CallExported (selector, withObject);
				return;
			}
			using (var done = new System.Threading.ManualResetEventSlim ()) {
				Exception error = null;
				loop.Perform (() => {
					try { CallExported (selector, withObject); } catch (Exception e) { error = e; } finally { done.Set (); }
				});
				done.Wait ();
				if (error != null)
					throw error;
			}
		}

		public virtual NSObject PerformSelector (Selector selector)
		{
			return CallExported (selector, null) as NSObject;
		}

		public virtual bool RespondsToSelector (Selector selector)
		{
			return selector != null && FindExported (GetType (), selector.Name) != null;
		}

		// Calls the method of this object whose [Export] name is the selector's name.
		internal object CallExported (Selector selector, NSObject withObject)
		{
			var method = FindExported (GetType (), selector.Name);
			if (method == null)
				throw new InvalidOperationException (GetType ().Name + " does not respond to " + selector.Name);
			var args = method.GetParameters ().Length == 0 ? new object [0] : new object [] { withObject };
			return method.Invoke (this, args);
		}

		static MethodInfo FindExported (Type type, string name)
		{
			for (var t = type; t != null; t = t.BaseType) {
				foreach (var m in t.GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					var export = m.GetCustomAttribute<ExportAttribute> ();
					if (export != null && (export.Selector == name || export.Selector + ":" == name || export.Selector == name + ":"))
						return m;
				}
			}
			return null;
		}

		public virtual void AwakeFromNib () { }

		public virtual NSObject ValueForKey (NSString key) { return null; }
		public virtual void SetValueForKey (NSObject value, NSString key) { }

		public virtual string Description { get { return ToString (); } }
		public virtual NSObject Copy () { return (NSObject)MemberwiseClone (); }
		public virtual NSObject MutableCopy () { return (NSObject)MemberwiseClone (); }

		public bool Equals (NSObject other) { return Equals ((object)other); }
		public virtual bool IsEqual (NSObject anObject) { return Equals ((object)anObject); }

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}

		protected virtual void Dispose (bool disposing) { }
	}

	public class NSObjectFlag
	{
		public static readonly NSObjectFlag Empty = null;
	}

	public partial class NSCoder : NSObject
	{
	}

	public sealed class NSAutoreleasePool : NSObject
	{
	}
}
