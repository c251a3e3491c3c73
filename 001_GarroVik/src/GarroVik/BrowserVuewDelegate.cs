/*
 * Feeds a tree of AirFileNode objects to an NSBrowser. The constructor makes this object the
 * browser's delegate. Each column's contents are found by walking down from RootNode through the
 * first selected row of every earlier column. Several data-source callbacks route through
 * WillExpandItem, which marks the item on the adapter and raises ExpandItem so a handler can fill
 * the node's Children. Drags out of the browser become file promises handed to OnFileDrop. Drops
 * into it resolve a target folder and reach OnAcceptDrop unless the target is read-only.
 * WillDisplayCell builds each cell's icon, title and context menu, and menu clicks go to
 * OnCellMenuItemClick.
 */
using System;
using AppKit;
using Foundation;
using System.Collections.Generic;
using CoreGraphics;
namespace GarroVik
{
    public class FileBrowserViewDelegate:NSBrowserDelegate {
        public AcceptDropHandler OnAcceptDrop;
		public FileDropHandler OnFileDrop;
        /// <summary>
        /// Raised by WillExpandItem for directory nodes only. Nothing in this class loads children
        /// itself, so CountChildren, GetChild and RowsInColumn work from whatever Children holds
        /// once the handlers return.
        /// </summary>
        public event ExpandItemHandler ExpandItem;
        public EventHandler OnCellMenuItemClick;

		/// <summary>
		/// If this is still null when rootItem is first read, a "/" directory node replaces it.
		/// </summary>
		public AirFileNode RootNode { get; set; }
        AirDevice _device;
        NSBrowser _browser;
        PreviewViewController _previewViewController;
        /// <summary>
        /// Taken from the root node in the longer constructor, or adopted later in WillExpandItem
        /// or loadRootNode if still null; WillDisplayCell dereferences it without a null check.
        /// </summary>
        AirFileAdapter _fileAdapter;
        /// <summary>
        /// Loaded on the first getLockIcon call and reused for every later lock overlay.
        /// </summary>
        NSImage _lockImage;

        /// <summary>
        /// Registers this object as the browser's delegate and turns off the focus ring; the longer
        /// constructor chains here before setting its own fields.
        /// </summary>
        public FileBrowserViewDelegate(NSBrowser browser) {
            _browser = browser;
            _browser.Delegate = this;
            _browser.FocusRingType = NSFocusRingType.None;
        }

        /// <summary>
        /// The adapter is copied only when both the root node and its Adapter are non-null;
        /// otherwise _fileAdapter stays unset until a node supplies one.
        /// </summary>
        public FileBrowserViewDelegate(NSBrowser browser,AirFileNode rootNode,
            ExpandItemHandler expanditemCallback,
            AcceptDropHandler accectdropCallback,
            FileDropHandler fileDropCallback,
            AirDevice device):this(browser)
        {
            ExpandItem = expanditemCallback;
            OnAcceptDrop = accectdropCallback;
            OnFileDrop = fileDropCallback;
            RootNode = rootNode;
            _device = device;
            if (rootNode != null&&rootNode.Adapter!=null) {
                _fileAdapter = rootNode.Adapter;
            }
        }

		public override NSObject RootItemForBrowser(NSBrowser browser)
		{
            return rootItem;
		}

        /// <summary>
        /// Raised from SelectionIndexesForProposedSelection with the column and the proposed
        /// indexes. The method returns the proposed indexes unchanged, so a handler can observe the
        /// selection but the return value ignores anything it does with the args.
        /// </summary>
        public EventHandler<SelectionShouldChangeEventArg> SelectionDidChanged;
        public override NSIndexSet SelectionIndexesForProposedSelection(NSBrowser browser, NSIndexSet proposedSelectionIndexes, nint inColumn)
		{
            SelectionShouldChangeEventArg args = new SelectionShouldChangeEventArg(inColumn,proposedSelectionIndexes);
            if (SelectionDidChanged != null)
            {
                SelectionDidChanged(browser, args);
            }
            return proposedSelectionIndexes;
		}

        /// <summary>
        /// On first read with no RootNode, builds a "/" directory node carrying the current adapter
        /// and immediately asks for its expansion at column 0, so the first access to the root also
        /// starts its load.
        /// </summary>
        NSObject rootItem {
			get
			{
                if (RootNode == null)
                {
                    
                    RootNode = new AirFileNode("/",AndroidFileTypes.Directory,true){
						Adapter=_fileAdapter
                    };
                    WillExpandItem("RootItemForBrowser",RootNode, 0);
                }
                return RootNode;
			}
        }


        /// <summary>
        /// Declares the pasteboard as holding a file promise instead of real paths. The nodes
        /// behind the dragged rows are only collected later, in PromisedFilesDroppedAtDestination,
        /// once a drop folder is known.
        /// </summary>
        public override bool WriteRowsWithIndexesToPasteboard(NSBrowser browser, NSIndexSet rowIndexes, nint column, NSPasteboard pasteboard)
		{
            var arr = NSArray.FromStrings("");
            pasteboard.DeclareTypes(new string[] { NSPasteboard.NSFilesPromiseType.ToString() }, null);
            pasteboard.SetPropertyListForType(arr, NSPasteboard.NSFilesPromiseType.ToString());
			return true;
		}

		/// <summary>
		/// Gathers the node at each dragged row of the given column, casting each index to int, and
		/// passes the nodes with the destination folder URL to OnFileDrop. The handler does any
		/// transfer.
		/// </summary>
		public override string[] PromisedFilesDroppedAtDestination(NSBrowser browser, NSUrl dropDestination, NSIndexSet rowIndexes, nint column)
		{
            List<AirFileNode> nodes = new List<AirFileNode>();
            foreach (uint index in rowIndexes) {
                nodes.Add(browser.GetItem((int)index, column) as AirFileNode);
            }
            if (OnFileDrop != null) {
                OnFileDrop(browser,new FileDropEventArg(dropDestination,nodes));
            }
			return new string[] { "" };
		}

		/// <summary>
		/// Refuses a drop with no row or no column (-1) and offers Copy otherwise. The ref
		/// arguments are never retargeted.
		/// </summary>
		public override NSDragOperation ValidateDrop(NSBrowser browser, NSDraggingInfo info, ref nint row, ref nint column, ref NSBrowserDropOperation dropOperation)
		{
            if (row == -1 || column == -1)
            {
				return NSDragOperation.None;
            }
            return NSDragOperation.Copy;
		}

        /// <summary>
        /// Collects local paths from the "public.file-url" string of each dragged pasteboard item.
        /// It then picks a target node from the drop position and passes it to OnAcceptDrop if
        /// accectDrop allows the target.
        /// </summary>
        public override bool AcceptDrop(NSBrowser browser, NSDraggingInfo info, nint row, nint column, NSBrowserDropOperation dropOperation)
        {
            AcceptDropEventArg args = null;
            // A column of -1 leaves args null, so the drop is refused.
            if (column != -1)
            {
                List<string> files = new List<string>();
                // An error while reading the pasteboard is only logged, and any paths already
                // collected are still used.
                try {
                    foreach (NSPasteboardItem pasteboardItem in info.DraggingPasteboard.PasteboardItems)
                    {

                        string UrlString = pasteboardItem.GetStringForType("public.file-url");
                        if (UrlString.IsNotEmpty())
                        {
                            NSUrl url = NSUrl.FromString(UrlString);
                            files.Add(url.Path);

                        }
                    }
                } catch (Exception ex) {
                    Log.Warning(ex.ToString(), "FileBrowserViewDelegate.AcceptDrop");
                }
                // A target is chosen only when OnAcceptDrop is set. Without a handler, args stays
                // null and the method returns false.
                if (OnAcceptDrop != null)
                {
                    var current = browser.GetItem(row, column) as AirFileNode;
                    if (current != null)
                    {
                        // Dropping on a directory targets that directory. Dropping on a file
                        // targets the file's parent, the folder that holds it.
                        if (current.IsDirectory)
                        {
                            args = new AcceptDropEventArg(current,column, files, FileNodeLoadFromEnum.BrowserView);
                        }
                        else
                        {
                            args = new AcceptDropEventArg(current.Parent, column, files, FileNodeLoadFromEnum.BrowserView);
                        }
                    }
                    else if (row != 0)
                    {
                        row -= 1;
                        current = browser.GetItem(row, column) as AirFileNode;
                        if (current != null)
                        {
                            args = new AcceptDropEventArg(current.Parent, column, files, FileNodeLoadFromEnum.BrowserView);
                        }
                        // Root fallback: applies only in column 0, when the stepped-back row is 0
                        // and still has no node, such as a drop at row 1 of an empty first column.
                        if (column == 0 && row == 0 && current == null)
                        {
                            args = new AcceptDropEventArg(RootNode, column, files, FileNodeLoadFromEnum.BrowserView);
                        }
                    }
                    else if (column != 0)
                    {
                        column -= 1;
                        row = browser.SelectedRow(column);
                        if (row != -1)
                        {
                            current = browser.GetItem(row, column) as AirFileNode;
                            if (current != null)
                            {
                                args = new AcceptDropEventArg(current, column, files, FileNodeLoadFromEnum.BrowserView);
                            }
                        }

                        if (column == 0 && row == 0 && current == null)
                        {
                            args = new AcceptDropEventArg(RootNode, column, files, FileNodeLoadFromEnum.BrowserView);
                        }
                    }
                    else
                    {
                        // Row 0 of an empty column 0 drops straight into the root.
                        args = new AcceptDropEventArg(RootNode, column, files, FileNodeLoadFromEnum.BrowserView);
                    }
                }


            }
            if (args == null)
            {
                return false;
            }
            if (accectDrop(args))
            {
                if (OnAcceptDrop != null)
                {
                    OnAcceptDrop(browser, args);
                    
                    return true;
                }
                    
            }
            return false;
        }



        /// <summary>
        /// Refuses a drop on a root node whose Name matches "#myfavorite#" or "#search#" by
        /// Compare, and on any read-only node. Everything else is accepted.
        /// </summary>
        bool accectDrop(AcceptDropEventArg args) {
            bool ishow = false;

            AirFileNode item = args.Item as AirFileNode;
            if (item.IsRoot) {
                if (item.Name.Compare("#myfavorite#") || item.Name.Compare("#search#"))
                {
                    ishow = false;
                    return ishow;
                }
            }
            if (item.IsReadOnly)
            {
                ishow = false;
            }
            else {
                ishow = true;
            }
            return ishow;
        }

        /// <summary>
        /// Asks for a load only when the node has never been loaded (IsLoad has no value) and has
        /// no children. The column is the selected column plus one, clamped to at least 0 and
        /// forced to 0 for the root; with nothing selected, -1 + 1 gives column 0. Any exception,
        /// including one from an item that is not an AirFileNode, yields 0.
        /// </summary>
        public override nint CountChildren(NSBrowser browser, NSObject item)
        {
            try
            {
                if (item == null)
                {
                    return 0;
                }
                AirFileNode node = item as AirFileNode;
                if (!node.IsLoad.HasValue && node.Children.Count == 0)
                {
                    var column = browser.SelectedColumn() + 1;
                    if (column < 0) {
                        column = 0;
                    }
                    if (node.IsRoot) {
                        column = 0;
                    }
                    WillExpandItem("CountChildren",node, column);
                }
                return node.Children.Count;
            }
            catch (Exception ex) {
                Console.WriteLine("CountChildren.ex = " + ex.StackTrace);
                return 0;
            }
        }

		/// <summary>
		/// Returns null for a null item, for index -1, and for an index past the end of Children.
		/// </summary>
		public override NSObject GetChild(NSBrowser browser, nint index, NSObject item)
		{
            try {
                if (item == null || index==-1)
                {
                    Console.WriteLine("GetChild->item={0},index={1}",item,index);
                    return null;
                }
                var node = item as AirFileNode;
                // A load is asked for when the first child is fetched and IsLoad is null or true,
                // and the root is excluded. This can fire on each pass over the children, so
                // ExpandItem handlers need to tolerate repeats.
                if (index == 0 && node.IsLoad != false && !node.IsRoot)
				{
                    WillExpandItem("GetChild", node, browser.SelectedColumn() + 1);
				}
                if (index >= node.Children.Count)
				{
                    System.Console.WriteLine("tbBrowserVuewDelegate.GetChild is null");
					return null;
				}
				return node.Children[(int)index];
            }
            catch (Exception ex) {
                System.Console.WriteLine("tbBrowserVuewDelegate.GetChild.ex ->" + ex.StackTrace);
                return null;
            }
		}

        /// <summary>
        /// Rows are the shared file row height plus 2 points.
        /// </summary>
        public override nfloat RowHeight(NSBrowser browser, nint row, nint columnIndex)
		{
            return CommonSetting.FileRowHeight+2;
		}

		/// <summary>
		/// Walks from RootNode down the first selected row of each earlier column. It returns false
		/// only when some earlier column yields a null index set, and true otherwise.
		/// </summary>
		public override bool IsColumnValid(NSBrowser sender, nint column)
		{
            var item = RootNode;
            for (int i = 0; i < column; i++) {

                var indexset = _browser.SelectedRowIndexes(i);
                if (indexset == null) {
                    return false;
                }
                item = item.Children[(int)indexset.FirstIndex];
            }
			return true;
		}

		/// <summary>
		/// An item is a leaf only if it is an AirFileNode that is not a directory; null and other
		/// objects are never leaves.
		/// </summary>
		public override bool IsLeafItem(NSBrowser browser, NSObject item)
		{
            if (item == null) {
                return false;
            }
            var node = item as AirFileNode;
            return node != null && !node.IsDirectory;
		}

		/// <summary>
		/// The browser's object value for a node is its FullName. The visible cell title is set
		/// separately to Name in WillDisplayCell.
		/// </summary>
		public override NSObject ObjectValueForItem(NSBrowser browser, NSObject item)
		{
            try
			{
                if (item == null) {
                    return null;
                }
                AirFileNode node = item as AirFileNode;
                if (node != null) {
                    return new NSString(node.FullName);
                }
                return null;
			}
			catch (Exception ex) {
                Console.WriteLine("ObjectValueForItem->{0}", ex.ToString());
                return null;
			}
		}

        /// <summary>
        /// Composes a new 32x32 image: the original icon is scaled to fill it, then the lock is
        /// drawn at its own size in the bottom-right corner, with 16x16 used if the lock reports an
        /// empty size. For a 16x16 lock the x offset is 32 - 16 = 16. On any exception the original
        /// icon is returned unchanged.
        /// </summary>
        NSImage getLockIcon(NSImage displayIcon) {
            NSImage icon = displayIcon;
            try
            {
                CGSize iconsize = displayIcon.Size;
                CGSize lockimgsize = CGSize.Empty;
                CGSize icsize = new CGSize(32, 32);
                icon = new NSImage(icsize);
                if (_lockImage == null)
                {
                    _lockImage = NSImage_Extension.LocalImage("icon_lock.png");
                }
                lockimgsize = _lockImage.Size;
                if (lockimgsize.IsEmpty)
                {
                    lockimgsize = new CGSize(16, 16);
                }
                icon.LockFocus();
                displayIcon.DrawInRect(new CGRect(new CGPoint(0, 0), icsize),
                     new CGRect(new CGPoint(0, 0), iconsize), NSCompositingOperation.SourceOver, 1);
                _lockImage.Draw(new CGPoint(icsize.Width - lockimgsize.Width, 0),
                    new CGRect(new CGPoint(0, 0), lockimgsize),
                    NSCompositingOperation.SourceOver, 1);
                icon.UnlockFocus();
            }
            catch (Exception ex) {
                icon = displayIcon;
                Log.Warning(ex.ToString(), "getLockIcon");
            }
            return icon;
        }
		/// <summary>
		/// Finds the node from ParentNodeForColumn(column) and the row, and returns silently when
		/// the parent is missing or the row is -1 or past the end. Otherwise it sets icon, title,
		/// editability and a 13-point font on the cell and builds a fresh context menu for it.
		/// Errors are logged, not thrown.
		/// </summary>
		public override void WillDisplayCell(NSBrowser sender, NSObject cell, nint row, nint column)
		{
            try
            {
				using (var pool = new NSAutoreleasePool())
				{
					var parentNode = ParentNodeForColumn(column);
					if (parentNode == null)
					{
						Console.WriteLine("WillDisplayCell->parentNode == null");
						return;
					}
					if (row >= parentNode.Children.Count || row == -1)
					{
						Console.WriteLine("WillDisplayCell->row >= parentNode.Children.Count={0},row={1}",parentNode.Children.Count,row);
						return;
					}
					if (parentNode.Children == null)
					{
						Console.WriteLine("WillDisplayCell->parentNode.Children == null");
						return;
					}
					AirFileNode node = parentNode.Children[(int)row];
					// Search and favorite modes come from the root's DataSource. isFavoriteFolde
					// is true for direct children of a root.
					bool isSearch = (node.Root.DataSource != null && node.Root.DataSource.IsSearchMode);
                    bool isFavorite = (node.Root.DataSource != null && node.Root.DataSource.IsFavoriteMode);
					bool isAllowCurd = false;
					var isFavoriteFolde = (node.Parent != null && node.Parent.IsRoot);
                    var allowEdit = _fileAdapter.IsAllowEdit(node);
                    var isFile = node.FileType == AndroidFileTypes.File;
					// Cell editing, and the cut, paste, delete, edit and rename items, all follow
					// CanWrite, except that top-level entries in favorite mode are forced
					// read-only below.
					isAllowCurd = node.CanWrite;


					FileBrowserCell Browsercell = cell as FileBrowserCell;
					Browsercell.StringValue = "";
					Browsercell.DisplayIcon = null;
					if (isFavoriteFolde && isFavorite)
					{
						//Is myfavorite folder
						isAllowCurd = false;
					}

					// The lock overlay depends on IsReadOnly alone, independent of the
					// CanWrite-based editing flag.
					Browsercell.DisplayIcon = node.DisplayIcon;
					if (node.IsReadOnly)
					{
						// is read only
						Browsercell.DisplayIcon = getLockIcon(Browsercell.DisplayIcon);
					}


					Browsercell.StringValue = node.Name;
					Browsercell.Editable = isAllowCurd;
					Browsercell.LineBreakMode = NSLineBreakMode.TruncatingMiddle;
					// Keeps the cell's current font face but forces size 13.
					Browsercell.Font = NSFont.FromFontName(Browsercell.Font.FontName, 13);


					var selectedColumn = sender.SelectedColumn();
					var selCount = 0;
					if (selectedColumn != -1)
					{
                        // about menuitem
						selCount = (int)sender.SelectedRowIndexes(sender.SelectedColumn()).Count;
					}


					// Every item carries a number and an action string such as "cut" or
					// "paste_browser". Numbers repeat (0 is used for both "upper" and
					// "show-listview"), so the string is what tells the items apart. All clicks go
					// to fileOperate_MenuItemClick.
					tbNSMenu scellmenu = new tbNSMenu(Browsercell);                   
       
					// In search mode, nodes whose parent compares equal to the root get an item
					// for opening their containing folder.
					if (isSearch && node.Parent.CompareTo(node.Root)) {             
						scellmenu.AddItem(new tbNSMenuItem("File_Display_Upper_Folder_MenuItem_Title".LocalString(), fileOperate_MenuItemClick,0,"upper"));                 
                    }
					if (isAllowCurd)
					{
                        scellmenu.AddItem(new tbNSMenuItem("File_Cut_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, 1,"cut"));
					}

					scellmenu.AddItem(new tbNSMenuItem("File_Copy_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, 2,"copy"));
					if (isAllowCurd)
					{
						// Paste is offered only for writable nodes and a non-empty clipboard: with
						// more than one item its title is formatted with the count, with exactly
						// one it uses the plain title.
						if (_fileAdapter.Clipboard.Count > 1)
						{
                            scellmenu.AddItem(new tbNSMenuItem(String.Format("File_Paste_More_MenuItem_Title".LocalString(), _fileAdapter.Clipboard.Count), fileOperate_MenuItemClick, 3,"paste_browser"));
						}
						else if (_fileAdapter.Clipboard.Count == 1)
						{
                            scellmenu.AddItem(new tbNSMenuItem("File_Paste_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, 3,"paste_browser"));
						}
					}
					if (isAllowCurd)
					{
						scellmenu.AddItem(new tbNSMenuItem("File_Delete_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, 4,"delete"));
                    }
                    // Edit also needs the adapter's IsAllowEdit approval and a node of type File.
                    if (isAllowCurd && allowEdit && isFile) {
                        scellmenu.AddItem(new tbNSMenuItem("File_Edit_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, 8, "edit"));
                    }
					if (isAllowCurd)
					{
						scellmenu.AddItem(NSMenuItem.SeparatorItem);
                        scellmenu.AddItem(new tbNSMenuItem("File_Rename_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, 7, "rename_browser"));
					}
					scellmenu.AddItem(NSMenuItem.SeparatorItem);
                    // The show-mode submenu lists the list view unchecked and the browser view
                    // checked.
                    String showMode = "File_ShowMode_MenuItem_Title".LocalString();
                    tbNSMenuItem menumode = new tbNSMenuItem(showMode, fileOperate_MenuItemClick,5,"showmode");
					scellmenu.AddItem(menumode);

					NSMenu modeitem = new NSMenu();
					// File list view
                    tbNSMenuItem fileList = new tbNSMenuItem("File_ShowList_MenuItem_Title".LocalString(), fileOperate_MenuItemClick,0,"show-listview", NSCellStateValue.Off);

                    modeitem.AddItem(fileList);
					// File browser
                    tbNSMenuItem fileBrowser = new tbNSMenuItem("File_ShowBrowser_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, 1,"show-browserview", NSCellStateValue.On);
                    modeitem.AddItem(fileBrowser);

					menumode.Submenu = modeitem;
					// Refresh is left out in search and favorite modes.
					if (!isSearch && !isFavorite)
					{
						scellmenu.AddItem(NSMenuItem.SeparatorItem);
                        scellmenu.AddItem(new tbNSMenuItem("File_Refresh_MenuItem_Title".LocalString(), fileOperate_MenuItemClick, 6, "refresh"));
					}
					Browsercell.Menu = scellmenu.ToHiddenSeparator();

				}

            } 
            catch (Exception ex) {
                Log.Warning(ex.ToString(), "tbBrowserVuewDelegate.WillDisplayCell");
            }
		}

        /// <summary>
        /// Forwards the clicked menu item as sender, with the original EventArgs, to
        /// OnCellMenuItemClick if one is set.
        /// </summary>
        void fileOperate_MenuItemClick (object sender, EventArgs e)
		{
            if (OnCellMenuItemClick != null) {
                OnCellMenuItemClick(sender,e);
            }
		}


		/// <summary>
		/// One preview controller is created lazily and reused for every leaf. The method returns
		/// null while no column is selected; otherwise it refreshes the controller with the item
		/// and the device.
		/// </summary>
		public override NSViewController PreviewViewControllerForLeafItem(NSBrowser browser, NSObject item)
		{
            
            if (_previewViewController == null) {
                _previewViewController = new PreviewViewController();
            }
            if (browser.SelectedColumn() == -1)
            {
                return null;
            }
            AirFileNode vitem = item as AirFileNode;
            _previewViewController.Refresh(vitem,_device);
            return _previewViewController;
		}

		/// <summary>
		/// Asks for a load every time unless IsLoad is false, then reports the current Children
		/// count. A missing parent node or any exception gives 0 rows.
		/// </summary>
		public override nint RowsInColumn(NSBrowser sender, nint column)
		{
            try {
                
                var node = ParentNodeForColumn(column);
                if (node != null)
                {
                    if (node.IsLoad != false)
                    {
                        WillExpandItem("RowsInColumn",node, column);
                    }

                    return node.Children.Count;
                }
                else {
                    return 0;
                }


            }
            catch (Exception ex)
            {
                Console.WriteLine("tbBrowserVuewDelegate.RowsInColumn.ex = " + ex.StackTrace);
                return 0;
            }
		}




        /// <summary>
        /// Starts at the root and, for each column before the requested one, steps into the child
        /// at that column's first selected row. For column 2 that means root, then the child picked
        /// in column 0, then its child picked in column 1. A node with no children stays put, and
        /// any exception, such as a column with no selection, returns null.
        /// </summary>
        AirFileNode ParentNodeForColumn(nint column) {
			try
			{
                var parentNode = rootItem as AirFileNode;
				for (int i = 0; i < column; i++)
				{
					var indexset = _browser.SelectedRowIndexes(i);
                    if (parentNode.Children.Count > 0) {
                        parentNode = parentNode.Children[(int)indexset.FirstIndex];
                    }

				}
				return parentNode ;
			}
			catch (Exception ex)
			{
				Console.WriteLine("tbBrowserVuewDelegate.ParentNodeForColumn.ex = " + ex.StackTrace);
                return null;
			}
        }

        /// <summary>
        /// Returns -1 when the item's FullName does not contain the root's FullName under
        /// ContainsEx. Otherwise the column is the Indent difference, so a root at indent 1 and an
        /// item at indent 3 give column 2.
        /// </summary>
        public int ItemAtColumn(AirFileNode item) {
            int column = -1;
            if (!item.FullName.ContainsEx(RootNode.FullName, false)) {
                return column;
            }
            column = item.Indent - RootNode.Indent;
            return column;
        }


        /// <summary>
        /// Detaches each node that FindNode locates by FullName from its parent's Children. Nodes
        /// not found, and the root, are skipped. The browser is not reloaded here.
        /// </summary>
        public void RemoveNodes(List<AirFileNode> items) {
            foreach (AirFileNode fileitem in items) {
                RemoveNode(fileitem);
            }
        }

        public void RemoveNode(AirFileNode item) {
            var node = RootNode.FindNode(item.FullName, true);
            if (node != null&&node.Parent!=null)
            {
                node.Parent.Children.Remove(node);
            }
        }

        /// <summary>
        /// Acts only on directory nodes, adopting the item's adapter if none is set. It sets
        /// CurrentExpandItem before raising ExpandItem, so handlers can read it. CallFrom is
        /// prefixed with the class name, for example "FileBrowserViewDelegate.GetChild".
        /// </summary>
        public void WillExpandItem(string CallFrom,AirFileNode item,nint column)
        {
			AirFileNode node = item;

			if (node != null && node.IsDirectory)
			{
                if (_fileAdapter == null)
                    _fileAdapter = item.Adapter;
                if (_fileAdapter != null)
                {
                    _fileAdapter.CurrentExpandItem = item;
                }
                if (ExpandItem != null)
                {
                   
                    ExpandItem(_browser,new ExpandItemEventArgs() {
						Item = node,
                        CallFrom = String.Format("FileBrowserViewDelegate.{0}",CallFrom),
						Column = column,
                        LoadFrom = FileNodeLoadFromEnum.BrowserView
					});
                }

			}


        }


        /// <summary>
        /// Sets the root, adopting its adapter if none is held, then reloads column zero through
        /// Clear. Exceptions are only logged.
        /// </summary>
        void loadRootNode(AirFileNode rootnode)
        {
            try
            {
                if (_fileAdapter == null)
                    _fileAdapter = rootnode.Adapter;
                RootNode = rootnode;
                this.Clear();
            }
            catch (Exception ex)
            {
                Console.WriteLine("LoadRootNode.ex = " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reloads every column from 0 up to and including LastColumn.
        /// </summary>
        public void ReloadData() {
            _browser.ReloadColumn(0);
            // Column 0 is reloaded first. The loop runs up to and including LastColumn.
            for (int i = 1; i <= _browser.LastColumn; i++)
            {
                _browser.ReloadColumn(i);
            }

        }

        public void ReloadData(int column)
        {
            _browser.ReloadColumn(column);
        }

        /// <summary>
        /// Refreshes the preview only if one has been created by PreviewViewControllerForLeafItem.
        /// </summary>
        public void RefreshPrevview() {
            if (_previewViewController != null)
            {
                _previewViewController.Refresh();
            }
        }

        public void Reload(AirFileNode rootNode) {
            RootNode = rootNode;
            loadRootNode(RootNode);
        }

        /// <summary>
        /// Loads and reloads column zero so the browser re-reads from the root. Exceptions are
        /// logged only.
        /// </summary>
        public void Clear() {
            try
            {
                _browser.LoadColumnZero();
                _browser.ReloadColumn(0);
            }
            catch (Exception ex) {
                Console.WriteLine("FileBrowserDelegate.Clear->{0}",ex.ToString());
            }
        }
    }
}
