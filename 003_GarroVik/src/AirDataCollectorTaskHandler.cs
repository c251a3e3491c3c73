/*
 * Declares a callback that takes any object and returns a bool.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
    public delegate bool AirDataCollectorTaskHandler(object objData);
}
