// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's pop-up buttons. They keep a list of item
// titles and the selected one.
using System;
using System.Collections.Generic;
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

		readonly List<string> itemTitles = new List<string> ();
		nint selected = -1;

		public virtual nint ItemCount { get { return itemTitles.Count; } }
		public virtual string [] ItemTitles () { return itemTitles.ToArray (); }
		public virtual nint IndexOfSelectedItem { get { return selected; } }

		public virtual string TitleOfSelectedItem {
			get { return selected < 0 ? null : itemTitles [(int)selected]; }
		}

		public virtual void AddItem (string title)
		{
			itemTitles.Add (title);
			if (selected < 0)
				selected = 0;
		}

		public virtual void AddItems (string [] itemTitles)
		{
			foreach (var title in itemTitles)
				AddItem (title);
		}

		public virtual void RemoveAllItems ()
		{
			itemTitles.Clear ();
			selected = -1;
		}

		public virtual void SelectItem (nint index)
		{
			selected = index >= 0 && index < itemTitles.Count ? index : -1;
		}

		public virtual void SelectItem (string title)
		{
			selected = itemTitles.IndexOf (title);
		}
	}
}
