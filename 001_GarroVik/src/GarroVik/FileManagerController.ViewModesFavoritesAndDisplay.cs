/*
 * Controls the file manager's toolbar buttons, right-click menu, view-mode switches, drag-and-drop
 * transfers and the favorites list for the current device. selectCatalogPath picks a data source
 * for the chosen catalog node and passes it to setDataSource, which reloads the outline and column
 * views or loads nodes that are not yet loaded. Expanding a node starts a background load, either
 * getMyFavorites or the adapter's GetFiles. The result then goes through
 * after_outlineFile_Expanditem on the main thread, which updates views, menus and tips only if the
 * node still belongs to _currCatalogNode. State shared across these paths includes
 * _currCatalogNode, _loadMyFavorites and _enabledButtons, and the node IsLoad flag, where null
 * means not loaded, true means loading and false means loaded.
 */
using SeldeVia;
using AppKit;
using Foundation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace GarroVik
{
	public partial class FileManagerController : NSViewController, ICWindow
	{
		#region FileOutlineView
		/// <summary>
		/// Recomputes which toolbar buttons the column browser's selection allows and which
		/// favorite icon to show. Each flag starts off, is derived below, and is merged into one
		/// OperateButtonEnum mask for setOperateButtonsEnabled.
		/// </summary>
		private void browserFile_SelectionDidChanged(object sender, SelectionShouldChangeEventArg e)
		{
			String favoriteImageName = "ic_collection_unselected";
			Boolean uploadEnabled = false;
			bool downloadEnable = false;
			bool deleteEnabled = false;
			bool collectEnabled = false;

			// A null selection is treated as an empty set so the Count checks below need no null
			// tests.
			var irw = e.SelectedRowIndexs ?? new NSIndexSet();
			nint column = e.SelectedColumn;
			// When the active column has no selection, the previous column's selection is used.
			// For example, clicking empty space in column 2 falls back to the folder selected in
			// column 1.
			if (column > 0 && irw.Count == 0)
			{
				//没有任何选中，取上一列的选中行
				column--;
				if (column != -1)
				{
					irw = browserFile.SelectedRowIndexes(column);
				}
			}

			// With no selection, the browser's root node stands in for the selected item. With
			// several rows selected, only the first one is checked for read-only and type.
			var selectedItem = irw.Count == 0 ? this._browserFileDelegate.RootNode : this.browserFile.GetItem((nint)irw.FirstIndex, column) as AirFileNode;

			// 删除
			if (column == 0 && _browserFileDelegate.RootNode.IsRoot)
			{
				// In the top column of search or favorites mode, delete stays off whatever is
				// selected. Everywhere else it needs a selection whose first item is not
				// read-only.
				if (_outlineFileDelegate.DataSource.IsFavoriteMode || _outlineFileDelegate.DataSource.IsSearchMode)
				{
					deleteEnabled = false;
				}
				else
				{
					deleteEnabled = irw.Count > 0 && selectedItem != null && !selectedItem.IsReadOnly;
				}
			}
			else
			{
				deleteEnabled = irw.Count > 0 && selectedItem != null && !selectedItem.IsReadOnly;
			}

			// 下载
			downloadEnable = irw.Count > 0;

			// 上传、新建
			if (column == 0 && irw.Count == 0 && _outlineFileDelegate.RootNode.IsRoot
				&& (_outlineFileDelegate.DataSource.IsSearchMode || _outlineFileDelegate.DataSource.IsFavoriteMode))
			{
				// The upload/new-folder chain takes the first branch that matches. Upload is off
				// for an empty top column in search or favorites mode, an empty column under a
				// read-only root, or a multi-selection. It is on for a file whose parent is
				// writable or for a writable directory, and off in all other cases, such as a
				// read-only directory.
				uploadEnabled = false;
			}
			else if (column == 0 && irw.Count == 0 && _outlineFileDelegate.RootNode.IsReadOnly)
			{
				uploadEnabled = false;
			}
			else if (irw.Count > 1)
			{
				uploadEnabled = false;
			}
			else if (selectedItem != null && selectedItem.IsFile && !selectedItem.Parent.IsReadOnly)
			{
				// For a selected file the check is on its parent, because the new content goes
				// into the folder that holds the file.
				uploadEnabled = true;
			}
			else if (selectedItem != null && !selectedItem.IsReadOnly && selectedItem.IsDirectory)
			{
				uploadEnabled = true;
			}

			// 收藏
			collectEnabled = irw.Count == 1 && selectedItem != null && selectedItem.IsDirectory && !selectedItem.Parent.IsSystemRootNode
				|| (irw.Count == 0 && !this._browserFileDelegate.RootNode.IsRoot && !this._browserFileDelegate.RootNode.Parent.IsSystemRootNode); // 没有选中的时候，以当前目录为准
			// Favorites was allowed above for exactly one directory not directly under a system
			// root node, or, with no selection, for a current folder that is not the root and
			// whose parent is not a system root (&& binds tighter than ||). Only then is the
			// favorite state looked up.
			if (collectEnabled == true)
			{
				var myFavorites = AirMyFavorite.GetInstance(AirSocket.Shares.User);
				List<String> collection = myFavorites.GetFavorites(this._device.DeviceID);
				// A name that matches a stored favorite of this device switches the icon to the
				// selected image.
				if (selectedItem != null && collection.Exists((a) => a.Compare(selectedItem.FullName)))
				{
					favoriteImageName = "ic_collection_selected";
				}

				// 取消收藏
				if (selectedItem != null && myFavorites.Exists(this._device.DeviceID, selectedItem.FullName) && !myFavorites.AllowRemove(selectedItem.FullName))
				{
					// An existing favorite that AllowRemove refuses cannot be toggled, so the
					// button is disabled.
					collectEnabled = false;
				}
			}

			// 编辑
			bool editEnabled = irw.Count == 1
				&& selectedItem.FileType == AndroidFileTypes.FILE
				&& this._fileAdapter.IsAllowEdit(selectedItem);

			// Upload also enables NewFolder, so the two buttons always share one state here.
			OperateButtonEnum enabledButtons = OperateButtonEnum.None;
			if (uploadEnabled) enabledButtons = enabledButtons | OperateButtonEnum.Upload | OperateButtonEnum.NewFolder;
			if (downloadEnable) enabledButtons = enabledButtons | OperateButtonEnum.Download;
			if (collectEnabled) enabledButtons = enabledButtons | OperateButtonEnum.Favorite;
			if (deleteEnabled) enabledButtons = enabledButtons | OperateButtonEnum.Delete;
			if (editEnabled) enabledButtons = enabledButtons | OperateButtonEnum.Edit;
			// The default changeOperate=true also saves this mask into _enabledButtons.
			setOperateButtonsEnabled(enabledButtons);

			setbtnMyFavoriteImage(favoriteImageName);
		}

		/// <summary>
		/// 初始化右键菜单
		/// </summary>
		/// <param name="isSearchMode"></param>
		/// <param name="isFavorites"></param>
		/// <param name="isReadonly"></param>
		/// <param name="isRoot"></param>
		private void initbrowserFileMenu(Boolean isSearchMode, Boolean isFavorites, Boolean isReadonly, Boolean isRoot, String fromModule)
		{
			// Without the adapter, the browser delegate or a root node, the browser gets no
			// context menu at all.
			if (_fileAdapter == null
				|| _browserFileDelegate == null
				|| this._browserFileDelegate.RootNode == null)
			{
				this.browserFile.Menu = null;
				return;
			}

			// Every item shares fileOperate_MenuItemClick and carries a tag string such as "top",
			// "newfolder" or "paste".
			tbNSMenu menu = new tbNSMenu(this.browserFile);

			// 返回顶层
			if (isRoot == false)
			{
				// Return-to-top is offered only below the root.
				menu.AddItem(new tbNSMenuItem(LocalizationExtensions.LocalString("File_ReturnTop_MenuItem_Title"), fileOperate_MenuItemClick, 0, "top"));

				menu.AddItem(NSMenuItem.SeparatorItem);
			}

			// 创建文件夹
			if (!(isSearchMode || isFavorites || isReadonly))
			{
				// New folder is left out in search mode, in favorites mode and in read-only
				// folders.
				menu.AddItem(new tbNSMenuItem(LocalizationExtensions.LocalString("File_NewFolder_MenuItem_Title"), fileOperate_MenuItemClick, 0, "newfolder"));
				menu.AddItem(NSMenuItem.SeparatorItem);
			}

			// 粘贴
			if (!isSearchMode && _fileAdapter.Clipboard.HasElements == true)
			{
				// With more than one clipboard element the title shows the count; for example, 3
				// elements fill the "more" format with 3.
				if (_fileAdapter.Clipboard.Count > 1)
				{
					menu.AddItem(new tbNSMenuItem(String.Format(LocalizationExtensions.LocalString("File_Paste_More_MenuItem_Title"), _fileAdapter.Clipboard.Count), fileOperate_MenuItemClick, 0, "paste"));
				}
				else
				{
					menu.AddItem(new tbNSMenuItem(LocalizationExtensions.LocalString("File_Paste_MenuItem_Title"), fileOperate_MenuItemClick, 0, "paste"));
				}
				menu.AddItem(NSMenuItem.SeparatorItem);
			}

			menu.AddItem(NSMenuItem.SeparatorItem);

			// 视图设置
			tbNSMenuItem viewMenuItem = new tbNSMenuItem(LocalizationExtensions.LocalString("File_ShowMode_MenuItem_Title"), fileOperate_MenuItemClick, 0, "showmode");
			menu.AddItem(viewMenuItem);

			var viewSubMenu = new NSMenu();
			// Column view is marked On and list view Off, because this menu is attached to the
			// column browser.
			viewSubMenu.AddItem(new tbNSMenuItem(LocalizationExtensions.LocalString("File_ShowList_MenuItem_Title"), fileOperate_MenuItemClick, 0, "show-listview", NSCellStateValue.Off));
			viewSubMenu.AddItem(new tbNSMenuItem(LocalizationExtensions.LocalString("File_ShowBrowser_MenuItem_Title"), fileOperate_MenuItemClick, 0, "show-browserview", NSCellStateValue.On));
			viewMenuItem.Submenu = viewSubMenu;

			// 刷新
			if (!(isSearchMode || isFavorites))
			{
				menu.AddItem(NSMenuItem.SeparatorItem);
				// Refresh is left out in search and favorites modes.
				menu.AddItem(new tbNSMenuItem(LocalizationExtensions.LocalString("File_Refresh_MenuItem_Title"), fileOperate_MenuItemClick, 4, "refresh"));
			}

			this.browserFile.Menu = menu.ToHiddenSeparator();
		}

		/// <summary>
		/// 释放资源
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// Unregistering from EventBus comes first, so no more events reach the controller. A
			// failure here is only logged, so _isDisposed is still set and base disposal still
			// runs.
			try
			{
				EventBus.Shares.Unregister(this);
			}
			catch (Exception error)
			{
				Log.Warning(error, "FileManagerController.Dispose");
			}

			this._isDisposed = true;
			base.Dispose(disposing);
		}
		#endregion

		#region File View Model

		/// <summary>
		/// 视图模式
		/// </summary>
		private FileShowModeEnum showFileMode
		{
			get
			{
				// The segment index is cast straight to the enum, so this relies on ListView and
				// ColumnView having the numbers the setter uses, 0 and 1.
				return (FileShowModeEnum)(Int32)this.btnViewModel.SelectedSegment;
			}
			set
			{
				// Any other mode, such as IconView, leaves the segment selection unchanged.
				if (value == FileShowModeEnum.ListView)
				{
					this.btnViewModel.SelectSegment(0);
				}
				else if (value == FileShowModeEnum.ColumnView)
				{
					this.btnViewModel.SelectSegment(1);
				}
			}
		}

		/// <summary>
		/// 视图模式
		/// </summary>
		private FileShowModeEnum showPhotoMode
		{
			get
			{
				// Any segment other than 0, including no selection, reads as IconView.
				if (this.btnViewModelPhoto.SelectedSegment == 0)
				{
					return FileShowModeEnum.ListView;
				}
				else
				{
					return FileShowModeEnum.IconView;
				}
			}
			set
			{
				if (value == FileShowModeEnum.ListView)
				{
					this.btnViewModelPhoto.SelectSegment(0);
				}
				else if (value == FileShowModeEnum.IconView)
				{
					this.btnViewModelPhoto.SelectSegment(1);
				}

				// The images are redrawn from the segment actually selected, so an unhandled mode
				// still refreshes the current state.
				this.setbtnViewModelPhotoImage((Int32)this.btnViewModelPhoto.SelectedSegment);
			}
		}

		/// <summary>
		/// 设置相册按钮的文件模式切换
		/// </summary>
		/// <param name="selectSegment"></param>
		private void setbtnViewModelPhotoImage(Int32 selectSegment)
		{
			// On macOS 10.16 and later both segments keep fixed images. Earlier versions use a
			// white image on the selected segment; for example, segment 1 selected gives
			// photo_icon_view_white.png on segment 1.
			if (Common.IsEqualOrGreaterMacOS10x16())
			{
				this.btnViewModelPhoto.SetImage(NSImage_Extension.LocalImage("photo_icon_view_title.png"), 0);
				this.btnViewModelPhoto.SetImage(NSImage_Extension.LocalImage("photo_icon_view.png"), 1);
			}
			else
			{
				if (selectSegment == 0)
				{
					this.btnViewModelPhoto.SetImage(NSImage_Extension.LocalImage("photo_icon_view_title_white.png"), 0);
					this.btnViewModelPhoto.SetImage(NSImage_Extension.LocalImage("photo_icon_view.png"), 1);
				}
				else
				{
					this.btnViewModelPhoto.SetImage(NSImage_Extension.LocalImage("photo_icon_view_title.png"), 0);
					this.btnViewModelPhoto.SetImage(NSImage_Extension.LocalImage("photo_icon_view_white.png"), 1);
				}
			}
		}
		#endregion

		#region ICWindow Members
		/// <summary>
		/// 当前设备
		/// </summary>
		public AirDevice CurrentDevice
		{
			get { return this._device; }
			set { this._device = value; }
		}

		public bool ShowPushFailedView
		{
			// False while the app delegate has no MCController.
			get { return AppDelegate.Share.MCController != null && AppDelegate.Share.MCController.ShowPushFailedView; }
		}

		public NSWindow Window { get { return View.Window; } }

		/// <summary>
		/// Null while the view is not in a window.
		/// </summary>
		public NSWindowController WindowController { get { return View.Window != null ? View.Window.WindowController : null; } }

		public NSViewController ViewController { get { return this; } }

		public String Url { get; set; }

		public String Identify
		{
			// A fixed identifier, the same for every instance.
			get { return "FileManagerController"; }
		}
		#endregion

		/// <summary>
		/// 从OutlineFile拖放下载
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void outlineFile_FileDrop(NSObject sender, FileDropEventArg e)
		{
			// Records a statistics event, then downloads the dropped items into the path of the
			// drop destination.
			TDConnector.Shares.Collect(this._device, AirModelKey.FileManager, AirModelKey.FMDropDownload, "");
			this._fileAdapter.DownloadFiles(e.Items, e.DropDestnation.Path);
		}

		private void outlineFile_AcceptDrop(NSObject sender, AcceptDropEventArg e)
		{
			TDConnector.Shares.Collect(this._device, AirModelKey.FileManager, AirModelKey.FMDropUpload, "");
			// Drops onto anything that is not an AirFileNode are ignored. A drop onto a file
			// uploads into the file's parent folder.
			if (!(e.Item is AirFileNode item))
			{
				return;
			}

			if (item.IsFile)
			{
				item = item.Parent;
			}

			// Tips are checked in order: search root, favorites root, then read-only, where a
			// read-only root replaces the plain read-only text. Any tip is shown instead of
			// uploading.
			String tip = "";
			if (item.DataSource.IsSearchMode
				&& item.IsRoot)
			{
				tip = "File_UpFile_Root_InSearch_Tip".LocalString();
			}
			else if (item.DataSource.IsFavoriteMode && item.IsRoot)
			{
				tip = "File_UpFile_In_MyFavorite_Root_Tip".LocalString();
			}
			else if (item.IsReadOnly)
			{
				tip = String.Format("File_UpFile_Permissions_Tip".LocalString(), item.Name);
				if (item.IsRoot)
				{
					tip = String.Format("File_UpFile_Root_Permissions_Tip".LocalString(), item.Name);
				}
			}

			if (tip.IsNotEmpty())
			{
				showGuidTip("outlineView_AcceptDrop", this.viewContent, tip, false, 3);
				return;
			}

			this._fileAdapter.UploadFiles(e.Files, item, true);
		}

		/// <summary>
		/// 选中树
		/// </summary>
		/// <param name="catalogNode"></param>
		/// <param name="fromRefresh">
		/// 是否为刷新操作。
		/// 收藏列表，切换不同的设备的时候，可能是同一个，需要强制刷新
		/// </param>
		private void selectCatalogPath(AirFileNode catalogNode, Boolean fromRefresh = false)
		{
			// The search state follows whether the catalog is named #search#, and the favorites
			// flag follows whether it is named #myfavorite#.
			String catalogName = catalogNode.Name;

			this.initSearchStatus(false, catalogName.Compare("#search#"));

			this.showviewContent(true, true, this._currCatalogNode);

			FileOutlineViewDataSource currDataSource = this.outlineFile.DataSource as FileOutlineViewDataSource;

			FileOutlineViewDataSource dataSource = this.getDataSource(catalogName,
				catalogName.Compare("#myfavorite#"),
				catalogName.Compare("#myfavorite#")
					? "#myfavorite#" : "");

			// The views are reloaded only when the data source identifier differs from the current
			// one. With the same identifier, setDataSource instead loads nodes that are not yet
			// loaded.
			bool refresh = true;
			if (currDataSource != null && currDataSource.Identifier.Compare(dataSource.Identifier))
			{
				refresh = false;
			}

			// 我收藏刷新的时候，回到根目录
			if (catalogNode.IsEquals("#myfavorite#") && fromRefresh)
			{
				// A favorites refresh forces a reload from the root with IsLoad reset to null,
				// because switching devices can yield the same identifier.
				refresh = true;
				dataSource.RootNode = dataSource.RootNode.Root;
				dataSource.RootNode.IsLoad = null;
			}

			if (catalogNode != null && catalogNode.IsEquals("#myfavorite#"))
			{
				// While the favorites node is loading, the catalog badge shows 0 in the loading
				// state.
				if (catalogNode.IsLoad == true)
				{
					if (catalogNode.IsLoad == true)
					{
						this.refreshMyFavoriteCount(0, true);
					}
					else if (catalogNode.IsLoad == false)
					{
						this.refreshMyFavoriteCount(dataSource.RootNode.Root.Children.Count, false);
					}
				}
			}

			// The root's Tag records the catalog node. after_outlineFile_Expanditem compares this
			// tag with _currCatalogNode to drop results for a catalog no longer shown.
			dataSource.RootNode.Root.Tag = catalogNode;
			dataSource.RootNode.Root.Title = catalogNode.Title;
			if (dataSource.RootNode.Children.Count == 0 && !dataSource.IsSearchMode)
			{
				// An empty root outside search mode is reset to unloaded, so it is fetched again
				// rather than shown as loaded and empty.
				dataSource.RootNode.IsLoad = null;
			}

			this.setDataSource(dataSource, true, refresh);

			if (this._fileAdapter.Is_Ex_SDCard(dataSource.RootNode.Root.FullName)
				&& AirHelper.IsAndroid4x4(this._device)
				&& !this._fileAdapter.HasDisplay4x4Ex_SDCardGuid
				&& AirConfig.Share.GetFileManager4x4Guid(this._device.DeviceID) == 0)
			{
				// The Android 4.4 external SD card guide appears at most once per adapter, because
				// the flag is set before showing it, and only while the stored config value for
				// this device is 0.
				this._fileAdapter.HasDisplay4x4Ex_SDCardGuid = true;
				this.showAlertEx_SDAuthorizeGuidFor4x4(true);
			}
		}

		/// <summary>
		/// 开关操作按钮
		/// </summary>
		/// <param name="enabledButtons"></param>
		private void setOperateButtonsEnabled(OperateButtonEnum enabledButtons, Boolean changeOperate = true)
		{
			// With changeOperate false, the buttons change but the saved mask in _enabledButtons
			// is kept.
			if (changeOperate)
			{
				this._enabledButtons = enabledButtons;
			}

			this.btnUpload.Enabled = (enabledButtons & OperateButtonEnum.Upload) == OperateButtonEnum.Upload;
			this.btnNewFolder.Enabled = (enabledButtons & OperateButtonEnum.NewFolder) == OperateButtonEnum.NewFolder;
			this.btnDownload.Enabled = (enabledButtons & OperateButtonEnum.Download) == OperateButtonEnum.Download;
			this.btnDelete.Enabled = (enabledButtons & OperateButtonEnum.Delete) == OperateButtonEnum.Delete;
			// Favorites also stays disabled while the background favorites load runs.
			this.btnMyFavorite.Enabled = ((enabledButtons & OperateButtonEnum.Favorite) == OperateButtonEnum.Favorite) && !this._loadMyFavorites;
			this.btnTurnPhotoRight.Enabled = (enabledButtons & OperateButtonEnum.TurnRight) == OperateButtonEnum.TurnRight;
			this.btnTurnPhotoLeft.Enabled = (enabledButtons & OperateButtonEnum.TurnLeft) == OperateButtonEnum.TurnLeft;
			this.btnEdit.Enabled = (enabledButtons & OperateButtonEnum.Edit) == OperateButtonEnum.Edit;

			// This line can only enable Refresh. A mask without Refresh leaves the button as it
			// was.
			if ((enabledButtons & OperateButtonEnum.Refresh) == OperateButtonEnum.Refresh)
			{
				this.btnRefresh.Enabled = true;
			}
		}

		/// <summary>
		/// 设置分支节点数据集
		/// </summary>
		/// <param name="ds">设置分支节点数据集</param>
		/// <param name="addItemtoPathCell">是否添加当前选中的资源到pathcell</param>
		/// <param name="reloadData">是否重新刷新列表数据</param>
		private void setDataSource(FileOutlineViewDataSource ds, Boolean addItemtoPathCell = true, Boolean reloadData = true)
		{
			// The data source is applied only if it belongs to the catalog currently shown, by
			// matching root name or by both being search. Otherwise the call does nothing.
			if (this._currCatalogNode.IsEquals(ds.RootNode.Root.Name) || (this._currCatalogNode.IsEquals("#search#") && ds.RootNode.Tag.IsEquals("#search#")))
			{
				if (reloadData)
				{
					// A full reload gives external SD card roots the adapter's SD card URI and
					// clears sorting in the adapter, the outline and its header. It then reloads
					// both the outline and the browser delegates.
					if (_fileAdapter.Is_Ex_SDCard(ds.RootNode.Name))
					{
						ds.RootNode.Uri = _fileAdapter.Ex_SDCard_Uri;
						ds.RootNode.ChildUri = _fileAdapter.Ex_SDCard_Uri;
					}

					this._fileAdapter.SortDescriptor = null;
					this.outlineFile.SortDescriptors = new NSSortDescriptor[] { };

					var headerView = this.outlineFile.HeaderView.ToObject<TBTableHeaderView>();
					headerView?.ClearSort();

					this._outlineFileDelegate.ReloadData(ds);
					this._browserFileDelegate.Reload(ds.RootNode);
				}
				else
				{
					// Without a full reload, the root is loaded if it was never loaded. Otherwise
					// the current folder is loaded if it was never loaded.
					if (!ds.RootNode.Root.IsLoad.HasValue)
					{
						this._outlineFileDelegate.LoadNode(ds.RootNode.Root, "setDataSource");
					}
					else if (!ds.RootNode.IsLoad.HasValue)
					{
						this._outlineFileDelegate.LoadNode(ds.RootNode, "setDataSource");
					}
				}

				this.setControlsEnabled(true);

				// Activating the visible view's handler refreshes its selection-driven state, such
				// as the button states.
				if (this.showFileMode == FileShowModeEnum.ListView)
				{
					this.outlineFile_Activated(this.outlineFile, EventArgs.Empty);
				}
				else if (this.showFileMode == FileShowModeEnum.ColumnView)
				{
					this.browserFile_Activated(this.browserFile, EventArgs.Empty);
				}

				this.setBottomToolStatus(ds, this._fileAdapter.IsSearching);

				// pathControll 应该和树保持一致
				if (addItemtoPathCell)
				{
					// When the item is not added to the path control, only the back button is
					// updated, enabled below the root.
					additemToPathCell(ds.RootNode);
				}
				else
				{
					// 返回按钮
					this.btnLeft.Enabled = !ds.RootNode.IsRoot;
				}
			}
		}

		/// <summary>
		/// 读取我收藏的文件列表
		/// </summary>
		/// <param name="rootNode">收藏节点(#myfavorite#)</param>
		/// <param name="fromModule">来源</param>
		private void getMyFavorites(AirFileNode rootNode, String fromModule, Boolean showTip = true)
		{
			// Only one favorites loader runs per device, since the thread name includes the device
			// ID. A second call just marks the badge as loading.
			String threadName = String.Format("getMyFavorites.{0}", this._device.DeviceID);
			if (ThreadManager.Shares.IsAlive(threadName))
			{
				this.refreshMyFavoriteCount(0, true);
				return;
			}

			ExecuteResult result = ExecuteResult.Empty;
			var objitem = rootNode;
			this.refreshMyFavoriteCount(0, true);
			// The worker marks favorites as loading and replaces the children only when a finished
			// load returned a value. It reloads the views only if favorites is still the current
			// catalog.
			ThreadManager.Shares.Add(threadName, new ThreadStart(() =>
			{
				this._loadMyFavorites = true;
				if (showTip == true)
				{
					showGuidTip(fromModule, this.viewContent, "", false, 0);
				}

				result = getMyFavorites(objitem, true);
				if (objitem.IsLoad == false && result.Value != null)
				{
					var models = result.Value as List<AirFileNode>;
					objitem.Children.Clear();
					objitem.AddChilds(models);
				}

				if (this._currCatalogNode.IsEquals("#myfavorite#"))
				{
					this.reloadNSOutlineByNode(objitem, false, fromModule);
					reloadNSBrowserByNode(objitem, fromModule);
				}
			}), new Action(() =>
			{
				// The completion clears the loading flag, reactivates the visible view on the main
				// thread and hands the result on. showTip doubles as hideTip, so a tip that was
				// shown is hidden again.
				this._loadMyFavorites = false;

				this.BeginInvokeOnMainThread(() =>
				{
					if (this.showFileMode == FileShowModeEnum.ListView)
					{
						this.outlineFile_Activated(this.outlineFile, EventArgs.Empty);
					}
					else
					{
						this.browserFile_Activated(this.browserFile, EventArgs.Empty);
					}
				});

				this.after_outlineFile_Expanditem(objitem, result, showTip, "getMyFavorites");
			}));
		}

		/// <summary>
		/// Top-level items in search mode are not loaded. A node with IsLoad null starts a load, a
		/// loaded node (false) goes straight to completion with code 1 and no tip hiding, and a
		/// node still loading (true) is left alone.
		/// </summary>
		private void outlineFile_ExpanditemCallback(NSObject sender, ExpandItemEventArgs e)
		{
			var item = e.Item as AirFileNode;

			if (item.Root.DataSource.IsSearchMode && item.Indent == 0)
			{
				return;
			}

			String fromModule = String.Format("outlineFile_ExpanditemCallback->{0}", item.FullName);
			if (item.IsLoad == null)
			{
				ExecuteResult result = ExecuteResult.Empty;

				if (item.IsEquals("#myfavorite#"))
				{
					// The favorites node is marked as loading before the load starts. Its tip
					// shows only when favorites is the current catalog.
					item.IsLoad = true;
					this.getMyFavorites(item, fromModule, this._currCatalogNode.IsEquals("#myfavorite#"));
				}
				else
				{
					showGuidTip(fromModule, this.viewContent, "", false, 0);

					ThreadManager.Shares.Start("getfiles", new ThreadStart(() =>
					{
						result = this._fileAdapter.GetFiles(item);

						if (item.IsLoad == false && item.Children.Count > 0)
						{
							this.reloadNSOutlineByNode(item, false, fromModule);
							this.reloadNSBrowserByNode(item, fromModule);
						}
					}), new Action(() => this.after_outlineFile_Expanditem(item, result, true, "outlineFile_ExpanditemCallback")));
				}
			}
			else if (item.IsLoad == false)
			{
				this.after_outlineFile_Expanditem(item, new ExecuteResult(1, ""), false, "outlineFile_ExpanditemCallback.2");
			}
		}

		/// <summary>
		/// 刷新我收藏的数量
		/// </summary>
		/// <param name="count"></param>
		/// <param name="isLoading"></param>
		private void refreshMyFavoriteCount(Int32 count, Boolean isLoading)
		{
			// Callers run on background threads, so the update is moved to the main thread.
			if (!NSThread.IsMain)
			{
				this.BeginInvokeOnMainThread(() => this.refreshMyFavoriteCount(count, isLoading));
				return;
			}

			// If the favorites node is not in the catalog tree, nothing happens. Otherwise its
			// row, column 0, is reloaded and then the item with its children.
			var myFavoriteNode = this._outlineCatalogDelegate.RootNode.FindName("#myfavorite#", true);
			if (myFavoriteNode != null)
			{
				myFavoriteNode.IsLoad = isLoading;
				myFavoriteNode.DisplayCount = count;
				nint row = this.outlineCatalog.RowForItem(myFavoriteNode);
				if (row != -1)
				{
					this.outlineCatalog.ReloadData(NSIndexSet.FromIndex(row), NSIndexSet.FromIndex(0));
				}
				this.outlineCatalog.ReloadItem(myFavoriteNode, true);
			}
		}

		/// <summary>
		/// 获取收藏的文件列表
		/// </summary>
		/// <param name="rootNode"></param>
		/// <param name="refresh">如果存在，是否强制刷新</param>
		/// <returns></returns>
		private ExecuteResult getMyFavorites(AirFileNode rootNode, Boolean refresh)
		{
			// Value and Code are set only when a favorites collection is returned. Exceptions are
			// only logged, and the result as constructed here is returned.
			var result = new ExecuteResult();

			try
			{
				var myFavorites = AirMyFavorite.GetInstance(AirSocket.Shares.User);
				// A server sync is forced when the caller asks for a refresh or when no sync has
				// happened yet.
				Boolean refreshServerMyFavorites = refresh || myFavorites.IsSyncFromServer == false;
				List<String> collection = myFavorites.GetFavorites(this._device.DeviceID, refreshServerMyFavorites);

				List<AirFileNode> nodes = new List<AirFileNode>();

				if (collection != null)
				{
					rootNode.IsLoad = true;

					foreach (String path in collection)
					{
						// For example, "/sdcard/DCIM/a.jpg" gives the name "a.jpg" and the parent
						// "/sdcard/DCIM/", and "/x/" gives the name "x" and the parent "/". A
						// trailing slash marks a directory.
						String[] filename = path.TrimStart('/').TrimEnd('/').Split('/');
						String name = filename[filename.Length - 1];
						String fullName = filename.Length > 1 ? $"/{String.Join("/", filename, 0, filename.Length - 1)}/" : "/";
						Boolean isDir = path.EndsWith("/", StringComparison.OrdinalIgnoreCase);

						var node = new AirFileNode(name, isDir ? AndroidFileTypes.FOLDER : AndroidFileTypes.FILE, false, fullName);

						AirFileNode remoteNode = null;
						// External SD paths on Android 5 or later, on devices that pass
						// IsGreaterGarroVik413, try the SD card lookup first. A null result falls
						// back to the plain lookup.
						if (this._fileAdapter.Is_Ex_SDCard(path)
							&& AirHelper.IsEqualOrGreaterAndroid5x(this._device)
							&& this._device.IsGreaterGarroVik413())
						{
							remoteNode = this._fileAdapter.GetEx_SDCardFileContent(path);
						}

						if (remoteNode == null)
						{
							remoteNode = this._fileAdapter.GetFileContent(path);
						}

						if (remoteNode != null)
						{
							node.Uri = remoteNode.Uri;
							node.ChildUri = remoteNode.ChildUri;
							node.ModifiedDate = remoteNode.ModifiedDate;
							node.ModifiedTimestamp = remoteNode.ModifiedTimestamp;
							node.Size = remoteNode.Size;
							node.Attribute = remoteNode.Attribute;
							node.UpdateOrientation(remoteNode.Orientation);
						}

						// Only entries with a nonzero ModifiedTimestamp are listed. That value
						// comes from the remote node when one was found.
						if (node.ModifiedTimestamp != 0)
						{
							nodes.Add(node);
						}
					}

					// IsLoad is true while the list is built and false once it is ready, which is
					// the state the callers check.
					rootNode.IsLoad = false;
					result.Value = nodes;
					result.Code = 1;
				}
			}
			catch (Exception error)
			{
				Log.Warning(error.ToString(), "getMyFavorites");
			}

			return result;
		}

		/// <summary>
		/// 子节点展开
		/// </summary>
		private void after_outlineFile_Expanditem(AirFileNode fileNode, ExecuteResult result, Boolean hideTip, String fromModule)
		{
			// Background completions are moved to the main thread before touching views.
			if (!NSThread.IsMain)
			{
				this.BeginInvokeOnMainThread(() => this.after_outlineFile_Expanditem(fileNode, result, hideTip, fromModule));
				return;
			}

			fromModule = $"after_outlineFile_Expanditem->{fileNode.FullName} from {fromModule}";
			if (hideTip)
			{
				this.hideGuidTip(fromModule, true);
			}

			// The favorites badge is updated before the checks below, so it refreshes even after
			// the user has moved to another catalog.
			if (fileNode != null && fileNode.IsEquals("#myfavorite#") && fileNode.IsLoad == false)
			{
				this.refreshMyFavoriteCount(fileNode.Children.Count, false);
			}

			// 当前展开的不是当前显示的目录
			if (fileNode == null || fileNode.Root == null || fileNode.Root.Tag == null || this._currCatalogNode == null)
			{
				return;
			}
			var currCatalog = fileNode.Root.Tag;
			if (currCatalog.FullName.StartsWith("#catalog#", StringComparison.OrdinalIgnoreCase)) // 【目录树是系统目录】
			{
				return;
			}

			if (!currCatalog.CompareTo(this._currCatalogNode)) // 【请求的路径】
			{
				return;
			}

			if (this._fileAdapter.CurrentExpandItem == null
				|| !this._fileAdapter.CurrentExpandItem.CompareTo(fileNode))
			{
				return;
			}

			if (result.Code == 1)
			{
				Boolean isEx_SDCard = this._fileAdapter.Is_Ex_SDCard(fileNode.FullName);
				// A system root with no children after success shows the permission tip instead of
				// the content.
				if (fileNode.IsSystemRootNode)
				{
					if (fileNode.Children.Count == 0)
					{
						this.showSystemRootNotPermissionTip();
					}
					else
					{
						this.showviewContent(true, hideTip, this._currCatalogNode, true);
					}
				}
				else if (AirHelper.IsEqualOrGreaterAndroid5x(this._device) && isEx_SDCard
					&& fileNode.Uri.IsEmpty()
					&& !this._fileAdapter.HasDisplay5xEx_SDCardAuthorize)
				{
					// On Android 5 or later, an external SD node without a URI shows the
					// authorization guide once per adapter.
					this._fileAdapter.HasDisplay5xEx_SDCardAuthorize = true;
					this.showAlertEx_SDAuthorizeGuidFor5x(fromModule, true);
				}
				else
				{
					// On plain success the content is shown, the row selection is cleared, the
					// browser menu is rebuilt from the outline's data source and the listing is
					// sorted.
					this.showviewContent(true, hideTip, this._currCatalogNode, true);
					this.selectRowForFile(null, null);
					this.initbrowserFileMenu(this._outlineFileDelegate.DataSource.IsSearchMode, this._outlineFileDelegate.DataSource.IsFavoriteMode, this._outlineFileDelegate.DataSource.RootNode.IsReadOnly, this._outlineFileDelegate.DataSource.RootNode.IsRoot, "after_outlineFile_Expanditem");
					this._outlineFileDelegate.Sort();
				}
			}
			else if (result.Code == -800)
			{
				// 没有认证
				this.showDeviceNotAuthorizeTip(fromModule);
			}
			else if (result.Code == -200)
			{
				this.showLinkeDeviceFailTip(true, fromModule);
			}
			else if (result.Code == -900) // 【未启用远程管理】
			{
				this.showNoRemoteAccessTip("after_outlineFile_Expanditem");
			}
			else
			{
				// Code -200 and any other unlisted code both show the link-failure tip and differ
				// only in its first argument.
				this.showLinkeDeviceFailTip(false, fromModule);
			}

			// The result is disposed here, so callers must not use it after this call.
			result.Dispose();
		}
		
		/// <summary>
		/// 显示/隐藏遮罩view
		/// </summary>
		/// <param name="isShowFile">是否显示资源管理视图</param>
		/// <param name="hideTip">提示视图是否隐藏</param>
		/// <param name="currCatalog">左边树的分支节点</param>
		private void showviewContent(Boolean isShowFile, Boolean hideTip, AirFileNode currCatalog, Boolean setButtonsStatus = true)
		{
			// Moved to the main thread because expansion completions call this from worker
			// threads.
			if (!NSThread.IsMain)
			{
				this.BeginInvokeOnMainThread(() => this.showviewContent(isShowFile, hideTip, currCatalog, setButtonsStatus));
				return;
			}

			// 隐藏提示
			if (hideTip)
			{
				this.hideGuidTip("showviewContent", setButtonsStatus);
			}
			// The content container and status bar are shown, and the error and transfer views are
			// hidden.
			this.setViewHidden(this.viewContent, false);

			// 状态栏
			this.viewStatus.Hidden = false;
			// 错误提示
			this.viewLoadSystemRootFail.Hidden = true;
			this.viewAuthorize.Hidden = true;
			this.setViewHidden(this.viewFail, true);
			// 传输文件进度
			this.setViewHidden(this.viewTrans, true);

			//设置按钮状态
			this.resetToolsStatus(isShowFile, currCatalog);

			// 显示树形图
			if (isShowFile)
			{
				// In file mode only the container for the current mode is shown: the outline
				// scroll view for list mode, the browser for column mode. The photo view is
				// visible only when files are not shown.
				this.scrOutlineFile.Hidden = this.showFileMode != FileShowModeEnum.ListView;
				this.browserFile.Hidden = this.showFileMode != FileShowModeEnum.ColumnView;
			}
			else // 显示相册和收藏的时候，这些视图容器隐藏
			{
				this.browserFile.Hidden = true;
				this.scrCollectFile.Hidden = true;
				this.scrOutlineFile.Hidden = true;

			}

			this.scrbrowserPhoto.Hidden = isShowFile;

			// The path control is shown and the search label hidden when the outline has no file
			// data source or files are not shown.
			if (!(this.outlineFile.DataSource is FileOutlineViewDataSource) || !isShowFile)
			{
				this.pathControll.Hidden = false;
				this.lblSearchStatus.Hidden = true;
			}
		}

		/// <summary>
		/// 显示隐藏menu
		/// </summary>
		/// <param name="view"></param>
		/// <param name="hide"></param>
		private void showView(NSView view, Boolean hide)
		{
			// Hidden is set at once, then the view is animated on x: hiding slides it left by its
			// own width, showing brings it back to 0.
			view.Hidden = hide;


			if (hide)
			{
				// 往左移动隐藏
				WinHelper.AnimatorViewForX(view, view.Frame.Width * -1, null);
			}
			else
			{
				WinHelper.AnimatorViewForX(view, 0, null);
			}
		}

		/// <summary>
		/// 右上角 设备切换 按钮背景设置
		/// </summary>
		/// <param name="state">state为真时显示返回按钮</param>
		private void setviewBackState(Boolean state)
		{
			// The title is hidden and the device selector is shown. The back button and the
			// selector's right image follow state, and the device icon is set only when a device
			// exists.
			this.lblTitle.Hidden = true;
			this.btnBack.Hidden = !state;
			this.btnSelectedDevice.Hidden = false;
			(this.btnSelectedDevice as tbTwoIconButton).ShowRightImage = state;
			if (this._device != null)
			{
				this.btnSelectedDevice.Image = this._device.StatusSmallIcon;
			}
		}
	}
}
