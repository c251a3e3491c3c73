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

		// No nib is read: the view is made the first time it is asked for.
		public NSViewController (string nibNameOrNull, NSBundle nibBundleOrNull) { }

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
			var v = (NSView)Nib.Create (Nib.DeclaredType (GetType (), "View", typeof (NSView))) ?? new NSView ();
			view = v;
			Nib.Load (this, v, v);
			ViewDidLoad ();
		}

		public virtual void ViewDidLoad () { }
	}
}
