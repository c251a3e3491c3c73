/*
 * Handler that returns an integer height for a given table row.
 */
using System;
using AppKit;

namespace GarroVik
{
	public delegate System.Int32 GetRowHeightHandler(NSTableView tableView, Int32 row);
}
