// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit types that the windows, views, events and
// menus name and whose members are written in their own files of this folder.
using System;
using Foundation;

namespace AppKit
{
	public partial class NSButton : NSControl { }
	public partial class NSButtonCell { }
	public partial class NSColor : NSObject { }
	public partial class NSFont : NSObject { }
	public partial class NSGraphicsContext : NSObject { }
	public partial class NSImage : NSObject { }
}
