/*
 * Contract for a selectable control that holds paired images and text colors for its selected and
 * normal states, plus a read-only type string.
 */
using AppKit;
using Foundation;

namespace GarroVik
{
    public interface IControl
    {
        bool IsSelected { get; set; }
        NSImage SelectedImage { get; set; }
        NSImage NormalImage { get; set; }
        NSColor SelectedTextColor { get; set; }
        NSColor NormalTextColor { get; set; }

        string ControlType { get; }
    }
}
