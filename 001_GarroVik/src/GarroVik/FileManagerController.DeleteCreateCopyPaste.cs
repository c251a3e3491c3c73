/*
 * Handles the file manager's delete, new-folder, copy, cut, paste and go-up actions, for both the
 * table (outline) view and the column (browser) view. Each action first reports an event key
 * through TDConnector.Shares.Collect. It then reads the current selection from outlineFile,
 * browserFile or browserPhoto, depending on showFileMode and on whether the current catalog is the
 * photo catalog. A delete goes through checks and a confirm alert to _fileAdapter.DeleteFile. Its
 * completion returns through after_DeleteFileNode, which moves to the main thread and prunes data
 * sources, favorites and the clipboard before restoring a selection. copyFiles fills the adapter's
 * clipboard, which pasteFiles checks against the destination before calling MoveTo.
 */
namespace GarroVik
{
    using SeldeVia;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using AppKit;
    using CoreGraphics;
    using Foundation;
    using ImageKit;
    using Serilog;

    public partial class FileManagerController : AppKit.NSViewController, ICWindow
    {
        #region Member Datas
        /// <summary>
        /// Builds the delete list from the photo grid or the file views, checks it, and asks for
        /// confirmation; every failed check shows a tip or alert and returns without deleting
        /// anything.
        /// </summary>
        private void deleteFiles()
        {
            if (_currCatalogNode == null) { return; }
            var isDeletePhotos = false;
            List<AirFileNode> nodes = new List<AirFileNode>();
            // A catalog whose full name contains "#picture#" switches to photo mode: the nodes
            // come from the image browser, and the completion is routed to the photo cleanup.
            isDeletePhotos = _currCatalogNode.FullName.ContainsEx("#picture#");
            if (isDeletePhotos)
            {
                TDConnector.Shares.Collect(_device, AirModelKey.FMPhotoManager, AirModelKey.FMPhotoDeleteClick);
                var items = (browserPhoto.DataSource as tbImageBrowserDataSource);
                foreach (nint i in browserPhoto.SelectionIndexes)
                {
                    // Selection indexes beyond the data source's item count stop the loop, so a
                    // stale selection cannot index past the list.
                    if (i >= items.Items.Count) { break; }
                    nodes.Add(items.Items[(int)i].PhotoItem);
                }
            }
            else
            {
                TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMClickFileDelete);
                if (showFileMode == FileShowModeEnum.TableView)
                {
                    // SelectedRow of -1 means nothing is selected in the outline, so there is
                    // nothing to delete.
                    if (outlineFile.SelectedRow == -1)
                    {
                        return;
                    }
                    foreach (nint r in outlineFile.SelectedRows)
                    {
                        if (outlineFile.IsRowSelected(r))
                        {
                            // Rows whose item is null are skipped, so nodes holds only items that
                            // were found.
                            var obj = outlineFile.ItemAtRowEx(r);
                            if (obj != null)
                            {
                                nodes.Add(obj as AirFileNode);
                            }
                        }
                    }
                }
                else if (showFileMode == FileShowModeEnum.ColumnView)
                {
                    // In column view the list may be just the right-clicked item rather than the
                    // highlighted rows; see getSelectedNodesOfBrowser.
                    nodes = getSelectedNodesOfBrowser();
                }
            }
            
            if (nodes.Count == 0)
            {
                return;
            }
            var tipMsg = "";
            // A single read-only node blocks the whole batch, and the tip names the first one
            // found.
            var foundNode = nodes.Find(a => a.IsReadOnly);
            if (foundNode != null)
            {
                tipMsg = string.Format("File_Delete_Permissions_Tip".LocalString(), foundNode.Name);
                showGuidTip("deleteFiles", viewContent, tipMsg);
                return;
            }
            // Any node that is not a photo needs the device to pass IsGreaterGarroVik413;
            // otherwise only the update alert is shown.
            var foundPhoto = nodes.Find(a=> a.IsPhoto == false);
            if (foundPhoto != null && !AirDevice_Extensions.IsGreaterGarroVik413(_device))
            {
                showTextAlertOK("Common_Airmirror_update_tip".LocalString());
                return;
            }
            if (_fileAdapter.Ex_SDCard_Path.IsNotEmpty())
            {
                // The SD card test is a case-insensitive prefix match on FullName, and it runs
                // only when the adapter has an SD card path.
                var foundSDcard = nodes.Find(a => a.FullName.StartsWith(_fileAdapter.Ex_SDCard_Path, StringComparison.OrdinalIgnoreCase));
                if (foundSDcard != null)
                {
                    // When a node is on the SD card, isEmptyEx_SDUriOrAndDroid4x4 decides; a true
                    // result cancels the delete.
                    if (isEmptyEx_SDUriOrAndDroid4x4("deleteFiles", !isDeletePhotos, true))
                    {
                        return;
                    }
                }
            }
            // The confirmation text receives the node count, for example 3 for three selected
            // files.
            tipMsg = string.Format("File_Delete_Tip".LocalString(), nodes.Count); 
            var alert = new AirAlert(alertTitle, "Common_OK".LocalString(), "Common_Cancel".LocalString(), tipMsg)
            {
                Action = code =>
                {
                    // Any button other than the default one dismisses the alert without deleting.
                    if (code != AirAlert.DefaultButton) { return; }
                    // The node list and the catalog node are captured by the closure;
                    // after_DeleteFileNode is the completion callback that DeleteFile receives.
                    _fileAdapter.DeleteFile(nodes, _currCatalogNode, isDeletePhotos, after_DeleteFileNode);
                }
            };
            AirSocket.Shares.ShowAlert(alert);
        }

        /// <summary>
        /// Removes deleted items from the data source stored under dbKeys, such as search results
        /// or favorites, and reloads the views only if that data source is the catalog currently
        /// shown.
        /// </summary>
        private void updateDatasourceForDelete(string dbKeys, List<AirFileNode> delItems, AirFileNode catalogNode)
        {
            // The second argument is true only for the "#myfavorite#" key; a missing data source
            // or root makes the method do nothing.
            var dsource = getDataSource(dbKeys, dbKeys.Compare("#myfavorite#"), dbKeys);
            if (dsource != null && dsource.RootNode != null)
            {
                foreach (var item in delItems)
                {
                    // Each item is removed from the root's own list when its full name is found
                    // under the root.
                    var delNode = dsource.RootNode.FindNode(item.FullName);
                    if (delNode != null)
                    {
                        dsource.RootNode.Remove(item);
                    }
                    // The item is also removed from the node at its father path, so it leaves that
                    // parent's children as well.
                    delNode = dsource.RootNode.FindNode(item.FatherPath, true);
                    if (delNode != null)
                    {
                        delNode.Remove(item);
                    }
                }
     
                // Reloading is skipped when another catalog is showing, since that data source is
                // not on screen.
                if (catalogNode.IsEquals(dbKeys))
                {
                    // Items are grouped by LevelPath so each level reloads once; for example,
                    // three items in two folders give two paths.
                    var levelPaths = delItems.GroupBy(aa => aa.LevelPath).Select(g => g.Key).ToList();
                    reloadNSOutlineByNodes(levelPaths, "afterDeleteFileNode");
                    reloadNSBrowserByNodes(levelPaths);
                    _browserFileDelegate.ReloadData();
                    _outlineFileDelegate.ReloadData("afterDeleteFileNode");
                }
            }
        }

        /// <summary>
        /// Runs the cleanup after files are deleted. It updates the search and favorite data
        /// sources, the favorites store, every data source and the clipboard, and then chooses what
        /// should be selected next.
        /// </summary>
        private void after_DeleteFile(NSObject sender, List<AirFileNode> delItems, AirFileNode catalogNode)
        {
            try
            {
                updateDatasourceForDelete("#search#", delItems, catalogNode);
                updateDatasourceForDelete("#myfavorite#", delItems, catalogNode);
                var favContrl = AirMyFavorite.GetInstance(AirSocket.Shares.User);
                // Every deleted full name is removed from this device's favorites, so a deleted
                // folder does not stay listed as a favorite.
                var arr = delItems.Select(aa => aa.FullName).ToArray();
                if (arr != null) { favContrl.Remove(_device.DeviceID, arr); }
                foreach (var item in delItems)
                {
                    removeNodeFromAllDatasource(item);
                    // The clipboard loses every deleted node, so a later paste cannot refer to it.
                    if (_fileAdapter.Clipboard.HasElements)
                    {
                        _fileAdapter.Clipboard.Remove(item);
                    }
                }
                
                //--Select Argment
                nint selectedCol = -1;
                nint selectedRow = -1;
                AirFileNode selectedItem = null;
                AirFileNode nextSelectedParent = null;
                if (showFileMode == FileShowModeEnum.ColumnView)
                {
                    // In column view the selection is read as a column and a row; either one can
                    // be -1 when nothing is selected.
                    selectedCol = browserFile.SelectedColumn();
                    if (selectedCol != -1)
                    {
                        selectedRow = browserFile.SelectedRow(selectedCol);
                    }
                    if (selectedRow != -1 && selectedCol != -1)
                    {
                        selectedItem = browserFile.GetItem(selectedRow, selectedCol) as AirFileNode;
                        // A new selection is needed only when the selected item was deleted; its
                        // parent becomes the place to select in, taken from the browser's column
                        // parent when Parent is null.
                        if (delItems.Exists(a => a.CompareTo(selectedItem)))
                        {
                            nextSelectedParent = selectedItem.Parent;
                            if (nextSelectedParent == null)
                            {
                                nextSelectedParent = browserFile.ParentForItems(selectedCol) as AirFileNode;
                            }
                        }
                    }
                }
                else if (showFileMode == FileShowModeEnum.TableView)
                {
                    // In table view the parent comes from the node or, when it has none, from the
                    // outline, and the row is moved to the item's position among that parent's
                    // children.
                    selectedRow = outlineFile.SelectedRow;
                    if (selectedRow != -1)
                    {
                        selectedItem = outlineFile.ItemAtRowEx(selectedRow) as AirFileNode;
                    }
                    if (delItems.Exists(a => a.CompareTo(selectedItem)))
                    {
                        nextSelectedParent = selectedItem.Parent;
                        if (nextSelectedParent == null)
                        {
                            nextSelectedParent = outlineFile.GetParent(selectedItem) as AirFileNode;
                        }
                        if (nextSelectedParent != null)
                        {
                            selectedRow = nextSelectedParent.Children.IndexOf(selectedItem);
                        }
                    }
                }
                
                //--nextSelected
                _outlineFileDelegate.LastItemOfAfterDelete = null;
                // With no parent found, LastItemOfAfterDelete stays null and the current selection
                // is left as it is.
                if (nextSelectedParent != null)
                {
                    if (showFileMode == FileShowModeEnum.ColumnView)
                    {
                        // The row is clamped to the parent's last child; for example, row 5 with
                        // three children left becomes row 2.
                        if (nextSelectedParent != null && selectedRow >= nextSelectedParent.Children.Count)
                        {
                            selectedRow = nextSelectedParent.Children.Count - 1;
                        }
                        // The browser row is reselected only for a row above 0 and a column that
                        // still exists, so row 0 or an empty parent leaves the browser selection
                        // as it is.
                        if (nextSelectedParent.Children.Count > 0 && selectedRow < nextSelectedParent.Children.Count && selectedRow > 0 && selectedCol <= browserFile.LastColumn)
                        {
                            browserFile.SelectRowIndexes(NSIndexSet.FromIndex(selectedRow), selectedCol);
                        }
                    }
                    else if (showFileMode == FileShowModeEnum.TableView)
                    {
                        // The same clamp as in column view, here applied to a row taken from the
                        // outline.
                        if (selectedRow >= nextSelectedParent.Children.Count)
                        {
                            selectedRow = nextSelectedParent.Children.Count - 1;
                        }
                        if (nextSelectedParent.Children.Count > 0 && selectedRow < nextSelectedParent.Children.Count && selectedRow > 0)
                        {
                            // The sibling at the clamped row is stored on the outline delegate as
                            // the item to select after the delete.
                            _outlineFileDelegate.LastItemOfAfterDelete = nextSelectedParent.Children[(int)selectedRow];
                        }
                        else if (!nextSelectedParent.IsRoot)
                        {
                            // When no sibling fits, the parent itself is stored, unless the parent
                            // is the root.
                            _outlineFileDelegate.LastItemOfAfterDelete = nextSelectedParent;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, so earlier removals stay done even if selection
                // handling fails.
                Log.Warning(ex, "afterDeleteFileNode");
            }
        }

        /// <summary>
        /// Runs the cleanup after photos are deleted. It removes them from the adapter's photo list
        /// and cache, the data sources and the clipboard, then recounts the photo catalog and its
        /// libraries, drops any library left empty and reselects a library if needed.
        /// </summary>
        private void after_DeletePhoto(NSObject sender, List<AirFileNode> items, AirFileNode catalogNode)
        {
            try
            {
                // Photos are matched by FullName, and each deleted photo also has its cached data
                // deleted.
                if (_fileAdapter.Photos != null && _fileAdapter.Photos.Count > 0)
                {
                    items.ForEach(obj =>
                    {
                        _fileAdapter.Photos.RemoveAll(a => a.FullName.Compare(obj.FullName));
                        obj.DeleteCache();
                    });
                }

                //--datasource
                foreach (var item in items)
                {
                    removeNodeFromAllDatasource(item);
                    if (_fileAdapter.Clipboard.HasElements)
                    {
                        _fileAdapter.Clipboard.Remove(item);
                    }
                }
                // Reloads are grouped by each item's FatherPath here, while file deletes group by
                // LevelPath.
                var levelPaths = items.GroupBy(aa => aa.FatherPath).Select(g => g.Key).ToList();
                if (levelPaths != null)
                {
                    reloadNSOutlineByNodes(levelPaths, "after_DeletePhoto");
                    reloadNSBrowserByNodes(levelPaths);
                }

                // The "#picture#" node in the catalog outline is the all-photos entry, and its
                // library children are the ones recounted below.
                var itemAll = _outlineCatalogDelegate.RootNode.FindName("#picture#", true);
                if (itemAll != null)
                {
                    itemAll.DisplayCount = _fileAdapter.Photos.Count;
                    // When no photos remain, every library child and the adapter's library list
                    // are cleared at once.
                    if (itemAll.DisplayCount == 0)
                    {
                        itemAll.Children.Clear();
                        if (_fileAdapter.PhototsLibrary != null) { _fileAdapter.PhototsLibrary.Clear(); }
                    }
                    //update catalogOutline
                    var librowidx = outlineCatalog.RowForItem(itemAll);
                    if (librowidx != -1)
                    {
                        // Only the all-photos row, column 0, is redrawn so its new count shows.
                        outlineCatalog.ReloadData(NSIndexSet.FromIndex(librowidx), NSIndexSet.FromIndex(0));
                    }
                    //--Clear cataloglibrary with zero pics 
                    List < string > clearLibs = new List<string>();
                    foreach (var aitem in itemAll.Children)
                    {
                        // Each library's count is the number of remaining photos with its
                        // ThumbnailID; for example, a library left with 0 photos is queued in
                        // clearLibs.
                        aitem.DisplayCount = _fileAdapter.Photos.Count(a => a.ThumbnailID.Compare(aitem.ThumbnailID));
                        if (aitem.DisplayCount == 0)
                        {
                            clearLibs.Add(aitem.ThumbnailID);
                        }
                    }
                    var libIdx = -1;
                   
                    // lastSelectedItemIsCataLog becomes true when the all-photos entry is the
                    // current catalog.
                    var lastSelectedItemIsCataLog = _currCatalogNode.IsEquals("#picture#");
                    if(_currCatalogNode != null && _currCatalogNode.FullName.ContainsEx("#picture#"))
                    {
                        // The current library's position is recorded before empty libraries are
                        // removed, so a neighbour at the same index can be chosen later.
                        libIdx = itemAll.Children.IndexOf(_currCatalogNode);
                        if (!lastSelectedItemIsCataLog)
                        {
                            // The flag is also set when a deleted photo belonged to the current
                            // library.
                            lastSelectedItemIsCataLog = items.Any(a => a.ThumbnailID.Compare(_currCatalogNode.ThumbnailID));                            
                        }
                    }
                 
                    // Empty libraries are removed by ThumbnailID from both the catalog tree and
                    // the adapter's library list.
                    itemAll.Children.RemoveAll(a => clearLibs.Any(b => b.Compare(a.ThumbnailID)));
                    if (_fileAdapter.PhototsLibrary.Count > 0)
                    {
                        _fileAdapter.PhototsLibrary.RemoveAll(a => clearLibs.Any(b => b.Compare(a.ThumbnailID)));
                    }
                    
                    outlineCatalog.ReloadItem(itemAll, true);
                    if(_currCatalogNode != null && _currCatalogNode.FullName.ContainsEx("#picture#"))
                    {
                        // The content area is refreshed for the current catalog whenever it is a
                        // photo catalog, whether or not the selection changes.
                        showviewContent(false,true, _currCatalogNode, true);
                        if (lastSelectedItemIsCataLog)
                        {
                            var findItem = _currCatalogNode;
                            // When the current library was removed, the library at the old index
                            // is chosen, clamped to the last one; for example, index 3 with three
                            // libraries left becomes 2. With no libraries left, the all-photos
                            // entry is chosen. The clamp uses the adapter's library count while
                            // the index goes into itemAll.Children, so the two lists are expected
                            // to line up.
                            if (!itemAll.Children.Any(a => a.ThumbnailID.Compare(_currCatalogNode.ThumbnailID)))
                            {
                                findItem = itemAll;
                                if (libIdx != -1)
                                {
                                    if (libIdx >= _fileAdapter.PhototsLibrary.Count)
                                    {
                                        libIdx = _fileAdapter.PhototsLibrary.Count - 1;
                                    }
                                    if(libIdx >= 0)
                                    {
                                        findItem = itemAll.Children[libIdx];
                                    }
                                }
                            }
                            // The chosen node is selected in the catalog outline, and the photo
                            // grid is refreshed for it.
                            outlineCatalogSelectRow(-1, false, findItem);
                            refreshbrowserPhoto(findItem, false, "after_DeletePhoto");
                        }
                        
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Warning(ex.ToString(), "after_DeletePhoto");
            }
        }

        /// <summary>
        /// The completion callback for deletes. It first re-posts itself to the main thread,
        /// because the cleanup touches views, and then sends photos and files to their own cleanup.
        /// </summary>
        private void after_DeleteFileNode(NSObject sender, List<AirFileNode> items, bool forPhoto, AirFileNode catalogNode)
        {
            if (!NSThread.IsMain)
            {
                base.BeginInvokeOnMainThread(() => after_DeleteFileNode(sender, items, forPhoto, catalogNode));
                return;
            }
            if (forPhoto)
            {
                this.after_DeletePhoto(sender, items, catalogNode);
                return;
            }
            this.after_DeleteFile(sender, items, catalogNode);
        }
        #endregion

        #region Member Funcs
        /// <summary>
        /// Moves the file views up one level, and only when the shown root has a parent.
        /// </summary>
        void gotoTopFolder()
        {
            TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMReturnUpperFolder);
            if ((_outlineFileDelegate.RootNode) != null && _outlineFileDelegate.RootNode.Parent != null)
            {
                // The root being left is kept as LastRootNode on the outline delegate before the
                // parent becomes the displayed root.
                _outlineFileDelegate.LastRootNode = _outlineFileDelegate.RootNode;
                setDisplayRootNode(_outlineFileDelegate.RootNode.Parent);
            }
        }

        /// <summary>
        /// Sets the toolbar buttons and the favorite icon for a new display root. The views switch
        /// to it only when it belongs to the current catalog.
        /// </summary>
        void setDisplayRootNode(AirFileNode rootNode)
        {
            var imgName = "ic_collection_unselected";
            // Upload and new folder are allowed only in a writable folder that is not the
            // favorites node.
            var allowFavorite = !rootNode.IsReadOnly && !rootNode.IsEquals("#myfavorite#");
            // The favorite button is offered below the top level only: not on a root, and not on a
            // child of the system root.
            var canRemove = !rootNode.IsRoot && !rootNode.Parent.IsSystemRootNode;
            var canDelete = false;
            if (canRemove)
            {
                var favmgr = AirMyFavorite.GetInstance(AirSocket.Shares.User);
                var favs = favmgr.GetFavorites(_device.DeviceID, false);
                // The favorite icon shows as selected when this full name is in the device's
                // favorites.
                if (favs.Exists(a => a.Compare(rootNode.FullName)))
                {
                    imgName = "ic_collection_selected";
                }
                if (favmgr.Exists(_device.DeviceID, rootNode.FullName))
                {
                    // A folder that is already a favorite but that the manager will not let be
                    // removed keeps the favorite button off.
                    if (!favmgr.AllowRemove(rootNode.FullName))
                    {
                        canRemove = false;
                    }
                }
            }
            OperateButtonEnum oper = OperateButtonEnum.None;
            if (allowFavorite)
            {
                // Each flag is applied at most once, starting from None, to build the enabled set.
                oper = oper ^ OperateButtonEnum.Upload ^ OperateButtonEnum.NewFolder;
            }
            if (canRemove)
            {
                oper = oper ^ OperateButtonEnum.Favorite;
            }
            if(canDelete)
            {
                oper = oper ^ OperateButtonEnum.Delete;
            }
            setOperateButtonsEnabled(oper, true);
            setbtnMyFavoriteImage(imgName);

            // The display root is switched only when the current catalog matches the name of the
            // new root's Root. Both delegates then get the node and reload, and the path bar gains
            // it.
            if (rootNode.Root != null && _currCatalogNode.IsEquals(rootNode.Root.Name))
            {
                _outlineFileDelegate.RootNode = rootNode;
                _browserFileDelegate.RootNode = rootNode;
                _browserFileDelegate.Reload(rootNode);
                _outlineFileDelegate.Reload();
                
                additemToPathCell(rootNode);
            }

        }

        /// <summary>
        /// Finds the folder that a click in the column browser refers to. It returns null when the
        /// state matches no case, or when an exception is logged.
        /// </summary>
        AirFileNode getBrowserSelectedNodeByClick()
        {
            AirFileNode sitem = null;
            try
            {
                nint selectedCol = browserFile.SelectedColumn();
                nint col = browserFile.ClickedColumn();
                nint lastcol = browserFile.LastColumn;
                nint selectedRowOfLastCol = -1;
                nint selectedRow = -1;
                if (selectedCol != -1)
                {
                    selectedRow = browserFile.SelectedRow(selectedCol);
                }
                // A click in column 0 targets the browser's root, since that column lists the
                // root's children.
                if (col == 0 && col <= lastcol)
                {
                    sitem = _browserFileDelegate.RootNode;
                }
                else if (col == -1 && selectedCol == -1 && selectedRow == -1)
                {
                    sitem = _browserFileDelegate.RootNode;
                }
                else if (col == -1 && selectedCol != -1 && selectedRow != -1)
                {
                    sitem = browserFile.GetItem(selectedRow, selectedCol) as AirFileNode;
                }
                else if (col > 0 && col <= lastcol)
                {
                    selectedRowOfLastCol = browserFile.SelectedRow(col - 1);
                    if (selectedRowOfLastCol != -1)
                    {
                        sitem = browserFile.GetItem(selectedRowOfLastCol, col - 1) as AirFileNode;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "getBrowserSelectedNodeByMouse");
            }
            return sitem;
        }

        /// <summary>
        /// Creates a folder under the selected node or the shown root; fromTools makes table view
        /// ignore the selection.
        /// </summary>
        void createDirectory(bool fromTools = false)
        {
            TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMCreateNewFolder);
            var row = outlineFile.SelectedRow;
            AirFileNode destNode = null;
            if (showFileMode == FileShowModeEnum.TableView)
            {
                if (row == -1 || fromTools)
                {
                    destNode = _outlineFileDelegate.RootNode;
                }
                else
                {
                    destNode = outlineFile.ItemAtRowEx(row) as AirFileNode;
                }
            }
            else if (showFileMode == FileShowModeEnum.ColumnView)
            {
                if (fromTools)
                {
                    // In column view the toolbar path uses getSelectedNodeOfBrowser and a click
                    // uses the clicked column; either one falls back to the outline's root.
                    destNode = getSelectedNodeOfBrowser(false);
                }
                else
                {
                    destNode = getBrowserSelectedNodeByClick();
                }
                if (destNode == null)
                {
                    destNode = _outlineFileDelegate.RootNode;
                }
                if (destNode != null)
                {
                    Log.Debug("create directory at {0} in browser", destNode.FullName);
                }
            }
            if (destNode != null)
            {
                // When a file is chosen, the folder is created in that file's parent.
                if (!destNode.IsDirectory)
                {
                    destNode = destNode.Parent;
                }
                // A folder cannot be created directly in the favorites root, so a tip is shown
                // instead.
                if(destNode.CompareTo(_outlineFileDelegate.RootNode)
                    && destNode.IsEquals("#myfavorite#"))
                {
                    var tipMsg = string.Format("File_CreateDiretory_InFavoritePath_Tip".LocalString(), destNode.Title);
                    showGuidTip("outlineView_AcceptDrop", viewContent, tipMsg);
                    return;
                }
                _fileAdapter.CreateDirectory(destNode, _currCatalogNode); 
            }
        }

        /// <summary>
        /// Selects an item's row in the outline and scrolls to it, re-posting itself to the main
        /// thread when called from another thread.
        /// </summary>
        void editOutlineView(AirFileNode item)
        {
            if (!NSThread.IsMain)
            {
                base.BeginInvokeOnMainThread(() => editOutlineView(item));    
                return;
            }
            if (item != null)
            {
                // A row of -1 means the item is not shown, and the overload then does nothing.
                var ridx = outlineFile.RowForItem(item);
                editOutlineView(ridx);
            }
        }

        void editOutlineView(nint row)
        {
            if (row != -1)
            {
                // The selection and scroll change only when a different row is selected, and the
                // new row replaces any current selection.
                if (outlineFile.SelectedRow != row)
                {
                    outlineFile.SelectRow(row, false);
                    outlineFile.ScrollRowToVisible(row);
                }
            }
        }

        

        /// <summary>
        /// Returns the browser items an action should apply to. A click outside the selection wins
        /// over the selection, so a right-click acts on the clicked item. Exceptions are logged and
        /// give an empty or partial list.
        /// </summary>
        List<AirFileNode> getSelectedNodesOfBrowser()
        {
            var items = new List<AirFileNode>();
            try
            {
                nint selCol = browserFile.SelectedColumn();
                nint selRow = -1;
                nint clickCol = browserFile.ClickedColumn();//last col
                nint clickRow = browserFile.ClickedRow();
                if (selCol != -1)
                {
                    selRow = browserFile.SelectedRow(selCol);
                }
                // A click in a column other than the selected column gives only the clicked item.
                if (clickCol != -1 && clickRow != -1 && selCol != clickCol)
                {
                    var obj = browserFile.GetItem(clickRow, clickCol);
                    if (obj != null)
                    {
                        items.Add(obj as AirFileNode);
                    }
                }
                else if (selCol != -1 && selCol == clickCol)
                {
                    bool clickRowInSelectedArr = false;
                    var selectedRows = browserFile.SelectedRowIndexes(selCol);
                    if (clickRow != -1)
                    {
                        foreach (nint r in selectedRows)
                        {
                            if (clickRow == r)
                            {
                                clickRowInSelectedArr = true;
                                break;
                            }
                        }
                    }
                    // A click in the selected column but off the selected rows gives only the
                    // clicked item; for example, rows 1 to 3 are selected and row 5 is clicked.
                    if (!clickRowInSelectedArr && clickRow != -1)
                    {
                        var obj = browserFile.GetItem(clickRow, clickCol);
                        if (obj != null)
                        {
                            items.Add(obj as AirFileNode);
                        }
                    }
                    else
                    {
                        // When the browser reports no selected row indexes, the column's single
                        // selected row is used.
                        if (selectedRows.Count == 0)
                        {
                            if (selRow != -1)
                            {
                                var obj = browserFile.GetItem(selRow, selCol);
                                if (obj != null)
                                {
                                    items.Add(obj as AirFileNode);
                                }
                            }
                        }
                        else
                        {
                            // A click inside the selection, or no clicked row, gives every
                            // selected row of that column.
                            foreach (nint i in selectedRows)
                            {
                                var obj = browserFile.GetItem(i, selCol);
                                if (obj != null)
                                {
                                    items.Add(obj as AirFileNode);
                                }
                            }
                        }
                    }
                }
                else if (selCol != -1)
                {
                    // With no usable click, every selected row of the selected column is returned.
                    foreach (nint i in browserFile.SelectedRowIndexes(selCol))
                    {
                        var obj = browserFile.GetItem(i, selCol);
                        if (obj != null)
                        {
                            items.Add(obj as AirFileNode);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Warning(ex.ToString(), "getSelectedNodesOfBrowser");
            }
            
            return items;
        }

        /// <summary>
        /// Puts the selected items on the adapter's clipboard as a copy or a cut set.
        /// </summary>
        void copyFiles(bool isCut)
        {
            if (isCut)
            {
                TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMFileCut);
            }
            else
            {
                TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMFileCopy);
            }
            var row = outlineFile.SelectedRow;
            List<AirFileNode> items = new List<AirFileNode>();
            if (showFileMode == FileShowModeEnum.TableView)
            {
                // With no selected row in table view, items stays empty and the clipboard is not
                // changed.
                if (row != -1)
                {
                    foreach (nint r in outlineFile.SelectedRows)
                    {
                        var item = outlineFile.ItemAtRowEx(r) as AirFileNode;
                        if (item != null)
                        {
                            items.Add(item);
                        }
                    }
                }
            }
            else if (showFileMode == FileShowModeEnum.ColumnView)
            {
                items = getSelectedNodesOfBrowser();
            }
            if (items != null && items.Count > 0)
            {
                // The clipboard is cleared before IsCut and the items are set, so a new copy or
                // cut fully replaces the old one. An empty selection keeps the old clipboard.
                _fileAdapter.Clipboard.Clear();
                _fileAdapter.Clipboard.IsCut = isCut;
                _fileAdapter.Clipboard.SetItems(items);
            }
        }

        /// <summary>
        /// Pastes the clipboard into a destination folder after checking it; fromKey picks how the
        /// column browser finds the destination.
        /// </summary>
        void pasteFiles(string fromKey)
        {
            TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMFilePaste);
            var row = outlineFile.SelectedRow;
            AirFileNode destNode = null;
            if (showFileMode == FileShowModeEnum.TableView)
            {
                if (row == -1)
                {
                    destNode = _outlineFileDelegate.RootNode;
                }
                else
                {
                    destNode = outlineFile.ItemAtRowEx(row) as AirFileNode;
                }
            }
            else if (showFileMode == FileShowModeEnum.ColumnView)
            {
                // "paste" uses the clicked column. "paste_tool" and "paste_browser" use the
                // browser selection. Any other key leaves the node null, so the browser root is
                // used.
                if (fromKey.Compare("paste"))
                {
                    destNode = getBrowserSelectedNodeByClick();
                }
                else if (fromKey.Compare("paste_tool"))
                {
                    destNode = getSelectedNodeOfBrowser(true);
                }
                else if (fromKey.Compare("paste_browser"))
                {
                    destNode = getSelectedNodeOfBrowser(true);
                }
                if (destNode == null)
                {
                    destNode = _browserFileDelegate.RootNode;
                }
                if (destNode != null)
                {
                    Log.Debug("paste file at {0} in browser", destNode.FullName);
                }
            }
            if (destNode == null)
            {
                return;
            }
            // A file as destination means its parent folder.
            if (!destNode.IsDirectory)
            {
                destNode = destNode.Parent;
            }
            // Pasting straight into the root of a favorites or search listing is refused, because
            // that root is a listing rather than a real folder.
            if (_outlineFileDelegate.DataSource.IsFavoriteMode)
            {
                if (destNode.CompareTo(_outlineFileDelegate.DataSource.RootNode.Root))
                {
                    showGuidTip("", viewContent, "File_Paste_InFavoritePath_Tip".LocalString(), false, 5, false, false, -1);
                    return;
                }
            }
            if (_outlineFileDelegate.DataSource.IsSearchMode)
            {
                if (destNode.CompareTo(_outlineFileDelegate.DataSource.RootNode.Root))
                {
                    showGuidTip("", viewContent, "File_Paste_InSearchPath_Tip".LocalString(), false, 5, false, false, -1);
                    return;
                }
            }
            // A read-only destination is refused, with a tip naming it.
            if (destNode.IsReadOnly)
            {
                showGuidTip("", viewContent, string.Format("File_Paste_InReadonly_Tip".LocalString(), destNode.Name), false, 5, false, false, -1);
                return;
            }
            var tipMsg = "";
            var readonlyCount = 0;
            // A cut moves its items away from where they are, so any read-only item blocks it; the
            // tip names the first one found.
            if (_fileAdapter.Clipboard.IsCut)
            {
                foreach (var n in _fileAdapter.Clipboard.Items)
                {
                    if (n.IsReadOnly)
                    {
                        if (tipMsg.IsEmpty())
                        {
                            tipMsg = n.Name;
                        }
                        readonlyCount++;
                    }
                }
                if (tipMsg.IsNotEmpty())
                {
                    tipMsg = string.Format("File_ParsteForCut_Permissions_Tip".LocalString(), tipMsg);
                    showGuidTip("pasteFiles", viewContent, tipMsg);
                    return;
                }
                foreach (var n in _fileAdapter.Clipboard.Items)
                {
                    if (n.IsDirectory)
                    {
                        // A cut folder cannot be pasted into itself or into its current parent,
                        // which would be a move that goes nowhere.
                        if (n.FullName.Compare(destNode.FullName) || n.Parent.FullName.Compare(destNode.FullName))
                        {
                            tipMsg = string.Format("File_Cut_Paste_Self_Error_Tip".LocalString(), n.Name);
                            break;
                        }
                        else if (destNode.FullName.Contains(n.FullName))
                        {
                            tipMsg = string.Format("File_Cut_Paste_Child_Error_Tip".LocalString(), n.Name);
                            break;
                        }
                    }
                    else
                    {
                        // A cut file cannot be pasted into the folder it is already in.
                        if (n.Parent.FullName.Compare(destNode.FullName))
                        {
                            tipMsg = string.Format("File_Cut_Paste_Self_Error_Tip".LocalString(), n.Name);
                            break;
                        }
                    }
                }
            }
            else
            {
                foreach (var n in _fileAdapter.Clipboard.Items)
                {
                    if (n.IsDirectory)
                    {
                        // A copied folder cannot be pasted into a destination whose full name
                        // contains the folder's own, so a folder is never copied into itself.
                        if (destNode.FullName.ContainsEx(n.FullName))
                        {
                            tipMsg = string.Format("File_Copy_Paste_Self_Error_Tip".LocalString(), n.Name);
                            break;
                        }
                    }
                }
            }
            // Only the first conflict is reported, because each check breaks out of its loop when
            // it finds one.
            if (tipMsg.IsNotEmpty())
            {
                showGuidTip("pasteFiles", viewContent, tipMsg);
                return;
            }

            // MoveTo receives only the destination and the catalog; the items and the IsCut flag
            // are taken from the clipboard that copyFiles filled on the same adapter.
            _fileAdapter.MoveTo(destNode, _currCatalogNode);
        }
        #endregion
    }
}
