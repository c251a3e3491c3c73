// Stand-in for Apple's frameworks (Xamarin.Mac): NSViewController. Its view comes from a nib the
// first time it is asked for (see NSNib.cs): a plain view, the controller's outlets filled, then
// AwakeFromNib and ViewDidLoad.
using System;
using Foundation;

namespace AppKit
{
	public partial class NSViewController
	{
		NSView view;
		bool nibLoaded;

		// No nib is read: the view is made the first time it is asked for, with the classes that
		// the app's <nibNameOrNull>.xib gives, where it ships one.
		public NSViewController (string nibNameOrNull, NSBundle nibBundleOrNull) { NibName = nibNameOrNull; }

		public virtual string NibName { get; private set; }

		public virtual NSView View {
			get {
				if (view == null && !nibLoaded)
					LoadViewFromNib ();
				return view;
			}
			set { view = value; }
		}

		void LoadViewFromNib ()
		{
			nibLoaded = true;
			var xib = Xib.Read (NibName);
			var type = Nib.DeclaredType (GetType (), "View", typeof (NSView));
			var v = (NSView)Nib.Create (xib == null ? type : xib.RootClass (type, GetType ().Assembly)) ?? new NSView ();
			view = v;
			Nib.Load (this, v, v, xib);
			ViewDidLoad ();
		}

		public virtual void ViewDidLoad () { }
	}
}
