/*
 * Drives the photo browser and the file-transfer table of the file manager controller, plus the
 * setup of the file outline and column browser views. Photo lists come in through
 * setbrowserPhotoDataSource, which updates the catalog counts and swaps the browser's data source
 * only while that catalog node is the one on screen. Transfer rows are drawn per cell by
 * fileTrans_UpdateRowColumnSubView, and the row buttons hand items to _fileAdapter. The row
 * buttons, the checkboxes and setTransToolsState keep the IsChecked flags, the table selection and
 * the toolbar buttons in step. UI work is forced onto the main thread where a method can be
 * reached from background callbacks.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CoreGraphics;
using CoreImage;
using AppKit;
using Foundation;
using ImageKit;
using Serilog;
using System.Web.Services.Description;

namespace GarroVik;

public partial class FileManagerController : NSViewController, ICWindow
{
	/// <summary>
	/// Downloads the photos selected in the browser to the folder they were dragged onto. Each
	/// selection index is mapped through the current data source's Items to its PhotoItem node. If
	/// the data source is not a tbImageBrowserDataSource the drop is ignored, and if nothing is
	/// selected no usage event is recorded and no download starts.
	/// </summary>
	void browserPhoto_FileDrop(object sender, FileDropEventArg e)
    {
		var nodes = new List<AirFileNode>();
		var ds = browserPhoto.DataSource as tbImageBrowserDataSource;
		if (ds == null) { return; }
		var indexEmu = browserPhoto.SelectionIndexes.GetEnumerator();
        using (indexEmu)
        {
            while (indexEmu.MoveNext())
            {
                var index = (int)indexEmu.Current;
                var item = ds.Items[index];
				nodes.Add(item.PhotoItem);
            }
        }
        if (nodes.Count > 0)
        {
			TDConnector.Shares.Collect(_device, AirModelKey.FMPhotoManager, AirModelKey.FMToolDownloadPhotoDrag);
			_fileAdapter.DownloadFiles(nodes, e.DropDestnation.Path);
        }
	}

	/// <summary>
	/// Replaces the photo list for a catalog node and refreshes the outline counts. The browser
	/// itself is only rebuilt when rootNode is the catalog node currently shown, so lists for other
	/// nodes only update their counts.
	/// </summary>
	void setbrowserPhotoDataSource(AirFileNode rootNode, List<AirFileNode> photos, string fromModule = null)
    {
		// Callers may arrive on background threads, so the call re-posts itself to the main thread
		// and returns; the rest of the method always runs on the main thread.
		if (!NSThread.IsMain)
        {
			BeginInvokeOnMainThread(() =>
			{
				setbrowserPhotoDataSource(rootNode, photos, fromModule);
			});
			return;
		}
		// Tags the caller chain for the no-photo tip; a null fromModule becomes just
		// "->setbrowserPhotoDataSource".
		fromModule += "->setbrowserPhotoDataSource";
        photos.ForEach(obj =>
        {
            obj.ImageBrowserItem.CellSize = browserPhoto.CellSize;
        });
        // Captures the first selected index before the data source is replaced, so the scroll
        // position can be restored afterwards; with no selection it is 0.
        var index = browserPhoto.SelectionIndexes.Count == 0 ? (nuint)0 : browserPhoto.SelectionIndexes.FirstIndex;
		// Items are ordered newest first by CreateTimestamp; the browser drop callback is wired in
		// here so drags out of the new list reach browserPhoto_FileDrop.
		var ibBrowserDataSource = new tbImageBrowserDataSource(photos.OrderByDescending(a => a.CreateTimestamp).Select(a => a.ImageBrowserItem).ToList(), browserPhoto_FileDrop, rootNode, false);

		if (rootNode != null)
		{
			// Counts are only refreshed when the node has a visible outline row; RowForItem gives
			// -1 otherwise.
			var rIndex = outlineCatalog.RowForItem(rootNode);
			if (rIndex != -1)
            {
                rootNode.DisplayCount = ibBrowserDataSource.Items.Count;
                outlineCatalog.ReloadData(NSIndexSet.FromIndex(rIndex), NSIndexSet.FromIndex(0));
				// A sub-album's change also changes the total under the "#picture#" node, so that
				// row's count is reset from the adapter's full photo list.
				if (!rootNode.IsEquals("#picture#"))
				{
					var pNode = _outlineCatalogDelegate.RootNode.FindName("#picture#");
					if (pNode != null)
					{
						var pIndex = outlineCatalog.RowForItem(pNode);
						pNode.DisplayCount = _fileAdapter.Photos.Count;
						if (pIndex != -1)
						{
							outlineCatalog.ReloadData(NSIndexSet.FromIndex(pIndex), NSIndexSet.FromIndex(0));
						}
					}
				}
			}
        }

        // Only the node being displayed may replace the browser contents; FullName comparison
        // keeps a late result for another node from overwriting the view.
        if (_currCatalogNode != null && rootNode != null && _currCatalogNode.FullName.Compare(rootNode.FullName))
        {
            // Each item asks for a browser reload when its content changes, for example once its
            // image is ready.
            ibBrowserDataSource.Items.ForEach(obj => { obj.RefreshImageBrowserItem += (sender, e) => { refreshbrowserPhotoCell(obj); }; });

			var dataSource = browserPhoto.DataSource as tbImageBrowserDataSource;
			if (dataSource != null)
			{
                // The previous data source is disposed before it is replaced.
                dataSource.Dispose();
            }
			if (browserPhoto.Superview.Hidden)
			{
				browserPhoto.Superview.Hidden = false;
			}
			// Clears the selection so indexes from the old list are not applied to the new one.
			browserPhoto.SelectItemsAt(NSIndexSet.FromIndex(-1), false);
			browserPhoto.DataSource = ibBrowserDataSource;
            browserPhoto.ReloadData();


            // Picks a scroll target near the old selection. With index 5 and 10 items it scrolls
            // to 4; with index 5 and 3 items it clamps to the last item, 2; with index 0 it
            // scrolls to 0.
            var count = ibBrowserDataSource.Items.Count;
            var toIndex = 0;
            if (count > (int)index && index > 0)
            {
                toIndex = (int)index - 1;
            }
            else if (count <= (int)index && index > 0)
            {
                toIndex = count - 1;
            }
			browserPhoto.ScrollIndexToVisible(toIndex);

            // Operate buttons are only recomputed when the shown node is under "#picture#".
            if (_currCatalogNode != null && _currCatalogNode.FullName.ContainsEx("#picture#", false))
            {
                var inOperate = browserPhoto.SelectionIndexes.Count == 1;
                var inDelete = browserPhoto.SelectionIndexes.Count > 0;
                OperateButtonEnum obEnum = OperateButtonEnum.All;
                if (inOperate)
                {
                    // XOR flips the TurnLeft and TurnRight bits of the All mask when exactly one
                    // photo is selected.
                    obEnum = obEnum ^ OperateButtonEnum.TurnLeft ^ OperateButtonEnum.TurnRight;
                }
                if (inDelete)
                {
                    // With any selection, XOR also flips the Delete and Download bits.
                    obEnum = obEnum ^ OperateButtonEnum.Delete ^ OperateButtonEnum.Download;
                }
                setOperateButtonsEnabled(obEnum);
            }

			// An empty list shows the no-photo tip, tagged with the caller chain built above.
			if (photos.Count == 0)
			{
				showNoPhotoDataTip(fromModule);
			}
		}
    }

	/// <summary>
	/// Reloads the whole photo browser on the main thread when an item signals a change. Exceptions
	/// from the reload are logged as warnings and not rethrown, so one failing refresh does not
	/// break the item's event.
	/// </summary>
	void refreshbrowserPhotoCell(tbImageBrowserItem obj)
    {
		if (!NSThread.IsMain)
		{
			BeginInvokeOnMainThread(() =>
			{
				refreshbrowserPhotoCell(obj);
			});
			return;
		}
		try
		{
			browserPhoto.ReloadData();
		}
		catch (Exception ex)
		{
			Log.Warning(ex, "setbrowserPhotoDataSource.aftergetbrowseritem");
		}
	}

    /// <summary>
    /// Recomputes the operate-button mask from the browser selection, using the same XOR rules as
    /// setbrowserPhotoDataSource: one selected photo flips the rotate bits, any selection flips the
    /// Delete and Download bits.
    /// </summary>
    void browserPhoto_SelectionDidChange(object sender, EventArgs e)
    {
        var inDelete = browserPhoto.SelectionIndexes.Count > 0;
        var inOperate = browserPhoto.SelectionIndexes.Count == 1;
        OperateButtonEnum obEnum = OperateButtonEnum.All;
        if (inOperate)
        {
            obEnum = obEnum ^ OperateButtonEnum.TurnLeft ^ OperateButtonEnum.TurnRight;
        }
        if (inDelete)
        {
            obEnum = obEnum ^ OperateButtonEnum.Delete ^ OperateButtonEnum.Download;
        }
        setOperateButtonsEnabled(obEnum);
	}

    /// <summary>
    /// Builds text attributes that center the string and truncate long text in the middle, so both
    /// ends of a name stay visible.
    /// </summary>
    NSMutableDictionary getStringDictionary(NSObject color, NSObject font)
    {
		var dict = new NSMutableDictionary();
		var paraStyle = new NSMutableParagraphStyle();
		paraStyle.Alignment = NSTextAlignment.Center;
		paraStyle.LineBreakMode = NSLineBreakMode.TruncatingMiddle;
		dict.SetValueForKey(color, NSStringAttributeKey.ForegroundColor);
		dict.SetValueForKey(paraStyle, NSStringAttributeKey.ParagraphStyle);
		dict.SetValueForKey(font, NSStringAttributeKey.Font);
		return dict;
    }

    /// <summary>
    /// Starts photo cells at 120 by 120 points and sets the zoom slider to the browser's zoom value
    /// scaled by 100.
    /// </summary>
    void initbrowserPhoto()
    {
		browserPhoto.CellSize = new CGSize(120, 120);
		horizontalSlider.DoubleValue = browserPhoto.ZoomValue * 100;
	}

	/// <summary>
	/// Configures the file outline: drag types, row height, the context menu and the delegate
	/// events, then attaches the given data source.
	/// </summary>
	void initoutlineFile(FileOutlineViewDataSource dataSource)
	{
		outlineFile.RegisterForDraggedTypes(new[] { NSPasteboard.NSFilenamesType.ToString(), NSPasteboard.NSUrlType.ToString(), NSPasteboard.NSDragPasteboardName.ToString(), NSPasteboard.NSStringType.ToString() });
		// uint.MaxValue sets every bit of the drag-operation mask, allowing every operation for
		// drags that leave the application.
		outlineFile.SetDraggingSourceOperationMask((NSDragOperation)uint.MaxValue, false);
        outlineFile.RowHeight = CommonSetting.FileRowHeight;

		var menu = new tbNSMenu(outlineFile);
		// Each item carries an action string that fileOperate_MenuItemClick uses to tell the
		// commands apart; the numeric argument differs per group (0 to 5).
		menu.AddItem(new tbNSMenuItem("File_Display_Upper_Folder_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, 0, "upper"));
		menu.AddItem(new tbNSMenuItem("File_ReturnTop_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, 0, "top"));

		menu.AddItem(NSMenuItem.SeparatorItem);
		menu.AddItem(new tbNSMenuItem("File_NewFolder_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, 0, "newfolder"));

		menu.AddItem(NSMenuItem.SeparatorItem);
		menu.AddItem(new tbNSMenuItem("File_Rename_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, 4, "rename"));

		menu.AddItem(NSMenuItem.SeparatorItem);
		menu.AddItem(new tbNSMenuItem("File_Cut_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, 1, "cut"));
		menu.AddItem(new tbNSMenuItem("File_Copy_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, 2, "copy"));
		menu.AddItem(new tbNSMenuItem("File_Paste_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, 3, "paste"));
		menu.AddItem(new tbNSMenuItem("File_Delete_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, 4, "delete"));
        menu.AddItem(new tbNSMenuItem("File_Edit_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, 5, "edit"));

        menu.AddItem(NSMenuItem.SeparatorItem);
		var showmode = new tbNSMenuItem("File_ShowMode_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, 0, "showmode");
		menu.AddItem(showmode);
		var showview = new NSMenu();
		// The list view item starts checked and the browser view item unchecked.
		showview.AddItem(new tbNSMenuItem("File_ShowList_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, 0, "show-listview", NSCellStateValue.On));
        showview.AddItem(new tbNSMenuItem("File_ShowBrowser_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, 0, "show-browserview", NSCellStateValue.Off));
		showmode.Submenu = showview;

        menu.AddItem(NSMenuItem.SeparatorItem);
        menu.AddItem(new tbNSMenuItem("File_Refresh_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, 4, "refresh"));

		outlineFile.Menu = menu;
		(outlineFile as AirNSOutlineView).WillOpenMenuEvent -= outlineFile_WillOpenMenu;
		(outlineFile as AirNSOutlineView).WillOpenMenuEvent += outlineFile_WillOpenMenu;

        // Unsubscribing before subscribing keeps WillOpenMenuEvent from firing twice if setup runs
        // again. The delegate also receives the expand callback shared with the column browser.
        _outlineFileDelegate = new FileOutlineViewDelegate(outlineFile, outlineFile_ExpanditemCallback);
		_outlineFileDelegate.SortDescriptorChanged += outlineFile_SortDescriptorChanged;
		_outlineFileDelegate.SelectedChanged += outlineFile_SelectedChanged;

		outlineFile.DataSource = dataSource;
		outlineFile.Delegate = _outlineFileDelegate;
    }

    /// <summary>
    /// A selection change in the outline is handled as if the row had been activated.
    /// </summary>
    private void outlineFile_SelectedChanged(object sender, SelectionShouldChangeEventArg e)
    {
		outlineFile_Activated(sender, EventArgs.Empty);
	}

    /// <summary>
    /// Passes the outline's first sort descriptor to the adapter, or null when sorting is cleared,
    /// then reloads the column browser so it uses the same order. Columns 0 up to but not including
    /// LastColumn are reloaded.
    /// </summary>
    void outlineFile_SortDescriptorChanged(object sender, EventArgs e)
    {
        var descs = outlineFile.SortDescriptors;
        if (descs.Length > 0)
		{
			_fileAdapter.SortDescriptor = descs.FirstOrDefault();
		}
		else
		{
			_fileAdapter.SortDescriptor = null;
		}
		_browserFileDelegate.ReloadData();
        for (nint i = 0; i < browserFile.LastColumn; i++)
        {
			browserFile.ReloadColumn(i);
        }
	}

	/// <summary>
	/// Creates the transfer table delegate, wires its row events and starts the table with an empty
	/// item list.
	/// </summary>
	void inittableViewTrans()
    {
		_fileTransTableViewDelegate = new FileTransTableViewDelegate(tableViewTrans);
		_fileTransTableViewDelegate.SelectionChanged += fileTrans_SelectionChanged;
		_fileTransTableViewDelegate.RetryClick += fileTrans_RetryClick;
		_fileTransTableViewDelegate.DeleteClick += fileTrans_DeleteClick;
		_fileTransTableViewDelegate.CheckClick += fileTrans_CheckClick;
		_fileTransTableViewDelegate.UpdateRowColumnSubView += fileTrans_UpdateRowColumnSubView;

		tableViewTrans.Delegate = _fileTransTableViewDelegate;
		tableViewTrans.DataSource = new TBTableViewDataSourceForFileTrans(new List<AirFileTransItem>());
		tableViewTrans.ReloadData();
	}

    /// <summary>
    /// Fills one cell of a transfer row; the subview Identifier picks which column is updated. A
    /// column whose case sets nothing, and a state no branch matches, leave the reused view
    /// unchanged.
    /// </summary>
    void fileTrans_UpdateRowColumnSubView(object sender, NSObject item, NSView subView, nint row)
    {
        var transItem = item as AirFileTransItem;
        var isSelected = tableViewTrans.IsRowSelected(row);
        if (subView.Identifier.Compare("progress"))
        {
            var progress = subView as tbProgressbarImageView;
            // A task that has been restarted can still carry IsCompleted from its earlier run; its
            // bar is reset to 0 instead of showing the old progress.
            if((transItem.TaskState == AirFileTaskStateEnum.Start || transItem.TaskState == AirFileTaskStateEnum.Wait) && transItem.IsCompleted)
            {
                progress.ProgressValue = 0;
            }
            else
            {
                progress.ProgressValue = transItem.ProgressValue;
            }
            progress.IsSelected = isSelected;
        }
        else if (subView.Identifier.Compare("progress_tip"))
        {
            var tip = subView as tbILabel;
            if (transItem.IsRunning)
            {
                var speed = transItem.Speed;
                // The speed text is only assigned when it differs, avoiding a redraw on every
                // progress tick.
                if (!tip.StringValue.Compare(speed))
                {
				    tip.StringValue = transItem.Speed;
                }
			}
			else if (transItem.IsStoped)
			{
				tip.StringValue = "File_TransItem_Stop_Tip".LocalString();
			}
			else if (transItem.IsFailed)
			{
				if (transItem.TransType == FileTransTypeEnum.Upload)
				{
					tip.StringValue = "File_Fail_Upload".LocalString();
				}
				else
				{
					tip.StringValue = "Transfer_Fail_Download".LocalString();
				}
			}
			else if (transItem.TaskState == AirFileTaskStateEnum.Wait)
			{
				tip.StringValue = "File_TransItem_Wait_Tip".LocalString();
			}
			else if (transItem.TaskState == AirFileTaskStateEnum.Start || (transItem.IsCompleted && transItem.Parent == null))
			{
                if ( transItem.Parent == null)
                {
					tip.StringValue = "";
				}
			}
        }
        else if (subView.Identifier.Compare("retry_button"))
        {
            var stopButton = subView as NSButton;
			// The one button acts as stop while a task is waiting, starting or running, as retry
			// after a failure, and as start after a stop; fileTrans_RetryClick chooses the action
			// from the task's state.
			if (transItem.TaskState == AirFileTaskStateEnum.Wait ||
				transItem.TaskState == AirFileTaskStateEnum.Running ||
				transItem.TaskState == AirFileTaskStateEnum.Start)
			{
				stopButton.Image = NSImage_Extension.LocalImage("dgv_stop.png");
				stopButton.ToolTip = "File_StopTrans_Tip".LocalString();
			}
			else if (transItem.TaskState == AirFileTaskStateEnum.Fail)
			{
				stopButton.Image = NSImage_Extension.LocalImage("dgv_restart.png");
				stopButton.ToolTip = "Common_Retry".LocalString();
            }
            else if (transItem.TaskState == AirFileTaskStateEnum.Stop)
            {
                stopButton.Image = NSImage_Extension.LocalImage("dgv_start.png");
                stopButton.ToolTip = "File_StartTrans_Tip".LocalString();
            }
		}
        else if (subView.Identifier.Compare("delete_button"))
        {
            
        }
        else if  (subView.Identifier.Compare("check"))
        {
            (subView as NSButton).State = transItem.IsChecked ? NSCellStateValue.On : NSCellStateValue.Off;
        }
        else if (subView.Identifier.Compare("size"))
        {
            (subView as tbILabel).StringValue = FileHelper.FormatFileSize(transItem.TotalFileSize);
        }
	}

    /// <summary>
    /// Removes one transfer after the user confirms. If the clicked row is outside the data source
    /// items, only the empty-table placeholder is refreshed.
    /// </summary>
    void fileTrans_DeleteClick(object sender, EventArgs e)
    {
		var row = tableViewTrans.RowForView(sender as NSButton);
        var ds = tableViewTrans.DataSource as TBTableViewDataSourceForFileTrans;
        if (ds == null || row >= ds.Items.Count)
        {
            setimgNoTransItemHidden(tableViewTrans.RowCount != 0);
			return;
        }

		// Counts the delete as a usage event before the prompt is shown.
		TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMDeleteTransView);
		var transItem = ds.Items[(int)row];
        // One row is deleted per click, so the prompt's count is always "1".
        var count = "1";
		var message = string.Format("File_Delete_Transfers_Prompt".LocalString(), count);

		var alert = new AirAlert(alertTitle, "Common_OK".LocalString(), "Common_Cancel".LocalString(), message) {
           Action = code => {
               if (code == AirAlert.DefaultButton)
               {
                   // Marks the item and all its children Deleted before removing it, so any code
                   // still holding those items sees the state change.
                   transItem.TaskState = AirFileTaskStateEnum.Deleted;
                   if (transItem.Children != null && transItem.Children.Count > 0)
                   {
					   transItem.Children.ForEach(obj => { obj.TaskState = AirFileTaskStateEnum.Deleted; });
                   }
				   // Every item with a matching Identifier is removed; the table only reloads if
				   // something was actually removed.
				   if (ds.Items.RemoveAll(a => a.Identifier.Compare(transItem.Identifier)) > 0)
				   {
					   _fileTransTableViewDelegate.ReloadData();
				   }
                   if (tableViewTrans.RowCount == 0)
                   {
                       disableTransTool();
                   }

				   // The catalog count gets the first running item's progress only when no item is
				   // Running, and -1 otherwise, as written here.
				   var progressValue = getFirstRunningTransItemProgressValue(ds);
                   if (!ds.Items.Any(a => a.TaskState == AirFileTaskStateEnum.Running))
                   {
                       refreshTransCatalogCount(ds.Items.Count, progressValue);
				   }
                   else
				   {
                       refreshTransCatalogCount(ds.Items.Count, -1);
				   }
               }
               // Runs for both buttons, so Cancel also updates the placeholder.
               setimgNoTransItemHidden(tableViewTrans.RowCount != 0);
           }
       };
		AirSocket.Shares.ShowAlert(alert);
	}

    /// <summary>
    /// Shows the "no transfers" image when hidden is false and removes it otherwise. It is always
    /// detached first, so repeated calls never add it twice. Select All is enabled only while the
    /// image is hidden.
    /// </summary>
    void setimgNoTransItemHidden(bool hidden)
    {
        imgNoTransItems.RemoveFromSuperview();
        if (!hidden)
        {
            tableViewTrans.AddSubview(imgNoTransItems);
			showimgNoTransItems();
        }
		btnSelectAll.Enabled = hidden;
	}

	/// <summary>
	/// Sizes the placeholder to the scroll view, inset 2 points on each side and reduced by the
	/// header height, then lets initimgNoTransItems fill it.
	/// </summary>
	void showimgNoTransItems()
    {
        var r = scrtableTrans.Frame;
        imgNoTransItems.Frame = new CGRect(2, 2, r.Width - 4, r.Height - tableViewTrans.HeaderView.Frame.Height - 4);

		initimgNoTransItems();
    }

    /// <summary>
    /// Copies the table selection into each item's IsChecked and redraws columns 0 to 3 of every
    /// row so the checkboxes match, then updates the toolbar. This assumes Items has at least
    /// RowCount entries.
    /// </summary>
    void fileTrans_SelectionChanged(object sender, ShouldSelectRowEventArg e)
    {
        var ds = tableViewTrans.DataSource as TBTableViewDataSourceForFileTrans;
		if (ds == null) { return; }
		var count = tableViewTrans.RowCount;
		for (var i = (nint)0; i < count; i++)
        {
			ds.Items[(int)i].IsChecked = tableViewTrans.IsRowSelected(i);
			tableViewTrans.ReloadData(NSIndexSet.FromIndex(i), NSIndexSet.FromArray(new nuint[] { 0, 1, 2, 3 }));
        }
		setTransToolsState();
    }

	/// <summary>
	/// Delete follows the selection alone. Start and Stop, set on the first line, are then
	/// replaced: each needs at least one item that is selected, checked and able to be retried or
	/// stopped.
	/// </summary>
	void setTransToolsState()
    {
		var ds = tableViewTrans.DataSource as TBTableViewDataSourceForFileTrans;
		if (ds == null) { return; }
		btnStartTrans.Enabled = btnStopTrans.Enabled = btnDeleteTrans.Enabled = tableViewTrans.SelectedRows.Count > 0;
		var rows = tableViewTrans.SelectedRows.ToList();
		btnStartTrans.Enabled = ds.Items.Any(a => a.CanRetryTask && rows.Contains((nuint)ds.Items.IndexOf(a)) && a.IsChecked);
        btnStopTrans.Enabled = ds.Items.Any(a => a.CanStopTask && rows.Contains((nuint)ds.Items.IndexOf(a)) && a.IsChecked);
	}

	/// <summary>
	/// Keeps the table selection in step with a row checkbox: checking adds the row to the
	/// selection (extending it), unchecking removes it. Clicks on rows outside the items are
	/// ignored.
	/// </summary>
	void fileTrans_CheckClick(object sender, EventArgs e)
    {
		var index = tableViewTrans.RowForView(sender as NSButton);
		var ds = tableViewTrans.DataSource as TBTableViewDataSourceForFileTrans;
		if (ds == null) { return; }
		if (index >= ds.Items.Count) { return; }
		var item = ds.Items[(int)index];
		item.IsChecked = (sender as NSButton).State == NSCellStateValue.On;
		if(item.IsChecked)
        {
			if (!tableViewTrans.IsRowSelected(index))
			{
				tableViewTrans.SelectRow(index, true);
			}
        }
        else
        {
			if (tableViewTrans.IsRowSelected(index))
			{
				tableViewTrans.DeselectRow(index);
			}
        }
    }

    /// <summary>
    /// Handles the per-row start, stop and retry button. A task that can be stopped is stopped
    /// after confirmation; a task that can be retried is queued again; any other task only shows a
    /// tip.
    /// </summary>
    void fileTrans_RetryClick(object sender, EventArgs e)
    {
        var row = tableViewTrans.RowForView(sender as NSButton);
		var ds = tableViewTrans.DataSource as TBTableViewDataSourceForFileTrans;
		if (ds == null) { return; }
		if (row >= ds.Items.Count) { return; }
		var btn = sender.ToObject<tbActionCodeButton>();
		var transItem = ds.Items[(int)row];
        if (transItem.CanStopTask)
        {
			TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMStopTransView);

			var message = "File_StopTrans_Prompt".LocalString();
            var alert = new AirAlert(alertTitle, "Common_OK".LocalString(), "Common_Cancel".LocalString(), message) {
                Action = code => {
                    if (code == AirAlert.DefaultButton)
                    {
                        // After stopping, columns 2 and 3 of the row are refreshed through
                        // refreshTransTask.
                        transItem.TaskState = AirFileTaskStateEnum.Stop;
                        _fileTransTableViewDelegate.ReloadData();
                        refreshTransTask(transItem, new int[] { 2, 3 });
                    }
                }
            };
            AirSocket.Shares.ShowAlert(alert);
        }
        else
        {
            if (transItem.CanRetryTask)
            {
			    // The usage event tells a start after a stop apart from a restart after a failure.
			    if (transItem.TaskState == AirFileTaskStateEnum.Stop)
			    {
					TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMStartTransView);
				}
                else
                {
                    TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMRestartTransView);
                }
                // The task goes back to Wait with a new batch record, so progress from the earlier
                // run is not reused.
                transItem.TaskState = AirFileTaskStateEnum.Wait;
                transItem.TransInfo = new AirFileBatchAttrible();
                if (transItem.Children != null && transItem.Children.Count > 0)
                {
                    // Finished children are dropped and the remaining ones share the parent's new
                    // TransInfo, so only unfinished files are queued again as one batch.
                    transItem.Children.RemoveAll(a => a.TaskState == AirFileTaskStateEnum.Completed);
					transItem.Children.ForEach(obj =>
                    {
						obj.TransInfo = transItem.TransInfo;
						_fileAdapter.AddTransItem(obj);
					});
                }
                else
                {
					_fileAdapter.AddTransItem(transItem);
				}
                
                // Queued items only run after the adapter is told to start the matching direction.
                if (transItem.TransType == FileTransTypeEnum.Download)
                {
				    _fileAdapter.StartDownload();
                }
                else
                {
				    _fileAdapter.StartUpload();
                }

                _fileTransTableViewDelegate.ReloadData();
                refreshTransTask(transItem, new int[] { 2, 3 });
			}
            else
            {
				showGuidTip("", scrtableTrans, "ad_friends_loading".LocalString(), false);
			}
		}
		// The toolbar is refreshed on every path, including a stop the user has not yet confirmed.
		setTransToolsState();
	}

	/// <summary>
	/// Sets up the column browser with a delegate on the same root node and callbacks as the
	/// outline, registers drag types, and builds its menu from the data source's search, favorite,
	/// read-only and root flags. The -= before += keeps menu clicks from reaching
	/// fileOperate_MenuItemClick twice.
	/// </summary>
	void initbrowserFile(FileOutlineViewDataSource dataSource)
    {
		_browserFileDelegate = new FileBrowserViewDelegate(browserFile, dataSource.RootNode, outlineFile_ExpanditemCallback, outlineFile_AcceptDrop, outlineFile_FileDrop, _device);
		browserFile.CellPrototype = new FileBrowserCell();

		browserFile.RegisterForDraggedTypes(new[] { NSPasteboard.NSFilenamesType.ToString(), NSPasteboard.NSUrlType.ToString(), NSPasteboard.NSStringType.ToString() });
		browserFile.SetDraggingSourceOperationMask((NSDragOperation)uint.MaxValue, false);
		browserFile.Delegate = _browserFileDelegate;
		browserFile.AcceptsTouchEvents = true;

		_browserFileDelegate.OnCellMenuItemClick -= fileOperate_MenuItemClick;
		_browserFileDelegate.OnCellMenuItemClick += fileOperate_MenuItemClick;
		_browserFileDelegate.SelectionDidChanged += browserFile_SelectionDidChanged;

		initbrowserFileMenu(dataSource.IsSearchMode, dataSource.IsFavoriteMode, dataSource.RootNode.IsReadOnly, dataSource.RootNode.IsRoot, "initbrowserView");
	}
}
