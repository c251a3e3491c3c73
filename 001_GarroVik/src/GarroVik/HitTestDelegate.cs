/*
 * Handler that takes a CGPoint and returns an NSView.
 */
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    public delegate NSView HitTestDelegate(CGPoint aPoint);
}
