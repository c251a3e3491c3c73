using AppKit;
using CoreGraphics;
using System;
using Foundation;
using System.Collections.Generic;

namespace GarroVik
{
	/// <summary>
	/// Custom view for one text entry of a single-choice popup menu, with a check image shown
	/// on the chosen entry. A click chooses its menu item, switches the others off, closes the
	/// menu and raises StateChanged.
	/// </summary>
	public class tbCustomMenuItemView : NSView
	{
		#region Public events
		public event EventHandler StateChanged = delegate { };
		#endregion

		#region Private fields
		bool _blnMouseDown;
		NSMenuItem _menuItem;
		#endregion

		#region Public properties
		public string Title { get; set; }
		public NSImage CheckImage { get; set; }
		public NSFont Font { get; set; }
		public List<tbCustomMenuItemView> MenuItemViews { get; set; }

		public NSMenuItem MenuItem
		{
			get
			{
				return _menuItem;
			}
		}
		#endregion

		#region Constructors
		public tbCustomMenuItemView(IntPtr handle) : base(handle)
		{
		}

		public tbCustomMenuItemView(string title, NSImage checkImage, NSMenuItem menuItem, NSFont font)
		{
			Title = title;
			CheckImage = checkImage;
			_menuItem = menuItem;
			Font = font;
		}
		#endregion

		public override void MouseUp(NSEvent theEvent)
		{
			if (_blnMouseDown)
			{
				_blnMouseDown = false;
				foreach (NSMenuItem item in _menuItem.Menu.ItemArray())
				{
					if (item.Tag != _menuItem.Tag)
					{
						item.State = NSCellStateValue.Off;
					}
				}
				_menuItem.State = NSCellStateValue.On;
				// Closes the menu by hand, as a custom view does not close it on click.
				_menuItem.Menu.CancelTracking();
				StateChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public override void MouseDown(NSEvent theEvent)
		{
			_blnMouseDown = true;
		}
	}
}
