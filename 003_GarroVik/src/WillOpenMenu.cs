/*
 * Handler that takes the NSMenu to open and its NSEvent.
 */
using AppKit;

namespace GarroVik
{
	public delegate void WillOpenMenuHandler(NSMenu menu, NSEvent theEvent);
}
