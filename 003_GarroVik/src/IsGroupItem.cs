/*
 * Predicate that tells whether a table row is a group row.
 */
using System;
using AppKit;

namespace GarroVik
{
	public delegate bool IsGroupItemHandler(NSTableView tableView, System.Int32 row);
}
