using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    public class tbNSMenuItem : NSMenuItem
    {
    }
}
