/*
 * Runs the file manager's catalog sidebar, the photo album browser, the breadcrumb path bar and
 * the file list's context menu. Catalog row selection or activation goes through
 * selectoutlineCatalogRow, which records _currCatalogNode and sends the transfer node to the
 * transfer view, photo nodes to loadPhotos and other nodes to selectCatalogPath, optionally after
 * a data-flow quota check. Photo data is fetched on a background thread into _fileAdapter.Photos
 * and PhototsLibrary, then merged into the catalog tree and shown on the main thread. initControls
 * must run first, because it lays out the views and builds the catalog, file, browser and transfer
 * delegates that the other methods use.
 */
namespace GarroVik
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using AppKit;
	using SeldeVia;
	using CoreGraphics;
	using Serilog;
	using Foundation;
	using ObjCRuntime;

	public partial class FileManagerController
	{
		#region Events

		/// <summary>
		/// Shows or hides each tbNSMenuItem of the file list's context menu from the row under the
		/// pointer, the selection, the search and favorite modes, and the clipboard; for every
		/// item, outIt true means the item is hidden, and menu items of other types are always
		/// shown.
		/// </summary>
		private void outlineFile_WillOpenMenu (NSMenu menu, NSEvent theEvent)
		{
			CGPoint eventPoint = theEvent.LocationInWindow;
			eventPoint = outlineFile.ConvertPointFromView (eventPoint, null);
			var selectRow = outlineFile.SelectedRow;
			// GetRow returns -1 when the pointer is over empty space below the rows.
			var currRowIndex = outlineFile.GetRow (eventPoint);
			bool isFindMode = this._outlineFileDelegate.DataSource.IsSearchMode;
			bool isFavoriteMode = this._outlineFileDelegate.DataSource.IsFavoriteMode;
			bool currRowIndexIsSelect = false;
			bool selectNodeIsDirectory = false;
			bool isMultiSelect = false;
			bool selectNodeCanWrite = false;
			bool selectNodeIsRoot = false;
			bool allowEdit = false;
			if (currRowIndex != -1) {
				foreach (var item in outlineFile.SelectedRows) {
					var rowIndex = (int)item;
					if (rowIndex == currRowIndex) {
						currRowIndexIsSelect = true;
						break;
					}
				}
				// Right-clicking outside the current selection replaces the selection with just
				// the clicked row, so the menu acts on what was clicked.
				if (!currRowIndexIsSelect) {
					//当前菜单打开位置和选中位置不一样，选中当前位置
					outlineFile.DeselectAll (null);
					outlineFile.SelectRow (currRowIndex, false);
					selectRow = currRowIndex;
				}
				//根据选中行号更新按钮状态
				if (selectRow != -1) {
					// A selected row that is not an AirFileNode leaves every flag false, which
					// hides most items.
					var node = outlineFile.ItemAtRowEx (selectRow) as AirFileNode;
					if (node != null) {
						selectNodeIsDirectory = node.IsDirectory;
						selectNodeCanWrite = node.CanWrite;
						allowEdit = _fileAdapter.IsAllowEdit (node);
						// In favorite mode, a node whose parent is the root is a top-level
						// favorite entry and is treated as read-only.
						selectNodeIsRoot = node.Parent != null ? node.Parent.IsRoot : false;

						if (isFavoriteMode && selectNodeIsRoot) {
							selectNodeCanWrite = false;
						}
					}
				}
			} else {
				// Clicking empty space clears the selection, so the menu then applies to the
				// folder being viewed.
				if (selectRow != -1) {
					outlineFile.DeselectAll (null);
					selectRow = -1;
				}
			}
			//多选判断
			isMultiSelect = outlineFile.SelectedRows.Count > 1;
			// With no row selected, directory and write state come from the list's current root
			// node, for example the folder being browsed.
			if (selectRow == -1) {
				selectNodeIsDirectory = this._outlineFileDelegate.RootNode.IsDirectory;
				selectNodeCanWrite = this._outlineFileDelegate.RootNode.CanWrite;
			}
			var outIt = true;
			foreach (var ni in menu.ItemArray()) {
				outIt = true;
				if (ni.GetType ().IsEqualOrSubclassOf<tbNSMenuItem> ()) {
					var it = ni as tbNSMenuItem;
					switch (it.MenuKey) {
						case "edit":
							// Edit is offered only for a single writable, editable file, never for
							// a directory.
							if (selectNodeCanWrite && allowEdit && !selectNodeIsDirectory) {
								outIt = false;
							} else {
								outIt = true;
							}
							break;
						case "refresh": 
							if ((isMultiSelect && currRowIndexIsSelect) || isFavoriteMode) {
								outIt = true;
							} else {
								// Outside multi-select and favorites, refresh appears only for a
								// selected directory outside search mode.
								outIt = isFindMode || !selectNodeIsDirectory;
							}
							break;
						case "newfolder": 
							if ((isMultiSelect && currRowIndexIsSelect) || isFavoriteMode) {
								outIt = true;
							} else {
								if (isFindMode && !selectNodeIsDirectory) {
									outIt = true;
								} else if (selectRow == -1) {
									outIt = isFindMode || !selectNodeCanWrite;
								} else {
									// In this branch a row is selected, so the expression is true
									// and New Folder stays hidden; overall it appears only with no
									// row selected, outside search and favorites, in a writable
									// folder.
									outIt = !(selectRow == -1 && selectNodeCanWrite);
								}
							}
							break;
						case "paste":
							// With an empty clipboard outIt keeps its true default, so Paste is
							// hidden.
							if (_fileAdapter.Clipboard.HasElements) {
								if (currRowIndexIsSelect && isMultiSelect) {//多选
									outIt = true;
								} else if (isFindMode && selectNodeIsDirectory) {//搜索模式下选中根目录
									outIt = !selectNodeCanWrite;
								} else {
									outIt = !selectNodeCanWrite;
									var selectPath = _fileAdapter.Clipboard.Items [0].FatherPath;
									//剪切板里是剪切
									if (selectRow != -1) {
										var child = outlineFile.ItemAtRowEx (selectRow) as AirFileNode;
										// Pasting cut items back into the folder they came from is
										// blocked: if the clicked row is a file with the same
										// parent path as the first clipboard item, Paste is
										// hidden.
										if (_fileAdapter.Clipboard.IsCut && child != null
											&& selectPath.Compare (child.FatherPath)) {//右键菜单选中剪切的文件
											if (child.IsFile) {//选中的是文件
												outIt = true;
											}
										}
									}
								}
							}
							// The title carries the item count only for more than one item, for
							// example three items fill the plural format with 3.
							if (_fileAdapter.Clipboard.Count > 1) {
								it.Title = string.Format ("File_Paste_More_MenuItem_Title".LocalString (), _fileAdapter.Clipboard.Count);
							} else {
								it.Title = "File_Paste_MenuItem_Title".LocalString ();
							}
							break;
						case "copy":
							outIt = selectRow == -1;
							break;
						case "cut":
						case "delete":
							// Cut and delete need a selected row that is writable.
							outIt = selectRow == -1 || !selectNodeCanWrite;
							break;
						case "rename":
							if (isMultiSelect && currRowIndexIsSelect) {
								outIt = true;
							} else {
								// Rename needs exactly one selected, writable row.
								if (selectRow == -1 || isMultiSelect) {
									outIt = true;
								} else {
									outIt = !selectNodeCanWrite;
								}
							}
							break;
						case "top":
							if( isFindMode || selectRow != -1) {
								outIt = true;
							} else {
								// Top is shown only with no selection outside search mode, and
								// only when the current root node is not itself the root.
								outIt = _outlineFileDelegate.RootNode.IsRoot;
							}
							break;
						case "showmode":
							outIt = selectRow != -1;
							break;
						case "upper": 
							// Upper ends up visible only in search mode with a single selected
							// row; every other case hides it.
							if (isMultiSelect && currRowIndexIsSelect) {
								outIt = true;
							} else {
								if (isFindMode) {
									outIt = selectRow == -1;
								} else {
									outIt = true;
								}
							}
							break;
						default:break;
					}
					it.Hidden = outIt;
				} else {
					ni.Hidden = false;
				}
			}
			menu.ToHiddenSeparator();
		}
		#endregion

		#region Tools
		/// <summary>
		/// The file manager counts as loadable once the catalog outline has at least one row.
		/// </summary>
		bool canBeLoadFileManager()
		{
			return _outlineCatalogDelegate.RowCount > 0;
		}
		/// <summary>
		/// Rebuilds the breadcrumb path control from currNode up through its parents, marshalling
		/// to the main thread first because it touches AppKit views.
		/// </summary>
		void additemToPathCell (AirFileNode currNode)
		{
			if (!NSThread.IsMain) {
				this.BeginInvokeOnMainThread(() => additemToPathCell(currNode));
				return;
			}
			if (!canBeLoadFileManager()) {
				return;
			}
			if (currNode == null || currNode.Root == null) {
				Log.Debug("currNode is null or currNode.root is null");
				return;
			}
			// The back button is disabled when the node shown is the root.
			this.btnLeft.Enabled = !currNode.IsRoot;
			this.initbrowserFileMenu (_outlineFileDelegate.DataSource.IsSearchMode,_outlineFileDelegate.DataSource.IsFavoriteMode,
				_outlineFileDelegate.DataSource.RootNode.IsReadOnly,_outlineFileDelegate.DataSource.RootNode.IsRoot,
				"additemToPathCell") ;
			using (var pool = new NSAutoreleasePool()) {
				var pathComponentCells = new List<NSPathComponentCell>();
				AirFileNode node = currNode;
				while (node != null) {
					var pcc = new NSPathComponentCell() {
						ObjectValue = new NSString(node.Title),
						PlaceholderString = node.FullName.IsEmpty() ? node.Name : node.FullName,
						Image = drawImage(NSImage.ImageNamed(NSImageName.Folder))
					};

					// Each parent is inserted at the front, so the finished array runs from the
					// top ancestor down to currNode; for a/b/c the cells are a, b, c.
					if (pathComponentCells.Count > 0) {
						pathComponentCells.Insert(0, pcc);
					} else {
						pathComponentCells.Add(pcc);
					}
					node = node.Parent;
					// The walk stops before the "#catalog#" node, so the catalog root never
					// becomes a path cell, though the node directly under it does.
					if (node == null || node.IsEquals("#catalog#")) {
						break;
					}
				}
				pathControll.PathComponentCells = pathComponentCells.ToArray();
				pathComponentCells.Clear ();
				pathComponentCells = null;
			}
		}
		/// <summary>
		/// Scales sourceImage into a new 17×17 point image, whatever its own size, for use as a
		/// path cell icon.
		/// </summary>
		NSImage drawImage(NSImage sourceImage)
		{
			CGSize imgSize = new CGSize (17, 17);
			NSImage resizedImage = new NSImage (imgSize);
			var sourcelImageSize = sourceImage.Size;

			resizedImage.LockFocus();
			sourceImage.Draw(new CGRect(CGPoint.Empty, imgSize),new CGRect(CGPoint.Empty, sourcelImageSize), NSCompositingOperation.Copy, 1.0f);
			resizedImage.UnlockFocus();
			return resizedImage;
		}
		/// <summary>
		/// Lays out the right-hand split view and builds every delegate and data source; the
		/// outline, browser and photo views all read the frames and delegates set here.
		/// </summary>
		void initControls()
		{
			this.viewContent.AddSubViewEx(viewAuthorize);
			this.viewContent.AddSubViewEx(viewLoadSystemRootFail);
			this.addSubview(viewFail, 0, 0, true, 1);
			// The transfer view starts 4 points short of the split view's width and height;
			// showTransView later repositions it through setViewHidden.
			this.addSubview(viewTrans, (float)this.splitRightView.Frame.Width - 4, (float)this.splitRightView.Frame.Height - 4, false, 1);
			this.addSubview(viewContent, (float)this.splitRightView.Frame.Width, (float)this.splitRightView.Frame.Height, false, -1);
			var right = this.splitRightView.Frame;
			CGRect frame = CGRect.Empty;
			CGRect frame2 = CGRect.Empty;
			nfloat x = 0, y = 0, width = right.Width, height = 36;

			this.viewAuthorize.ToCenter();
			this.viewLoadSystemRootFail.ToCenter();
			this.imgLoadSystemRootFail.ToCenter();

			//status
			height = 24;
			frame = new CGRect(x, y, width, height);
			this.viewStatus.Frame = frame;
			//path
			height = 22;
			frame = new CGRect(x, y, width, height);
			this.pathControll.Frame = frame;
			//tool
			frame2 = this.viewTools.Frame;
			this.viewTools.Frame = new CGRect (x, right.Height - frame2.Height, right.Width, frame2.Height);
			//content
			{
				x = -1;
				y = this.viewStatus.Frame.Height;
				width = right.Width + 1;
				// On systems older than macOS 10.16 the file list gets one extra point of height,
				// so it differs from the collect and photo frames computed below.
				height = right.Height - this.viewStatus.Frame.Height - this.viewTools.Frame.Height + (SeldeVia.Common.IsEqualOrGreaterMacOS10x16() ? 0 : 1);
				frame = new CGRect(x, y, width, height);
				this.scrOutlineFile.Frame = frame;
				this.browserFile.Frame = frame;

				x = -1;
				y = this.viewStatus.Frame.Height;
				width = right.Width + 1;
				height = right.Height - this.viewStatus.Frame.Height - this.viewTools.Frame.Height;
				frame = new CGRect(x, y, width, height);
				this.scrCollectFile.Frame = frame;
				this.scrbrowserPhoto.Frame = frame;
			}

			//trans
			viewTrans.SetFrameSize (right.Size);
			viewTrans.SetFrameOrigin (CGPoint.Empty);
			x = 0; y = 0; width = right.Width; height = right.Height - this.viewTransTool.Frame.Height;
			this.scrtableTrans.Frame = new CGRect (x, y, width, height);
			y = right.Height - this.viewTransTool.Frame.Height;
			this.viewTransTool.Frame = new CGRect (x, y, width, this.viewTransTool.Frame.Height);

			// One empty placeholder cell fills the path bar until additemToPathCell first runs.
			this.pathControll.PathComponentCells = new NSPathComponentCell[]{new NSPathComponentCell(){ObjectValue=new NSString(""),PlaceholderString="",Image=new NSImage()}};

			//Init data.
			this.showFileMode = (FileShowModeEnum)AirConfig.Share.FileShowMode;
			this.showPhotoMode = FileShowModeEnum.IconView;

            // The file outline and file browser share this one data source, rooted at
            // AirFileAdapter.RootPath.
            var dataSource = this.getDataSource(AirFileAdapter.RootPath, false, "");
            this.initoutlineCatalog();
			this.initoutlineFile (dataSource);
			this.initbrowserFile (dataSource);
			this.initbrowserPhoto ();
			this.inittableViewTrans ();
			this.initimgNoTransItems ();

			//initalize
			WinHelper.SetTextViewLinkStyle (txtGetFileFail, txtGetFileFailDelegate_CustomLinkAction);
			var transBar = viewTransTool.ToObject<WhiteView>();
			transBar.LineColor = ThemeColor.TableHeaderViewLineColor;
			transBar.DrawLineBorder = DrawLineBorder_Enum.Bottom;
			transBar.BackgroundColor = ThemeColor.BackgroundColor;
			var statusBar = viewStatus.ToObject<WhiteView>();
			statusBar.LineColor = ThemeColor.LightGray;
			statusBar.DrawLineBorder = DrawLineBorder_Enum.Top;
			statusBar.BackgroundColor = ThemeColor.BackgroundColor;
			var backView = viewBack.ToObject<WhiteView>();
			backView.LineColor = ThemeColor.LineColor;
			backView.DrawLineBorder = DrawLineBorder_Enum.Bottom;
			backView.BackgroundColor = ThemeColor.BackgroundColor;
			var toolView = viewTools.ToObject<WhiteView>();
			toolView.LineColor = ThemeColor.TableHeaderViewLineColor;
			toolView.DrawLineBorder = DrawLineBorder_Enum.Bottom;
			toolView.BackgroundColor = ThemeColor.BackgroundColor;
			viewContact.ToObject<WhiteView>().BackgroundColor = ThemeColor.BackgroundColor;
			this.tableViewTrans.HeaderView.ToObject<TBTableHeaderView>().AllowDrawTopLine = false;
			this.outlineFile.HeaderView.ToObject<TBTableHeaderView> ().AllowDrawTopLine = false;
			this.btnRefreshDevices.ToObject<tbButton> ().AllowHandCursor = true;
			this.btnRefreshDevices.ToObject<tbButton> ().IsSpecialButton = true;
			this.btnSelectedDevice.ToObject<tbTwoIconButton>().AllowHandCursor = true;
			this.btnSelectedDevice.Title = _device.Name;
			this.setTransToolbuttons ();

			//Socket
			AirMyFavorite.GetInstance(AirSocket.Shares.User).GetFavorites(_device.DeviceID,false);
			var pb = this.prgTurnPhoto as tbButton;
			pb.SetAnimation (ThemeColor.DarkGray, 0.0f, 1.0f, 6f, 320f);
			pb.Interval = 0.009;
			this.viewGuidTip.ToObject<WhiteView>().BackgroundColor = ThemeColor.TipBackgroundColor.ColorWithAlphaComponent (0.7f);
		}
		#endregion

		#region Photos
		/// <summary>
		/// Loads photo albums the first time a "#picture#" catalog node is expanded; IsLoad null
		/// means not yet loaded, and setting it to true before the background fetch stops repeated
		/// expansions from starting a second fetch.
		/// </summary>
		private void outlineCatalog_ExpanditemCallback(NSObject sender, ExpandItemEventArgs e)
		{
			var objitem = e.Item as AirFileNode;
			if (objitem.IsLoad == null)
			{
				if (objitem.FullName.ContainsEx("#picture#", false))
				{
					// The photo browser is uncovered straight away only when the selected catalog
					// node is itself a photo node.
					if (_currCatalogNode != null && _currCatalogNode.FullName.ContainsEx ("#picture#", false)) {
						this.viewLoadSystemRootFail.Hidden = true;
						this.viewAuthorize.Hidden = true;
						this.scrbrowserPhoto.Hidden = false;
					}
					this.showGuidTip ("outlineCatalog_ExpanditemCallback",viewContent,"",true,0);
					objitem.IsLoad = true;
					int code = -1;
					ThreadManager.Shares.Start(
						"GetPhotos",
						() => {
							_fileAdapter.GetPhotos(out code);
						},
						() => {
							after_PhotosLibrary_ExpandItem (objitem, code);
						}
					);
				}
			}
		}
        /// <summary>
        /// Completes the album fetch on the main thread: on success the albums become children of
        /// the expanded node and IsLoad becomes false, otherwise IsLoad returns to null so the next
        /// expansion fetches again.
        /// </summary>
        void after_PhotosLibrary_ExpandItem(AirFileNode photoLibNode, int code)
		{
			if (!NSThread.IsMain) {
				this.InvokeOnMainThread(() => after_PhotosLibrary_ExpandItem(photoLibNode, code));
				return;
			}
			try
			{
				this.hideGuidTip ("after_PhotosLibrary_ExpandItem");
				if( this._fileAdapter.PhototsLibrary != null && this._fileAdapter.PhototsLibrary.Count > 0)
				{
                    photoLibNode.IsLoad = false;
                    photoLibNode.AddChilds(this._fileAdapter.PhototsLibrary);
					photoLibNode.DisplayCount = this._fileAdapter.Photos.Count;
					this.reloadoutlineCatalog (photoLibNode, true);
				}
				else
				{
                    photoLibNode.IsLoad = null;
				}
				if (_currCatalogNode != null && _currCatalogNode.FullName.ContainsEx ("#picture#", false)) {
					// If the photo browser is still hidden, the selected photo catalog is shown
					// now; loadLibs is false because the albums were already added above.
					if (browserPhoto.Superview.Hidden) {
						this.after_loadPhotos (_currCatalogNode, false, true, code);
					}
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "after_PhotosLibrary_ExpandItem");
			}
		}
		#endregion

		#region Catalog
		/// <summary>
		/// Refreshes one catalog row on the main thread; nothing happens when the node has no
		/// visible row.
		/// </summary>
		void reloadoutlineCatalog(AirFileNode node, bool reloadData=false)
		{
			if (!NSThread.IsMain) {
				this.BeginInvokeOnMainThread (() => this.reloadoutlineCatalog (node, reloadData));
				return;
			}
			var row = outlineCatalog.RowForItem (node);
			if (row != -1) {
				if (reloadData) {
					// Reloads column 0 of the node's row before ReloadItem also reloads its
					// children.
					this.outlineCatalog.ReloadData (NSIndexSet.FromIndex (row), NSIndexSet.FromIndex (0));
				}
				this.outlineCatalog.ReloadItem (node, true);
			}
		}
        private void initoutlineCatalog()
        {
			// The catalog delegate calls outlineCatalog_ExpanditemCallback on expansion, and its
			// data source is rooted at the "#catalog#" node.
			_outlineCatalogDelegate = new FileOutlineViewDelegate(this.outlineCatalog, new ExpandItemHandler(this.outlineCatalog_ExpanditemCallback));
            _outlineCatalogDelegate.IsCustomRowView = true;
            _outlineCatalogDelegate.SelectedChanged += new EventHandler<SelectionShouldChangeEventArg>(this.outlineCatalo_SelectedChanged);
            var outlineCatalogDataSource = new FileOutlineViewDataSource("#catalog#", this._fileAdapter, null, null, false);
            this.outlineCatalog.RowHeight = 36f;
            this.outlineCatalog.DataSource = outlineCatalogDataSource;
            this.outlineCatalog.Delegate = this._outlineCatalogDelegate;
			this.outlineCatalog.ReloadData ();
			this.outlineCatalog.Activated += outlineCatalog_Activated;

			var outline = this.outlineCatalog.ToObject<AirNSOutlineView>();
			outline.ChangeDisclosureButton = true;
        }
		/// <summary>
		/// A selection change and a click (outlineCatalog_Activated) both end in
		/// selectoutlineCatalogRow, which ignores a row that is already current.
		/// </summary>
		private void outlineCatalo_SelectedChanged(object sender, SelectionShouldChangeEventArg e)
		{
			int newRow = e.NewSelectedRow;
			if (newRow != -1) {
				nint row = (nint)newRow;
				this.selectoutlineCatalogRow (row);
			}
		}
		private void outlineCatalog_Activated(object sender, EventArgs e)
		{
			var sel = this.outlineCatalog.ClickedRow;
			if (sel == -1) {
				return;
			}
			this.selectoutlineCatalogRow (sel);
		}
		/// <summary>
		/// Switches the right-hand content to the catalog node at row; when td is true, the click
		/// is also reported through TDConnector with a key for the kind of node.
		/// </summary>
		void selectoutlineCatalogRow(nint row, bool fromRefresh=false, bool td=true)
		{
			if (!NSThread.IsMain) {
				this.InvokeOnMainThread (() => selectoutlineCatalogRow (row, fromRefresh,td));
				return;
			}
			var item = this.outlineCatalog.ItemAtRowEx (row) as AirFileNode;
			// Group rows and the node already shown are skipped, so reselecting a row does not
			// reload its content.
			if ( item != null && item.IsGroup || item.Equals(this._currCatalogNode)) {
				//group or current path
				return;
			}
			this._currCatalogNode = item;
			if (td) {
				AirModelKey key = AirModelKey.None;
				// The first matching test wins, so a node that is both the system root and matches
				// a later test is reported as FMClickRootPathCatalog.
				if (item.IsEquals ("#istrans#")) {//传输记录
					key = AirModelKey.FMClickTransCatalog;
				} else if (item.IsSystemRootNode) {//Root目录
					key = AirModelKey.FMClickRootPathCatalog;
				} else if (item.IsEquals (_fileAdapter.SDCard_Path)) {//内置SDCard
					key = AirModelKey.FMClickSDCardCatalog;
				} else if (_fileAdapter.Is_Ex_SDCard (item.Name)) {//外置SDCard
					key = AirModelKey.FMClickOuterSDCardCatalog;
				} else if (item.IsEquals ("#picture#") || item.FullName.ContainsEx ("#picture#", false)) {//相册
					key = AirModelKey.FMClickPhotoCatalog;
				} else if (item.IsEquals ("#search#")) {//搜索
					key = AirModelKey.FMClickSearchCatalog;
				} else if (item.IsEquals ("#myfavorite#")) {//收藏
					key = AirModelKey.FMClickMyFavoriteCatalog;
				}
				if (key != AirModelKey.None) {
                    //文件管理目录点击
                    TDConnector.Shares.Collect (this._device, AirModelKey.FileManager, key);
				}
			}
			this.selectoutlineCatalog (item, fromRefresh);
		}
		/// <summary>
		/// Sends nodes whose FullName ends with "#istrans#" to the transfer view, names containing
		/// "#picture#" to the photo loader, and all others to the file path view.
		/// </summary>
		private void selectoutlineCatalog(AirFileNode item, bool fromRefresh)
		{
			if (item.FullName.EndsWith ("#istrans#", StringComparison.OrdinalIgnoreCase)) {
				this.showTransView ();
			} else if (item.FullName.IndexOf ("#picture#", StringComparison.OrdinalIgnoreCase) >= 0) {
				if (this.allowRefreshUserDataflow) {
					this.refreshDataFlow (() => {
						this.loadPhotos (item, false, fromRefresh);
					});
				} else {
					this.loadPhotos (item, false, fromRefresh);
				}
			} else {
				if (this.allowRefreshUserDataflow) {
					this.refreshDataFlow (() => {
						this.selectCatalogPath (item, fromRefresh);
					});
				} else {
					this.selectCatalogPath (item, fromRefresh);
				}
			}
		}
		/// <summary>
		/// Runs action only after GetDataFlow succeeds, the controller is not disposed and the user
		/// still has quota left; if TotalDataFlow is at most UsedDataFlow, the quota failure view
		/// is shown instead.
		/// </summary>
		void refreshDataFlow(Action action)
		{
			AirUser user = AirSocket.Shares.User;
			if (user.GetDataFlow(null)) {
				if (_isDisposed) {
					return;
				}
				if (user.TotalDataFlow <= user.UsedDataFlow) {
					this.showLoadFailForDataFlow("refreshDataFlow");
					return;
				}
				action ();
			} else {
				this.showLoadNetworkFailForDataFlow("refreshDataFlow");
			}
		}
		/// <summary>
		/// The quota check applies only to free users on a device whose status is Wan.
		/// </summary>
		bool allowRefreshUserDataflow{
			get{
				return AirSocket.Shares.User.IsFree && _device.Status == AirDeviceStatus.Wan;
			}
		}
		void showTransView()
		{
			this.setViewHidden (viewTrans, false);
			this.setViewHidden (viewFail, true);
			this.setViewHidden (viewContent, true);
			// The empty-list image is hidden when the transfer table has any rows.
			this.setimgNoTransItemHidden (this.tableViewTrans.RowCount != 0);
		}
		void setViewHidden(NSView aView, bool hidden, bool toCenter=false)
		{
			aView.Hidden = hidden; 
			if (hidden) {
				// A hidden view is also moved two widths to the left, for example to x = -600 for
				// a 300-point view, so it sits fully outside the visible area.
				aView.SetFrameOrigin (new CGPoint (aView.Frame.Width * -2, 0));
			} else {
				aView.SetFrameOrigin (CGPoint.Empty);
			}
			if (toCenter) {
				aView.ToCenter ();
			}
		}
		#endregion

		#region Photos

		/// <summary>
		/// Shows the photo content for rootNode, fetching photos on a background thread only when
		/// none are cached or isUIRefresh asks for a reload.
		/// </summary>
		void loadPhotos(AirFileNode rootNode, bool isUIRefresh=false, bool fromCatalogRefresh=false)
		{
			if (!isUIRefresh) {
				this.showviewContent (false, true,_currCatalogNode, true);
				this.showGuidTip ("loadPhotos",viewContent,"",true,0);
			}
			this.viewLoadSystemRootFail.Hidden = true;
			this.viewAuthorize.Hidden = true;
			if ((this._fileAdapter.Photos == null || this._fileAdapter.Photos.Count == 0) || isUIRefresh) {
				int code = -100;
				ThreadManager.Shares.Start (
					"loadPhotos",
					() => {
						this._fileAdapter.GetPhotos(out code);
					},
					() => {
						this.after_loadPhotos(rootNode,true,fromCatalogRefresh,code);
					}
				);
			} else {
				// Cached photos pass code 1, which after_loadPhotos treats as success, and
				// loadLibs false so the catalog is not rebuilt.
				this.after_loadPhotos (rootNode,false,fromCatalogRefresh,1);
			}
		}
		/// <summary>
		/// Finishes a photo load on the main thread: it optionally merges the album list into the
		/// catalog, then shows either a status tip chosen by code or the photos of photoCatalog,
		/// and updates the path bar.
		/// </summary>
		void after_loadPhotos(AirFileNode photoCatalog, bool loadLibs, bool fromCatalogRefresh=false, int code=-1)
		{
			if (!NSThread.IsMain) {
				this.BeginInvokeOnMainThread (() => after_loadPhotos (photoCatalog, loadLibs,fromCatalogRefresh,code));
				return;
			}

			this.hideGuidTip ("after_loadPhotos");
			//相册库
			if( loadLibs && this._fileAdapter.PhototsLibrary != null && this._fileAdapter.PhototsLibrary.Count > 0)
			{
				var datasource = this.outlineCatalog.DataSource as FileOutlineViewDataSource;
				if (datasource != null) {
					// The "#picture#" node gets the albums as children and the total photo count;
					// each album node already in the tree gets its own count from the matching
					// library entry by name.
					var picNode = datasource.RootNode.FindName ("#picture#",true);
					if (picNode != null) {
                        picNode.IsLoad = false;
						picNode.DisplayCount = this._fileAdapter.Photos.Count;
						picNode.AddChilds (this._fileAdapter.PhototsLibrary);
						this._fileAdapter.PhototsLibrary.ForEach (obj => {
							var subSource = datasource.RootNode.FindName(obj.Name,true);
							if (subSource != null) {
								subSource.DisplayCount = obj.DisplayCount;
							}
						});
						var row = this.outlineCatalog.RowForItem (picNode);
						if (row != -1) {
							this.outlineCatalog.ReloadData (NSIndexSet.FromIndex (row), NSIndexSet.FromIndex (0));
						}
						// AllowExpandItem is cleared only while the code itself expands the node,
						// then restored.
						picNode.AllowExpandItem = false;
						this.outlineCatalog.ReloadItem (picNode, true);
						this.outlineCatalog.ExpandItem (picNode, false);
						picNode.AllowExpandItem = true;
					}
				}
			}
			// Unless called from a catalog refresh, a result is dropped when the selected catalog
			// row is no longer photoCatalog, so a slow load does not replace a view the user has
			// moved away from.
			if (!fromCatalogRefresh) {
				var currRow = this.outlineCatalog.SelectedRow;
				if (currRow == -1) {
					return;
				}
				var currItem = this.outlineCatalog.ItemAtRowEx (currRow) as AirFileNode;
				if (currItem != null && !currItem.CompareTo(photoCatalog)) {
					return;
				}
			}
			this.showviewContent (false, true,_currCatalogNode,false);
			var tipmsg = string.Format("after_loadPhotos->code={0}",code);
			// Codes -800 and -900 each have their own tip, any other code except 1 shows the
			// connection failure tip, and only code 1 fills the photo browser.
			if (code == -800) {
				this.showDeviceNotAuthorizeTip(tipmsg);
			} else if (code == -900) {
				this.showNoRemoteAccessTip(tipmsg);
			} else if (code != 1) {
				this.showLinkeDeviceFailTip(true,tipmsg);
			} else {
				this.refreshbrowserPhoto(photoCatalog, false, "after_loadPhotos");
			}
			this.additemToPathCell (photoCatalog);
		}
		/// <summary>
		/// Fills the photo browser with the photos of photoCatalog: all photos for "#picture#",
		/// otherwise those whose ThumbnailID matches the album's.
		/// </summary>
		void refreshbrowserPhoto(AirFileNode photoCatalog,bool refreshoutlineCatalog,string fromModule)
		{
			if (!NSThread.IsMain) {
				this.BeginInvokeOnMainThread (() => refreshbrowserPhoto (photoCatalog, refreshoutlineCatalog,fromModule));
				return;
			}
			fromModule += "->refreshbrowserPhoto";
			try{
				var photos = new List<AirFileNode> ();
				if (this._fileAdapter.Photos != null) {
					// An empty photo list also clears the album library and the children of the
					// catalog's picture node.
					if (this._fileAdapter.Photos.Count == 0) {
						this._fileAdapter.PhototsLibrary.Clear ();
						var picNode = this._outlineCatalogDelegate.RootNode.FindName ("#picture#",true);
						if (picNode != null) {
							picNode.Children.Clear ();
							var row = this.outlineCatalog.RowForItem (picNode);
							if (row != -1) {
								this.outlineCatalog.ReloadData (NSIndexSet.FromIndex (row), NSIndexSet.FromIndex (0));
								this.outlineCatalog.ReloadItem (picNode, true);
							}
						}
					} else if (photoCatalog.IsEquals("#picture#")) {
						photos = this._fileAdapter.Photos;
					} else {
						photos = this._fileAdapter.Photos.Where (a => a.ThumbnailID.Compare (photoCatalog.ThumbnailID)).ToList();
					}
				}
				// 同步相册列表
				if (refreshoutlineCatalog) {
					// With refreshoutlineCatalog set, an album left with no photos is removed from
					// the library and the catalog, and if it was the current node, the selection
					// moves to a neighbouring album or to the picture node.
					if (photos.Count == 0) {
						var picNode = this._outlineCatalogDelegate.RootNode.FindName ("#picture#",true);
						var isSelPicNode = photoCatalog.IsEquals("#picture#");
						if (picNode != null) {
							var index2 = isSelPicNode ? -1 : picNode.Children.IndexOf (photoCatalog);
							if (this._fileAdapter.PhototsLibrary.Count > 0) {
								this._fileAdapter.PhototsLibrary.RemoveAll (a => a.ThumbnailID.Compare (photoCatalog.ThumbnailID));
							}
							picNode.Children.RemoveAll (a => a.ThumbnailID.Compare(photoCatalog.ThumbnailID));
							// The index is clamped after removal; removing the last of three
							// albums at index 2 leaves two, so index2 becomes 1, and removing the
							// only album gives 0 - 1 = -1, which selects the picture node.
							if (index2 != -1 && index2 >= picNode.Children.Count) {
								index2 = picNode.Children.Count - 1;
							}
							if (_currCatalogNode != null && _currCatalogNode.FullName.Compare (photoCatalog.FullName)) {
								var currCatalogNode = _currCatalogNode;
								if (index2 != -1) {
									currCatalogNode = this._fileAdapter.PhototsLibrary [index2];
								} else {
									currCatalogNode = picNode;
								}
								if (currCatalogNode != null) {
									this.outlineCatalogSelectRow (-1,false, currCatalogNode);
									// The recursive call passes false for refreshoutlineCatalog,
									// so it only fills the browser and never recurses again.
									this.refreshbrowserPhoto (currCatalogNode,false,fromModule);
								}
							}
						}
					} else {
						this.setbrowserPhotoDataSource (photoCatalog,photos,fromModule);
					}
				} else {
					this.setbrowserPhotoDataSource (photoCatalog, photos,fromModule);
				}
			}catch(Exception e){
				Log.Warning (e, "refreshbrowserPhoto");
			}
		}
        #endregion
    }
}
