/*
 * Handler that updates a row's subview, given the sender, the item, the view and the row.
 */
using System;
using Foundation;
using AppKit;

namespace GarroVik
{
	public delegate void UpdateRowColumnSubViewHandler(System.Object sender, NSObject item, NSView subView, System.nint row);
}
