/*
 * Wires the file manager's controls to their handlers and implements the toolbar menu, search
 * mode, path-bar navigation, file editing and device refresh. initControlActions attaches the
 * handlers, and the other methods run in response to those events. Search starts from the search
 * field, either when Enter is pressed or when a scope menu item is clicked. The scope comes from
 * the field's menu, and cancelSearch later swaps the search data source back for the normal one of
 * the searched tree. The methods share _currCatalogNode, _fileAdapter.OperateStatus and the file
 * outline's data source, so changing one of them affects the tool menu, navigation and refresh.
 * Methods that touch views from a background thread re-post themselves to the main thread before
 * doing anything.
 */
using System;
using System.Collections.Generic;
using SeldeVia;
using AppKit;
using Foundation;
using ImageKit;
using ObjCRuntime;

namespace GarroVik
{
	public partial class FileManagerController : NSViewController,ICWindow
	{
		/// <summary>
		/// Handles link clicks in the guide text. The key is an AttributeNode's Key when the sender
		/// is one, and otherwise the sender's text in lower case. Keys other than "refresh" and
		/// "authorize" are ignored.
		/// </summary>
		void txtGetFileFailDelegate_CustomLinkAction (object sender, EventArgs e)
		{
			string key = "";
			if (sender.IsEqualOrSubclassOf<AttributeNode> ())
				key = sender.ToObject<AttributeNode> ().Key;
			else
				key = sender.ToString ().ToLower ();

			switch (key) {
			case "refresh":
				// With no current catalog node there is nothing to reload, so only the
				// authorization view is hidden.
				if (_currCatalogNode == null)
					viewAuthorize.Hidden = true;
				else if (_currCatalogNode != null) {
					// The first argument is true for every node whose full name lacks the
					// "#picture#" marker, so only picture catalogs get the photo layout.
					showviewContent (_currCatalogNode.FullName.ContainsEx ("#picture#") == false, false, _currCatalogNode);
					// The system root, the adapter's SD card path and external SD cards are
					// reloaded through the file adapter. Other nodes are reloaded only when they
					// are picture catalogs, which reload their photos.
					if (_currCatalogNode.IsSystemRootNode || _currCatalogNode.IsEquals (_fileAdapter.SDCard_Path) || _fileAdapter.Is_Ex_SDCard (_currCatalogNode.Name)) {
						showGuidTip ("txtGetFileFailDelegate_CustomLinkAction.refresh", viewContent);
						// If the expanded item is the current node's parent, the refresh is
						// relative to that parent. Otherwise the expanded item is refreshed,
						// passing whether it compares equal to the file outline's root.
						if (_fileAdapter.CurrentExpandItem.IsEquals (_currCatalogNode.Parent.Name))
							_fileAdapter.Refresh (_currCatalogNode, _currCatalogNode.Parent);
						else if (_fileAdapter.CurrentExpandItem != null)
							_fileAdapter.Refresh (_fileAdapter.CurrentExpandItem, _currCatalogNode, _fileAdapter.CurrentExpandItem.CompareTo (_outlineFileDelegate.RootNode));
					} else if (_currCatalogNode.FullName.ContainsEx ("#picture#"))
						loadPhotos (_currCatalogNode, false);
				}
				break;
			case "authorize":
				AirHelper.OpenUrl (AirSetting.UrlDevice6xAuthorizeHelp);
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Puts the window into its initial guide state: error image shown, catalog hidden, tool
		/// buttons reset and the fail view shown over the content and transfer views. When both
		/// flags are true, the loading artwork is set first and the failure artwork after it.
		/// </summary>
		void showInitialGuidTip (bool showLoadding, bool showLoadFail)
		{
			// The method changes AppKit views, so a background caller re-posts it to the main
			// thread and returns at once.
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => {
					showInitialGuidTip (showLoadding, showLoadFail);
				});
				return;
			}
			imgError.Hidden = false;
			scrCatalog.Hidden = true;
			setToolButtonsInitStatus (false);
			setInitialGuid ();
			if(showLoadding)
				WinHelper.SetLoaddingGuid(imgError as tbDrawItemsImage);
			if(showLoadFail)
				WinHelper.SetLoadFailGuid(imgError as tbDrawItemsImage, null, "", "");
			setViewHidden (viewFail, false, true);
			setViewHidden (viewContent, true, false);
			setViewHidden (viewTrans, true, false);
			// Stays hidden here and is shown only by showLoadDeviceSummariesFailTip.
			btnRefreshDevices.Hidden = true;
		}

		/// <summary>
		/// 初始化窗体资源 画空图标及内容
		/// </summary>
		void setInitialGuid ()
		{
			// The image is reset before anything is added. Then the empty-folder picture and the
			// localized title are added in that order, with the title given a top margin of 30.
			var tbImg = imgFail as tbDrawItemsImage;
			tbImg.Reset ();
			tbImg.AllowResize = true;
			NSImage tempImage = ResourcesHelper.GetImage ("pic_files_empty.png");
			DrawControl emptyImage = new DrawControl (){ DrawType = DrawControlTypeEnum.Image, Content = tempImage };
			tbImg.DrawItems.Add (emptyImage);
			tbImg.DrawItems.Add (new DrawControl () {
				DrawType = DrawControlTypeEnum.Text,
				Content = "File_TabPanelItem_Title".LocalString () ,
				TopMargin = 30
			});
			// After the draw items change, the image is marked for redraw and its cursor rebinding
			// is refreshed.
			tbImg.NeedsDisplay = true;
			tbImg.RebindCursor ();
		}

		/// <summary>
		/// Subscribes every control handler. Apart from the adapter Callback, which is detached
		/// first, calling this twice would make each handler run twice.
		/// </summary>
		void initControlActions ()
		{
			// When the view resizes and the transfer table has no rows, the no-transfers
			// placeholder is shown again so it fits the new size.
			View.ResizeView += delegate {
				if (tableViewTrans != null && tableViewTrans.RowCount == 0)
					showimgNoTransItems ();
			};
			btnStartTrans.Activated += new EventHandler (btnStartTrans_Activated);
			btnStopTrans.Activated += new EventHandler (btnStopTrans_Activated);
			btnDeleteTrans.Activated += new EventHandler (btnDeleteTrans_Activated);
			browserPhoto.CellWasDoubleClicked += new EventHandler<IKImageBrowserViewIndexEventArgs> (browserPhoto_CellWasDoubleClicked);
			horizontalSlider.Activated += new EventHandler (horizontalSlider_Activated);
			(imgFail as tbDrawItemsImage).ButtonClick += new EventHandler (imgFail_ButtonClick);
			(imgError as tbDrawItemsImage).ButtonClick += new EventHandler (imgFail_ButtonClick);
			(imgLoadSystemRootFail as tbDrawItemsImage).ButtonClick += new EventHandler (imgFail_ButtonClick);
			// Removing before adding means this method leaves at most one airfileadapter_Callback
			// subscription, even if it runs again.
			_fileAdapter.Callback -=new AirFileDownloadHandler (airfileadapter_Callback);
			_fileAdapter.Callback += new AirFileDownloadHandler (airfileadapter_Callback);
			btnDelete.Activated += new EventHandler (btnDelete_Activated);
			btnNewFolder.Activated += new EventHandler (btnNewFolder_Activated);
			btnUpload.Activated += new EventHandler (btnUpload_Activated);
			btnDownload.Activated += new EventHandler (btnDownload_Activated);
			btnMyFavorite.Activated += new EventHandler (btnMyFavorite_Activated);
			btnViewModel.Activated += new EventHandler (btnViewModel_Activated);
			btnViewModelPhoto.Activated += new EventHandler (btnViewModelPhoto_Activated);
			btnLeft.Activated += new EventHandler (btnLeft_Activated);
			btnTurnPhotoLeft.Activated += new EventHandler (btnTurnPhotoLeft_Activated);
			btnTurnPhotoRight.Activated += new EventHandler (btnTurnPhotoRight_Activated);
			outlineFile.DoubleClick += new EventHandler (outlineFile_DoubleClick);
			browserFile.DoubleClick += new EventHandler (browserView_DoubleClick);
			browserFile.Activated += new EventHandler (browserFile_Activated);
			browserPhoto.SelectionDidChange += new EventHandler (browserPhoto_SelectionDidChange);
			btnSelectAll.Activated += new EventHandler (btnSelectAll_Activated);
			pathControll.Activated += new EventHandler (pathControl_Activated);
			btnRefresh.Activated += new EventHandler (btnRefresh_Activated);
			btnBack.Activated+=delegate {
				// The back button only forwards to the adapter's BackClick delegate, and nothing
				// happens when that delegate is null.
				_fileAdapter.BackClick?.Invoke(btnBack,EventArgs.Empty);
			};
			btnRefreshDevices.Activated += new EventHandler (btnRefreshDevices_Activated);
			btnSelectedDevice.Activated += new EventHandler (btnSelectedDevice_Activated);
			// Files dropped on the photo browser go to browserPhoto_DragFiles, which uploads them.
			browserPhoto.DraggingDestinationDelegate = new tbImageBrowserDragDelegate (browserPhoto, browserPhoto_DragFiles);
			//药丸上的工具按钮
			(btnTools as tbNSPopUpButton).WillOpenMenuEvent += new EventHandler (btnTools_WillOpenMenuHandler);
			//编辑按钮
			btnEdit.Activated += new EventHandler (btnEdit_Activated);
			//searchTextFiledMenu相关
			txtSearch.DoCommandBySelector = delegate(NSControl control, NSTextView textView, Selector commandSelector) {
				// Only Enter ("insertNewline:") is handled, and returning true stops the field
				// from processing it further. Every other command returns false and keeps its
				// default behaviour.
				bool result = false;
				if (commandSelector.Name.Compare ("insertNewline:")) {		//Enter 执行搜索
					// Menu item 0 being checked means "search current folder"; otherwise all
					// folders are searched. This relies on the item order built in
					// inittxtSearchMenu.
					if (gettxtSearchSearchMenuTemplate (0))//searchCurrent
						searchFiles (false, AirModelKey.FMFileSearch);
					else														//searchAll
						searchFiles (true, AirModelKey.FMFileSearch);
					result = true;
				}
				return result;
			};
			// The search field's cancel button leaves search mode.
			txtSearch.Cell.CancelButtonCell.Activated += delegate {//取消搜索按钮
				cancelSearch ();
			};
			inittxtSearchMenu ();
		}

		/// <summary>
		/// Leaves search mode in this order: abort the adapter search, reset the file context menu,
		/// clear the Search status and remove the "#search#" child under "#myphone#". Then it
		/// restores the normal data source and selects the matching catalog row.
		/// </summary>
		void cancelSearch ()
		{
			//退出搜索模式
			TDConnector.Shares.Collect (_device, AirModelKey.FileManager, AirModelKey.FMCancelSearch);
			_fileAdapter.AbortSearch ();
			initbrowserFileMenu (false, false, true, true, "cancelSearch");

			// Only a Search status is cleared, so another operation in progress keeps its status.
			if (_fileAdapter.OperateStatus == AirFileOperateEnum.Search)
				_fileAdapter.OperateStatus = AirFileOperateEnum.None;
			AirFileNode myPhoneNode = _outlineCatalogDelegate.RootNode.FindName ("#myphone#", true);//搜索节点追加在目录节点上
			if (myPhoneNode != null) {
				myPhoneNode.Remove("#search#");
				outlineCatalog.ReloadItem (myPhoneNode, true);
			}
			//搜索模式DataSource
			FileOutlineViewDataSource dataSource = _outlineFileDelegate.DataSource;

			// A search-mode source is replaced by the normal source of the searched tree's root,
			// with its root set to the node that was searched, so the user lands back in that
			// folder.
			if (dataSource != null && dataSource.IsSearchMode) {
				AirFileNode node = dataSource.SearchNode;
				dataSource = getDataSource (dataSource.SearchNode.Root.Name, false);
				dataSource.RootNode = node;
			}
			// Clears the search text and re-enables refresh before the restored source is shown.
			initSearchStatus (true, false);
			if (dataSource != null) {
				// The restored tree's top-level name is used to find its catalog node. Row -1
				// tells outlineCatalogSelectRow to look the row up from the node.
				string rootName = dataSource.RootNode.Root.Name;
				AirFileNode catalogNode = _outlineCatalogDelegate.RootNode.FindName (rootName, true);	//目录节点
				if (catalogNode != null)
					outlineCatalogSelectRow (-1, false, catalogNode);
				setDataSource (dataSource, true, true);
			}
		}
		/// <summary>
		/// Selects a catalog row given a row, a node or both. Row -1 with a node looks up the row,
		/// and a null node is read from the row. Whenever a node results, it becomes
		/// _currCatalogNode and the tools are reset, in photo mode for "#picture#" names. Example:
		/// row -1 with a node not in the outline leaves the selection unchanged but still sets
		/// _currCatalogNode.
		/// </summary>
		void outlineCatalogSelectRow (nint row, bool byExtandingSelection, AirFileNode catalogNode)
		{
			if (row == -1 && catalogNode != null)
				row = outlineCatalog.RowForItem (catalogNode);
			if (row != -1)
				outlineCatalog.SelectRow (row, byExtandingSelection);
			if (catalogNode == null)
				catalogNode = outlineCatalog.ItemAtRowEx (row) as AirFileNode;
			if (catalogNode != null) {
				_currCatalogNode = catalogNode;
				resetToolsStatus (_currCatalogNode.FullName.ContainsEx ("#picture#") == false,_currCatalogNode);
			}
		}

		void browserPhoto_DragFiles (object sender, List<string> dragFiles)
		{
			// A null or empty drop list is ignored; nothing is uploaded.
			if (dragFiles != null && dragFiles.Count > 0)
				uploadItemClick (dragFiles);
		}

		/// <summary>
		/// Just before the tools menu opens, each item is shown or hidden from search mode, the
		/// selection and write permission. The selection comes from the outline in list mode and
		/// from the browser's selected column in column view. Any other mode leaves no selected
		/// node.
		/// </summary>
		void btnTools_WillOpenMenuHandler (object sender, EventArgs e)
		{
			NSMenu opearteToolMenu = sender as NSMenu;
			bool isSearchMode = _outlineFileDelegate.DataSource.IsSearchMode;
			bool selectedIsFolder = false, selectedIsGroup = false, isSelectedMultiItems = false, writeable = false;
			var selectedRow = outlineFile.SelectedRow;
			nint selectedColumn = -1;

			AirFileNode selectedFileNode = null;
			if (showFileMode == FileShowModeEnum.FileList) {
				if (selectedRow != -1)
					selectedFileNode = outlineFile.ItemAtRowEx (selectedRow) as AirFileNode;
				// More than one selected row counts as a multi-selection, which hides rename and
				// "upper".
				isSelectedMultiItems = outlineFile.SelectedRows.Count > 1;
			} else if (showFileMode == FileShowModeEnum.ColumnView) {
				selectedColumn = browserFile.SelectedColumn ();
				if (selectedColumn != -1) {
					selectedRow = browserFile.SelectedRow (selectedColumn);
					isSelectedMultiItems = browserFile.SelectedRowIndexes (selectedColumn).Count > 1;
				}
				if (selectedColumn != -1 && selectedRow != -1)
					selectedFileNode = browserFile.GetItem (selectedRow, selectedColumn) as AirFileNode;
			}
			if (selectedFileNode != null) {
				writeable = selectedFileNode.CanWrite;
				selectedIsFolder = selectedFileNode.IsDirectory;
			}
			// When there is no selection or the selected node is not writable, the displayed
			// root's permission decides instead. For example, "new folder" then depends on the
			// current folder.
			if (!writeable)//系统根节点
				writeable = _outlineFileDelegate.RootNode.CanWrite;
			foreach (var eachItem in opearteToolMenu.ItemArray()) {
				if (eachItem.GetType ().IsEqualOrSubclassOf<tbNSMenuItem> ()) {
					var menuItem = eachItem as tbNSMenuItem;
					switch (menuItem.MenuKey) {
					case "refresh":
						menuItem.Hidden = isSearchMode;
						break;
					case "newfolder_tool":
						if (!isSearchMode) {
							menuItem.Hidden = !writeable;
						} else
							menuItem.Hidden = true;
						break;
					case "paste_tool":
						// In search mode paste appears only for a selected folder with a non-empty
						// clipboard and write permission. Outside search mode it needs a clipboard
						// and write permission.
						if (isSearchMode && selectedIsFolder && _fileAdapter.Clipboard.Count > 0)
							menuItem.Hidden = !writeable;
						else
							menuItem.Hidden = _fileAdapter.Clipboard.Count == 0 || isSearchMode || !writeable;
						// With several clipboard items the title shows the count; for example, 3
						// items fills the localized "paste more" format with 3.
						if (_fileAdapter.Clipboard.Count > 1)
							menuItem.Title = string.Format ("File_Paste_More_MenuItem_Title".LocalString (), _fileAdapter.Clipboard.Count);
						else
							menuItem.Title = "File_Paste_MenuItem_Title".LocalString ();
						break;
					case "copy":
						menuItem.Hidden = selectedFileNode == null;
						break;
					case "cut":
					case "delete":
						menuItem.Hidden = selectedFileNode == null || !writeable;
						break;
					case "rename":
						if (selectedFileNode == null || isSelectedMultiItems)
							menuItem.Hidden = true;
						else
							menuItem.Hidden = !writeable;
						break;
					case "top":
						// "top" is hidden when the displayed root is already the root, and also
						// during search.
						menuItem.Hidden = _outlineFileDelegate.RootNode.IsRoot || isSearchMode;
						break;
					case "upper":
						// "upper" is shown only in search mode with exactly one selected node.
						if (isSelectedMultiItems || selectedFileNode == null)
							menuItem.Hidden = true;
						else
							menuItem.Hidden = !isSearchMode;
						break;
					default:
						break;
					}
				} else
					eachItem.Hidden = false;
			}
			opearteToolMenu.ToHiddenSeparator ();
		}

		/// <summary>
		/// Builds the search scope menu: item 0 searches the current folder and item 1 searches all
		/// folders. Item 0 starts checked, so Enter searches the current folder by default.
		/// </summary>
		void inittxtSearchMenu ()
		{
			NSMenu menu = new NSMenu ();
			menu.AddItem (new NSMenuItem ("File_Search_Current_MenuItem_Title".LocalString () , new EventHandler (txtSearch_SearchCurrent_MenuItemClick)));
			menu.AddItem (new NSMenuItem ("File_SearchAll_MenuItem_Title".LocalString () , new EventHandler (txtSearch_SearchAll_MenuItemClick)));
			menu.ItemAt (0).State = NSCellStateValue.On;
			txtSearch.Cell.SearchMenuTemplate = menu;
		}

		/// <summary>
		/// 点击当前目录搜索菜单
		/// </summary>
		void txtSearch_SearchCurrent_MenuItemClick (object sender, EventArgs e)
		{
			// Any running search is aborted before the new one starts.
			_fileAdapter.AbortSearch ();
			searchFiles (false, AirModelKey.FMSearchCurrMenuItemClick);
		}

		/// <summary>
		/// 点击搜索所有目录
		/// </summary>
		void txtSearch_SearchAll_MenuItemClick (object sender, EventArgs e)
		{
			_fileAdapter.AbortSearch ();
			searchFiles (true, AirModelKey.FMSearchAllMenuItemClick);
		}

		/// <summary>
		/// 选中 SearchMenuTemplate 菜单项
		/// </summary>
		void selectedtxtSearchSearchMenuTemplate (nint index)
		{
			// Unchecks every item, checks the one at the given index, then assigns the template
			// back to the search cell.
			if (txtSearch.Cell.SearchMenuTemplate != null) {
				var template = txtSearch.Cell.SearchMenuTemplate;
				foreach (var item in template.ItemArray())
					item.State = NSCellStateValue.Off;
				template.ItemAt (index).State = NSCellStateValue.On;
				txtSearch.Cell.SearchMenuTemplate = template;
			}
		}

		/// <summary>
		/// 获取模板菜单项是否选中
		/// </summary>
		bool gettxtSearchSearchMenuTemplate (nint index)
		{
			// Returns false when the search field has no template menu.
			bool state = false;
			if (txtSearch.Cell.SearchMenuTemplate != null)
				state = txtSearch.Cell.SearchMenuTemplate.ItemAt (index).State == NSCellStateValue.On;
			return state;
		}

		/// <summary>
		/// 清空搜索框显示行内容 && 刷新按钮失效
		/// </summary>
		void initSearchStatus (bool clearText, bool isSearchMode)
		{
			// Optionally clears the search text. Refresh is disabled only while in search mode.
			if (clearText)
				txtSearch.StringValue = "";
			btnRefresh.Enabled = !isSearchMode;
		}

		/// <summary>
		/// 设置底部工具条是否显示
		/// </summary>
		void setBottomToolStatus (FileOutlineViewDataSource dataSource, bool isSearching)
		{
			// The result label replaces the path control in search mode. The total, taken from the
			// root's child count, is written only once searching has finished.
			lblSearchStatus.Hidden = !dataSource.IsSearchMode;
			pathControll.Hidden = dataSource.IsSearchMode;
			if (!isSearching)
				setlblSearchStatusTitle (dataSource.RootNode.Children.Count.ToString (), "File_Search_Total_Result".LocalString ());
		}

		/// <summary>
		/// 设置搜索结果显示到实际区域
		/// </summary>
		void setlblSearchStatusTitle (string str1, string str2)
		{
			// Builds a two-colour label: gray for the template text and black for the value. If
			// str2 contains "{0}", str1 is put at that spot; if instead str1 contains it, str2 is
			// put there; otherwise the two are simply joined. Example: str1 "12" and str2 "Found
			// {0} files" give gray "Found ", black "12" and gray " files".
			using (new NSAutoreleasePool()) {
				NSMutableAttributedString mutableAttrStr = new NSMutableAttributedString ();
				mutableAttrStr.BeginEditing ();

				if (str2.IndexOf ("{0}", StringComparison.OrdinalIgnoreCase) >= 0) {
					// Only the first two split parts are used, so any text after a second "{0}" is
					// dropped.
					var strs = str2.Split (new [] { "{0}" }, StringSplitOptions.None);
					if (strs.Length > 0)
						mutableAttrStr.Append (new NSAttributedString (strs [0], null, ThemeColor.GrayTextColor));
					mutableAttrStr.Append (new NSAttributedString (str1.TrimEnd (), null, ThemeColor.BlackTextColor));
					if (strs.Length > 1)
						mutableAttrStr.Append (new NSAttributedString (strs [1], null, ThemeColor.GrayTextColor));
				} else if (str1.IndexOf ("{0}", StringComparison.OrdinalIgnoreCase) >= 0) {
					var strs = str1.Split (new [] { "{0}" }, StringSplitOptions.None);
					if (strs.Length > 0)
						mutableAttrStr.Append (new NSAttributedString (strs [0], null, ThemeColor.BlackTextColor));
					mutableAttrStr.Append (new NSAttributedString (str2.TrimEnd (), null, ThemeColor.GrayTextColor));
					if (strs.Length > 1)
						mutableAttrStr.Append (new NSAttributedString (strs [1], null, ThemeColor.BlackTextColor));
				} else {
					mutableAttrStr.Append (new NSAttributedString (str1, null, ThemeColor.BlackTextColor));
					mutableAttrStr.Append (new NSAttributedString (str2, null, ThemeColor.GrayTextColor));
				}

				NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle ();
				paragraphStyle.LineBreakMode = NSLineBreakMode.TruncatingMiddle;
				paragraphStyle.Alignment = NSTextAlignment.Left;
				// Middle truncation and left alignment are applied over the whole string.
				mutableAttrStr.AddAttribute (NSStringAttributeKey.ParagraphStyle, paragraphStyle, new NSRange (0, mutableAttrStr.Length));
				mutableAttrStr.EndEditing ();
				lblSearchStatus.AttributedStringValue = mutableAttrStr;
				paragraphStyle.Dispose ();
				mutableAttrStr.Dispose ();
			}
		}

		void pathControl_Activated (object sender, EventArgs e)
		{
			// Clicking a path component navigates using its placeholder string. A "#catalog#"
			// prefix selects that catalog node and loads its photos, and "#myfavorite#" shows the
			// root of the current tree. Anything else is treated as a path, found by backtracking
			// from the current root. Exceptions are only logged as warnings.
			var temp = (sender as NSPathControl).ClickedPathComponentCell;
			if (temp == null)
				return;
			try {
				var placeholderString = temp.PlaceholderString;
				if (placeholderString.StartsWith ("#catalog#", StringComparison.OrdinalIgnoreCase)) {
					FileOutlineViewDataSource catalogDataSource = _outlineCatalogDelegate.DataSource;
					if (catalogDataSource != null) {
						AirFileNode catalogNode = catalogDataSource.RootNode.FindNode (placeholderString, true);
						// Group nodes and nodes without a visible row are skipped.
						if (catalogNode != null && !catalogNode.IsGroup) {
							var row = outlineCatalog.RowForItem (catalogNode);
							if (row != -1) {
								outlineCatalogSelectRow (row, false, catalogNode);
								outlineCatalog.ScrollRowToVisible (row);
								loadPhotos (catalogNode, false);
							}
						}
					}
				} else if (placeholderString.Compare ("#myfavorite#")) {
					var dataSource = _outlineFileDelegate.DataSource;
					if (dataSource != null) {
						setDisplayRootNode (dataSource.RootNode.Root);
					}

				} else {
					// A trailing slash is added first; for example, "/a/b" becomes "/a/b/" before
					// the lookup and the comparison with the root's FullName.
					if (!placeholderString.EndsWith ("/", StringComparison.OrdinalIgnoreCase))
						placeholderString += "/";
					hideGuidTip ("pathControl_Activated");
					AirFileNode node = _outlineFileDelegate.RootNode.Backtrack (placeholderString);
					// The path is displayed only when it differs from the current root, so
					// clicking the last component does nothing.
					if (node != null && !placeholderString.Compare (_outlineFileDelegate.RootNode.FullName))
						setDisplayRootNode (node);
				}
			} catch (Exception ex) {
				Log.Warning (ex.ToString (), "pathControl_Activated");
			}
		}

		void collectionView_ItemDoubleClick (object sender, EventArgs e)
		{
			// Only folders react to a double-click. In search mode the folder is opened through
			// upperToParentNode, and otherwise it becomes the displayed root.
			AirFileNode fileNode = (sender as FileCollectionItemView).FileNode;
			if (fileNode != null && fileNode.IsDirectory) {
				// The operation status is reset first, since the view may still be marked as
				// searching.
				_fileAdapter.OperateStatus = AirFileOperateEnum.None;//退出之前可能处于搜索状态
				if (_outlineFileDelegate.DataSource.IsSearchMode)
					upperToParentNode (fileNode, false);
				else
					setDisplayRootNode (fileNode);
			}
		}

		void btnEdit_Activated (object sender, EventArgs e)
		{
			TDConnector.Shares.Collect (_device, AirModelKey.FileManager, AirModelKey.FMEditButtonClick);
			// Reads the selection the same way as the tools menu. Nothing is opened when no node
			// is selected.
			AirFileNode selectedFileNode = null;
			if (showFileMode == FileShowModeEnum.FileList)
				selectedFileNode = outlineFile.ItemAtRowEx (outlineFile.SelectedRow) as AirFileNode;
			else if (showFileMode == FileShowModeEnum.ColumnView) {
				var selectedColumn = browserFile.SelectedColumn ();
				if (selectedColumn != -1) {
					var selectedRow = browserFile.SelectedRow (selectedColumn);
					if (selectedRow != -1)
						selectedFileNode = browserFile.GetItem (selectedRow, selectedColumn) as AirFileNode;
				}
			}
			if (selectedFileNode != null)
				editorFileNode (selectedFileNode);
		}

		void editorFileNode (AirFileNode fileNode)
		{
			// If an editor window already shows the same node, it is brought to the front instead
			// of opening a second one. Otherwise a new FileEditController opens with the current
			// catalog node.
			var openedControllers = NSApplication.SharedApplication.Windows;
			foreach (var item in openedControllers) {//是否已经打开
				if (item.WindowController != null && item.WindowController.IsEqualOrSubclassOf<FileEditController> ()) {
					FileEditController temp = item.WindowController.ToObject<FileEditController> ();
					if (temp.CurrentFileNode.CompareTo (fileNode)) {
						temp.Window.MakeKeyAndOrderFront (null);
						return;
					}
				}
			}
			new FileEditController (_fileAdapter, fileNode, _currCatalogNode).ShowWindow (null);
		}

		/// <summary>
		/// 工具按钮:刷新文件(夹)列表 || 刷新设备列表
		/// </summary>
		void btnRefreshDevices_Activated (object sender, EventArgs e)
		{
			// Clears the catalog selection and sorting, shows the loading guide and empties both
			// file views. A worker thread then reloads device summaries, and photos when the
			// adapter already holds some, before after_GetDeviceSummaries handles the result.
			if (_outlineFileDelegate == null)
				return;
			TDConnector.Shares.Collect (_device, AirModelKey.FileManager, AirModelKey.FMFileRefreshFromCatalog);
			_currCatalogNode = null;
			_fileAdapter.SortDescriptor = null;
			outlineFile.SortDescriptors = new NSSortDescriptor[0];
			showInitialGuidTip (true, false);
			ExecuteResult result = ExecuteResult.Empty;
			// The picture node's expansion is captured before anything is cleared so that it can
			// be passed on to after_GetDeviceSummaries.
			var showPhoto = _outlineCatalogDelegate.DataSource != null ? _outlineCatalogDelegate.DataSource.RootNode.FindName ("#picture#", true) : null;
			bool photoIsExpand = showPhoto != null ? showPhoto.IsExpand : false;
			_outlineFileDelegate.RootNode.Children.Clear ();
			_browserFileDelegate.Clear ();
			// result is assigned in the worker lambda and read in the completion lambda through
			// the shared closure variable.
			ThreadManager.Shares.Start ("RefreshGetDeviceSummaries", () => {
				int photoSize = -1;
				result = _fileAdapter.GetDeviceSummaries ();
				if (_fileAdapter.Photos != null && _fileAdapter.Photos.Count > 0)
					_fileAdapter.GetPhotos (out photoSize);
			}, () => {
				after_GetDeviceSummaries (result, photoIsExpand);
			});
		}

		void showLoadDeviceSummariesFailTip (string fromModule)
		{
			// Re-posts to the main thread because it changes views. It shows the failure guide and
			// reveals the device refresh button; fromModule is only logged.
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => {
					showLoadDeviceSummariesFailTip (fromModule);
				});
				return;
			}

			Log.Debug ("showLoadDeviceSummariesFailTip->{0}", fromModule);
			showInitialGuidTip (false, true);
			btnRefreshDevices.Hidden = false;
		}
	}
}
