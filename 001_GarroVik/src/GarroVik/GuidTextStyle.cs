using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    public class GuidTextStyle
    {
    }
}
