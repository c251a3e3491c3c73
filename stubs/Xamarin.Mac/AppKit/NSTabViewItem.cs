// Stand-in for Apple's frameworks (Xamarin.Mac): tab view items keep their label and view.
using System;
using Foundation;

namespace AppKit
{
	public partial class NSTabViewItem : NSObject
	{
		public NSTabViewItem () { }
		public NSTabViewItem (IntPtr handle) : base (handle) { }

		public virtual string Label { get; set; }
		public virtual NSView View { get; set; }
	}
}
