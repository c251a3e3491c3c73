// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's pop-up buttons. Their items are those of
// their menu; they keep which one is selected.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSPopUpButton : NSButton
	{
		public NSPopUpButton () { }
		public NSPopUpButton (CGRect frameRect) : base (frameRect) { }
		public NSPopUpButton (IntPtr handle) : base (handle) { }
		public NSPopUpButton (NSCoder coder) : base (coder) { }
		protected NSPopUpButton (NSObjectFlag t) : base (t) { }

		nint selected = -1;

		public override NSMenu Menu {
			get {
				if (base.Menu == null)
					base.Menu = new NSMenu ();
				return base.Menu;
			}
			set { base.Menu = value; }
		}

		public virtual nint ItemCount { get { return Menu.Count; } }

		public virtual nint IndexOfSelectedItem {
			get { return selected < ItemCount ? selected : (ItemCount > 0 ? 0 : -1); }
		}

		public virtual NSMenuItem ItemAtIndex (nint index) { return Menu.ItemAt (index); }

		public virtual void AddItem (string title)
		{
			Menu.AddItem (new NSMenuItem (title));
		}

		public virtual void AddItems (string [] itemTitles)
		{
			foreach (var title in itemTitles)
				AddItem (title);
		}

		public virtual void RemoveAllItems ()
		{
			Menu.RemoveAllItems ();
			selected = -1;
		}

		public virtual void SelectItem (nint index)
		{
			selected = index >= 0 && index < ItemCount ? index : -1;
		}
	}
}
