using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    public class PhotoViewController : NSViewController
    {
    }
}
