/*
 * Supplies an AppKit table of dial numbers with its data source and delegate. The data source only
 * holds a list of DialNumberItem. The delegate reads that list back through tableView.DataSource,
 * so it returns no view unless the table's data source is TBTableViewDataSourceForDialNumber.
 * CoreGetRowView reuses or creates a white TBTableRowView for each row, and GetViewForItem fills
 * the "dial" column's cell by looking up its subviews by Identifier and styling them from the
 * item's State and IsSelected. Exceptions in either method are logged, and whatever view was built
 * so far is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;

#region pretty code
namespace GarroVik
{
	public class TBTableViewDataSourceForDialNumber : TBTableViewDataSource<DialNumberItem>
	{
		public TBTableViewDataSourceForDialNumber ()
		{
		}

		/// <summary>
		/// The given list is kept as the Items list; nothing is copied.
		/// </summary>
		public TBTableViewDataSourceForDialNumber (List<DialNumberItem> items)
		{
			Items = items;
		}
	}

	public class tbTableViewDelegateForDialNumber : tbTableViewDelegate
	{
		public tbTableViewDelegateForDialNumber (NSTableView tableView) : base (tableView)
		{
		}

		/// <summary>
		/// Returns null for out-of-range rows or a missing or foreign data source.
		/// </summary>
		public override NSTableRowView CoreGetRowView (NSTableView tableView, nint row)
		{
			NSView rowView = null;
			try {
				if (tableView.DataSource == null) {
					return null;
				}
				TBTableViewDataSourceForDialNumber ds = tableView.DataSource as TBTableViewDataSourceForDialNumber;
				if (ds == null || row >= ds.Count) {
					return null;
				}
				// A row can be inside the item list yet beyond the table's current row count; that
				// case is rejected as well.
				if (row >= tableView.RowCount) {
					return null;
				}

				// The item's number is the reuse identifier, so a queued view is found only for a
				// row showing the same number.
				string identifier = ds.Items [(int)row].Number;
				TBTableRowView dataView = null;
				rowView = tableView.MakeView (identifier, tableView);
				// MakeView gives null when nothing is available for that identifier, so a new row
				// view is created.
				if (rowView == null) {
					dataView = new TBTableRowView ();
					rowView = dataView;
				} else {
					dataView = rowView as TBTableRowView;
				}
				// Reset clears whatever a reused view carried before the fixed white styling is
				// applied.
				dataView.Reset ();
				dataView.IsCustomRow = true;
				dataView.CustomBackgroudColor = ThemeColor.White;
				dataView.AllowsDrawBackground = true;
				dataView.SelectedBackgroundColor = ThemeColor.White;
				(rowView as TBTableRowView).Identifier = identifier;
			} catch (Exception e) {
				Log.Warning (e, "tbTableViewDelegateForDevicesEx.CoreGetRowView");
			}
			// After an exception rowView may still be null, which is returned as no view.
			if (rowView == null) {
				return null;
			}
			return rowView as TBTableRowView;
		}

		public override NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			// Columns without an identifier get no cell.
			if (tableColumn == null || tableColumn.Identifier == null) {
				return null;
			}
			NSTableCellView cellView = null;
			try {
				TBTableViewDataSourceForDialNumber ds = tableView.DataSource as TBTableViewDataSourceForDialNumber;
				if (ds == null || row >= ds.Count) {
					return null;
				}
				// The pool releases temporary native objects made while filling this cell.
				using (NSAutoreleasePool pool = new NSAutoreleasePool ()) {
					DialNumberItem item = ds.Items [(int)row];
					cellView = tableView.MakeView (tableColumn.Identifier, tableView) as NSTableCellView;
					// Ready and Calling both count as active: the arrow image is shown and the
					// border turns orange.
					var hasCalling = item.State == CallStateEnum.Calling || item.State == CallStateEnum.Ready;
					if (cellView != null) {
						switch (tableColumn.Identifier) {
						// Only the "dial" column is filled; any other column gets its cell back as
						// MakeView made it.
						case "dial":
							foreach (var cView in cellView.Subviews) {
								// Subviews without an identifier are left as they are.
								if (cView.Identifier.IsNotEmpty ()) {
									switch (cView.Identifier) {
									case "instruction":
										cView.Hidden = !hasCalling;
										var imgIns = cView.ToObject<NSImageView> ();
										if (hasCalling) {
											imgIns.Image = "ic_dial_arrows.png".LocalImage ();
										} else {
											imgIns.Image = null;
										}
										break;
									case "number":
										var tf = cView.ToObject<NSTextField> ();
										tf.StringValue = item.Number;
										tf.TextColor = ThemeColor.GrayTextColor;
										break;
									case "subview":
										var whiteView = cView.ToObject<WhiteView> ();
										whiteView.AllowsScrollWheel = true;
										// A border is drawn when active or selected, and then the
										// bottom separator line is dropped; otherwise only the
										// bottom line separates rows.
										whiteView.DrawOuterBorder = hasCalling ? true : item.IsSelected;
										if (whiteView.DrawOuterBorder) {
											whiteView.DrawLineBorder = DrawLineBorder_Enum.None;
										} else {
											whiteView.DrawLineBorder = DrawLineBorder_Enum.Bottom;
										}
										// Active beats selected: a Ready item that is also
										// selected gets a white background and an orange border.
										if (hasCalling) {
											whiteView.BackgroundColor = ThemeColor.White;
											whiteView.OuterBorderColor = ThemeColor.OrangeColor;
										} else if (item.IsSelected) {
											whiteView.BackgroundColor = ThemeColor.TableRowSelectedBackgroundColor;
											whiteView.OuterBorderColor = ThemeColor.TableRowSelectedBackgroundColor;
										} else {
											whiteView.BackgroundColor = ThemeColor.White;
											whiteView.OuterBorderColor = ThemeColor.LineColor;
										}
										whiteView.CornerRadius = 4;
										whiteView.LineColor = ThemeColor.LineColor;
										whiteView.NeedsDisplay = true;
										// Frame of the inner view, used below to place its
										// subviews.
										var vRect = cView.Frame;
										foreach (var sView in cView.Subviews) {
											switch (sView.Identifier) {
											case "number":
												var tfNumber = sView.ToObject<NSTextField> ();
												tfNumber.StringValue = item.Number;
												if (item.State == CallStateEnum.Fail) {
													tfNumber.TextColor = ThemeColor.Warn;
												} else {
													tfNumber.TextColor = ThemeColor.BlackTextColor;
												}
												// With no state text (None), the number is centred
												// vertically: a 60-high view and a 20-high field
												// give y = 20. Other states pin it at y = 27, above
												// the state line at y = 8.
												if (item.State == CallStateEnum.None) {
													tfNumber.Frame = new CoreGraphics.CGRect (6, (vRect.Height - tfNumber.Frame.Height) / 2, tfNumber.Frame.Width, tfNumber.Frame.Height).ToInt ();
												} else {
													tfNumber.Frame = new CoreGraphics.CGRect (6, 27, tfNumber.Frame.Width, tfNumber.Frame.Height).ToInt ();
												}
												break;
											case "state":
												// States not handled below, such as None, leave the
												// state text empty.
												var text = "";
												switch (item.State) {
												case CallStateEnum.Fail:
													text = "Common_dialpad_call_fail".LocalString ();
													break;
												case CallStateEnum.Calling:
													text = "Common_dialpad_calling".LocalString ();
													break;
												case CallStateEnum.Ok:
													// An Ok call with zero duration shows the
													// not-connected text instead of a duration.
													if (item.Duration > 0) {
														text = String.Format ("Common_dialpad_duration".LocalString (), DateTimeHelper.FormatDuration (item.Duration));
													} else {
														text = "Common_dialpad_noconnect".LocalString ();
													}
													break;
												case CallStateEnum.Ready:
													text = "Common_dialpad_status".LocalString ();
													break;
												case CallStateEnum.Stop:
													text = "Common_dialpad_call_end".LocalString ();
													break;
												case CallStateEnum.Skip:
													text = "Common_dialpad_call_cancel".LocalString ();
													break;
												}
												var tfState = sView.ToObject<NSTextField> ();
												tfState.StringValue = text;
												tfState.TextColor = ThemeColor.GrayTextColor;
												tfState.Frame = new CoreGraphics.CGRect (7, 8, tfState.Frame.Width, tfState.Frame.Height);
												break;
											case "retry":
												var btnRetry = sView.ToObject<NSButton> ();
												// The retry button is kept hidden here, though still
												// titled and placed at the bottom-right: its x is
												// the view width minus the button width minus 2.
												btnRetry.Hidden = true;
												btnRetry.Title = "Common_Retry".LocalString ();
												btnRetry.SizeToFit ();
												btnRetry.SetTextColor (ThemeColor.LinkUrlColor);
												btnRetry.Frame = new CoreGraphics.CGRect (vRect.Width - btnRetry.Frame.Width - 2, vRect.Height - btnRetry.Frame.Height - 4, btnRetry.Frame.Width, btnRetry.Frame.Height);
												break;
											default:
												// Inner subviews with other identifiers are hidden.
												sView.Hidden = true;
												break;
											}
										}
										break;
									default:
										// Top-level subviews with other identifiers are hidden.
										cView.Hidden = true;
										break;
									}
								}
							}
							break;
						}
					}
				}
			} catch (Exception e) {
				Log.Warning (e, "TBTableViewDelegateForDevicesEx.GetViewForItem");
			}
			// Returned even if an exception stopped the filling partway.
			return cellView;
		}
	}
}
#endregion
