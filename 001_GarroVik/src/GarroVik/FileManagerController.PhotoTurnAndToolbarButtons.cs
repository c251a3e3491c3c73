/*
 * Handles single-photo rotation, the toolbar and transfer-queue buttons, the photo viewer window,
 * failure-view buttons and search progress for the file manager controller. Rotation is checked on
 * the main thread, then run through ThreadManager.Shares.Start; the worker writes captured result
 * variables, and the completion delegate passes them to after_setPhotoOrientation, which moves
 * itself onto the main thread before touching views. Most toolbar handlers record an event through
 * TDConnector and hand off to other controller methods. The transfer handlers edit the Items list
 * of the table's TBTableViewDataSourceForFileTrans in place and then reload through
 * _fileTransTableViewDelegate. A photo double-click schedules showSlidWindow, which opens a viewer
 * window in full screen and closes it when full screen ends.
 */
using System;
using System.Linq;
using AppKit;
using Foundation;
using System.Collections.Generic;
using SeldeVia;
using System.IO;
using ImageKit;

namespace GarroVik
{
    /// <summary>
    /// File manager controller.
    /// </summary>
    public partial class FileManagerController : NSViewController, ICWindow
    {
        #region "修改PhotoOrientation"
        /// <summary>
        /// 修改图片方向
        /// </summary>
        /// <param name="turnLeft">If set to <c>true</c> turn left.</param>
        void setPhotoOrientation(bool turnLeft)
        {
            // With no selection the method returns silently. With more than one it shows an alert,
            // because the rest of the method works on a single item.
            if (browserPhoto.SelectionIndexes.Count <= 0)
            {
                return;
            }
            else if (browserPhoto.SelectionIndexes.Count > 1)
            {
                showTextAlertOK(LocalizationExtensions.LocalString("File_PhotoView_Turn_Multi_Not_Support_Tip"));
                return;
            }

            // The first selection index picks the item out of the data source. The cast assumes
            // browserPhoto's data source is a tbImageBrowserDataSource.
            tbImageBrowserDataSource browserDataSource = browserPhoto.DataSource as tbImageBrowserDataSource;
            tbImageBrowserItem photoItem = browserDataSource.Items[(int)browserPhoto.SelectionIndexes.First()];
            string filetype = Path.GetExtension(photoItem.PhotoItem.FullName).ToLower();
            // A non-empty extension other than .jpg or .jpeg is rejected here. For example,
            // "a.PNG" becomes ".png", and the alert shows "PNG" after the dot is trimmed and the
            // text is upper-cased. An empty extension passes this check.
            if (LocalizationExtensions.IsNotEmpty(filetype) && !LocalizationExtensions.Compare(filetype, ".jpg") && !LocalizationExtensions.Compare(filetype, ".jpeg"))
            {
                showTextAlertOK(string.Format(LocalizationExtensions.LocalString("File_Photo_Turn_Format_Fail"), filetype.TrimStart('.').ToUpper()));
                return;
            }

            if (!_device.IsGreaterGarroVik413())
            {
                showTextAlertOK(LocalizationExtensions.LocalString("Common_Airmirror_update_tip"));
                return;
            }

            // A file whose path starts with Ex_SDCard_Path (case-insensitive) stops here when the
            // card still needs authorization. That call also shows the authorization guide and
            // passes refreshView as false.
            if (LocalizationExtensions.IsNotEmpty(_fileAdapter.Ex_SDCard_Path) && photoItem.PhotoItem.FullName.StartsWith(_fileAdapter.Ex_SDCard_Path, StringComparison.OrdinalIgnoreCase) && isEmptyEx_SDUriOrAndDroid4x4(nameof(setPhotoOrientation), false))
            {
                return;
            }

            // Controls are disabled and the progress button starts animating before the background
            // work. after_setPhotoOrientation hides and stops it again.
            setControlsEnabled(false);
            setOperateButtonsEnabled(OperateButtonEnum.None, false);
            prgTurnPhoto.Hidden = false;
            (prgTurnPhoto as tbButton).StartAnimation();

            // retval and hasupdate are captured by both delegates. The worker writes them, and the
            // completion delegate reads them afterwards.
            SetPhotoOrientationResult retval = new SetPhotoOrientationResult();
            bool hasupdate = false;
            ThreadManager.Shares.Start(nameof(setPhotoOrientation), () =>
            {
                var file = photoItem.PhotoItem;
                int updateval = file.Orientation;
                // Turning left steps 0→270→180→90→0, and turning right steps 0→90→180→270→0. The
                // last branch covers the remaining values: 90 turned left and 270 turned right
                // both become 0. A value outside the four, such as 45, also becomes 0 in either
                // direction.
                if (turnLeft)
                {
                    if (updateval == 0)
                    {
                        updateval = 270;
                    }
                    else if (updateval == 270)
                    {
                        updateval = 180;
                    }
                    else if (updateval == 180)
                    {
                        updateval = 90;
                    }
                    else
                    {
                        updateval = 0;
                    }
                }
                else
                {
                    if (updateval == 0)
                    {
                        updateval = 90;
                    }
                    else if (updateval == 90)
                    {
                        updateval = 180;
                    }
                    else if (updateval == 180)
                    {
                        updateval = 270;
                    }
                    else
                    {
                        updateval = 0;
                    }
                }

                // The external card URI is sent only for files on the external card. Other paths
                // get an empty token.
                string tokenUri = _fileAdapter.Is_Ex_SDCard(file.FullName) ? _fileAdapter.Ex_SDCard_Uri : string.Empty;
                retval = _fileAdapter.SetPhotoOrientation(file.FullName, updateval, tokenUri);
                // Code 0 counts as success. Only then is the in-memory file model brought in line
                // with the device.
                if (retval.Code == 0)
                {
                    file.UpdateOrientation(updateval);
                    file.IsUpdateOrientation = true;
                    // A LastModified or Size of 0 is treated as not reported, so the old timestamp
                    // or size is kept. The timestamp is in milliseconds and is converted to a
                    // local date.
                    if (retval.LastModified != 0)
                    {
                        file.ModifiedTimestamp = retval.LastModified;
                        file.ModifiedDate = DateTimeHelper.ToLocaltimeFromMilliseconds(file.ModifiedTimestamp);
                    }
                    if (retval.Size != 0)
                    {
                        file.Size = retval.Size;
                    }
                    // The cache is deleted before Refresh so the item rebuilds its image from the
                    // rotated file. OnCallback then notifies listeners with OrientationChanged.
                    file.DeleteCache();
                    photoItem.Refresh();
                    _fileAdapter.OnCallback(new AirFileOperateArgs(AirFileOperateEnum.OrientationChanged, file));
                    hasupdate = true;
                }
                // This logs both successful and failed attempts, with the result code.
                Log.Debug("SetPhotoOrientation->{0}, Result={1}", file.FullName, retval.Code);
            }, () =>
            {
                after_setPhotoOrientation(retval, hasupdate, photoItem, filetype);
            });
        }

        /// <summary>
        /// Checks whether the external SD card needs authorization before it can be written.
        /// </summary>
        /// <returns><c>true</c>, if the external SD card needs authorization, <c>false</c> otherwise.</returns>
        /// <param name="fromModule">From module.</param>
        /// <param name="refreshView">If set to <c>true</c> refresh view.</param>
        /// <param name="showMessage">If set to <c>true</c> show the authorization guide.</param>
        bool isEmptyEx_SDUriOrAndDroid4x4(string fromModule, bool refreshView = true, bool showMessage = true)
        {
            // The guide and the return value follow the same conditions. Android 4.4 always
            // returns true. Android 5 or later returns true only while Ex_SDCard_Uri is empty. For
            // example, a 5.x device with a stored URI returns false and shows nothing. With
            // showMessage false the guide is skipped, but the result is the same.
            bool retval = false;
            if (showMessage)
            {
                if (AirHelper.IsAndroid4x4(_device))
                {
                    showAlertEx_SDAuthorizeGuidFor4x4(true);
                }
                else if (AirHelper.IsEqualOrGreaterAndroid5x(_device) && LocalizationExtensions.IsEmpty(_fileAdapter.Ex_SDCard_Uri))
                {
                    // fromModule and refreshView are passed only to the 5.x guide. The 4.4 guide
                    // receives neither.
                    showAlertEx_SDAuthorizeGuidFor5x(fromModule, refreshView);
                }
            }
            if (AirHelper.IsAndroid4x4(_device) || (AirHelper.IsEqualOrGreaterAndroid5x(_device) && LocalizationExtensions.IsEmpty(_fileAdapter.Ex_SDCard_Uri)))
            {
                retval = true;
            }
            return retval;
        }

        void after_setPhotoOrientation(SetPhotoOrientationResult retVal, bool hasUpdate, tbImageBrowserItem photoItem, string filetype)
        {
            // This can be called from the worker's completion off the main thread. In that case it
            // re-posts itself to the main thread with the same arguments and returns, so the
            // AppKit views below are only touched on the main thread.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    after_setPhotoOrientation(retVal, hasUpdate, photoItem, filetype);
                });
                return;
            }

            prgTurnPhoto.Hidden = true;
            (prgTurnPhoto as tbButton).StopAnimation();
            // Any earlier tip is cleared before a failure tip replaces it.
            hideGuidTip(nameof(after_setPhotoOrientation), true, true);
            if (hasUpdate)
            {
                // On success only the photo browser reloads. On failure the tip is chosen by the
                // result code.
                browserPhoto.ReloadData();
            }
            else
            {
                // For code 5, a .jpg or .jpeg file gets the generic turn-failure tip. Any other
                // filetype goes into the format message unchanged, dot included, unlike the
                // earlier alert, which trims and upper-cases it.
                if (retVal.Code == 5)
                {
                    if (LocalizationExtensions.Compare(filetype, ".jpg") || LocalizationExtensions.Compare(filetype, ".jpeg"))
                    {
                        showGuidTip(nameof(setPhotoOrientation), viewContent, LocalizationExtensions.LocalString("File_PhotoView_Turn_Fail"), false, 5, false, true);
                    }
                    else
                    {
                        showGuidTip(nameof(setPhotoOrientation), viewContent, string.Format(LocalizationExtensions.LocalString("File_Photo_Turn_Format_Fail"), filetype), false, 5, false, true);
                    }
                }
                else if (retVal.Code == 2)
                {
                    // Code 2 shows the file-not-found tip. Any other code falls to the combined
                    // network-or-missing tip.
                    showGuidTip(nameof(setPhotoOrientation), viewContent, LocalizationExtensions.LocalString("File_PhotoView_Turn_File_Not_Exists"), false, 5, false, true);
                }
                else
                {
                    showGuidTip(nameof(setPhotoOrientation), viewContent, LocalizationExtensions.LocalString("File_PhotoView_Turn_Network_Fail_OR_Not_Exists"), false, 5, false, true);
                }
            }
        }

        void btnLeft_Activated(object sender, EventArgs e)
        {
            gotoTopFolder();
        }
        /// <summary>
        /// Segment 0 shows titles and subtitles under thumbnails, and any other segment shows bare
        /// thumbnails. The segment index is also passed to setbtnViewModelPhotoImage to update the
        /// button image.
        /// </summary>
        void btnViewModelPhoto_Activated(object sender, EventArgs e)
        {
            hideGuidTip(nameof(btnViewModelPhoto_Activated));
            var index = btnViewModelPhoto.SelectedSegment;
            if (index == 0)
            {
                TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMPhotoListTitleClick, "", FunctionSucceed.None);
                browserPhoto.CellsStyleMask = IKCellsStyle.Titled | IKCellsStyle.Subtitled;
            }
            else
            {
                TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMPhotoListShowClick, "", FunctionSucceed.None);
                browserPhoto.CellsStyleMask = IKCellsStyle.None;
            }
            setbtnViewModelPhotoImage((int)index);
        }
        void btnViewModel_Activated(object sender, EventArgs e)
        {
            hideGuidTip(nameof(btnViewModel_Activated));
            // Segment 0 shows the outline list and segment 1 shows the column browser. The index
            // is stored in AirConfig.Share.FileShowMode. Any other index would hide both views and
            // reload neither.
            var index = btnViewModel.SelectedSegment;
            if (index == 0)
            {
                TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMFileSelectListMode, "", FunctionSucceed.None);
            }
            else if (index == 1)
            {
                TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMFileSelectBrowserMode, "", FunctionSucceed.None);
            }
            scrOutlineFile.Hidden = index != 0;
            browserFile.Hidden = index != 1;
            AirConfig.Share.FileShowMode = (int)index;
            // After reloading, the visible view's activation handler is called directly, as if the
            // user had clicked it, so selection-dependent state matches the newly shown view.
            if (index == 0)
            {
                _outlineFileDelegate.ReloadData(nameof(btnViewModel_Activated));
                outlineFile_Activated(outlineFile, EventArgs.Empty);
            }
            else if (index == 1)
            {
                _browserFileDelegate.ReloadData();
                browserFile_Activated(browserFile, EventArgs.Empty);
            }
        }

        void btnDownload_Activated(object sender, EventArgs e)
        {
            downloadItemClick();
        }

        void btnUpload_Activated(object sender, EventArgs e)
        {
            uploadItemClick(null);
        }

        void showGuidWindow()
        {
        }

        /// <summary>
        /// The target folder comes from the selection in the current view mode. Several selected
        /// rows produce an alert. No selection falls back to the current folder, unless that folder
        /// is the root. A selected file ends the method silently, so only folders are toggled.
        /// </summary>
        void btnMyFavorite_Activated(object sender, EventArgs e)
        {
            AirFileNode node = null;
            bool isMultiSelected = false;
            if (showFileMode == FileShowModeEnum.OutLineView)
            {
                isMultiSelected = outlineFile.SelectedRows.Count > 1;
                if (!isMultiSelected && outlineFile.SelectedRow != -1)
                {
                    node = outlineFile.ItemAtRowEx((int)outlineFile.SelectedRow) as AirFileNode;
                }
            }
            else if (showFileMode == FileShowModeEnum.ColumnView)
            {
                // In column view a column of -1 means nothing is selected, and the node then stays
                // null.
                nint column = browserFile.SelectedColumn();
                if (column != -1)
                {
                    isMultiSelected = browserFile.SelectedRowIndexes(column).Count > 1;
                    if (!isMultiSelected)
                    {
                        nint row = browserFile.SelectedRow(column);
                        if (row != -1)
                        {
                            node = browserFile.GetItem(row, column) as AirFileNode;
                        }
                    }
                }
            }

            if (isMultiSelected)
            {
                showTextAlertOK(LocalizationExtensions.LocalString("File_Not_Support_Multi_Favorite"));
                return;
            }
            else if (node == null)
            {
                if (!_outlineFileDelegate.RootNode.IsRoot)
                {
                    node = _outlineFileDelegate.RootNode;
                }
            }
            else if (node.IsFile)
            {
                return;
            }
            if (node == null)
            {
                return;
            }

            // Membership is toggled per device and path. It is then read back from myFavorites, so
            // the button image, analytics event and tip follow the stored state rather than the
            // intended one.
            AirMyFavorite myFavorites = AirMyFavorite.GetInstance(AirSocket.Shares.User);
            string deviceId = _device.DeviceID;
            string path = node.FullName;
            if (myFavorites.Exists(deviceId, path))
            {
                myFavorites.Remove(deviceId, path);
            }
            else
            {
                myFavorites.Insert(deviceId, path);
            }
            if (myFavorites.Exists(deviceId, path))
            {
                setbtnMyFavoriteImage("ic_collection_selected");
            }
            else
            {
                setbtnMyFavoriteImage("ic_collection_unselected");
            }
            bool isAddFav = myFavorites.Exists(deviceId, path);
            // The key starts as the add tip and switches to the remove tip when the path is no
            // longer a favorite. The node name fills the message.
            string key = "File_Add_MyFavorites_Tip";
            if (isAddFav)
            {
                TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMFileAddFavorite, "", FunctionSucceed.None);
            }
            else
            {
                TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMFileRemoveFavorite, "", FunctionSucceed.None);
            }
            if (!isAddFav)
            {
                key = "File_Remove_MyFavorites_Tip";
            }
            if (LocalizationExtensions.IsNotEmpty(key))
            {
                showGuidTip(nameof(btnMyFavorite_Activated), viewContent, string.Format(LocalizationExtensions.LocalString(key), node.Name), false, 3, false, false);
            }

            // The in-memory favorites source is kept in step. A newly added folder is cloned under
            // its root if absent, and a removed one is taken out if present. The favorites count
            // is then refreshed from the root's child count.
            var favoriteSource = getDataSource("#myfavorite#", true, "#myfavorite#");
            if (favoriteSource != null)
            {
                AirFileNode fileNode = favoriteSource.RootNode.Root.FindNode(node.FullName);
                if (fileNode == null && isAddFav)
                {
                    fileNode = node.Clone(node.FatherPath);
                    favoriteSource.RootNode.Root.AddChild(fileNode);
                }
                else if (!isAddFav && fileNode != null)
                {
                    favoriteSource.RootNode.Root.Remove(fileNode);
                }
                refreshMyFavoriteCount(favoriteSource.RootNode.Root.Children.Count, false);

                // Both file views reload only while the favorites catalog is on screen. fileNode
                // is null only when a removed folder was not in the list, and then nothing
                // reloads.
                if (_currCatalogNode.IsEquals("#myfavorite#"))
                {
                    if (fileNode != null)
                    {
                        reloadNSBrowserByNode(favoriteSource.RootNode.Root, fileNode);
                        reloadNSOutlineByNode(favoriteSource.RootNode.Root, fileNode);
                        _browserFileDelegate.ReloadData();
                        _outlineFileDelegate.ReloadData(nameof(btnMyFavorite_Activated));
                    }
                }
            }
        }

        void btnNewFolder_Activated(object sender, EventArgs e)
        {
            createDirectory(true);
        }

        void btnDelete_Activated(object sender, EventArgs e)
        {
            hideGuidTip(nameof(btnDelete_Activated));
            deleteFiles();
        }

        void btnSelectAll_Activated(object sender, EventArgs e)
        {
            // The button toggles selection. When every row is already selected it deselects all,
            // and otherwise it selects all. An empty table returns before the event is recorded.
            if (tableViewTrans.RowCount == 0)
            {
                return;
            }
            TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMSelectAllTransView, "", FunctionSucceed.None);
            if ((nint)tableViewTrans.SelectedRows.Count == tableViewTrans.RowCount)
            {
                tableViewTrans.DeselectAll(null);
            }
            else
            {
                tableViewTrans.SelectAll(null);
            }
        }

        void horizontalSlider_Activated(object sender, EventArgs e)
        {
            TDConnector.Shares.Collect(_device, AirModelKey.FMPhotoManager, AirModelKey.FMPhotoZoomClick, "", FunctionSucceed.None);
            try
            {
                // The slider value is divided by 100, so a value of 50 gives a zoom of 0.5. Only
                // non-photo items are resized to the new cell size before the reload. Exceptions
                // are logged, not raised.
                browserPhoto.ZoomValue = (float)horizontalSlider.DoubleValue / 100;
                tbImageBrowserDataSource browserDataSource = browserPhoto.DataSource as tbImageBrowserDataSource;
                if (browserDataSource != null)
                {
                    foreach (tbImageBrowserItem item in browserDataSource.Items)
                    {
                        if (item.PhotoItem.IsPhoto == false)
                        {
                            item.Resize(browserPhoto.CellSize);
                        }
                    }
                    browserPhoto.ReloadData();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), nameof(horizontalSlider_Activated));
            }
        }

        void btnDeleteTrans_Activated(object sender, EventArgs e)
        {
            // An empty table or an empty selection returns before the confirmation alert is built.
            if (tableViewTrans.RowCount == 0 || tableViewTrans.SelectedRows.Count == 0)
            {
                return;
            }
            TBTableViewDataSourceForFileTrans ds = tableViewTrans.DataSource as TBTableViewDataSourceForFileTrans;
            if (ds == null)
            {
                return;
            }

            TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMDeleteTransTool, "", FunctionSucceed.None);
            try
            {
                string msg = string.Format(LocalizationExtensions.LocalString("File_Delete_Transfers_Prompt"), tableViewTrans.SelectedRows.Count);
                AirAlert alert = new AirAlert(alertTitle, LocalizationExtensions.LocalString("Common_OK"), LocalizationExtensions.LocalString("Common_Cancel"),
                                              msg)
                {
                    Action = code =>
                    {
                        // Deletion runs in two passes. Selected rows and their children are first
                        // marked Deleted, then all marked items are removed together, so the row
                        // indexes stay valid while the selection is walked. An index past the end
                        // of Items ends the action before anything is removed or reloaded.
                        if (code == AirAlert.DefaultButton)
                        {
                            // 标记将要删除的任务
                            foreach (int i in tableViewTrans.SelectedRows)
                            {
                                if (i >= ds.Items.Count)
                                {
                                    return;
                                }
                                AirFileTransItem item = ds.Items[i];
                                item.TaskState = AirFileTaskStateEnum.Deleted;
                                if (item.Children != null && item.Children.Count > 0)
                                {
                                    item.Children.ForEach(obj =>
                                    {
                                        obj.TaskState = AirFileTaskStateEnum.Deleted;
                                    });
                                }
                            }
                            // 移除所有被标记为删除的任务
                            ds.Items.RemoveAll(a => a.TaskState == AirFileTaskStateEnum.Deleted);
                            _fileTransTableViewDelegate.ReloadData();
                            // When the table is empty after removal, the delete, stop and start
                            // buttons are disabled.
                            if (tableViewTrans.RowCount == 0)
                            {
                                disableTransTool();
                            }
                            // The first running item's progress is computed first but passed on
                            // only when no item is Running. Otherwise -1 is passed with the count.
                            int progressValue = getFirstRunningTransItemProgressValue(ds);
                            if (!ds.Items.Any(a => a.TaskState == AirFileTaskStateEnum.Running))
                            {
                                refreshTransCatalogCount(ds.Items.Count, progressValue);
                            }
                            else
                            {
                                refreshTransCatalogCount(ds.Items.Count, -1);
                            }
                            // The empty-list image is hidden while any rows remain.
                            setimgNoTransItemHidden(tableViewTrans.RowCount != 0);
                        }
                    }
                };
                AirSocket.Shares.ShowAlert(alert);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, nameof(btnDeleteTrans_Activated));
            }
        }

        /// <summary>
        /// Disables the trans tool.
        /// </summary>
        private void disableTransTool()
        {
            // This turns off all three transfer tool buttons. It is called when the transfer list
            // becomes empty.
            btnDeleteTrans.Enabled = false;
            btnStopTrans.Enabled = false;
            btnStartTrans.Enabled = false;
        }

        void btnStopTrans_Activated(object sender, EventArgs e)
        {
            TBTableViewDataSourceForFileTrans ds = tableViewTrans.DataSource as TBTableViewDataSourceForFileTrans;
            if (ds == null)
            {
                return;
            }

            TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMStopTransTool, "", FunctionSucceed.None);
            AirAlert alert = new AirAlert(alertTitle, LocalizationExtensions.LocalString("Common_OK"), LocalizationExtensions.LocalString("Common_Cancel"),
                                          LocalizationExtensions.LocalString("File_StopTrans_Prompt"))
            {
                Action = code =>
                {
                    // After confirmation each selected row's TaskState is set to Stop. Children
                    // are not changed here. setTransToolsState then updates the buttons.
                    if (code == AirAlert.DefaultButton)
                    {
                        foreach (int i in tableViewTrans.SelectedRows)
                        {
                            if (i >= ds.Items.Count)
                            {
                                return;
                            }
                            ds.Items[i].TaskState = AirFileTaskStateEnum.Stop;
                        }
                        _fileTransTableViewDelegate.ReloadData();
                        setTransToolsState();
                    }
                }
            };
            AirSocket.Shares.ShowAlert(alert);
        }

        void btnStartTrans_Activated(object sender, EventArgs e)
        {
            TBTableViewDataSourceForFileTrans ds = tableViewTrans.DataSource as TBTableViewDataSourceForFileTrans;
            if (ds == null)
            {
                return;
            }
            // The start button is disabled at once. The finally block calls setTransToolsState on
            // every exit, including the early return and exceptions.
            btnStartTrans.Enabled = false;
            TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMStartTransTool, "", FunctionSucceed.None);
            try
            {
                // One AirFileBatchAttrible instance is shared by every item and child restarted in
                // this click.
                AirFileBatchAttrible transInfo = new AirFileBatchAttrible();
                bool isDownload = false;
                bool isUpload = false;
                foreach (int i in tableViewTrans.SelectedRows)
                {
                    if (i >= ds.Items.Count)
                    {
                        return;
                    }
                    AirFileTransItem item = ds.Items[i];
                    // The flags accumulate across rows, so each queue starts at most once per
                    // click. For example, two downloads and one upload call StartDownload once and
                    // StartUpload once.
                    isDownload |= item.TransType == FileTransTypeEnum.Download;
                    isUpload |= item.TransType == FileTransTypeEnum.Upload;
                    item.TransInfo = transInfo;
                    // For items with children, completed children are dropped, the parent is
                    // marked Wait, and each remaining child is queued. A plain item is queued
                    // again only when it is Stop or Fail. Other states only receive the new
                    // TransInfo.
                    if (item.Children != null && item.Children.Count > 0)
                    {
                        item.Children.RemoveAll(a => a.TaskState == AirFileTaskStateEnum.Completed);
                        item.TaskState = AirFileTaskStateEnum.Wait; // 目录一开始不开启传输，将任务全标记为wait
                        item.Children.ForEach(obj => {
                            obj.TransInfo = transInfo;
                            _fileAdapter.AddTransItem(obj);
                        });
                    }
                    else if ((item.TaskState == AirFileTaskStateEnum.Stop ||
                        item.TaskState == AirFileTaskStateEnum.Fail))
                    {
                        _fileAdapter.AddTransItem(item);
                    }
                }
                // An out-of-range index above returns before this point, so no queue is started,
                // although finally still runs.
                if (isDownload)
                {
                    _fileAdapter.StartDownload();
                }
                if (isUpload)
                {
                    _fileAdapter.StartUpload();
                }
                _fileTransTableViewDelegate.ReloadData();
                btnStopTrans.Enabled = true;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, nameof(btnStartTrans_Activated));
            }
            finally
            {
                setTransToolsState();
            }
        }

        void browserPhoto_CellWasDoubleClicked(object sender, IKImageBrowserViewIndexEventArgs e)
        {
            tbImageBrowserDataSource ds = browserPhoto.DataSource as tbImageBrowserDataSource;
            // A missing data source or an empty item list ends the handler.
            if (ds == null || ds.Items.Count == 0)
            {
                return;
            }
            // Videos cannot be previewed. The viewer list holds only photos, with the clicked item
            // as the starting selection.
            if (ds.Items[(int)e.Index].PhotoItem.IsPhoto == false)
            {
                showTextAlertOK(LocalizationExtensions.LocalString("File_Not_Support_Preview_Video_Tip"));
                return;
            }
            TDConnector.Shares.Collect(_device, AirModelKey.FMPhotoManager, AirModelKey.FMPhotoViewFromBrowser, "", FunctionSucceed.None);
            var photos = ds.Items.Where(a => a.PhotoItem.IsPhoto == true);
            tbImageBrowserEventArgs args = new tbImageBrowserEventArgs
            {
                Items = photos.ToList(),
                SelectedItem = ds.Items[(int)e.Index],
            };
            // The viewer is opened through the exported selector with a zero delay, so
            // showSlidWindow runs on a later run-loop pass rather than inside the click event.
            this.PerformSelector(new ObjCRuntime.Selector("showSlidWindow:"), args, 0f);
        }

        [Export("showSlidWindow:")]
        void showSlidWindow(tbImageBrowserEventArgs args)
        {
            List<tbImageBrowserItem> photos = args.Items;
            PhotoViewController photoView = new PhotoViewController(photos, args.SelectedItem, _fileAdapter);
            NSWindowStyle wstyle = NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Miniaturizable;
            // The window starts with this controller's view frame and a titled, closable,
            // miniaturizable style.
            var window = new NoZoomWindow(View.Frame, wstyle, NSBackingStore.Buffered, true, AppDelegate.Share.MainScreen);
            window.ContentView = photoView.View;
            window.Level = NSWindowLevel.Normal;
            window.HasShadow = true;
            window.MovableByWindowBackground = false;
            window.Title = "";
            window.Identifier = "PhotoView";
            NSButton closeButon = window.StandardWindowButton(NSWindowButton.CloseButton);
            if (closeButon != null)
            {
                // The close button disposes the photo view before closing the window.
                closeButon.Activated += (sender, e) =>
                {
                    photoView.DisposeMe();
                    window.Close();
                };
            }
            // When the window has no full-screen button, the zoom button is used, and either one
            // toggles full screen.
            NSButton fullScreenButton = window.StandardWindowButton(NSWindowButton.FullScreenButton) ?? window.StandardWindowButton(NSWindowButton.ZoomButton);
            if (fullScreenButton != null)
            {
                fullScreenButton.Activated += (sender, e) =>
                {
                    window.ToggleFullScreen(this);
                };
            }
            // Entering full screen sizes the window to the whole main screen. Exiting sets it back
            // to 800×600. Ending full screen also closes the window, so leaving full screen ends
            // the viewer, and IsOnSelfFullScreen tracks the state between these events.
            window.WillEnterFullScreen += (sender, e) =>
            {
                setPhotoViewWindowRect(window, photoView, true);
            };
            window.DidEnterFullScreen += (sender, e) =>
            {
                setPhotoViewWindowRect(window, photoView, true);
                AirConfig.Share.IsOnSelfFullScreen = true;
            };
            window.WillExitFullScreen += (sender, e) =>
            {
                setPhotoViewWindowRect(window, photoView, false);
            };
            window.DidExitFullScreen += (sender, e) =>
            {
                AirConfig.Share.IsOnSelfFullScreen = false;
                setPhotoViewWindowRect(window, photoView, false);
                window.Close();
            };
            window.WillClose += (sender, e) =>
            {
                // On close, a viewer that reports IsUpdate refreshes the file browser preview. Any
                // item whose Orientation differs from OriginalOrientation is set back, so items
                // leave the viewer with their original value. Exceptions are only logged.
                try
                {
                    if (photoView.IsUpdate)
                    {
                        _browserFileDelegate.RefreshPrevview();
                    }
                    var items = photoView.PhotoItems.Where(a => a.PhotoItem.Orientation != a.PhotoItem.OriginalOrientation);
                    if (items != null)
                    {
                        foreach (var item in items)
                        {
                            item.PhotoItem.Orientation = item.PhotoItem.OriginalOrientation;
                        }
                    }
                    photoView.DisposeMe();
                }
                catch (Exception ex)
                {
                    Log.Warning(ex.ToString(), "showSlidWindow.window.WillClose");
                }
            };
            window.KeyDownHandler += (sender, e) =>
            {
                // Only key code 53 is acted on here, by recording an analytics event. Other keys
                // are ignored by this handler.
                if (e.EventArg.KeyCode == 53)
                {
                    TDConnector.Shares.Collect(_fileAdapter.Device, AirModelKey.FMPhotoManager, AirModelKey.FMPhotoViewEscClose, "", FunctionSucceed.None);
                }
            };

            window.BackgroundColor = ThemeColor.ScreenBackgroundColor;
            // FullScreenPrimary allows the window to enter full screen. The window is shown,
            // centered and then toggled into full screen right away, so the viewer opens full
            // screen.
            window.CollectionBehavior = NSWindowCollectionBehavior.FullScreenPrimary;
            window.MakeKeyAndOrderFront(this);
            window.Center();
            window.ToggleFullScreen(this);
        }

        void setPhotoViewWindowRect(NSWindow window, PhotoViewController photoView, bool hidden)
        {
            CoreGraphics.CGRect screen = NSScreen.MainScreen.Frame;
            CoreGraphics.CGRect rect = CoreGraphics.CGRect.Empty;
            // A true flag uses the whole main screen frame. A false flag uses an 800×600 rectangle
            // centered on the screen and rounded by ToInt. On a 1440×900 screen that gives an
            // origin of (320, 150).
            if (hidden)
            {
                rect = new CoreGraphics.CGRect(0, 0, screen.Width, screen.Height);
            }
            else
            {
                rect = LocalizationExtensions.ToInt(new CoreGraphics.CGRect((screen.Width - 800) / 2, (screen.Height - 600) / 2, 800, 600));
            }
            window.SetFrame(rect, true);
            // Setting both minimum and maximum size to the frame's size keeps the window from
            // being resized by hand.
            window.MinSize = rect.Size;
            window.MaxSize = rect.Size;
            if (photoView != null)
            {
                photoView.Invalidate();
            }
        }
        #endregion
        #region "错误提示处理"
        void imgFail_ButtonClick(object sender, EventArgs e)
        {
            try
            {
                // The action is chosen by the ButtonKey of the clicked DrawControl. Unknown keys
                // do nothing, and exceptions, including a sender of another type, are written to
                // the console.
                string key = (sender as DrawControl).ButtonKey;
                switch (key)
                {
                    case "reload_root_node":
                        refreshNode();
                        break;
                    case "reload":
                        // "reload" hides the failure and transfer views, shows the content view,
                        // and requests the device summaries again.
                        setViewHidden(viewFail, true);
                        setViewHidden(viewTrans, true);
                        setViewHidden(viewContent, false);
                        getDeviceSummaries();
                        break;
                    case "gotohelp":
                        AirHelper.OpenUrl(AirSetting.UrlDevice6xAuthorizeHelp, false);
                        break;
                    case "reload_node":
                        // "reload_node" needs a current catalog node. Without one it returns, and
                        // with one it selects that node again.
                        if (_currCatalogNode == null)
                        {
                            return;
                        }
                        selectoutlineCatalog(_currCatalogNode, true);
                        break;
                    case "upgrade":
                        AirHelper.GoGarroVikPremium(AirPayFromType.DataFlowNotEnough);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
        }
        #endregion

        private void search_Callback(AirFileOperateArgs e)
        {
            // The key, built from the operation and state, is used as the owner name for guide
            // tips and as the reason passed to outline reloads.
            string key = string.Format("search_Callback->Operate={0},State={1}", e.Operate, e.State);
            switch (e.State)
            {
                // Running shows the path being searched. Begin clears tips, shows the label with a
                // placeholder and hides the path control.
                case AirCloudStateEnum.Running:
                    lblSearchStatus.StringValue = string.Format(LocalizationExtensions.LocalString("File_Search_Now_Tip"), e.Target.FullName);
                    break;
                // End reloads both views, clears the tip and shows the result count, taken from
                // the target's child count.
                case AirCloudStateEnum.End:
                    {
                        _browserFileDelegate.ReloadData();
                        _outlineFileDelegate.ReloadData(key);
                        hideGuidTip(key);
                        setlblSearchStatusTitle(e.Target.Children.Count.ToString(), LocalizationExtensions.LocalString("File_Search_Total_Result"));
                    }
                    break;
                case AirCloudStateEnum.LinkDevice:
                    showGuidTip(key, viewContent, LocalizationExtensions.LocalString("Transfer_Connecting"));
                    pathControll.Hidden = true;
                    break;
                case AirCloudStateEnum.DeviceOnLine:
                    hideGuidTip(key);
                    break;
                // Going offline aborts the search and shows a tip with a showTimer of 3. States
                // without a case are ignored.
                case AirCloudStateEnum.DeviceOffLine:
                    _fileAdapter.AbortSearch();
                    showGuidTip(key, viewContent, LocalizationExtensions.LocalString("File_Search_Offline_Tip"), showTimer: 3);
                    break;
                case AirCloudStateEnum.Begin:
                    hideGuidTip(key);
                    lblSearchStatus.StringValue = string.Format(LocalizationExtensions.LocalString("File_Search_Now_Tip"), "...");
                    lblSearchStatus.Hidden = false;
                    pathControll.Hidden = true;
                    break;
                case AirCloudStateEnum.ExistsFile:
                    // ExistsFile reloads only the view matching showFileMode: the browser in
                    // column view, and the outline otherwise.
                    if (showFileMode == FileShowModeEnum.ColumnView)
                    {
                        _browserFileDelegate.ReloadData();
                    }
                    else
                    {
                        _outlineFileDelegate.ReloadData(key);
                    }
                    break;
            }
        }
    }
}
