/*
 * Handles the file manager window's UI events and the result callbacks that follow them:
 * device-summary loading, the failure tips, photo-bucket and favorites refreshes, file search, and
 * selection and double-click handling in the column browser and outline views. Methods that can be
 * called from worker threads first check NSThread.IsMain and re-post themselves to the main
 * thread, because AppKit views may only be changed there. Refreshes and searches show a guide tip
 * over viewContent, then hand work to _fileAdapter or a ThreadManager worker, which later hides
 * the tip. Selection handlers turn the current selection into a set of OperateButtonEnum flags
 * plus a favorite-star image, and apply both together at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Foundation;
using AppKit;
using System.Drawing;
using System.Text;
using CoreGraphics;

namespace GarroVik
{
    public partial class FileManagerController : AppKit.NSViewController, ICWindow
    {
        #region 事件

        #region 窗口文件
        /// <summary>
        /// Callback for the device-summary request. On success (Code 1) it shows the catalog panel
        /// and builds the catalog outline from the result's string form and the SD card path. Code
        /// -800 goes to the authorization-failure tip, -900 to the no-remote-access tip, and any
        /// other code to the generic load-failure tip.
        /// </summary>
        void after_GetDeviceSummaries(ExecuteResult result, bool isExpandPhoto)
        {
            // Re-entering on the main thread and returning keeps the view changes below off
            // background threads; the same guard recurs in the tip methods.
            if (!NSThread.IsMain) { this.BeginInvokeOnMainThread(delegate { after_GetDeviceSummaries(result, isExpandPhoto); }); return; }
            if (result.Code == 1)
            {
                // Un-hides the refresh button and catalog scroll view and hides the error image,
                // so an earlier failure display is cleared before the catalog is rebuilt.
                this.btnRefreshDevices.Hidden = false;
                this.scrCatalog.Hidden = false;
                this.imgError.Hidden = true;

                this.initoutlineCatalog(result.ToString(), AirFileAdapter.SDcardPath, isExpandPhoto);
                return;
            }
            if (result.Code == -800)
            {
                this.showLoadDeviceSummariesAuthorizeFailTip("after_GetDeviceSummaries");
                return;
            }
            if (result.Code == -900)
            {
                this.showNoRemoteAccessTip("after_GetDeviceSummaries");
                return;
            }
            this.showLoadDeviceSummariesFailTip("after_GetDeviceSummaries");
        }
        #endregion

        #region 帮助文件调用
        /// <summary>
        /// Shows the file-authorization guide in the failure view and hides both the content and
        /// transfer views. The refresh button stays visible so the user can retry once access is
        /// granted.
        /// </summary>
        void showLoadDeviceSummariesAuthorizeFailTip(string fromModule)
        {
            if (!NSThread.IsMain) { this.BeginInvokeOnMainThread(delegate { this.showLoadDeviceSummariesAuthorizeFailTip(fromModule); }); return; }
            Log.Debug("showLoadDeviceSummariesAuthorizeFailTip->{0}", fromModule);
            // Resets the toolbar buttons to their initial (false) state before the failure view
            // replaces the content.
            this.setToolButtonsInitStatus(false);
            //开启刷新按钮
            this.btnRefreshDevices.Hidden = false;
            // Both guides are drawn into tbDrawItemsImage controls; the "as" casts give null if
            // the views are of another type.
            WinHelper.SetLoadFailGuid(this.imgError as tbDrawItemsImage, null, "", "", 210);
            WinHelper.SetFileAuthorizeGuid(this.imgFail as tbDrawItemsImage, "", false);
            setViewHidden(this.viewFail, false, true);
            setViewHidden(this.viewContent, true, false);
            setViewHidden(this.viewTrans, true, false);
        }

        /// <summary>
        /// Rebuilds the imgFail drawing for the data-flow limit case: a warning image, a localized
        /// message, then two buttons keyed "upgrade" and "reload_node". It then shows viewFail in
        /// place of the content and transfer views.
        /// </summary>
        void showLoadFailForDataFlow(string fromModule)
        {
            if (!NSThread.IsMain) { this.BeginInvokeOnMainThread(delegate { this.showLoadFailForDataFlow(fromModule); }); return; }
            Log.Debug("showLoadFailForDataFlow->{0}", fromModule);
            this.setToolButtonsInitStatus(false);
            //开启刷新按钮
            this.btnRefreshDevices.Hidden = false;
            tbDrawItemsImage drawItemCtrl = imgFail.ToObject<tbDrawItemsImage>();
            // Reset clears the items from any earlier tip. Without it, each call would append
            // another image, text and button set to the same control.
            drawItemCtrl.Reset();
            drawItemCtrl.DrawItems.Add(new DrawControl { DrawType = DrawControlTypeEnum.Image, Content = ResourcesHelper.GetImage("file_warn.png"), IsReferenceMargin = true, TopMargin = 30 });
            drawItemCtrl.DrawItems.Add(new DrawControl { DrawType = DrawControlTypeEnum.Text, Content = "AirMirror_Dataflow_Overtop".LocalString(), Alignment = NSTextAlignment.Left, LeftMargin = 76, RightMargin = 76, TextFont = ThemeFont.SystemFontRegular, TextColor = ThemeColor.Black, IsReferenceMargin = true, TopMargin = 30 });
            // Three-part background stretched from the "20,0,20,0" split, with a minimum width of
            // 160, so the localized caption can widen the button.
            drawItemCtrl.DrawItems.Add(new DrawControl
            {
                DrawType = DrawControlTypeEnum.Button,
                Content = ResourcesHelper.GetString("Transfer_Upgrade_Button"),
                ButtonKey = "upgrade",
                TextColor = ThemeColor.White,
                TextFont = ThemeFont.SystemFontRegular,
                ButtonBackground = ResourcesHelper.GetImage("Button_Round_Green.png"),
                TopMargin = 40,
                ButtonWidthSeparated = 20,
                MinimumWidth = 160,
                AllowResizeMagrin = true,
                ButtonBackgroundStyle = DrawControlButtonBackgroundStyle.ThreePart,
                ButtonSplit = "20,0,20,0"
            });
            drawItemCtrl.DrawItems.Add(new DrawControl
            {
                DrawType = DrawControlTypeEnum.Button,
                Content = ResourcesHelper.GetString("Common_Retry"),
                ButtonKey = "reload_node",
                TextColor = ThemeColor.BlueColor,
                TextFont = ThemeFont.SystemFontRegular,
                ButtonBackground = ResourcesHelper.GetImage("Button_Round_Normal.png"),
                TopMargin = 12,
                ButtonWidthSeparated = 20,
                MinimumWidth = 160,
                AllowResizeMagrin = true,
                ButtonBackgroundStyle = DrawControlButtonBackgroundStyle.ThreePart,
                ButtonSplit = "20,0,20,0",
            });
            // Marks the control for redraw and rebinds the cursor after the item list changes, so
            // the new buttons are drawn and get their cursor areas.
            drawItemCtrl.NeedsDisplay = true;
            drawItemCtrl.RebindCursor();

            setViewHidden(this.viewFail, false, true);
            setViewHidden(this.viewContent, true, false);
            setViewHidden(this.viewTrans, true, false);
        }
        /// <summary>
        /// Same layout as the data-flow tip, but for a connection failure. It has a single green
        /// "reload_node" retry button with a simple background and a minimum width of 120, and
        /// wider text margins of 110.
        /// </summary>
        void showLoadNetworkFailForDataFlow(string fromModule)
        {
            if (!NSThread.IsMain) { this.BeginInvokeOnMainThread(delegate { this.showLoadNetworkFailForDataFlow(fromModule); }); return; }
            Log.Debug("showLoadFailForDataFlow->{0}", fromModule);
            this.setToolButtonsInitStatus(false);
            //开启刷新按钮
            this.btnRefreshDevices.Hidden = false;
            tbDrawItemsImage drawItemCtrl = imgFail.ToObject<tbDrawItemsImage>();
            drawItemCtrl.Reset();
            drawItemCtrl.DrawItems.Add(new DrawControl { DrawType = DrawControlTypeEnum.Image, Content = ResourcesHelper.GetImage("file_warn.png"), IsReferenceMargin = true, TopMargin = 30 });
            drawItemCtrl.DrawItems.Add(new DrawControl { DrawType = DrawControlTypeEnum.Text, Content = "AirMirror_ConnectFail".LocalString(), Alignment = NSTextAlignment.Left, LeftMargin = 110, RightMargin = 110, TextFont = ThemeFont.SystemFontRegular, TextColor = ThemeColor.Black, IsReferenceMargin = true, TopMargin = 30 });
            drawItemCtrl.DrawItems.Add(new DrawControl
            {
                DrawType = DrawControlTypeEnum.Button,
                Content = ResourcesHelper.GetString("Common_Retry"),
                ButtonKey = "reload_node",
                TextColor = ThemeColor.White,
                TextFont = ThemeFont.SystemFontRegular,
                ButtonBackground = ResourcesHelper.GetImage("Button_Normal_Green.png"),
                TopMargin = 30,
                ButtonWidthSeparated = 20,
                MinimumWidth = 120,
                AllowResizeMagrin = true
            });
            drawItemCtrl.NeedsDisplay = true;
            drawItemCtrl.RebindCursor();

            setViewHidden(this.viewFail, false, true);
            setViewHidden(this.viewContent, true, false);
            setViewHidden(this.viewTrans, true, false);
        }
        /// <summary>
        /// Replaces the file area with the "remote access closed" prompt: clears any guide tip,
        /// draws the locked-icon prompt into imgLoadSystemRootFail, and keeps viewContent visible
        /// so it can host viewLoadSystemRootFail.
        /// </summary>
        void showNoRemoteAccessTip(string fromModule)
        {
            if (!NSThread.IsMain) { BeginInvokeOnMainThread(delegate { this.showNoRemoteAccessTip(fromModule); }); return; }
            this.hideGuidTip("showNoRemoteAccessTip");
            WinHelper.SetDeviceNoRemoteAccess(null, "", "locked-icon", this.imgLoadSystemRootFail as tbDrawItemsImage, "Common_DeviceRemoteAuthorizeClosed_Title".LocalString(), "File_OpenAccess_Prompt".LocalString(), "pc_file_management_author");
            this.setViewHidden(this.viewContent, false);
            this.viewLoadSystemRootFail.Hidden = false;
            // Disables the toolbar and hides every other content child (outline, browser, status
            // bar, photo browser, favorites list, authorize view), leaving only the prompt
            // visible.
            this.setToolStatusDisabled();
            this.scrOutlineFile.Hidden = true;
            this.browserFile.Hidden = true;
            this.viewStatus.Hidden = true;
            this.scrbrowserPhoto.Hidden = true;
            this.scrCollectFile.Hidden = true;
            this.viewAuthorize.Hidden = true;
            setViewHidden(this.viewFail, true);
            setViewHidden(this.viewTrans, true);
        }
        #endregion

        #region 刷新相册目录
        /// <summary>
        /// Reloads the photos of one album bucket on a ThreadManager worker. The catalog node's
        /// Name serves as the bucket id, and the shared _fileAdapter.Photos list is updated before
        /// the photo browser is refreshed. A null node is ignored.
        /// </summary>
        void refreshPhotoLibCatalog(AirFileNode catalogNode, string fromModule)
        {
            if (catalogNode == null) return;
            // Appends this step to the caller chain, e.g.
            // "btnRefresh_Activated->refreshPhotoLibCatalog", for the log line in
            // refreshbrowserPhoto.
            fromModule += "->refreshPhotoLibCatalog";
            this.showviewContent(false, false, catalogNode);
            string bucket_id = catalogNode.Name;
            AirFileNode photoCatalog = catalogNode;
            // Set only after the worker body finishes, so the second callback below can tell
            // whether the guide tip was already hidden.
            bool isEnd = false;
            ThreadManager.Shares.Start("GetPhotosByBucket_ID", () =>
            {
                Log.Debug("refreshPhotoLibCatalog->{0}", catalogNode.FullName);
                AirGetFilesResult result = _fileAdapter.GetPhotosByBucket_ID(bucket_id);
                if (result.Code == 1)
                {
                    List<AirFileNode> photoList; List<AirFileNode> photoList_temp;
                    if (result.Value.Count > 0)
                    {
                        // Sorted newest first by ModifiedTimestamp before merging, so the bucket's
                        // photos enter the shared list in descending time order.
                        photoList_temp = result.Value.OrderByDescending(a => a.ModifiedTimestamp).ToList();
                        if (_fileAdapter.Photos != null)
                        {
                            // Locks on the shared Photos instance so other code that locks it does
                            // not see a half-merged list. Entries whose ThumbnailID matches the
                            // bucket id are removed before the fresh ones are added, so a refresh
                            // replaces the bucket's photos rather than duplicating them.
                            photoList = _fileAdapter.Photos; lock (photoList)
                            {
                                _fileAdapter.Photos.RemoveAll(a => a.ThumbnailID.Compare(bucket_id));
                                _fileAdapter.Photos.AddRange(photoList_temp.ToArray());
                            }
                        }
                    }
                    else
                    {
                        // An empty result still drops the bucket's old entries, so photos deleted
                        // on the device vanish from the shared list.
                        if (_fileAdapter.Photos != null)
                        {
                            photoList = _fileAdapter.Photos; lock (photoList)
                            {
                                _fileAdapter.Photos.RemoveAll(a => a.ThumbnailID.Compare(bucket_id));
                            }
                        }
                    }
                    // The browser is refreshed on any Code 1 result, even when Photos is null and
                    // nothing was merged.
                    this.refreshbrowserPhoto(photoCatalog, true, fromModule);
                }
                else if (result.Code == -900)
                {
                    // A -900 result switches to the no-remote-access prompt. Other failure codes
                    // only hide the guide tip.
                    this.showNoRemoteAccessTip("refreshPhotoLibCatalog");
                }
                this.hideGuidTip("GetPhotosByBucket_ID");
                isEnd = true;
            },
            () =>
            {
                // If the worker body did not reach its end, the tip is hidden here so it is not
                // left over the content.
                if (!isEnd)
                {
                    this.hideGuidTip("GetPhotosByBucket_ID");
                }
            });


        }


        #endregion

        #region 刷新当前目录

        /// <summary>
        /// Refresh button handler. Under the photo root it reloads all photos or one bucket, and
        /// under favorites at the root it rebuilds the favorites list. Every other case asks
        /// _fileAdapter to refresh the current catalog node. It does nothing when the file manager
        /// cannot load or no catalog is selected.
        /// </summary>
        void btnRefresh_Activated(object sender, EventArgs e)
        {
            if (!canBeLoadFileManager()) return;
            if (_currCatalogNode == null) return;
            if (_currCatalogNode.FullName.ContainsEx("#picture#", false))
            {
                TDConnector.Shares.Collect(_device, AirModelKey.FMPhotoManager, AirModelKey.FMPhotoRefreshClick, "", FunctionSucceed.None);
                string name = _currCatalogNode.Name;
                this.showGuidTip("GetPhotosByBucket_ID", this.viewContent, "");
                // A node named exactly "#picture#" is the photo root, so all photos are reloaded.
                // Any deeper node under it, such as a bucket, only refreshes that bucket.
                if (name.Compare("#picture#"))
                {
                    this.loadPhotos(this._currCatalogNode);
                }
                else
                {
                    refreshPhotoLibCatalog(_currCatalogNode, "btnRefresh_Activated");
                }
                return;
            }
            else if (_currCatalogNode.FullName.ContainsEx("#myfavorite#", false))
            {
                // Favorites are rebuilt only when the outline shows its root. Inside a favorite
                // folder, control falls through to the ordinary directory refresh below.
                if (_outlineFileDelegate.DataSource.RootNode.IsRoot)
                {
                    TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMFileRefreshMyFavorite, "", FunctionSucceed.None);
                    refreshMyFavorites(_outlineFileDelegate.RootNode.Root);
                    return;
                }
            }
            TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMClickFileRefresh, "", FunctionSucceed.None);
            // The tip is shown before the refresh starts so it covers the content while
            // _fileAdapter reloads the node.
            this.showGuidTip("refresh_button", this.viewContent, "");
            showviewContent(true, false, _currCatalogNode);
            this._fileAdapter.Refresh(this._outlineFileDelegate.RootNode, this._currCatalogNode, true, AirFileOperateEnum.Refresh);
        }
        /// <summary>
        /// Clears the outline and browser views and reloads the favorites list from the given node.
        /// A per-device thread key lets it skip the reload when one is already running; in that
        /// case it only refreshes the favorite count. With showTip false, no guide tip or content
        /// switch is shown.
        /// </summary>
        void refreshMyFavorites(AirFileNode node, bool showTip = true)
        {
            string threadKey = string.Format("refreshMyFavorites.{0}", _device.DeviceID);
            if (ThreadManager.Shares.IsAlive(threadKey))
            {
                this.refreshMyFavoriteCount(0, true);
                return;
            }
            string fromModule = "refreshMyFavorites";
            AirFileNode inNode = node;
            if (showTip == true)
            {
                this.showGuidTip("refresh_button", this.viewContent, "");
                showviewContent(true, false, _currCatalogNode);
            }
            // Both views are emptied before getMyFavorites starts, so stale entries are not shown
            // while the new list loads.
            _outlineFileDelegate.RootNode.Children.Clear();
            _browserFileDelegate.Clear();
            this.getMyFavorites(inNode, fromModule, showTip);
        }
        #endregion

        #region 执行搜索
        /// <summary>
        /// Starts a file search for the text in txtSearch, either in the current folder only or
        /// including subfolders. Results go into a "#search#" catalog node, created at position 0
        /// under "#myphone#" on first use. It aborts any running search, builds a fresh "#search#"
        /// data source, installs it, and only then calls SearchFile.
        /// </summary>
        void searchFiles(bool includeSub, AirModelKey modelKey)
        {
            string value = txtSearch.StringValue;
            this.lblSearchStatus.StringValue = "";
            if (includeSub)
            {
                // The search menu template (1 for subfolders, 0 otherwise) is set before the
                // empty-text check, so the menu shows the chosen scope even when no search runs.
                this.selectedtxtSearchSearchMenuTemplate((nint)1);
            }
            else
            {
                this.selectedtxtSearchSearchMenuTemplate((nint)0);
            }
            if (value.IsEmpty()) return;
            this.initbrowserFileMenu(true, false, true, true, "searchFiles");
            TDConnector.Shares.Collect(_device, AirModelKey.FileManager, modelKey, "", FunctionSucceed.None);
            // Stops any search still running so its results do not land in the data source being
            // prepared below.
            this._fileAdapter.AbortSearch();
            FileOutlineViewDataSource dataSource = this.outlineFile.DataSource as FileOutlineViewDataSource;
            if (dataSource == null) return;
            FileOutlineViewDataSource catalogDataSource = this._outlineCatalogDelegate.DataSource;
            // Looks up the "#search#" node in the catalog tree; if it is missing and "#myphone#"
            // exists, the node is created and that subtree reloaded. With neither node present the
            // search is dropped.
            AirFileNode searchCatalog = catalogDataSource.RootNode.FindName("#search#", true);
            if (searchCatalog == null)
            {
                AirFileNode myPhoneCatalog = catalogDataSource.RootNode.FindName("#myphone#", true);
                if (myPhoneCatalog != null)
                {
                    searchCatalog = new AirFileNode
                    {
                        Title = "File_SearchResultCatalog_Title".LocalString(),
                        Name = "#search#",
                        FileType = AndroidFileTypes.File,
                        DisplayIcon = NSImage_Extension.LocalImage("search.png")
                    };
                    myPhoneCatalog.AddChild(0, searchCatalog);
                    this.outlineCatalog.ReloadItem(myPhoneCatalog, true);
                }
            }
            if (searchCatalog != null)
            {
                // Selects the search catalog row and resets the tools for it, so the catalog tree
                // marks the search results as current.
                this.outlineCatalogSelectRow(-1, false, searchCatalog);
                resetToolsStatus(true, searchCatalog);
            }
            else
            {
                return;
            }
            this.btnLeft.Enabled = false;
            AirFileNode sourceRootNode = dataSource.RootNode;
            string rootName = dataSource.RootNode.Root.Name;
            bool isVirsual = dataSource.RootNode.Root.IsVirsual;
            // When the outline is already showing search results, the new search runs over the
            // original folder kept in SearchNode, not over the previous results. For example,
            // searching "b" while results for "a" from /sdcard are shown searches /sdcard again.
            if (dataSource.IsSearchMode)
            {
                sourceRootNode = dataSource.SearchNode;
                rootName = dataSource.SearchNode.Root.Name;
                dataSource = this.getDataSource(rootName, false);
            }
            // The "#search#" data source is reset before reuse: it takes the virtual flag and root
            // name of the searched tree, points its Tag at the catalog node, is marked unloaded
            // and emptied, then stores the source node and search text.
            dataSource = this.getDataSource(rootName, false, "#search#");
            dataSource.RootNode.Root.IsVirsual = isVirsual;
            dataSource.RootNode.Name = rootName;
            dataSource.RootNode.Tag = searchCatalog;
            dataSource.RootNode.IsLoad = false;
            dataSource.RootNode.Clear();
            dataSource.SearchNode = sourceRootNode;
            dataSource.SearchValue = value;

            // The data source is installed before SearchFile runs, so results fill the view that
            // is already visible.
            this.setDataSource(dataSource);
            _fileAdapter.SearchFile(sourceRootNode, dataSource.RootNode, value, includeSub);
        }
        #endregion

        #region browserFile事件

        /// <summary>
        /// Column-browser selection handler. It works out which toolbar actions the selection
        /// allows, and whether the favorite star shows as selected. With no selection the browser's
        /// root node stands in as the selected item; a column of -1 is treated as no selection.
        /// </summary>
        void browserFile_Activated(object sender, EventArgs e)
        {
            OperateButtonEnum buttonsEnum = OperateButtonEnum.None;
            string btnMyFavoriteImage = "ic_collection_unselected";
            try
            {
                bool haveUploadAuthority = false, haveDownloadAuthority = false, haveMyFavoriteAuthority = false, haveDeleteAuthority = false;
                nint selectedColumn = browserFile.SelectedColumn();
                NSIndexSet selectedIndexes = selectedColumn == -1 ? new NSIndexSet() : browserFile.SelectedRowIndexes(selectedColumn);
                AirFileNode selectedItem = selectedIndexes.Count == 0 ?
                    _browserFileDelegate.RootNode :
                    browserFile.GetItem((nint)selectedIndexes.FirstIndex, selectedColumn) as AirFileNode;
                // In column 0 at the root, favorite and search listings never set
                // haveMyFavoriteAuthority. Elsewhere it is on for any selected item that is not
                // read-only.
                if (selectedColumn == 0 && _browserFileDelegate.RootNode.IsRoot)
                {
                    if (_outlineFileDelegate.DataSource.IsFavoriteMode || _outlineFileDelegate.DataSource.IsSearchMode)
                    {
                        haveMyFavoriteAuthority = false;
                    }
                    else if (selectedIndexes.Count > 0 && selectedItem != null)
                    {
                        haveMyFavoriteAuthority = !selectedItem.IsReadOnly;
                    }
                }
                else if (selectedIndexes.Count > 0 && selectedItem != null)
                {
                    haveMyFavoriteAuthority = !selectedItem.IsReadOnly;
                }

                haveDownloadAuthority = selectedIndexes.Count > 0;

                // Upload rules, checked in order, first match wins: no selection at the root of a
                // search or favorites listing gives no; no selection in a read-only root gives no;
                // several items give no; a file gives yes if its parent is writable; a writable
                // directory gives yes.
                if (selectedColumn == 0 && selectedIndexes.Count == 0 && _outlineFileDelegate.RootNode.IsRoot
                    && (_outlineFileDelegate.DataSource.IsSearchMode || _outlineFileDelegate.DataSource.IsFavoriteMode))
                {
                    haveUploadAuthority = false;
                }
                else if ((selectedColumn == 0 && selectedIndexes.Count == 0 && _outlineFileDelegate.RootNode.IsReadOnly))
                {
                    haveUploadAuthority = false;
                }
                else if (selectedIndexes.Count > 1)
                {
                    haveUploadAuthority = false;
                }
                else if (selectedItem != null && selectedItem.IsFile && !selectedItem.Parent.IsReadOnly)
                {
                    haveUploadAuthority = true;
                }
                else if (selectedItem != null && !selectedItem.IsReadOnly && selectedItem.IsDirectory)
                {
                    haveUploadAuthority = true;
                }

                bool haveEditAuthority = selectedIndexes.Count == 1 && selectedItem.FileType == AndroidFileTypes.File && _fileAdapter.IsAllowEdit(selectedItem);

                // True for one selected directory not directly under the system root, or for no
                // selection inside a folder whose parent is not the system root. Only this case
                // reads the favorites list.
                haveDeleteAuthority = (selectedIndexes.Count == 1 && selectedItem != null && selectedItem.IsDirectory && !selectedItem.Parent.IsSystemRootNode)
                    || (selectedIndexes.Count == 0 && !_browserFileDelegate.RootNode.IsRoot && !_browserFileDelegate.RootNode.Parent.IsSystemRootNode);

                if (haveDeleteAuthority)
                {
                    AirMyFavorite airFavorite = AirMyFavorite.GetInstance(AirSocket.Shares.User);
                    List<string> favoriteList = airFavorite.GetFavorites(_device.DeviceID);
                    // The star shows as selected when the item's full path is in this device's
                    // favorites. A favorite that AllowRemove rejects clears the flag again.
                    if (selectedItem != null && favoriteList.Exists(a => a.Compare(selectedItem.FullName)))
                    {
                        btnMyFavoriteImage = "ic_collection_selected";
                    }
                    if (selectedItem != null && airFavorite.Exists(_device.DeviceID, selectedItem.FullName) && !airFavorite.AllowRemove(selectedItem.FullName))
                    {
                        haveDeleteAuthority = false;
                    }
                }

                // Each flag is XORed into the set once, starting from None. haveDeleteAuthority
                // turns on the Favorite button and haveMyFavoriteAuthority turns on Delete. For
                // example, one writable file in a subfolder gives Upload, NewFolder, Download and
                // Delete, plus Edit if the adapter allows editing it.
                if (haveUploadAuthority)
                {
                    buttonsEnum = buttonsEnum ^ OperateButtonEnum.Upload ^ OperateButtonEnum.NewFolder;
                }

                if (haveDownloadAuthority)
                {
                    buttonsEnum = buttonsEnum ^ OperateButtonEnum.Download;
                }

                if (haveDeleteAuthority)
                {
                    buttonsEnum = buttonsEnum ^ OperateButtonEnum.Favorite;
                }
                if (haveMyFavoriteAuthority)
                {
                    buttonsEnum = buttonsEnum ^ OperateButtonEnum.Delete;
                }
                if (haveEditAuthority)
                {
                    buttonsEnum = buttonsEnum ^ OperateButtonEnum.Edit;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "browserFile_Activated");
            }
            finally
            {
                // In finally, so an exception still applies the buttons and star. Since the flags
                // are only added at the end of the try, a failure partway through leaves the
                // buttons at None and the star unselected.
                this.setOperateButtonsEnabled(buttonsEnum);
                this.setbtnMyFavoriteImage(btnMyFavoriteImage);
            }

        }

        /// <summary>
        /// Sets the favorite button's tooltip to "cancel" for "ic_collection_selected" and to "add"
        /// for any other name. The image is only replaced when it differs from the current one.
        /// </summary>
        void setbtnMyFavoriteImage(string imageName)
        {
            NSImage image = NSImage_Extension.LocalImage(imageName);
            if (imageName.Compare("ic_collection_selected"))
            {
                btnMyFavorite.ToolTip = "File_Cancel_MyFavorite_Tip".LocalString();
            }
            else
            {
                btnMyFavorite.ToolTip = "File_Add_MyFavorite_Tip".LocalString();
            }
            if (!btnMyFavorite.Image.IsEqual(image))
            {
                btnMyFavorite.Image = NSImage_Extension.LocalImage(imageName);
            }

        }

        /// <summary>
        /// Uses the clicked row and column rather than the selection. A row of -1 means the
        /// double-click landed outside any row and is ignored.
        /// </summary>
        void browserView_DoubleClick(object sender, EventArgs e)
        {
            AirFileNode node = null;
            nint clickedColumn = browserFile.ClickedColumn();
            nint clickedRow = browserFile.ClickedRow();
            if (clickedRow == -1) return;
            node = browserFile.GetItem(clickedRow, clickedColumn) as AirFileNode;
            if (node != null)
            {
                this.doubleClick(node);
            }
        }

        #endregion

        #region outlineFile事件

        /// <summary>
        /// Outline-view selection handler. It works like the browser version but reads the
        /// outline's selected rows, and with no selection the outline's root node is the selected
        /// item. The Favorite and Delete flags here follow their own names.
        /// </summary>
        void outlineFile_Activated(object sender, EventArgs e)
        {
            string btnMyFavoriteImage = "ic_collection_unselected";
            OperateButtonEnum buttonsEnum = OperateButtonEnum.None;
            try
            {
                bool haveUploadAuthority = false, haveDownloadAuthority = false, haveMyFavoriteAuthority = false, haveDeleteAuthority = false;
                // Initial upload value: allowed unless the listing root is "#myfavorite#" or
                // read-only. If no rule below matches, this value stays.
                haveUploadAuthority = !_outlineFileDelegate.RootNode.IsEquals("#myfavorite#") && !_outlineFileDelegate.RootNode.IsReadOnly;
                haveDownloadAuthority = outlineFile.SelectedRow != -1;
                NSIndexSet selectedIndexes = outlineFile.SelectedRow == -1 ? new NSIndexSet() : outlineFile.SelectedRows;
                nint selectedIndex = (nint)selectedIndexes.FirstIndex;
                AirFileNode selectedItem = selectedIndexes.Count == 0 ?
                    _outlineFileDelegate.RootNode :
                    outlineFile.ItemAtRowEx(selectedIndex) as AirFileNode;
                if (selectedIndexes.Count == 0 && _outlineFileDelegate.RootNode.IsRoot
                    && (_outlineFileDelegate.DataSource.IsFavoriteMode || _outlineFileDelegate.DataSource.IsSearchMode))
                {
                    haveUploadAuthority = false;
                }
                else if (selectedIndexes.Count > 1)
                {
                    haveUploadAuthority = false;
                }
                else if (selectedItem != null && selectedItem.IsFile && !selectedItem.Parent.IsReadOnly)
                {
                    haveUploadAuthority = true;
                }
                else if (selectedItem != null && !selectedItem.IsReadOnly && selectedItem.IsDirectory)
                {
                    haveUploadAuthority = true;
                }
                // Favorite needs one selected directory not directly under the system root, or no
                // selection inside a folder whose parent is not the system root. A favorite that
                // AllowRemove rejects loses the permission.
                haveMyFavoriteAuthority = (selectedIndexes.Count == 1 && selectedItem != null && selectedItem.IsDirectory && !selectedItem.Parent.IsSystemRootNode)
                    || (selectedIndexes.Count == 0 && !_outlineFileDelegate.RootNode.IsRoot && !_outlineFileDelegate.RootNode.Parent.IsSystemRootNode);

                if (haveMyFavoriteAuthority)
                {
                    AirMyFavorite airFavorite = AirMyFavorite.GetInstance(AirSocket.Shares.User);
                    List<string> favoriteList = airFavorite.GetFavorites(_device.DeviceID);
                    if (selectedItem != null && favoriteList.Exists(a => a.Compare(selectedItem.FullName)))
                    {
                        btnMyFavoriteImage = "ic_collection_selected";
                    }
                    if (selectedItem != null && airFavorite.Exists(_device.DeviceID, selectedItem.FullName) && !airFavorite.AllowRemove(selectedItem.FullName))
                    {
                        haveMyFavoriteAuthority = false;
                    }
                }

                bool haveEditAuthority = selectedIndexes.Count == 1 && selectedItem != null && selectedItem.FileType == AndroidFileTypes.File && _fileAdapter.IsAllowEdit(selectedItem);

                // In favorites mode, delete is blocked if any selected row sits directly under the
                // root, i.e. a top-level favorite entry. Otherwise it is allowed when anything is
                // selected.
                if (_outlineFileDelegate.DataSource.IsFavoriteMode)
                {
                    bool haveSubSelected = false;
                    foreach (nuint index in selectedIndexes)
                    {
                        nint rowIndex = (nint)index;
                        AirFileNode checkNode = rowIndex > outlineFile.RowCount ? null : outlineFile.ItemAtRowEx(rowIndex) as AirFileNode;
                        if (checkNode != null && checkNode.Parent.IsRoot)
                        {
                            haveSubSelected = true;
                            break;
                        }
                    }
                    if (haveSubSelected)
                    {
                        haveDeleteAuthority = false;
                    }
                    else if (selectedIndexes.Count > 0)
                    {
                        haveDeleteAuthority = true;
                    }
                }
                else
                {
                    haveDeleteAuthority = selectedIndexes.Count > 0;
                }
                // A read-only selected item blocks delete whatever the mode.
                if (selectedItem != null && selectedItem.IsReadOnly)
                {
                    haveDeleteAuthority = false;
                }
                if (haveUploadAuthority)
                {
                    buttonsEnum = buttonsEnum ^ OperateButtonEnum.Upload ^ OperateButtonEnum.NewFolder;
                }
                if (haveDownloadAuthority)
                {
                    buttonsEnum = buttonsEnum ^ OperateButtonEnum.Download;
                }
                if (haveMyFavoriteAuthority)
                {
                    buttonsEnum = buttonsEnum ^ OperateButtonEnum.Favorite;
                }
                if (haveDeleteAuthority)
                {
                    buttonsEnum = buttonsEnum ^ OperateButtonEnum.Delete;
                }
                if (haveEditAuthority)
                {
                    buttonsEnum = buttonsEnum ^ OperateButtonEnum.Edit;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "outlineFile_Activated");
            }
            finally
            {
                this.setOperateButtonsEnabled(buttonsEnum);
                this.setbtnMyFavoriteImage(btnMyFavoriteImage);
            }
        }

        /// <summary>
        /// Converts the current mouse position from screen to view coordinates and hit-tests it, so
        /// a double-click on empty space is ignored even when a row is still selected. It then
        /// opens the selected row's node.
        /// </summary>
        void outlineFile_DoubleClick(object sender, EventArgs e)
        {
            CGPoint clickPoint = outlineFile.Window.ConvertScreenToBase(NSEvent.CurrentMouseLocation);
            CGPoint mouseLocation = outlineFile.ConvertPointFromView(clickPoint, null);
            if (outlineFile.HitTest(mouseLocation) == null) return;
            if (outlineFile.SelectedRow == -1) return;
            AirFileNode node = outlineFile.ItemAtRowEx(outlineFile.SelectedRow) as AirFileNode;
            if (node != null)
            {
                doubleClick(node);
            }
        }

        /// <summary>
        /// Opens a node by its kind: a directory is navigated into, an image opens the slide viewer
        /// over its sibling images, and an editable file goes to the editor. Other files do
        /// nothing. Exceptions are logged, not thrown.
        /// </summary>
        private void doubleClick(AirFileNode node)
        {
            try
            {
                if (node.IsDirectory)
                {
                    // The adapter's operation status is cleared before navigation.
                    _fileAdapter.OperateStatus = AirFileOperateEnum.None;
                    // In search mode, upperToParentNode is called with the node instead of
                    // setDisplayRootNode.
                    if (_outlineFileDelegate.DataSource.IsSearchMode)
                    {
                        this.upperToParentNode(node, false);
                    }
                    else
                    {
                        this.setDisplayRootNode(node);
                    }

                }
                else if (node.IsImageType)
                {
                    TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMPhotoViewFromFile, "", FunctionSucceed.None);
                    var items = new List<tbImageBrowserItem>();
                    nint index = 0;
                    if (node.Parent != null)
                    {
                        // Only image siblings are collected, in the parent's child order. The
                        // start index is the clicked node's position among them, or 0 if it is not
                        // found.
                        node.Parent.Children.ForEach(obj =>
                        {
                            if (obj.IsImageType)
                            {
                                items.Add(new tbImageBrowserItem(_fileAdapter, obj));
                            }
                        });
                        index = items.FindIndex(a => a.PhotoItem.CompareTo(node));
                        if (index == -1)
                        {
                            index = 0;
                        }
                    }

                    tbImageBrowserItem item = items[(int)index];
                    var args = new tbImageBrowserEventArgs()
                    {
                        Items = items,
                        SelectedItem = item
                    };
                    // A zero-delay performSelector queues showSlidWindow: on the run loop instead
                    // of calling it inside the current double-click event.
                    this.PerformSelector(new ObjCRuntime.Selector("showSlidWindow:"), args, 0.0);
                }
                else if (_fileAdapter.IsAllowEdit(node))
                {
                    TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMEditDoubleClick, "", FunctionSucceed.None);
                    this.editorFileNode(node);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "FileManagerController.doubleClick");
            }
        }
        #endregion

        #region btnTurnPhoto事件

        /// <summary>
        /// Reports the click to TDConnector under the photo-manager key, then calls
        /// setPhotoOrientation with true for a left turn.
        /// </summary>
        void btnTurnPhotoLeft_Activated(object sender, EventArgs e)
        {
            TDConnector.Shares.Collect(_fileAdapter.Device, AirModelKey.FMPhotoManager, AirModelKey.FMPhotoTurnLeftClick, "", FunctionSucceed.None);
            this.setPhotoOrientation(true);
        }

        #endregion

        #region showTextAlert事件


        /// <summary>
        /// Shows a one-button alert with the message. An empty title falls back to the controller's
        /// alertTitle.
        /// </summary>
        private void showTextAlertOK(string msg, string title = "")
        {
            var airAlert = new AirAlert(title.IsNotEmpty() ? title : alertTitle, "Common_OK".LocalString(), msg);
            AirSocket.Shares.ShowAlert(airAlert);
        }


        #endregion

        /// <summary>
        /// Right-turn counterpart: reports the click, then calls setPhotoOrientation with false.
        /// </summary>
        void btnTurnPhotoRight_Activated(object sender, EventArgs e)
        {
            TDConnector.Shares.Collect(_fileAdapter.Device, AirModelKey.FMPhotoManager, AirModelKey.FMPhotoTurnRightClick, "", FunctionSucceed.None);
            this.setPhotoOrientation(false);
        }

        #endregion


    }
}
