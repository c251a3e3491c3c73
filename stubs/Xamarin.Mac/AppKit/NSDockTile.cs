// Stand-in for Apple's frameworks (Xamarin.Mac): the Dock icon's tile. The badge keeps what is set.
using System;
using Foundation;

namespace AppKit
{
	public partial class NSDockTile : NSObject
	{
		public virtual string BadgeLabel { get; set; }
	}
}
