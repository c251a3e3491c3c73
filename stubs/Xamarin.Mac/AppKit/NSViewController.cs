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

		public NSViewController (string nibNameOrNull, NSBundle nibBundleOrNull)
		{
			NibName = nibNameOrNull;
			NibBundle = nibBundleOrNull;
		}

		public virtual string NibName { get; private set; }
		public virtual NSBundle NibBundle { get; private set; }
		public virtual NSObject RepresentedObject { get; set; }
		public virtual string Title { get; set; }
		public virtual bool IsViewLoaded { get { return view != null; } }

		public virtual NSView View {
			get {
				if (view == null && !nibLoaded)
					LoadView ();
				return view;
			}
			set { view = value; }
		}

		public virtual void LoadView ()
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
