/*
 * Keeps the file views in step with changes to the node trees, and turns toolbar and context-menu
 * commands into calls on _fileAdapter. Cached data sources in _dictDataSource hold the node trees.
 * outlineFile shows the list mode, browserFile the column mode and browserPhoto the photo catalog.
 * The reload helpers redraw only the rows or columns that show a changed node, and move themselves
 * to the main thread when called from elsewhere. Each command first finds its target: the selected
 * row in list mode, or getSelectedNodeOfBrowser in column mode. It then checks the target and
 * hands it to the adapter, often after a sheet panel closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using ImageKit;

namespace GarroVik
{
    public partial class FileManagerController : NSViewController, ICWindow
    {
        #region Method

        #region DataSource Operator
        /// <summary>
        /// 重命名存储在数据源的rootNode
        /// </summary>
        /// <param name="fullName"></param>
        /// <param name="updateNode"></param>
        private void updateDatasourceForRename(string fullName, AirFileNode updateNode)
        {
            // Walks every cached data source, because the same path can appear in several trees at
            // once, and each copy has to show the new name.
            foreach (FileOutlineViewDataSource fds in _dictDataSource.Values)
            {
                var node = fds.RootNode.Root;
                if (node != null)
                {
                    // The search starts at the tree's top Root, not at the node the view shows
                    // now. So a renamed node below or outside the current folder is still found.
                    var updateTarget = node.FindNode(fullName, true);
                    if (updateTarget != null)
                    {
                        // Only Name, Uri and ChildUri are copied from updateNode; every other
                        // field of the matched node stays as it was.
                        updateTarget.Name = updateNode.Name;
                        updateTarget.Uri = updateNode.Uri;
                        updateTarget.ChildUri = updateNode.ChildUri;
                    }
                }
            }
        }

        private void updateFavoriteForCut(string fullName, string fatherPath)
        {
            // Gets the favorites data source through getDataSource with the "#myfavorite#" key. If
            // that returns null, nothing changes.
            var fds = getDataSource("#myfavorite#", true, "#myfavorite#");
            if (fds != null)
            {
                // Looks up the entry by fullName under the favorites Root, passing false as
                // FindNode's second argument where the rename path passes true.
                var node = fds.RootNode.Root.FindNode(fullName, false);
                if(node != null)
                {
                    // Only FatherPath is reassigned; the entry keeps its own name and other
                    // fields.
                    node.FatherPath = fatherPath;
                }
            }
        }
        #endregion

        #region Refresh UI

        private void reloadNSBrowserByNode(AirFileNode node, string fromModule)
        {
            //如果在后台Thread调用需要执行
            if (!NSThread.IsMain)
            {
                // BeginInvokeOnMainThread queues the call and returns at once, so a background
                // caller does not wait for the column to be redrawn.
                BeginInvokeOnMainThread(() =>
                 {
                     reloadNSBrowserByNode(node, fromModule);
                 });
                return;
            }
            // The format puts the node's FullName at {1} and the caller tag at {0}, so the log
            // reads node first.
            Log.Debug("reloadNSBrowserByNode node {1} from {0}",fromModule ,node.FullName);
            // A node from a different tree is ignored. Its Root is compared with the root of the
            // outline delegate's data source, and nodes with no Root skip the check.
            if (node.Root != null && !_outlineFileDelegate.DataSource.RootNode.Root.CompareTo(node.Root))
            {
                //Root不相同，不刷新
                return;
            }
            // ItemAtColumn gives the browser column that lists this node's children, or a value
            // outside 0..LastColumn when no column shows it.
            nint indexColumn = (nint)_browserFileDelegate.ItemAtColumn(node);
            if (node.CompareTo(_browserFileDelegate.RootNode))
            {//如果时根节点
                // The browser's root always sits in column 0, so reloading that column is enough.
                browserFile.ReloadColumn((nint)0);
            }
            else if(indexColumn >=0 && indexColumn <= browserFile.LastColumn)
            {
                browserFile.ReloadColumn(indexColumn);
                // The last column is reloaded too when it differs, because it may list the
                // contents of a child inside the changed folder.
                if (indexColumn != browserFile.LastColumn)
                    browserFile.ReloadColumn(browserFile.LastColumn);
            }else
            {
                // The node passed in may be a separate instance from the one in the browser tree.
                // This finds the instance with the same FullName under the browser root and tries
                // its column instead.
                AirFileNode branchNode = _browserFileDelegate.RootNode.FindNode(node.FullName);
                if (branchNode != null)
                {
                    indexColumn = (nint)_browserFileDelegate.ItemAtColumn(branchNode);
                    if (indexColumn >= 0 && indexColumn <= browserFile.LastColumn)
                    {
                        browserFile.ReloadColumn(indexColumn);
                        if (indexColumn != browserFile.LastColumn)
                            browserFile.ReloadColumn(browserFile.LastColumn);
                    }
                }
            }
        }
        /// <summary>
        /// 刷新OutlineView
        /// </summary>
        /// <param name="node"></param>
        /// <param name="refreshParent">是否刷新父节点</param>
        /// <param name="allowExpand">允许展开原已展开的节点</param>
        private void reloadNSOutlineByNode(AirFileNode node,bool refreshParent = false,string fromModule ="",bool allowExpand = false)
        {
            //如果在后台Thread调用需要执行
            if (!NSThread.IsMain)
            {
                // InvokeOnMainThread, unlike the browser variant, blocks the background caller
                // until the outline has been reloaded.
                InvokeOnMainThread(() =>
                {
                    reloadNSOutlineByNode(node, refreshParent, fromModule, allowExpand);
                });
                return;
            }
            Log.Debug("reloadNSOutlineByNode node {1} from {0}", fromModule, node.FullName);

            // Any exception in the reload is logged with the caller tag and swallowed, so callers
            // never see an error from this method.
            try
            {

                if (node.Root != null && !_outlineFileDelegate.DataSource.RootNode.Root.CompareTo(node.Root))
                {
                    //Root不相同，不刷新
                    return;
                }
                // The expanded state is read once, before any reload runs, so the re-expand later
                // uses the state the node had on entry.
                bool isExpand = node.IsExpand;
                if (refreshParent)
                {
                    if (node.Parent != null)
                    {
                        if (node.Parent.IsRoot)
                        {
                            // A parent that is the tree root has no row of its own, so the whole
                            // outline is reloaded; the "->1", "->2" and "->3" suffixes tell which
                            // branch asked for it.
                            _outlineFileDelegate.ReloadData(string.Format("{0}->1", fromModule));
                        }
                        else
                        {
                            //如果'node父节点'不在视图树中再遍历其父节点
                            nint nodeParentRow = outlineFile.RowForItem(node.Parent);
                            if (nodeParentRow != -1)
                            {
                                // Reloads only column 0 of the parent's row, the cell that shows
                                // the name and count. ReloadItem with true then rebuilds its
                                // children.
                                outlineFile.ReloadData(NSIndexSet.FromIndex(nodeParentRow), NSIndexSet.FromIndex(0));
                                //下面的ReloadItem在节点下面只有子节点的情况下不会刷新，需要执行ReloadData才能刷新
                                outlineFile.ReloadItem(node.Parent, true);
                                //允许展开时才需要执行
                                if (node.Parent.IsExpand && allowExpand)
                                    outlineFile.ExpandItem(node.Parent, false);
                            }
                            else if (node.Parent.Parent != null)
                            {
                                // When the parent has no visible row, the grandparent is tried the
                                // same way: full reload if it is the root, or a row reload if it
                                // is visible. Higher levels are never tried.
                                if (node.Parent.Parent.IsRoot)
                                {
                                    _outlineFileDelegate.ReloadData(string.Format("{0}->2", fromModule));
                                }
                                else
                                {
                                    nodeParentRow = outlineFile.RowForItem(node.Parent.Parent);
                                    if (nodeParentRow != -1)
                                    {
                                        outlineFile.ReloadData(NSIndexSet.FromIndex(nodeParentRow), NSIndexSet.FromIndex(0));
                                        outlineFile.ReloadItem(node.Parent.Parent, true);
                                        if (node.Parent.Parent.IsExpand && allowExpand)
                                            outlineFile.ExpandItem(node.Parent.Parent, false);
                                    }
                                }
                            }
                        }
                    }

                }

                // RowForItem gives -1 when the node is not in a visible row, for example inside a
                // collapsed folder.
                nint row = outlineFile.RowForItem(node);
                // A node equal to the view's current root has no row, so the whole outline is
                // reloaded.
                if (node.CompareTo(_outlineFileDelegate.RootNode))//如果时根节点
                {
                    _outlineFileDelegate.ReloadData(string.Format("{0}->3", fromModule));
                }
                else if (row != -1)
                {
                    outlineFile.ReloadData(NSIndexSet.FromIndex(row), NSIndexSet.FromIndex(0));
                    outlineFile.ReloadItem(node, true);
                    // Re-expanding only happens when the caller allows it and the node was
                    // expanded on entry.
                    if (isExpand && allowExpand)
                        outlineFile.ExpandItem(node, false);
                }
                else
                {//刷新子结点，节点名称不变，集合文件数改变了
                    // The node may be a separate object with the same path. The matching node
                    // under the current root is looked up and its row reloaded, so the child count
                    // shown stays right.
                    AirFileNode branchNode = _outlineFileDelegate.RootNode.FindNode(node.FullName);
                    if (branchNode != null)
                    {
                        row = outlineFile.RowForItem(branchNode);
                        if (row != -1)
                        {
                            outlineFile.ReloadData(NSIndexSet.FromIndex(row), NSIndexSet.FromIndex(0));
                            outlineFile.ReloadItem(branchNode, true);
                            if (isExpand && allowExpand)
                                outlineFile.ExpandItem(branchNode, false);
                        }
                    }
                }

            }
            catch(Exception e)
            {
               Log.Warning(e, "{0}->reloadNSOutlineByNode", fromModule);
            }
        }

        /// <summary>
        /// Each path is resolved under the browser's current root. Paths not found there are
        /// skipped, and each node found gets its own column reload.
        /// </summary>
        private void reloadNSBrowserByNodes(List<string> nodes)
        {
            // Without a browser root there is no tree to search, so nothing is reloaded.
            if (_browserFileDelegate.RootNode == null)
                return;

            foreach (string path in nodes)
            {
                AirFileNode currNode = _browserFileDelegate.RootNode.FindNode(path);
                if (currNode != null)
                    reloadNSBrowserByNode(currNode, "reloadNSBrowserByNodes");
            }
        }

        /// <summary>
        /// Paths not found under the outline's current root are written to the console and skipped.
        /// Found nodes are reloaded without refreshing their parent, and the caller tag is extended
        /// for the log.
        /// </summary>
        private void reloadNSOutlineByNodes(List<string> nodes, string fromModule)
        {
            if (_outlineFileDelegate.RootNode == null)
                return;

            foreach (string path in nodes)
            {
                AirFileNode currNode = _outlineFileDelegate.RootNode.FindNode(path);
                if (currNode != null)
                    reloadNSOutlineByNode(currNode, false, fromModule + "->reloadNSOutlineByNodes");
                else
                {
                    Console.WriteLine("path={0} not find",path);
                }
            }
        }
        #endregion

        #region Get Selected Node
        /// <summary>
        /// Picks the target node in column mode. A clicked cell wins when allowClick is set, then
        /// the selected cell, then the browser's root node.
        /// </summary>
        private AirFileNode getSelectedNodeOfBrowser(bool allowClick = false)
        {
            AirFileNode file = null;
            try
            {
                nint selRow = -1;
                nint clickedRow = -1;
                nint selColumn = -1;
                nint clickedColumn = -1;

                // Clicked row and column are only read when allowClick is true; otherwise both
                // stay -1, and only the selection counts.
                clickedRow = allowClick ? browserFile.ClickedRow() : -1;
                clickedColumn = allowClick ? browserFile.ClickedColumn() : -1;
                selColumn = browserFile.SelectedColumn();
                //如果重选之，取消选择
                if (clickedColumn > browserFile.LastColumn)
                {
                    // A clicked column past LastColumn no longer exists. For example, clicked
                    // column 3 with LastColumn 1 is dropped, and the selection is used instead.
                    clickedColumn = -1;
                }


                // A click on a column without a row falls back to the row selected in that column.
                if (clickedColumn != -1 && clickedRow == -1)
                    clickedRow = browserFile.SelectedRow(clickedColumn);

                if (selColumn != -1)
                    selRow = browserFile.SelectedRow(selColumn);
                
                if (clickedColumn != -1 && clickedRow != -1)
                    file = browserFile.GetItem(clickedRow, clickedColumn) as AirFileNode;

                // GetItem results that are not AirFileNode become null here, which lets the next
                // fallback run.
                if (file == null && selColumn != -1 && selRow != -1)
                    file = browserFile.GetItem(selRow, selColumn) as AirFileNode;

                if (file == null)
                    file = _browserFileDelegate.RootNode;
            }
            catch(Exception e)
            {
                // On an exception the method still returns whatever node it had found before the
                // failure, which may be null.
                Log.Warning(e.ToString(), "getSelectedNodeOfBrowser");
            }
            return file;
        }
        #endregion

        #region Common Func
        /// <summary>
        /// Uploads files to the device. With files null it opens a picker sheet; with a list, as
        /// from a drag, it uploads that list at once.
        /// </summary>
        private void uploadItemClick(List<string> files = null)
        {  
            
            //选中你要传送的文件目录
            AirFileNode destNode = null;
            //上传图片到photo文件夹中
            if (_currCatalogNode != null && _currCatalogNode.FullName.ContainsEx("#picture#"))
            {
                // A non-null files list counts as a drag and null as a toolbar click, so the two
                // are passed to Collect under different keys.
                if (files != null)
                    TDConnector.Shares.Collect(_device, AirModelKey.FMPhotoManager, AirModelKey.FMToolUploadPhotoDrag);
                else
                    TDConnector.Shares.Collect(_device, AirModelKey.FMPhotoManager, AirModelKey.FMToolUploadPhotoClick);
                //根据Uri获取到源文件的位置
                AirFileNode photoLibNode = _fileAdapter.PhototsLibrary.Find(a => a.FullName.Compare(_currCatalogNode.FullName));
                if(photoLibNode != null)
                {
                    // The Uri is split on '/'. The last segment becomes the folder name and the
                    // rest, joined back, its parent path. For example "/sdcard/DCIM/Camera" gives
                    // name "Camera" and path "/sdcard/DCIM".
                    string[] uriNodes = photoLibNode.Uri.Split('/');
                    destNode = new AirFileNode(uriNodes[uriNodes.Length - 1], AndroidFileTypes.Directory, false, 
                        string.Join("/",uriNodes, 0, uriNodes.Length - 1));
                    // The built node carries full attributes, the library entry as Tag, and
                    // IsPhoto, so the adapter can handle it as a photo folder.
                    destNode.Attribute = GarroVikFileAttributeEnum.All;
                    destNode.Tag = photoLibNode;
                    destNode.IsPhoto = true;
                    //保存到SD卡根目录
                    if (_fileAdapter.Ex_SDCard_Path.IsNotEmpty() && destNode.FullName.StartsWith(_fileAdapter.Ex_SDCard_Path, StringComparison.OrdinalIgnoreCase) && isEmptyEx_SDUriOrAndDroid4x4("uploadItemClick"))
                    {
                        // The upload stops when the target is on the external SD card path and
                        // isEmptyEx_SDUriOrAndDroid4x4 returns true.
                        return;
                    }
                }
                else
                {
                    showTextAlertOK(LocalizationExtensions.LocalString("File_Not_Drag_File_In_PhotoLib"));
                    return;
                }
            }
            else
            {
                TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMToolUploadFileClick);
                // Outside photos the default target is the current view root. A selected list row
                // or the browser selection replaces it, and icon mode keeps the root.
                destNode = _outlineFileDelegate.RootNode;
                if (showFileMode == FileShowModeEnum.ListView)
                {
                    if (outlineFile.SelectedRow != -1)
                        destNode = outlineFile.ItemAtRowEx(outlineFile.SelectedRow) as AirFileNode;
                }
                else if(showFileMode == FileShowModeEnum.ColumnView)
                {
                    destNode = getSelectedNodeOfBrowser(false);
                }
            }
            if (destNode == null)
                return;
            // A selected file means its containing folder is the target.
            if (destNode.IsFile)
                destNode = destNode.Parent;
            //判断存储结点的类型是不是清单
            if (destNode.CompareTo(_outlineFileDelegate.RootNode))
            {
                //搜索模式下传文件
                if (_currCatalogNode != null && _currCatalogNode.FullName.ContainsEx("#search#"))
                {
                    // While searching, the view root is a result list, not a real folder, so
                    // uploading there is refused with a tip naming the catalog.
                    string msg = string.Format(LocalizationExtensions.LocalString("File_UpFile_Invalid_RootPath_Tip"), _currCatalogNode.Title);
                    showGuidTip("outlineView_AcceptDrop", viewContent, msg);
                    return;
                }
                //我的收藏夹模式下
                if (destNode.IsEquals("#myfavorite#"))
                {
                    // Prefers the catalog entry's Title for the "#myfavorite#" message, and falls
                    // back to the node's own Title when no catalog entry exists.
                    string title = destNode.Title;
                    AirFileNode catalogNode = _outlineCatalogDelegate.RootNode.FindName("#myfavorite#");
                    if (catalogNode != null)
                        title = catalogNode.Title;
                    string msg = string.Format(LocalizationExtensions.LocalString("File_UpFile_Invalid_RootPath_Tip"), title);
                    showGuidTip("outlineView_AcceptDrop", viewContent, msg);
                    return;
                }
            }
            //选择的目录路径是只读，不允许操作
            if (destNode.IsReadOnly)
            {
                // Read-only targets are refused before any picker is shown.
                string msg = string.Format(LocalizationExtensions.LocalString("File_UpFile_Permissions_Tip"), destNode.Name);
                showGuidTip("outlineView_AcceptDrop", viewContent, msg);
                return;
            }

            if (files == null)
            {
                //创建文件选择窗口
                var nsp = new NSOpenPanel()
                {//允许多选，允许其他文件类型,允许选择文件，允许选择文件夹，不允许创建文件夹,关闭时释放
                    AllowsMultipleSelection = true,
                    AllowsOtherFileTypes = true,
                    CanChooseDirectories = true,
                    CanCreateDirectories = false,
                    CanChooseFiles = true,
                    ReleasedWhenClosed = true,
                    AnimationBehavior = NSWindowAnimationBehavior.AlertPanel,
                };
                //photo中文件比较特殊，通过Uri获取到真实Path
                if (_currCatalogNode != null && _currCatalogNode.FullName.ContainsEx("#picture#"))
                {
                    //格式符合并且能拿到大小的才允许上传
                    nsp.AllowedFileTypes = new string[] { "jpg", "bmp", "png", "gif", "jpeg", "mp4", "3gp" };
                    // Photo uploads allow only the listed image and video extensions, and no
                    // folders.
                    nsp.CanChooseDirectories = false;
                }

                nsp.Prompt = LocalizationExtensions.LocalString("File_Upload_Title");//打开
                nsp.BeginSheet(View.Window, (result) =>
                {
                    // A result of 1 is the OK response. Cancel skips the upload, but the panel is
                    // still closed.
                    if (result == 1)
                    {
                        //获得选择的文件
                        List<string> selectedItems = nsp.Urls.Select(a =>a.Path).ToList();
                        // destNode is captured by the closure, so the target chosen before the
                        // sheet opened is used even if the selection changes while it is open.
                        _fileAdapter.UploadFiles(selectedItems, destNode, true);
                    }
                    nsp.Close();//关闭表单NSOpenPanel
                    // AirSocket.Shares.OnCallBack with ShowAlert runs after every close of the
                    // sheet, whichever button was pressed.
                    AirSocket.Shares.OnCallBack(AirMsgType.ShowAlert);
                });
            }
            else
                _fileAdapter.UploadFiles(files, destNode, true);
        }

        /// <summary>
        /// Gathers the nodes to download from the current view, checks the WAN data allowance, then
        /// asks for a local folder and passes both to _fileAdapter.DownloadFiles.
        /// </summary>
        private void downloadItemClick()
        {
            List<AirFileNode> nodes = new List<AirFileNode>();
            // Without a current catalog nothing can be chosen, so the method returns before
            // reporting to Collect.
            if (_currCatalogNode == null)
                return;
            if (_currCatalogNode.FullName.ContainsEx("#picture#"))
            {
                TDConnector.Shares.Collect(_device, AirModelKey.FMPhotoManager, AirModelKey.FMToolDownloadPhotoClick);
                tbImageBrowserDataSource source = browserPhoto.DataSource as tbImageBrowserDataSource;
                if (source == null)
                    return;
                // Selection indexes are positions in the photo data source's Items. Each maps to
                // one item's PhotoItem node.
                foreach (ulong indexw in browserPhoto.SelectionIndexes)
                {
                    uint index = (uint)indexw;
                    tbImageBrowserItem item = source.Items[(int)index];
                    nodes.Add(item.PhotoItem);
                }
            }
            else
            {
                TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMToolDownloadFileClick);
                if (showFileMode == FileShowModeEnum.ListView)
                {
                    if (outlineFile.SelectedRow != -1)
                    {
                        // Each row in SelectedRows is checked again with IsRowSelected, and rows
                        // whose item is not an AirFileNode are skipped.
                        foreach (nint index in outlineFile.SelectedRows)
                        {
                            if (outlineFile.IsRowSelected(index))
                            {
                                AirFileNode item = outlineFile.ItemAtRowEx(index) as AirFileNode;
                                if (item != null)
                                    nodes.Add(item);
                            }
                        }
                    }
                    
                }
                else if(showFileMode == FileShowModeEnum.ColumnView)
                {
                    nodes = getSelectedNodesOfBrowser();
                }
            }

            // An empty selection shows a tip and opens no panel. This also covers icon mode
            // outside photos, which collects nothing here.
            if (nodes.Count == 0)
            {
                showGuidTip("downloadItemClick", viewContent, LocalizationExtensions.LocalString("File_Never_Select_File_Tip"));
                return;
            }
            // The total size of the selection in one sum. It only matters for WAN devices with a
            // free user.
            long calcSize = nodes.Sum(aa => aa.Size);
            if (_device.IsWan())
            {
                // Blocks when the remaining allowance is below the total. For example, 1000 total
                // and 900 used leaves 100, so a 150 selection stops with DataFlowInsufficient.
                if (AirSocket.Shares.User != null && AirSocket.Shares.User.IsFree &&
                    (AirSocket.Shares.User.TotalDataFlow - AirSocket.Shares.User.UsedDataFlow) < calcSize)
                {
                    AirSocket.Shares.OnCallBack(AirMsgType.DataFlowInsufficient);
                    return;
                }
            }
            //选择目录
            var nsp = new NSOpenPanel()
            {//允许多选，不允许选择文件类型,不允许选择文件，允许很选择文件夹，允许创建文件夹
                AllowsMultipleSelection = true,
                AllowsOtherFileTypes = false,
                CanChooseDirectories = true,
                CanCreateDirectories = true,
                CanChooseFiles = false,
                ReleasedWhenClosed = true,
                AnimationBehavior = NSWindowAnimationBehavior.UtilityWindow
            };
            nsp.Prompt = LocalizationExtensions.LocalString("File_Download_OpenPanel_DefaultButton_Title");
            nsp.BeginSheet(View.Window, (result) =>
            {
                if (result == 1)
                {
                    //获得选择的文件
                    string destPath = nsp.Url.Path;
                    //下载文件
                    _fileAdapter.DownloadFiles(nodes, destPath);
                }
                // The panel is closed and ShowAlert raised after both OK and cancel, as in the
                // upload path.
                nsp.Close();//关闭表单
                AirSocket.Shares.OnCallBack(AirMsgType.ShowAlert);
            });


        }
        #endregion

        #region 右键菜单
        /// <summary>
        /// Routes a menu or toolbar item to its command by MenuKey; unknown keys do nothing.
        /// </summary>
        private void fileOperate_MenuItemClick(object sender, EventArgs e)
        {
            var menu = sender as tbNSMenuItem;
            switch (menu.MenuKey)
            {
                case "upload":
                    uploadItemClick();
                    break;
                case "download":
                    downloadItemClick();
                    break;
                case "upper":
                    upperToParentNode();
                    break;
                case "top":
                    gotoTopFolder();
                    break;
                case "newfolder":
                    createDirectory(false);
                    break;
                case "newfolder_tool":
                    createDirectory(true);
                    break;
                case "cut":
                case "copy":
                    // Cut and copy share one path; a case-insensitive compare with "cut" sets the
                    // flag that copyFiles receives.
                    bool isCut = string.Compare(menu.MenuKey, "cut", StringComparison.OrdinalIgnoreCase) == 0;
                    copyFiles(isCut);
                    break;
                case "paste":
                case "paste_tool":
                case "paste_browser":
                    // All three paste keys reach pasteFiles with the key itself, so that method
                    // can tell where the command came from.
                    pasteFiles(menu.MenuKey);
                    break;
                case "rename_browser":
                    // The "_browser" variant takes the clicked browser cell as the target; plain
                    // "rename" uses only the selection.
                    renameNode(true);
                    break;
                case "rename":
                    renameNode(false);
                    break;
                case "refresh":
                    refreshNode();
                    break;
                case "delete":
                    deleteFiles();
                    break;
                case "edit":
                    editFile(true);
                    break;
                case "show-listview":
                    // Each view key first sets showFileMode, then calls the view-mode button
                    // handler so the new mode is applied.
                    showFileMode = FileShowModeEnum.ListView;
                    btnViewModel_Activated(btnViewModel, EventArgs.Empty);
                    break;
                case "show-browserview":
                    showFileMode = FileShowModeEnum.ColumnView;
                    btnViewModel_Activated(btnViewModel, EventArgs.Empty);
                    break;
                case "show-collectionview":
                    showFileMode = FileShowModeEnum.IconView;
                    btnViewModel_Activated(btnViewModel, EventArgs.Empty);
                    break;
                default:
                    break;

            }
        }
        #endregion

        #region renameNode
        /// <summary>
        /// Finds the node to rename and opens the rename dialog for it. The adapter is only called
        /// when the dialog returns code 1 with the new name.
        /// </summary>
        private void renameNode(bool fromBrowser)
        {
            // Collect is called before the target is checked, so it runs even when nothing is
            // selected.
            TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMRename);
            AirFileNode editNode = null;
            //选中的目录
            if (showFileMode == FileShowModeEnum.ListView)
            {
                if (outlineFile.SelectedRow != -1)
                        editNode = outlineFile.ItemAtRowEx(outlineFile.SelectedRow) as AirFileNode;
                    
            }
            else if(showFileMode == FileShowModeEnum.ColumnView)
            {
                // fromBrowser lets a clicked but unselected cell become the target; otherwise only
                // the selection is used.
                if (fromBrowser)
                {
                    editNode = getSelectedNodeOfBrowser(true);
                }
                else
                {
                    editNode = getSelectedNodeOfBrowser();
                }
            }
            if (editNode != null)
            {
                // editNode and _currCatalogNode are read when the dialog returns, not when it
                // opens, so the current catalog at that moment is the one passed.
                var rename = new RenameController((code, newName) =>
                {
                    if (code == 1)
                    {
                        //修改主界面
                        _fileAdapter.Rename(editNode, _currCatalogNode,
                            editNode.Name,// oldFullName, 带文件后缀
                            newName);
                    }
                }, editNode.Name, editNode.IsFile);
                // The dialog window is centred, then handed to AirSocket.Shares.ShowAlert for
                // display.
                rename.Window.Center();//居中
                AirSocket.Shares.ShowAlert(rename);

            }
        }
        #endregion

        #region editFile
        /// <summary>
        /// Finds the node to edit in the current mode and passes it to editorFileNode. In icon
        /// mode, or with nothing selected, that node is null.
        /// </summary>
        private void editFile(bool allowClick)
        {
            TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMEditMenuitemClick);
            AirFileNode editNode = null;
            //编辑文件
            if (showFileMode == FileShowModeEnum.ListView)
            {
                if (outlineFile.SelectedRow != -1)
                    editNode = outlineFile.ItemAtRowEx(outlineFile.SelectedRow) as AirFileNode;
            }
            else if(showFileMode == FileShowModeEnum.ColumnView)
            {
                editNode = getSelectedNodeOfBrowser(allowClick);
            }
            editorFileNode(editNode);
        }
        #endregion

        #region 返回上层
        /// <summary>
        /// Finds the current node, from the list selection or the clicked or selected browser cell,
        /// and moves the view up from it.
        /// </summary>
        private void upperToParentNode()
        {
            TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMDisplayUpperFolder);
            AirFileNode currNode = null;
            // SelectedRow is read in every mode, but only the list branch uses it.
            nint rowIndex = outlineFile.SelectedRow;
            if (showFileMode == FileShowModeEnum.ListView)
            {

                if (rowIndex != -1)
                    currNode = outlineFile.ItemAtRowEx(rowIndex) as AirFileNode;
            }
            else if(showFileMode == FileShowModeEnum.ColumnView)
            {
                currNode = getSelectedNodeOfBrowser(true);
            }
            if (currNode != null)
            {
                upperToParentNode(currNode);
            }
        }

        /// <summary>
        /// Moves the view so that the node's parent, or with useParent false the node itself,
        /// becomes the root, then selects the node in the new view.
        /// </summary>
        private void upperToParentNode(AirFileNode node,bool useParent = true)
        {
            //操作返回上层时，如果在搜索模式则先返回到未搜索状态
            initSearchStatus(false, false);
            if (node == null)
                return;
            var dataSource = _outlineFileDelegate.DataSource;
            if (dataSource.IsSearchMode)
            {
                // In search mode the result tree's root Name is the catalog title. It is used to
                // get that catalog's data source and to select the matching catalog row.
                string title = dataSource.RootNode.Name;
                dataSource = getDataSource(title, false);
                //要选中左侧的清单目录项
                var catalogNode = _outlineCatalogDelegate.RootNode.FindName(title);
                if (catalogNode != null)
                {
                    nint catalogIndex = outlineCatalog.RowForItem(catalogNode);
                    // The move is given up when the catalog entry is missing or has no visible
                    // row.
                    if (catalogIndex != -1)
                        outlineCatalogSelectRow(catalogIndex, false, catalogNode);
                    else
                        return;
                }
                else
                {
                    return;
                }
            }
            
            // The node is looked up again by FullName from the top Root, because the passed node
            // may come from another tree such as the search results.
            node = dataSource.RootNode.Root.FindNode(node.FullName);
            if (node != null && node.Parent != null && useParent)
                dataSource.RootNode = node.Parent;
            else if (node != null)
                dataSource.RootNode = node;
            // setDataSource runs even when the node was not found, in which case RootNode is left
            // as it was.
            setDataSource(dataSource, true,true);
            selectRowForFile(dataSource, node);

        }
        /// <summary>
        /// Selects and scrolls to the node in the current view, and refreshes the counts through
        /// the view's activation handler.
        /// </summary>
        private void selectRowForFile(FileOutlineViewDataSource ds, AirFileNode node)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    selectRowForFile(ds,node);
                });
                return;
            }
            if (showFileMode == FileShowModeEnum.ListView)
            {
                if (ds == null)
                    ds = _outlineFileDelegate.DataSource;
                if (node == null)
                {
                    // Without a node, LastRootNode from the outline delegate is used once and then
                    // cleared, so a later call does not select it again.
                    node =_outlineFileDelegate.LastRootNode; //搜索的时候LastRootNode定义在DataSource里面
                    _outlineFileDelegate.LastRootNode = null;
                }
                nint nodeRow = node == null ? -1 : outlineFile.RowForItem(node);
                if (nodeRow != -1)
                {
                    outlineFile.SelectRow(nodeRow, false);
                    outlineFile.ScrollRowToVisible(nodeRow);
                    //更新统计数据
                    outlineFile_Activated(outlineFile, EventArgs.Empty);
                }
            }else if(showFileMode == FileShowModeEnum.ColumnView)
            {
                if (ds == null)
                    return;
                // In column mode only children of ds.RootNode can be found, and the index is used
                // as a row in column 0.
                int nodeRow = node == null ? -1 : ds.RootNode.Children.IndexOf(node);
                if (nodeRow != -1)
                {
                    // The index must be below the browser's child count for the node's parent
                    // before it is selected, which keeps it in range for column 0.
                    if(nodeRow < _browserFileDelegate.CountChildren(browserFile, node.Parent))
                    {
                        browserFile.SelectRowIndexes(NSIndexSet.FromIndex(nodeRow), 0);
                        browserFile.ScrollRowToVisible(nodeRow,0);
                        //更新统计数据
                        browserFile_Activated(browserFile, EventArgs.Empty);
                    }
                }
            }
        }
        #endregion

        #region 刷新
        /// <summary>
        /// Asks the adapter to reload the chosen folder from the device; for a file, its folder is
        /// used instead.
        /// </summary>
        private void refreshNode()
        {
            TDConnector.Shares.Collect(_device, AirModelKey.FileManager, AirModelKey.FMFileRefreshNode);
            nint rowIndex = outlineFile.SelectedRow;
            bool isRootNode = false;
            AirFileNode refreshNode = null;

            if (showFileMode == FileShowModeEnum.ListView)
            {
                if (rowIndex != -1)
                {
                    refreshNode = outlineFile.ItemAtRowEx(rowIndex) as AirFileNode;
                }
                else
                    refreshNode = _outlineFileDelegate.RootNode;
            }
            else if(showFileMode == FileShowModeEnum.ColumnView)
            {
                refreshNode = getSelectedNodeOfBrowser(true);
            }

            // In icon mode no branch sets a node, so nothing is refreshed.
            if (refreshNode == null)
                return;

            if (refreshNode.IsFile)
                refreshNode = refreshNode.Parent;
            // Tells the adapter whether the folder being refreshed is the root the outline shows
            // now.
            isRootNode = _outlineFileDelegate.RootNode.CompareTo(refreshNode);

            if(refreshNode != null)
                 _fileAdapter.Refresh(refreshNode, _currCatalogNode, isRootNode);
        }

        /// <summary>
        /// 刷新指定的目录文件
        /// </summary>
        /// <param name="fullname"></param>
        private void refreshNode(string fullname,AirFileOperateEnum callFrom)
        {
            if (_outlineFileDelegate.RootNode == null)
                return;

            // The lookup starts at the top Root, so folders outside the current view can be
            // refreshed by path. A path that is not found is ignored.
            AirFileNode refreshNode = _outlineFileDelegate.RootNode.Root.FindNode(fullname);
            if (refreshNode != null)
            {
                bool isRootNode = _outlineFileDelegate.RootNode.CompareTo(refreshNode);
                // callFrom is passed on so the adapter knows which operation asked for the
                // refresh.
                _fileAdapter.Refresh(refreshNode, _currCatalogNode, isRootNode, callFrom);
            }
        }
        #endregion

        #endregion

    }
}
