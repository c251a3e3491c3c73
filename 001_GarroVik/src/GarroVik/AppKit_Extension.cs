/*
 * Declares two enums: a mouse button kind (left, right or other) and a vertical or horizontal
 * orientation.
 */
using AppKit;
using Foundation;
using CoreGraphics;
using ObjCRuntime;
using Intents;
using ImageIO;

namespace GarroVik
{
	public enum MouseDownType
    {
        LeftMouseDown,
        RightMouseDown,
        OtherMouseDown,
    }
	public enum CGRectDirectoryEnum
    {
        Vertical,
        Horizontal
    }
}
