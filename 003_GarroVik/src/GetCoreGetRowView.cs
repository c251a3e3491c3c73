/*
 * Handler that returns the row view for a given table row index.
 */
using System;
using AppKit;

namespace GarroVik
{
	public delegate NSTableRowView GetCoreGetRowViewHandler(NSTableView tableView, Int32 row);
}
