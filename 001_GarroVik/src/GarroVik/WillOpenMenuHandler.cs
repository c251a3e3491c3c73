/*
 * Callback signature that receives the NSMenu about to open and the NSEvent that triggered it.
 */
using AppKit;

namespace GarroVik
{
    public delegate void WillOpenMenuHandler(NSMenu menu, NSEvent theEvent);
}
