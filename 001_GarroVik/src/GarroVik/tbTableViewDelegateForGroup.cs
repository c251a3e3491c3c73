/*
 * Defines two NSTableView delegates. tbTableViewDelegateForGroup has no logic of its own: each
 * callback forwards to an optional delegate set by the caller, and the group status from IsGroup
 * also drives row height and whether a row can be selected. TBTableViewDelegateForMulitDevices
 * reads rows from a TBTableViewDataSourceForDevices and builds a TBTableRowView per device, with a
 * background picked by row position. It fills the "device" column cell with the device's online or
 * offline icons, its name and localized status text.
 */
using System;
using System.Drawing;
using System.Linq;
using AppKit;
using Foundation;
using CoreAnimation;
using ObjCRuntime;
using CoreGraphics;
using quameVik.CoreFoundation;
using quameVik.Android;

namespace GarroVik
{
	public class tbTableViewDelegateForGroup:NSTableViewDelegate {


		public delegate bool IsGroupRowHandler(NSTableView tableView,int row);
		public delegate NSTableRowView GetCoreGetRowViewHandler(NSTableView tableView,int row);
		public delegate NSView GetTableCellViewForItemHandler(NSTableView tableView,NSTableColumn tableColumn,int row);

		public tbTableViewDelegateForGroup.GetTableCellViewForItemHandler GetTableCellViewForItem;
		public tbTableViewDelegateForGroup.GetCoreGetRowViewHandler GetCoreGetRowView;
		public tbTableViewDelegateForGroup.IsGroupRowHandler IsGroup;


		public tbTableViewDelegateForGroup ()
		{
		}

		/// <summary>
		/// IsGroup is asked on every height query. Group rows get a fixed height of 24; all other
		/// rows, or every row when IsGroup is unset, use the table's RowHeight.
		/// </summary>
		public override nfloat GetRowHeight (NSTableView tableView, nint row)
		{
			if(IsGroup!=null){
				bool r = IsGroup(tableView,(int)row);
				if(r){
					//分组行的行高
					return 24;
				}
			}
			return tableView.RowHeight;
		}
		
		public override bool IsGroupRow (NSTableView tableView, nint row)
		{
			if(IsGroup!=null){
				return IsGroup(tableView,(int)row);
			}
			return false;
		}

		/// <summary>
		/// Group rows are never selectable; without IsGroup every row is.
		/// </summary>
		public override bool ShouldSelectRow (NSTableView tableView, nint row)
		{
			if(IsGroup!=null)
			return !IsGroup(tableView,(int)row);
			else
			return true;
		}

		public override NSTableRowView CoreGetRowView (NSTableView tableView, nint row)
		{
			if (GetCoreGetRowView != null) {
				return GetCoreGetRowView (tableView, (int)row);
			}
			// Returning null lets NSTableView fall back to its default row view.
			return null;
		}


		public override NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			if (GetTableCellViewForItem != null) {
				return GetTableCellViewForItem (tableView, tableColumn, (int)row);
			}
			return null;
		}

	}


	public class TBTableViewDelegateForMulitDevices:tbTableViewDelegate{

		NSTableView _tableView;

		/// <summary>
		/// Unlike the other two constructors, this one chains to the base's parameterless
		/// constructor and sets no selection handlers.
		/// </summary>
		public TBTableViewDelegateForMulitDevices (NSTableView tableView)
		{
			_tableView = tableView;
		}

		public TBTableViewDelegateForMulitDevices (NSTableView tableView, EventHandler<ShouldSelectRowEventArg> selectionDidChange)
		:base(tableView)
		{
			_tableView = tableView;
			this.SelectionDidChangeEvent=selectionDidChange;
		}

		public TBTableViewDelegateForMulitDevices (NSTableView tableView, EventHandler<ShouldSelectRowEventArg> selectionDidChange, EventHandler<ShouldSelectRowEventArg> selectionShouldChange)
		:base(tableView)
		{
			_tableView = tableView;
			this.SelectionDidChangeEvent=selectionDidChange;
			this.SelectionShouldChangeEvent=selectionShouldChange;
		}

		public override NSTableRowView CoreGetRowView (NSTableView tableView, nint row)
		{
			NSView view = null; 
			try {					
				TBTableViewDataSourceForDevices dataSource = tableView.DataSource as TBTableViewDataSourceForDevices;
				// Only a TBTableViewDataSourceForDevices is supported, and rows past the end of
				// its Items return null.
				if (dataSource == null)
					return null;
				if (row > dataSource.Items.Count - 1)
					return null;

				using (new NSAutoreleasePool()) {
					var dev = dataSource.Items [(int)row];
					string id = dev.DeviceID;
					// Row views are looked up for reuse by the device's DeviceID. A new one is
					// built only when none with that identifier is available, and only a newly
					// built one has its background chosen.
					view = tableView.MakeView (id, tableView);
					if (view == null) {
						TBTableRowView rv = new TBTableRowView ();
						rv.Identifier = id;
						rv.DrawTopLine = false;
						rv.DrawBottomLine = false;
						// Position picks the image: row 0 takes the top image, the last row the
						// bottom one, and the rest the middle one. With a single device, row 0 is
						// also the last row, and the top image wins because it is tested first.
						if (row == 0) {
							rv.NormalBackgroundImage = tbCommon.GetResourceImage ("tbv-bg-top.png");
						} else if (row == dataSource.Items.Count - 1) {
							rv.NormalBackgroundImage = tbCommon.GetResourceImage ("tbv-bg-bottom.png");
						} else {
							rv.NormalBackgroundImage = tbCommon.GetResourceImage ("tbv-bg-middle.png");
						}
						view = rv;
					}
				}

			} catch (Exception ex) {
				Common.LogException (ex.ToString (), "multideviceDelegate_GetCoreGetRowView");
			}
			if (view != null)
				return view as TBTableRowView;

			return null;
		}

		public override NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			NSTableCellView view=null;
			try{

				TBTableViewDataSourceForDevices dataSource=tableView.DataSource as TBTableViewDataSourceForDevices;
				// With a data source of another type this access throws; the catch logs it and
				// null is returned.
				if(row>= dataSource.Items.Count)
					return null;
				
				using(new NSAutoreleasePool()){
					var dev=dataSource.Items[(int)row];
				
					view=tableView.MakeView(tableColumn.Identifier,tableView) as NSTableCellView;
					if(view!=null){
						switch (tableColumn.Identifier){
						case "device":{
								
								// The localized string is split on '|' and indexed by
								// (int)dev.Status below, so it must hold one entry per status
								// value, in enum order.
								var tooltips= tbCommon.GetLocalStrings("Common_Connection_Status").Split('|');
								switch(dev.Status){
								case AirDeviceStatus.Default:
								case AirDeviceStatus.OFFLINE:
									view.ImageView.Image=tbCommon.GetResourceImage("phone_offline.png");break;
								case AirDeviceStatus.LAN:
								case AirDeviceStatus.WAN:
									view.ImageView.Image=tbCommon.GetResourceImage("phone_online.png");break;
								}
								view.TextField.StringValue=dev.Name;

								// Extra subviews are found by identifier: "mobile" is the status
								// label and "imgstate" the status icon. Others are left alone.
								foreach (var subView in view.Subviews) {
									if (!string.IsNullOrEmpty (subView.Identifier)) {
										switch (subView.Identifier) {
										case "mobile":
											var tf = subView as tbILabel;
											tf.NormalTextColor = CommonSetting.GrayColor;
											tf.SelectedTextColor = NSColor.White;
											tf.StringValue = tooltips [(int)dev.Status];
											break;
										case "imgstate":
											switch (dev.Status) {
											case AirDeviceStatus.Default:
											case AirDeviceStatus.OFFLINE:
												(subView as NSImageView).Image = tbCommon.GetResourceImage ("icon_offline.png");
												break;
											case AirDeviceStatus.LAN:
											case AirDeviceStatus.WAN:
												(subView as NSImageView).Image = tbCommon.GetResourceImage ("icon_online.png");
												break;
											}
											break;
										}
									}
								}

								
								}break;
						default:
								break;
						}
						view.Identifier=tableColumn.Identifier;
					}
				}
			}catch(Exception ex){
				Common.LogException(ex.ToString(),"GetViewForItem");
			}
			return view;
		}
	}
}
