// Stand-in for Apple's frameworks (Xamarin.Mac): menus. A menu keeps its items; a menu popped up
// writes one line to standard error (NSMenu shown: <Class> "<title>") and is kept as PoppedUp, for
// a click on one of its items, until it closes (CancelTracking) or another pops up.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public partial class NSMenu : NSObject
	{
		readonly List<NSMenuItem> items = new List<NSMenuItem> ();

		public NSMenu () : this (string.Empty) { }
		public NSMenu (string aTitle) { Title = aTitle; }
		public NSMenu (IntPtr handle) : base (handle) { }

		public virtual string Title { get; set; }
		public virtual bool AutoEnablesItems { get; set; } = true;
		public virtual NSMenuDelegate Delegate { get; set; }

		public virtual NSFont Font { get; set; }

		// Menus are not laid out here: a menu has no size.
		public virtual CGSize Size { get { return CGSize.Empty; } }

		public virtual nint Count { get { return items.Count; } }
		public virtual NSMenuItem [] Items { get { return items.ToArray (); } }
		public virtual NSMenuItem [] ItemArray () { return items.ToArray (); }
		public virtual NSMenuItem ItemAt (nint index) { return index >= 0 && index < items.Count ? items [(int)index] : null; }

		public virtual void AddItem (NSMenuItem newItem)
		{
			items.Add (newItem);
			newItem.Menu = this;
		}

		public virtual void RemoveItemAt (nint index)
		{
			items [(int)index].Menu = null;
			items.RemoveAt ((int)index);
		}

		public virtual void RemoveAllItems ()
		{
			foreach (var item in items)
				item.Menu = null;
			items.Clear ();
		}

		public static NSMenu PoppedUp { get; private set; }

		public virtual void CancelTracking ()
		{
			if (PoppedUp == this)
				PoppedUp = null;
		}

		public static void PopUpContextMenu (NSMenu menu, NSEvent theEvent, NSView view)
		{
			Console.Error.WriteLine ("NSMenu shown: " + menu.GetType ().Name + " \"" + menu.Title + "\"");
			PoppedUp = menu;
		}
	}

	public partial class NSMenuDelegate : NSObject
	{
		public virtual void MenuDidClose (NSMenu menu) { }
	}

	public partial class NSMenuItem : NSObject
	{
		public NSMenuItem () : this (string.Empty) { }
		public NSMenuItem (string title) : this (title, string.Empty) { }
		public NSMenuItem (string title, string charCode) { Title = title; KeyEquivalent = charCode; }
		public NSMenuItem (string title, string charCode, EventHandler handler) : this (title, charCode) { Activated += handler; }
		public NSMenuItem (string title, EventHandler handler) : this (title, string.Empty, handler) { }
		public NSMenuItem (string title, Selector selectorAction, string charCode) : this (title, charCode) { Action = selectorAction; }
		public NSMenuItem (IntPtr handle) : base (handle) { }

		public static NSMenuItem SeparatorItem { get { return new NSMenuItem { IsSeparatorItem = true }; } }

		public virtual string Title { get; set; }
		public virtual string KeyEquivalent { get; set; }
		public virtual string Identifier { get; set; }
		public virtual nint Tag { get; set; }
		public virtual bool Hidden { get; set; }
		public virtual bool Enabled { get; set; } = true;
		public virtual bool IsSeparatorItem { get; private set; }
		public virtual Selector Action { get; set; }
		public virtual NSObject Target { get; set; }
		public virtual NSObject RepresentedObject { get; set; }
		public virtual NSMenu Menu { get; internal set; }

		public virtual NSMenu Submenu { get; set; }
		public virtual NSView View { get; set; }
		public virtual NSImage Image { get; set; }
		public virtual bool Alternate { get; set; }
		public virtual NSAttributedString AttributedTitle { get; set; }
		public virtual NSCellStateValue State { get; set; }

		public event EventHandler Activated;
	}
}
