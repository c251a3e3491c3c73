/*
 * Contract for a window controller with an Object notify payload, an identifier, a busy flag, a
 * moved state, and Refresh, which takes a new payload.
 */
using System;
using AppKit;

namespace GarroVik
{
    public interface IWindowController
    {
        Object Notify { get; set; }
        String Identifier { get; set; }
        bool IsBusy { get; set; }
        bool HasDidMoved { get; }

        NSWindowController MainController { get; set; }

        void Refresh(Object notify);
    }
}
