/*
 * Callback signature for updating a row's subview, given the sender, the item, the view and the
 * row index.
 */
using System;

using Foundation;
using AppKit;

namespace GarroVik
{
    public delegate void UpdateRowColumnSubViewHandler(object sender, NSObject item, NSView subView, nint row);
}
