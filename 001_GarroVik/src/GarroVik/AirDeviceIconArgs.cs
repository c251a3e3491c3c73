/*
 * Carries a device together with its icon to event handlers, either as a loaded NSImage or as the
 * path of an image file. Each constructor fills one of the two and leaves the other null.
 */
using System;
using AppKit;

namespace GarroVik
{
    /// <summary>
    /// Air device icon arg.
    /// </summary>
    public class AirDeviceIconArgs : EventArgs
    {
        public AirDevice Device { get; set; }

        public NSImage Icon { get; set; }

        public AirDeviceIconArgs(AirDevice dev, NSImage icon)
        {
            Device = dev;
            Icon = icon;
        }

        public AirDeviceIconArgs(AirDevice dev, string imgfile)
        {
            Device = dev;
            DeviceImageFile = imgfile;
        }

        public string DeviceImageFile { get; set; }
    }
}
