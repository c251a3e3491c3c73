/*
 * Extends the outline view with a WillOpenMenuEvent hook and an option to swap the disclosure
 * triangle images. On systems where IsLessMacOS10x11 is true, the hook is also raised from the
 * right mouse press, using the view's own Menu.
 */
using System;
using Foundation;
using AppKit;

namespace GarroVik
{
	[Register("AirNSOutlineView")]
	public class AirNSOutlineView : NSOutlineView
	{
		void ReleaseDesignerOutlets()
		{
		}
		public bool ChangeDisclosureButton { set; get; }
		public WillOpenMenuHandler WillOpenMenuEvent;
		/// <summary>
		/// Subscribers run before the base call, so they can change the menu before it is shown.
		/// </summary>
		public override void WillOpenMenu(NSMenu menu, NSEvent theEvent)
		{
			if (WillOpenMenuEvent != null)
				WillOpenMenuEvent(menu, theEvent);
			base.WillOpenMenu(menu, theEvent);
		}

		public override NSView MakeView(string identifier, NSObject owner)
		{
			if (ChangeDisclosureButton)
			{
				// Only the disclosure button view gets the custom right and down arrow images. Any
				// other identifier, or a false ChangeDisclosureButton, goes to the plain base call
				// at the end.
				if (identifier.Compare("NSOutlineViewDisclosureButtonKey"))
				{
					var view = base.MakeView(identifier, owner);
					if (view != null)
					{
						var button = view.ToObject<NSButton>();
						button.Image = "icon_arrow_right".LocalImage();
						button.AlternateImage = "icon_arrow_down".LocalImage();
					}
					return view;
				}
			}
			return base.MakeView(identifier, owner);
		}

		public AirNSOutlineView(IntPtr handle) : base(handle)
		{
		}

		public AirNSOutlineView()
		{
		}

		public override void RightMouseDown(NSEvent theEvent)
		{
			// The event is raised here as well as in WillOpenMenu, then the base handling still
			// runs.
			if (SeldeVia.Common.IsLessMacOS10x11())
			{
				if (WillOpenMenuEvent != null)
					WillOpenMenuEvent(this.Menu, theEvent);
			}
			base.RightMouseDown(theEvent);
		}





	}



}
