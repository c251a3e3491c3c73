/*
 * Abstract base for AppKit menu delegates whose MenuDidClose override does nothing, so subclasses
 * need not handle it.
 */
using System.Net.Sockets;
using System.Timers;
using System.Collections.Concurrent;

using Foundation;
using AppKit;
using ObjCRuntime;

using quameVik.Android;
using quameVik.Device;
using WebSocket4Net;

namespace GarroVik
{
    public abstract class tbNSMenuDelegate : NSMenuDelegate
    {
        protected tbNSMenuDelegate() { }
        public override void MenuDidClose(NSMenu menu)
        {

        }
    }
}
