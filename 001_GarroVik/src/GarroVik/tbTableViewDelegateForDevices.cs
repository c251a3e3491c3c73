/*
 * Supplies row views and cell views for a macOS table of LAN devices, nearby peers and friends,
 * reading each row's item from the TBTableViewDataSourceForDevices attached to the table.
 * CoreGetRowView reuses or creates a TBTableRowView keyed by the device ID and marks group rows.
 * GetViewForItem fills a recycled cell: group rows show only the subview named "index", and
 * ordinary rows configure each named subview for the device. IsFromMenubar switches on task
 * progress and status text and moves the fixed frames of the name, status and action views. Both
 * methods log and swallow exceptions, returning whatever view they hold at that point.
 */
using System;
using AppKit;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using System.Drawing;
using CoreGraphics;
using System.Reflection;
using Serilog;

namespace GarroVik
{
	/// <summary>
	/// Table delegate for device rows; the selection handlers passed to the constructors go into
	/// the base class's SelectionDidChangeEvent and SelectionShouldChangeEvent.
	/// </summary>
	public class tbTableViewDelegateForDevices : tbTableViewDelegate 
	{
        static Dictionary<string, int> deviceCounts;

		/// <summary>
		/// Keeps the table view in _tableView and registers only the did-change handler, so no
		/// should-change handler is set by this overload.
		/// </summary>
		public tbTableViewDelegateForDevices(NSTableView tableView, EventHandler<ShouldSelectRowEventArg> selectionDidChange)
			:base(tableView)
        {
			_tableView = tableView;
			this.SelectionDidChangeEvent = selectionDidChange;
        }

        /// <summary>
        /// Same as the two-argument constructor, but also registers a handler that is consulted
        /// before the selection changes.
        /// </summary>
        public tbTableViewDelegateForDevices(NSTableView tableView, EventHandler<ShouldSelectRowEventArg> selectionDidChange, EventHandler<ShouldSelectRowEventArg> selectionShouldChange)
            :base(tableView)
		{
			_tableView = tableView;
			this.SelectionDidChangeEvent = selectionDidChange;
            this.SelectionShouldChangeEvent = selectionShouldChange;
		}

        /// <summary>
        /// Read on every GetViewForItem call, so it must be set before the table asks for its
        /// cells; when true, rows can show task progress and status text, and action buttons get
        /// menubar positions.
        /// </summary>
        public bool IsFromMenubar { get; set; }

		/// <summary>
		/// Builds or recycles the row container for one device; returns null when there is no data
		/// source, or when the row is past either the data source's Count or the table's RowCount.
		/// </summary>
		public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
		{
            NSView rowView = null;
            try
            {
                if (tableView.DataSource == null)
                    return null;

                // A data source of any other type makes this null, so the Count access below
                // throws, the catch logs it and null is returned.
                var dataSource = tableView.DataSource as TBTableViewDataSourceForDevices;
                if (row >= dataSource.Count)
                    return null;

                if (row > tableView.RowCount - 1)
                    return null;

                var device = dataSource.Items[(int)row];
                // The device ID doubles as the reuse identifier, so each device gets its own row
                // view instead of sharing one among all rows.
                string cellIdentifier = device.DeviceID;

                TBTableRowView reuse = null;
                // MakeView hands back a previously registered view with this identifier if one
                // exists; otherwise a fresh TBTableRowView is created.
                rowView = tableView.MakeView(cellIdentifier, tableView);
                if (rowView == null) 
                {
                    reuse = new TBTableRowView() { };
                    rowView = reuse;
                } 
                else 
                    reuse = rowView as TBTableRowView;

                // Clears whatever state the recycled row carried from an earlier use before the
                // group-row flag is applied.
                reuse.Reset();
                reuse.IsGroupRow = device.IsGroupRow;
                // Tagging the view with the device ID lets the next MakeView call for the same
                // device find and reuse it.
                rowView.Identifier = cellIdentifier;
            }
            catch (Exception e)
            {
                Log.Warning(e, "CoreGetRowView");
            }
            return (rowView != null) ? rowView as TBTableRowView : null;
		}

        /// <summary>
        /// Fills the cell for one row and column; every subview's visibility, text and image is set
        /// on each call because the cell may be a recycled one still showing another device.
        /// </summary>
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			NSTableCellView cellView = null;
            try
            {
                if (tableView.DataSource == null)
                    return null;

                var dataSource = tableView.DataSource as TBTableViewDataSourceForDevices;
                // Unlike CoreGetRowView, this only checks the data source's Count and not the
                // table's RowCount.
                if (row >= dataSource.Count)
                    return null;

                // The using declaration drains this pool when the try block ends, releasing
                // objects autoreleased while the cell is configured.
                using var myPoll = new NSAutoreleasePool();
                var device = dataSource.Items[(int)row];
                // Only friend entries get this cast; friend stays null for every other source and
                // is read only by the "status" subview.
                AirFriend friend = null;
                if (device.TransferFrom == AirTransferFrom.Friend)
                    friend = device as AirFriend;
                // Never changed below, so every label and button in the cell is given IsSelected =
                // false.
                bool isSelected = false;
                // Group rows take their cell from the table's own Identifier rather than the
                // column's, so all columns of a header row get the same kind of cell.
                if(device.IsGroupRow)
                {
                    // group title
                    cellView = tableView.MakeView(tableView.Identifier, tableView) as NSTableCellView;
                    foreach (var item in cellView.Subviews)
                    {
                        if (item.Identifier != null)
                        {
                            // Case-insensitive match: the "index" field shows the group name sized
                            // to fit, and every other identified subview is hidden.
                            if (string.Compare(item.Identifier, "index", true) == 0)
                            {
                                (item as NSTextField).StringValue = device.Name;
                                (item as NSTextField).SizeToFit();
                                item.Hidden = false;
                            }
                            else
                                item.Hidden = true;
                        }
                    }
                }
                else
                {
                    // Ordinary rows need a column identifier to look up a cell; without one the
                    // row gets no view.
                    if (tableColumn.Identifier == null)
                        return null;

                    cellView = tableView.MakeView(tableColumn.Identifier, tableView) as NSTableCellView;
                    if (cellView != null)
                    {
                        // hasTask needs the menubar and a progress other than -1; e.g. progress 40
                        // in the menubar gives hasTask and hasStatus both true, while progress -1
                        // with a non-empty description gives hasTask false and hasStatus true;
                        // outside the menubar both are false.
                        bool hasTask = IsFromMenubar && device.TaskProgressValue != -1;
                        bool hasStatus = IsFromMenubar && (hasTask || !device.TaskDescription.IsEmpty());
                        cellView.Identifier = tableColumn.Identifier;
                        switch (tableColumn.Identifier)
                        {
                            // These three columns share one layout; a cell from any other column
                            // is returned with only its identifier set.
                            case "device":
                            case "nearby":
                            case "friend":
                                // line item
                                foreach (var item in cellView.Subviews)
                                {
                                    // Subviews without an identifier are left untouched.
                                    if (!string.IsNullOrEmpty(item.Identifier))
                                    {
                                        switch (item.Identifier)
                                        {
                                            // device name
                                            case "name":
                                                {
                                                    // Invalid devices hide their name; in the menubar
                                                    // the label is 141 points wide when a task is shown
                                                    // and 173 otherwise, a 32-point difference.
                                                    item.Hidden = !device.IsValid;

                                                    (item as tbILabel).NormalTextColor = CommonSetting.BlackColor;
                                                    (item as tbILabel).SelectedTextColor = NSColor.White;
                                                    (item as tbILabel).IsSelected = isSelected;
                                                    (item as tbILabel).StringValue = device.DisplayName;
                                                    if (IsFromMenubar)
                                                        item.SetFrameSize(new CGSize(hasTask ? 141 : 173, item.Frame.Height));
                                                }
                                                break;

                                            // set avatar
                                            case "deviceimage":
                                                {
                                                    item.Hidden = false;
                                                    item.ToolTip = string.Empty;
                                                    // LAN devices show their status image, and only
                                                    // non-iOS ones also get the status tooltip.
                                                    if (device.TransferFrom == AirTransferFrom.LAN)
                                                    {
                                                        if (device.DeviceType == AirDeviceType.iOS)
                                                        {
                                                            (item as NSImageView).Image = device.StatusRegularImage;
                                                            item.ToolTip = string.Empty;
                                                        }
                                                        else
                                                        {
                                                            (item as NSImageView).Image = device.StatusRegularImage;
                                                            item.ToolTip = device.StatusToolTip;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        (item as NSImageView).Image = ResourcesHelper.GetImage("icon_person_40.png");
                                                        // Other sources start from the default person icon,
                                                        // replaced by a round crop of the avatar file when
                                                        // it is a valid image, otherwise handed to
                                                        // WinHelper.GetAvatarToImageView.
                                                        if (device.AvatarFile.IsValidImageFile())
                                                        {
                                                            (item as NSImageView).Image = ImageHelper.GetRoundImage(device.AvatarFile.ToImage());
                                                        }
                                                        else
                                                            WinHelper.GetAvatarToImageView(item, device);
                                                    }
                                                }
                                                break;

                                            case "icon_small":
                                                {
                                                    // Invalid devices never show the small icon; nearby
                                                    // peers get a PC or mobile icon depending on IsPC.
                                                    if (device.IsValid)
                                                    {
                                                        item.Hidden = false;
                                                        if (device.TransferFrom == AirTransferFrom.Nearby)
                                                            (item as NSImageView).Image = ResourcesHelper.GetImage(device.IsPC ? "icon_pc_small" : "icon_mobile_small");
                                                        else
                                                        {
                                                            // && binds tighter than ||, so this reads (LAN and
                                                            // status WAN) or not using Wi-Fi; the cloud icon
                                                            // then appears only for a linked device, and every
                                                            // other case hides the icon.
                                                            if (device.TransferFrom == AirTransferFrom.LAN && device.Status == AirDeviceStatus.WAN || !device.NetOption.UseWiFi)
                                                            {
                                                                //远程连接的情况
                                                                if (device.IsLinked)
                                                                {
                                                                    (item as NSImageView).Image = ResourcesHelper.GetImage("icon_cloud");
                                                                }
                                                                else
                                                                {
                                                                    item.Hidden = true;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                item.Hidden = true;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        item.Hidden = true;
                                                    }
                                                }
                                                break;
                                            //ip address or name -- menubar
                                            case "mobile":
                                                {
                                                    // Hidden while a task status line takes its place or
                                                    // when the device is invalid; x origin is 77 for LAN
                                                    // devices and 64 otherwise.
                                                    item.Hidden = hasStatus || !device.IsValid;
                                                    (item as tbILabel).NormalTextColor = CommonSetting.GrayTextColor;
                                                    (item as tbILabel).SelectedTextColor = NSColor.White;
                                                    (item as tbILabel).IsSelected = isSelected;
                                                    item.SetFrameOrigin(new CGPoint(device.TransferFrom == AirTransferFrom.LAN ? 77 : 64, item.Frame.Y));

                                                    if (device.TransferFrom == AirTransferFrom.LAN)
                                                    {
                                                        // LAN iOS devices show an http address on port 8888
                                                        // built from NetOption.IPAddress, or an empty string
                                                        // when NetOption is null; other LAN devices show the
                                                        // status tooltip, nearby peers their description,
                                                        // and friends their mail.
                                                        if (device.DeviceType == AirDeviceType.iOS)
                                                            (item as tbILabel).StringValue = device.NetOption == null ? string.Empty : string.Format("http://{0}:{1}", device.NetOption.IPAddress, "8888");
                                                        else
                                                            (item as tbILabel).StringValue = device.StatusToolTip;
                                                    }
                                                    else if (device.TransferFrom == AirTransferFrom.Nearby)
                                                    {
                                                        //DisplayDescription
                                                        (item as tbILabel).StringValue = device.DisplayDescription;
                                                    }
                                                    else
                                                    {
                                                        (item as tbILabel).StringValue = device.Mail;
                                                    }
                                                }
                                                break;

                                            //devie state
                                            case "imgstate":
                                                {
                                                    // Only LAN devices show a state icon: iOS always
                                                    // online, others online for LAN or WAN status and
                                                    // offline for OFFLINE or Default; any other status
                                                    // leaves the image the recycled view already had.
                                                    if (device.TransferFrom == AirTransferFrom.LAN)
                                                    {
                                                        if (device.DeviceType == AirDeviceType.iOS)
                                                        {
                                                            (item as NSImageView).Image = ResourcesHelper.GetImage("icon_online.png");
                                                        }
                                                        else
                                                        {
                                                            switch (device.Status)
                                                            {
                                                                case AirDeviceStatus.LAN:
                                                                case AirDeviceStatus.WAN:
                                                                    (item as NSImageView).Image = ResourcesHelper.GetImage("icon_online.png");
                                                                    break;

                                                                case AirDeviceStatus.OFFLINE:
                                                                case AirDeviceStatus.Default:
                                                                    (item as NSImageView).Image = ResourcesHelper.GetImage("icon_offline.png");
                                                                    break;
                                                            }
                                                        }
                                                        item.Hidden = hasStatus || !device.IsValid;
                                                    }
                                                    else
                                                    {
                                                        item.Hidden = true;
                                                    }
                                                }
                                                break;

                                            case "TipCountOfSMS":
                                            case "TipCountOfFileTransfer":
                                            case "TipCountOfCall":
                                            case "TipCountOfNotify":
                                                {
                                                    // Default visibility, kept only when the device type
                                                    // has no property named like this subview.
                                                    item.Hidden = hasTask || !device.IsValid;

                                                    Type type = device.GetType();
                                                    // The subview identifier is used as the property
                                                    // name, so each badge reads the device property of
                                                    // the same name by reflection.
                                                    PropertyInfo prop = type.GetProperty(item.Identifier);
                                                    if (prop != null)
                                                    {
                                                        int count = (int)prop.GetValue(device, null);
                                                        // A count of 0 hides the badge and clears its image;
                                                        // a positive count renders a badge image for that
                                                        // number.
                                                        item.Hidden = count == 0;
                                                        if (count > 0)
                                                            (item as NSImageView).Image = ImageHelper.GetTipCountImage(count);
                                                        else
                                                            (item as NSImageView).Image = null;
                                                    }
                                                }
                                                break;

                                            case "action_delete":
                                                {
                                                    // Always hidden in this method; it is still wired up
                                                    // so that other code can show it.
                                                    item.Hidden = true;
                                                    
                                                    (item as tbIView).IsButton = true;
                                                    (item as tbIView).IsSelected = isSelected;
                                                    (item as tbIView).NormalImage = ResourcesHelper.GetImage("deleteitem-unselected.png");
                                                    (item as tbIView).SelectedImage = ResourcesHelper.GetImage("deleteitem-selected.png");
                                                    (item as tbIView).Activated -= Activated;
                                                    (item as tbIView).Activated += Activated;
                                                    
                                                    Console.WriteLine("tbTableViewDelegateForDevices.Action_Delete->{0}", device.Name);
                                                }
                                                break;

                                            case "action_task_delete":
                                                {
                                                    // Shown only when the row has an active task in the
                                                    // menubar.
                                                    item.Hidden = !hasTask;

                                                    (item as tbIView).IsButton = true;
                                                    (item as tbIView).IsSelected = isSelected;
                                                    (item as tbIView).NormalImage = ResourcesHelper.GetImage("icon_action_delete.png");
                                                    (item as tbIView).SelectedImage = ResourcesHelper.GetImage("icon_action_delete-h.png");
                                                    (item as tbIView).Activated -= Activated;
                                                    (item as tbIView).Activated += Activated;
                                                }
                                                break;

                                            case "action_vnc":
                                                {
                                                    item.Hidden = true;

                                                    (item as tbIView).IsButton = true;
                                                    (item as tbIView).IsSelected = isSelected;
                                                    (item as tbIView).NormalImage = ResourcesHelper.GetImage("menubar_airmirror.png");
                                                    (item as tbIView).SelectedImage = ResourcesHelper.GetImage("menubar_airmirror.png");
                                                    // Menubar x position is 204 with a task and 236
                                                    // without, moving 32 points right when there is no
                                                    // task.
                                                    if (IsFromMenubar) 
                                                        item.SetFrameOrigin(new CGPoint(hasTask ? 204 : 204 + 32, item.Frame.Y));
                                                    (item as tbIView).Activated -= Activated;
                                                    (item as tbIView).Activated += Activated;
                                                }
                                                break;

                                            case "action_file":
                                                {
                                                    item.Hidden = true;

                                                    (item as tbIView).IsButton = true;
                                                    (item as tbIView).IsSelected = isSelected;
                                                    (item as tbIView).NormalImage = ResourcesHelper.GetImage("menubar_file.png");
                                                    (item as tbIView).SelectedImage = ResourcesHelper.GetImage("menubar_file.png");
                                                    // Menubar x position is 236 with a task and 268
                                                    // without, staying 32 points right of the action_vnc
                                                    // button.
                                                    if (IsFromMenubar) 
                                                        item.SetFrameOrigin(new CGPoint(hasTask ? 236 : 236 + 32, item.Frame.Y));
                                                    (item as tbIView).Activated -= Activated;
                                                    (item as tbIView).Activated += Activated;
                                                }
                                                break;

                                            case "action_add":
                                                {
                                                    item.Hidden = true;

                                                    (item as tbIView).IsButton = !device.IsFriend;
                                                    (item as tbIView).IsSelected = isSelected;
                                                    if (device.IsFriend) {
                                                        (item as tbIView).NormalImage = ResourcesHelper.GetImage("menubar_add_success.png");
                                                        (item as tbIView).SelectedImage = ResourcesHelper.GetImage("menubar_add_success.png");
                                                    } else {
                                                        (item as tbIView).NormalImage = ResourcesHelper.GetImage("menubar_add.png");
                                                        (item as tbIView).SelectedImage = ResourcesHelper.GetImage("menubar_add.png");
                                                    }
                                                    // Takes x 204 with a task and 236 without, the same
                                                    // positions used for action_vnc and action_file
                                                    // respectively.
                                                    if (IsFromMenubar)
                                                        item.SetFrameOrigin(new CGPoint(hasTask ? 204 : 236, item.Frame.Y));
                                                    (item as tbIView).Activated -= Activated;
                                                    (item as tbIView).Activated += Activated;
                                                }
                                                break;

                                            case "status":
                                                {
                                                    // Visible only for a friend entry whose verification
                                                    // is pending, showing the localized verifying text.
                                                    item.Hidden = friend == null || !friend.IsVerifying;
                                                    if (friend != null)
                                                    {
                                                        (item as tbILabel).StringValue = friend.IsVerifying ? ResourcesHelper.GetString("Transfer_Friend_Verifying") : string.Empty;
                                                        (item as tbILabel).NormalTextColor = CommonSetting.GrayTextColor;
                                                        (item as tbILabel).SelectedTextColor = NSColor.White;
                                                        (item as tbILabel).IsSelected = isSelected;
                                                    }
                                                }
                                                break;

                                            case "index":
                                            case "progress":
                                                {
                                                    // Ordinary rows never show the group title or the
                                                    // separate progress view.
                                                    item.Hidden = true;
                                                }
                                                break;

                                            case "imgprogress":
                                                {
                                                    item.Hidden = !hasTask;

                                                    // Progress is copied only when a task exists;
                                                    // without one the bar is hidden and keeps its
                                                    // earlier value.
                                                    if (hasTask)
                                                        (item as tbProgressbarImageView).ProgressValue = device.TaskProgressValue;
                                                    (item as tbProgressbarImageView).BackGroundColor = ImageHelper.NSColorFromRgb(202, 202, 202);
                                                    (item as tbProgressbarImageView).ProgressColor = ImageHelper.NSColorFromRgb(81, 184, 36);
                                                }
                                                break;
                                            case "taskstatus":
                                                {
                                                    // Shown when the menubar row has a task or a
                                                    // description; it takes the place of the hidden
                                                    // "mobile" text and state icon.
                                                    item.Hidden = !hasStatus;

                                                    (item as tbILabel).NormalTextColor = CommonSetting.GrayTextColor;
                                                    (item as tbILabel).SelectedTextColor = NSColor.White;
                                                    (item as tbILabel).IsSelected = isSelected;
                                                    (item as tbILabel).StringValue = device.TaskDescription;
                                                    // Uses the same 141 or 173 point width as the name
                                                    // label so the two stay aligned.
                                                    if (IsFromMenubar)
                                                        item.SetFrameSize(new CGSize(hasTask ? 141 : 173, item.Frame.Height));
                                                }
                                                break;
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // After logging, the cell built so far is still returned, possibly only partly
                // configured, or null if the failure came before it was made.
                Log.Warning(e, "TBTableViewDelegateForDevices.GetViewForItem");
            }

            return cellView;
        }
    }
}
