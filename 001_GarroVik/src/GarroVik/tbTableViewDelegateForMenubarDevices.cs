/*
 * Supplies row views and cell views for the device tables, including the menubar popup, reading
 * each row from the table's TBTableViewDataSourceForDevices. CoreGetRowView picks a reusable row
 * view keyed by the device id, resets it, and sets the section separator and the look of
 * placeholder rows. GetViewForItem then takes the column's cell view, hides every subview, and
 * shows or fills each one by its identifier. A row can be a group header, a placeholder guide or a
 * normal device row. IsFromMenubar and the current transfer state shift widths and button
 * positions. Button handlers are unhooked and then re-hooked on each pass, so a reused cell never
 * holds the same handler twice.
 */
using System;
using System.Linq;
using CoreAnimation;
using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    //-----------------------------------------------------------------------
    // Menubar Devices.
    //-----------------------------------------------------------------------
    public class tbTableViewDelegateForMenubarDevices : tbTableViewDelegate
    {
        /// <summary>
        /// When set, the cell layout switches to the menubar widths and offsets and shows transfer
        /// progress and task text.
        /// </summary>
        public bool IsFromMenubar
        {
            set;get;
        }
        /// <summary>
        /// Only the did-change handler is stored; the should-change handler stays unset.
        /// </summary>
        public tbTableViewDelegateForMenubarDevices(NSTableView tableView, EventHandler<ShouldSelectRowEventArg> selectionDidChange):base(tableView)
        {
            _tableView = tableView;
            this.SelectionDidChangeEvent = selectionDidChange;
        }
        
        public tbTableViewDelegateForMenubarDevices(NSTableView tableView, EventHandler<ShouldSelectRowEventArg> selectionDidChange, EventHandler<ShouldSelectRowEventArg> selectionShouldChange):base(tableView)
        {
            this._tableView = tableView;
            this.SelectionDidChangeEvent = selectionDidChange;
            this.SelectionShouldChangeEvent = selectionShouldChange;
        }
        
        /// <summary>
        /// Builds the row background for one device. Returns null when the data source is not a
        /// device source or the row is out of range for either the list or the table.
        /// </summary>
        public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
        {
            NSView rowView = null;
            try
            {
                if (tableView.DataSource == null)
                    return null;
                TBTableViewDataSourceForDevices items = (tableView.DataSource as TBTableViewDataSourceForDevices);
                if (items == null || row >= items.Count)
                    return null;
                //
                if (row > tableView.RowCount - 1)
                    return null;
                var dev = items.Items[(int)row];
                var strViewIdentifier = dev.DeviceID;
                //
                TBTableRowView rowView2 = null;
                // Reusable row views are keyed by DeviceID, so one device reuses its own view
                // across reloads. A missing view is created fresh.
                rowView = tableView.MakeView(strViewIdentifier, tableView);
                if (rowView == null)
                {
                    rowView2 = new TBTableRowView();
                    rowView = rowView2;
                }
                else rowView2 = rowView as TBTableRowView;
                //
                if (rowView2 != null)
                {
                    // Reset clears state left by the last use before any flags are set for this
                    // device.
                    rowView2.Reset();
                    // Bottom Line.
                    var first = items.Items.FindIndex(a => a.DeviceID.Compare(dev.DeviceID));
                    var last = items.Items.FindLastIndex(a => a.TransferFrom == dev.TransferFrom);
                    if (first == last && first != items.Items.Count - 1)
                        rowView2.DrawBottomLine = true;
                    // guid
                    if (dev.DeviceID.Compare("#nearbys_none#") || dev.DeviceID.Compare("#devices_none#"))
                    {
                        rowView2.AllowsDrawBackground = true;
                        rowView2.IsCustomRow = true;
                        rowView2.CustomBackgroudColor = ThemeColor.White;
                    }
                    rowView2.IsGroupRow = dev.IsGroupRow;
                    rowView2.Identifier = strViewIdentifier;
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "CoreGetRowView");
            }
            if (rowView == null) return null;
             // A reused view that is not a TBTableRowView becomes null here, so the table falls
             // back to its default row view.
             return rowView as TBTableRowView;
        }
        /// <summary>
        /// Turns the guide view into a single-image drawing for the "no nearby devices"
        /// placeholder. It casts with as and does not check the result, so the view must be a
        /// tbDrawItemsImage. Reset removes earlier items before the image is added, and the view is
        /// then marked for redraw and its cursor rebound.
        /// </summary>
        private void setNotNearbysGuid(NSView view)
        {
            tbDrawItemsImage drawImage = (view as tbDrawItemsImage);
            drawImage.Reset();
            drawImage.DrawItems.Add(new DrawControl()
            {
                Content = "popup_nearby_nodevice".LocalImage(),
                DrawType = DrawControlTypeEnum.Image
            });
            drawImage.NeedsDisplay = true;
            drawImage.RebindCursor();
        }
        /// <summary>
        /// Same steps as the nearby placeholder, but with the "no devices" image.
        /// </summary>
        private void setNotDevicesGuid(NSView view)
        {
            tbDrawItemsImage drawImage = view as tbDrawItemsImage;
            drawImage.Reset();
            //
            drawImage.DrawItems.Add(new DrawControl()
            {
                Content = "popup_my_nodevice".LocalImage(),
                DrawType = DrawControlTypeEnum.Image
            });
            //
            drawImage.NeedsDisplay = true;
            drawImage.RebindCursor();
        }
        /// <summary>
        /// Fills one cell for a device row. Out-of-range rows, missing columns or a missing cell
        /// view give null. Exceptions are logged and the cell is returned as far as it was
        /// configured.
        /// </summary>
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            NSTableCellView viewCell = null;
            try
            {
                if (tableColumn == null || tableView.DataSource == null)
                    return null;
                TBTableViewDataSourceForDevices aDataSource = (tableView.DataSource as TBTableViewDataSourceForDevices);
                if (row >= aDataSource.Count)
                    return null;
                // The pool drains native objects created while building this cell, such as strings
                // and images.
                using (NSAutoreleasePool pool = new NSAutoreleasePool())
                {
                    // Value Object
                    AirDevice dev = aDataSource.Items[(int)row];
                    AirFriend friend = null;
                    // Stays false throughout, so labels and buttons are always set in their
                    // unselected look here.
                    var isSelected = false;
                    // friend is filled only for friend entries, so the friend_status case can rely
                    // on it being null for every other source.
                    if (dev.TransferFrom == AirTransferFrom.Friend)
                        friend = dev as AirFriend;
                    // Load View
                    var strViewIdentifier = tableColumn.Identifier ?? tableView.Identifier;
                    viewCell = tableView.MakeView(strViewIdentifier, tableView) as NSTableCellView;
                    if (viewCell == null) 
                        return null;

                    // Every subview starts hidden. Each branch below shows only what it needs, so
                    // nothing from a reused cell's earlier device stays visible.
                    foreach (NSView cellViewItem in viewCell.Subviews)
                    {
                        cellViewItem.Hidden = true;
                    }
                    // Group
                    if (dev.IsGroupRow)
                    {
                        var lbIndex = viewCell.GetSubViewForIdentifier("index")?.ToObject<NSTextField>();
                        if (lbIndex != null)
                        {
                            lbIndex.Hidden = false;
                            lbIndex.StringValue = dev.Name;
                            lbIndex.TextColor = ThemeColor.GroupTextColor;
                            lbIndex.SizeToFit();
                        }
                        return viewCell;
                    }
                    //
                    var isMenubarTransferring = IsFromMenubar && dev.TaskProgressValue != -1;
                    var isMenubarShowingTaskDescription = IsFromMenubar && (isMenubarTransferring || dev.TaskDescription.IsNotEmpty());
                    // guid
                    if ((dev.DeviceID.Compare("#nearbys_none#") || dev.DeviceID.Compare("#devices_none#")))
                    {
                        foreach (NSView cellViewItem in viewCell.Subviews)
                        {
                            if (!cellViewItem.Identifier.Compare("image_guid"))
                                continue;
                            cellViewItem.Hidden = false;
                            if (dev.DeviceID.Compare("#nearbys_none#"))
                                setNotNearbysGuid(cellViewItem);
                            else
                                setNotDevicesGuid(cellViewItem);
                        }
                        return viewCell;
                    }
                    // End
                    foreach (NSView cellViewItem in viewCell.Subviews)
                    {
                        // Subviews without an identifier cannot be matched, so they are skipped
                        // and stay hidden.
                        if (!cellViewItem.Identifier.IsNotEmpty()) continue;
                        switch (cellViewItem.Identifier)
                        {
                            case "name":
                                // Item Name
                                cellViewItem.Hidden = !dev.IsValid;
                                //
                                var textColumn = cellViewItem.ToObject<tbILabel>();
                                textColumn.NormalTextColor = ThemeColor.Black;
                                textColumn.SelectedTextColor = ThemeColor.White;
                                textColumn.IsSelected = isSelected;
                                textColumn.StringValue = dev.DisplayName;
                                if (!IsFromMenubar)
                                    break;
                                // While a task runs the name shrinks from 173 to 141 points,
                                // making room for the task cancel button and the shifted action
                                // buttons.
                                cellViewItem.SetFrameSize(new CGSize(isMenubarTransferring ? 141.0 : 173.0, cellViewItem.Frame.Height));
                                break;

                            case "deviceimage":
                                cellViewItem.Hidden = false;
                                cellViewItem.ToolTip = string.Empty;
                                var imgColumn = cellViewItem.ToObject<NSImageView>();
                                // Device entries use the status image. The Android entry with the
                                // bind id is an "add device" button, and only other Android
                                // devices get a status tooltip.
                                if (dev.TransferFrom == AirTransferFrom.Device)
                                {
                                    if (dev.DeviceType == AirDeviceType.iOS)
                                    {
                                        // iOS 客户端
                                        imgColumn.Image = dev.StatusRegularImage;
                                        cellViewItem.ToolTip = "";
                                    }
                                    else
                                    {
                                        if (dev.DeviceID.Compare("#bind.device#"))
                                        {
                                            // ADD
                                            imgColumn.Image = "ic_add_device".LocalImage();
                                            cellViewItem.ToolTip = "";
                                        }
                                        else
                                        {
                                            // Device
                                            imgColumn.Image = dev.StatusRegularImage;
                                            cellViewItem.ToolTip = dev.StatusToolTip;
                                        }
                                    }
                                }
                                else // Friend, Nearby
                                {
                                    // 朋友
                                    imgColumn.Image = ImageHelper.GetRoundImage(ResourcesHelper.GetImage("icon_person_40.png"), dev.DisConnected);
                                    // Friend and nearby entries start with a round default avatar,
                                    // dimmed by the disconnected flag. A valid local avatar file
                                    // replaces it; otherwise WinHelper is left to load one into
                                    // the view.
                                    if (dev.AvatarFile.IsValidImageFile())
                                        imgColumn.Image = ImageHelper.GetRoundImage(dev.AvatarFile.ToImage(), dev.DisConnected);
                                    else
                                        WinHelper.GetAvatarToImageView(cellViewItem, dev);
                                }
                                break;

                            case "icon_small":
                                // Nearby entries show a PC or mobile badge. A cloud badge is shown
                                // for wide-area status when the entry is a device or does not use
                                // WiFi. Invalid devices, and all other cases, stay hidden.
                                if (dev.IsValid)
                                {
                                    cellViewItem.Hidden = false;
                                    if (dev.TransferFrom == AirTransferFrom.Nearby)
                                    {
                                        ((NSImageView)cellViewItem).Image = ResourcesHelper.GetImage(dev.IsPC ? "icon_pc_small.png" : "icon_mobile_small.png");
                                    }
                                    else if (dev.UIStatus == AirDeviceStatus.Wan && (dev.TransferFrom == AirTransferFrom.Device || !dev.NetOption.UseWiFi))
                                        ((NSImageView)cellViewItem).Image = ResourcesHelper.GetImage("icon_cloud.png");
                                    else
                                        cellViewItem.Hidden = true;
                                }
                                else
                                {
                                    cellViewItem.Hidden = true;
                                }
                                break;

                            case "mobile":
                                // The second text line gives way to the task text in the menubar.
                                // It starts at x 77 for devices and at 64 for others, beside the
                                // different avatar styles.
                                cellViewItem.Hidden = isMenubarShowingTaskDescription || !dev.IsValid;
                                var lbMail = cellViewItem.ToObject<tbILabel>();
                                lbMail.NormalTextColor = ThemeColor.GrayTextColor;
                                lbMail.SelectedTextColor = ThemeColor.White;
                                lbMail.IsSelected = isSelected;
                                // IP
                                cellViewItem.SetFrameOrigin(new CGPoint(dev.TransferFrom == AirTransferFrom.Device ? 77.0 : 64.0, cellViewItem.Frame.Y));
                                if (dev.TransferFrom == AirTransferFrom.Device)
                                {
                                    // iOS devices show a fixed-port web address built from their
                                    // IP. A missing NetOption shows an empty string.
                                    if (dev.DeviceType == AirDeviceType.iOS)
                                        lbMail.StringValue = dev.NetOption == null ? "" : string.Format("http://{0}:{1}", dev.NetOption.IPAddress, "8888");
                                    else
                                        lbMail.StringValue = dev.StatusToolTip;
                                }
                                else if (dev.TransferFrom == AirTransferFrom.Nearby)
                                {
                                    lbMail.StringValue = dev.DisplayDescription;
                                }
                                else
                                {
                                    lbMail.StringValue = dev.Mail;
                                }
                                break;

                            case "imgstate":
                                // The online or offline state icon applies only to device entries.
                                // iOS is always shown as online.
                                if (dev.TransferFrom != AirTransferFrom.Device)
                                {
                                    cellViewItem.Hidden = true;
                                }
                                else
                                {
                                    cellViewItem.Hidden = isMenubarShowingTaskDescription || !dev.IsValid;
                                    var imgState = cellViewItem.ToObject<NSImageView>();
                                    if (dev.DeviceType == AirDeviceType.iOS)
                                    {
                                        imgState.Image = ResourcesHelper.GetImage("icon_online.png");
                                    }
                                    else
                                    {
                                        // Lan and Wan show online, OffLine and Default show
                                        // offline. Any other status keeps whatever image the
                                        // reused view already had.
                                        switch (dev.Status)
                                        {
                                            case AirDeviceStatus.Lan:
                                            case AirDeviceStatus.Wan:
                                                imgState.Image = ResourcesHelper.GetImage("icon_online.png");
                                                break;
                                            case AirDeviceStatus.OffLine:
                                            case AirDeviceStatus.Default:
                                                imgState.Image = ResourcesHelper.GetImage("icon_offline.png");
                                                break;
                                        }
                                    }
                                }
                                break;
                            case "TipCountOfSMS":
                            case "TipCountOfFileTransfer":
                            case "TipCountOfCall":
                            case "TipCountOfNotify":
                                // Tip
                                cellViewItem.Hidden = isMenubarTransferring || !dev.IsValid;
                                // Reads the device property whose name equals the subview
                                // identifier, so these four cases need matching int properties on
                                // the device type.
                                var prop = dev.GetType().GetProperty(cellViewItem.Identifier);
                                if (prop != null)
                                {
                                    int iTip = (int)prop.GetValue(dev, null);

                                    // When the property exists, this overrides the visibility set
                                    // above: a count of 3 shows the badge even during a transfer,
                                    // and 0 hides it and clears the image.
                                    cellViewItem.Hidden = iTip == 0;
                                    if (iTip > 0)
                                        (cellViewItem as NSImageView).Image = ImageHelper.GetTipCountImage(iTip);
                                    else
                                        (cellViewItem as NSImageView).Image = null;
                                }
                                break;
                            // The delete button is set up but left hidden. Its shared Activated
                            // handler is removed before being added so repeated reloads do not
                            // stack handlers.
                            case "action_delete":
                                var action_delete = cellViewItem.ToObject<tbIView>();
                                cellViewItem.Hidden = true;
                                action_delete.IsButton = true;
                                action_delete.IsSelected = isSelected;
                                action_delete.NormalImage = ResourcesHelper.GetImage("deleteitem-unselected.png");
                                action_delete.SelectedImage = ResourcesHelper.GetImage("deleteitem-selected.png");
                                // Event
                                action_delete.Activated -= Activated;
                                action_delete.Activated += Activated;
                                break;
                            case "action_task_delete":
                                var btnTaskCancel = cellViewItem.ToObject<tbIView>();
                                // The task cancel button appears only while a menubar transfer
                                // runs.
                                cellViewItem.Hidden = !isMenubarTransferring;
                                btnTaskCancel.IsButton = true;
                                btnTaskCancel.IsSelected = isSelected;
                                btnTaskCancel.NormalImage = ResourcesHelper.GetImage("icon_action_delete.png");
                                btnTaskCancel.SelectedImage = ResourcesHelper.GetImage("icon_action_delete-h.png");
                                // Event
                                btnTaskCancel.Activated -= Activated;
                                btnTaskCancel.Activated += Activated;
                                break;
                            
                            case "action_vnc":
                                var btnVnc = cellViewItem.ToObject<tbIView>();
                                cellViewItem.Hidden = true;
                                btnVnc.IsButton = true;
                                btnVnc.IsSelected = isSelected;
                                btnVnc.NormalImage = ResourcesHelper.GetImage("menubar_airmirror.png");
                                btnVnc.SelectedImage = ResourcesHelper.GetImage("menubar_airmirror.png");
                                //
                                if (IsFromMenubar)
                                    cellViewItem.SetFrameOrigin(new CGPoint(isMenubarTransferring ? 218.0 : 240.0, cellViewItem.Frame.Y));
                                // Event
                                btnVnc.Activated -= Activated;
                                btnVnc.Activated += Activated;
                                break;
                            
                            case "action_file":
                                var btnFile1 = cellViewItem.ToObject<tbIView>();
                                cellViewItem.Hidden = true;
                                btnFile1.IsButton = true;
                                btnFile1.IsSelected = isSelected;
                                btnFile1.NormalImage = ResourcesHelper.GetImage("menubar_file.png");
                                btnFile1.SelectedImage = ResourcesHelper.GetImage("menubar_file.png");
                                // Menubar only
                                if (IsFromMenubar)
                                    cellViewItem.SetFrameOrigin(new CGPoint(isMenubarTransferring ? 244.0 : 268.0, cellViewItem.Frame.Y));
                                // Event
                                btnFile1.Activated -= Activated;
                                btnFile1.Activated += Activated;
                                break;

                            case "action_add":
                                var btnAdd = cellViewItem.ToObject<tbIView>();
                                cellViewItem.Hidden = true;
                                // Existing friends see a success image that does not act as a
                                // button. Others get a clickable add button.
                                btnAdd.IsButton = !(dev.IsFriend);
                                btnAdd.IsSelected = isSelected;
                                if (dev.IsFriend)
                                {
                                    btnAdd.NormalImage = ResourcesHelper.GetImage("menubar_add_success.png");
                                    btnAdd.SelectedImage = ResourcesHelper.GetImage("menubar_add_success.png");
                                }
                                else
                                {
                                    btnAdd.NormalImage = ResourcesHelper.GetImage("menubar_add.png");
                                    btnAdd.SelectedImage = ResourcesHelper.GetImage("menubar_add.png");
                                }
                                // For Menubar only.
                                if (IsFromMenubar)
                                    cellViewItem.SetFrameOrigin(new CGPoint(isMenubarTransferring ? 218.0 : 240.0, cellViewItem.Frame.Y));
                                // Event
                                btnAdd.Activated -= Activated;
                                btnAdd.Activated += Activated;
                                break;

                            case "friend_status":
                                // 添加好友 请求中
                                cellViewItem.Hidden = friend == null || !friend.IsVerifying;
                                if (friend == null) break;
                            
                                var lbFSStatus = cellViewItem.ToObject<tbILabel>();
                                lbFSStatus.StringValue = friend.IsVerifying ? ResourcesHelper.GetString("Transfer_Friend_Verifying") : string.Empty;
                                lbFSStatus.NormalTextColor = ThemeColor.GrayTextColor;
                                lbFSStatus.SelectedTextColor = ThemeColor.White;
                                lbFSStatus.IsSelected = isSelected;
                                lbFSStatus.SizeToFit();
                                // Right-aligns the sized label 6 points from the cell's edge. For
                                // example a 300-wide cell and an 80-wide label give x 214.
                                cellViewItem.SetFrameOrigin(new CGPoint(viewCell.Frame.Width - cellViewItem.Frame.Width - 6, cellViewItem.Frame.Y));
                                break;

                            case "index":
                                break;

                            case "progress":
                                // Progress
                                cellViewItem.Hidden = true;
                                break;

                            // Progress and colours are set on every pass, but the bar is shown,
                            // and its value updated, only while a menubar task runs.
                            case "imgprogress":
                                var tbProgress = cellViewItem.ToObject<tbProgressbarImageView>();
                                cellViewItem.Hidden = !isMenubarTransferring;
                                if (isMenubarTransferring)
                                    tbProgress.ProgressValue = dev.TaskProgressValue;
                                tbProgress.BackGroundColor = ThemeColor.LightGrey;
                                tbProgress.ProgressColor = ThemeColor.LimeGreen;
                                break;
                            case "taskstatus":
                                // Shows the task text under the same menubar condition that hides
                                // the second line and the state icon, and uses the same width rule
                                // as the name.
                                cellViewItem.Hidden = !isMenubarShowingTaskDescription;
                                var tbTask = cellViewItem.ToObject<tbILabel>();
                                tbTask.NormalTextColor = ThemeColor.GrayTextColor;
                                tbTask.SelectedTextColor = ThemeColor.White;
                                tbTask.IsSelected = isSelected;
                                tbTask.StringValue = dev.TaskDescription;
                                // Menubar Only
                                if (IsFromMenubar)
                                    cellViewItem.SetFrameSize(new CGSize(isMenubarTransferring ? 141.0 : 173.0, cellViewItem.Frame.Height));
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "TBTableViewDelegateForDevices.GetViewForItem");
            }
            return viewCell;
        }
    }
}
