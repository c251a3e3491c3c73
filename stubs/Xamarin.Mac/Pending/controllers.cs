// Stand-in for Apple's frameworks (Xamarin.Mac): members that the main window's controllers call, for the lead to merge.
using System;
using Foundation;

namespace AppKit
{
	public partial class NSApplication
	{
		NSDockTile dockTile;

		public virtual NSDockTile DockTile { get { return dockTile ?? (dockTile = new NSDockTile ()); } }
	}

	// The Dock icon's tile: the badge keeps what is set.
	public partial class NSDockTile : NSObject
	{
		public virtual string BadgeLabel { get; set; }
	}
}
