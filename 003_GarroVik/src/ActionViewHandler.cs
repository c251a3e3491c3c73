/*
 * Declares an event handler type that receives a sender and ActionViewEventArgs.
 */
using System;

namespace GarroVik
{
    public delegate void ActionViewHandler(Object sender, ActionViewEventArgs e);
}
