/*
 * Handler that receives an NSEvent and returns a bool.
 */
using AppKit;

namespace GarroVik
{
    public delegate bool KeyEquivalentEventhandler(NSEvent theEvent);
}
