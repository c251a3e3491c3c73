// Stand-in for Apple's frameworks (Xamarin.Mac): NSWindowController. Its window comes from a nib
// the first time it is asked for (see NSNib.cs): a plain window, the controller's outlets filled,
// then AwakeFromNib and WindowDidLoad.
using System;
using Foundation;

namespace AppKit
{
	public partial class NSWindowController
	{
		NSWindow window;
		bool nibLoaded;

		// No nib is read: the window is made the first time it is asked for, with the classes that
		// the app's <windowNibName>.xib gives, where it ships one.
		public NSWindowController (string windowNibName) { WindowNibName = windowNibName; }
		public NSWindowController (string windowNibName, NSObject owner) { WindowNibName = windowNibName; }
		public NSWindowController (NSWindow window) { Window = window; }

		public virtual string WindowNibName { get; private set; }
		public virtual bool ShouldCascadeWindows { get; set; } = true;
		public virtual bool IsWindowLoaded { get { return window != null; } }

		public virtual NSWindow Window {
			get {
				if (window == null && !nibLoaded)
					LoadWindowFromNib ();
				return window;
			}
			set {
				window = value;
				if (value != null)
					value.WindowController = this;
			}
		}

		void LoadWindowFromNib ()
		{
			nibLoaded = true;
			var xib = Xib.Read (WindowNibName);
			var type = Nib.DeclaredType (GetType (), "Window", typeof (NSWindow));
			var w = (NSWindow)Nib.Create (xib == null ? type : xib.RootClass (type, GetType ().Assembly)) ?? new NSWindow ();
			Window = w;
			var content = xib == null ? null : xib.ContentViewClass (GetType ().Assembly);
			if (content != null)
				w.ContentView = (NSView)Nib.Create (content);
			Nib.Load (this, w, w.ContentView, xib);
			WindowDidLoad ();
		}

		public virtual void WindowDidLoad () { }

		public virtual void ShowWindow (NSObject sender)
		{
			var w = Window;
			if (w != null)
				w.MakeKeyAndOrderFront (sender);
		}

		public virtual void Close ()
		{
			if (window != null)
				window.Close ();
		}
	}
}
