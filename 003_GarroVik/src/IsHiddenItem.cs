/*
 * Predicate that tells whether a table row is hidden.
 */
using System;
using AppKit;


namespace GarroVik
{
	public delegate bool IsHiddenItemHandler(NSTableView tableView, System.Int32 row);
}
