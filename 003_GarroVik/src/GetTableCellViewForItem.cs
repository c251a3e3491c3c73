/*
 * Handler that returns the cell view for a table column and row.
 */
using System;
using AppKit;

namespace GarroVik
{
	public delegate NSView GetTableCellViewForItemHandler(NSTableView tableView, NSTableColumn tableColumn, System.Int32 row);
}
