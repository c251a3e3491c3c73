/*
 * Drives an NSOutlineView of AirFileNode items. It builds row and cell views per column, loads
 * directory nodes on expansion through the ExpandItem event, and sorts the tree when a column
 * header is clicked. The data source is not stored here: DataSource and RootNode read and write
 * the outline view's own data source, so both are null until one is attached. Expansion runs
 * ItemWillExpand, then LoadNode, then ExpandItem, while ItemDidExpand and ItemDidCollapse copy the
 * expanded state onto the node. Sorting maps a column to a field, works out the direction, sorts
 * the root, reloads and raises SortDescriptorChanged, and a reloadData flag keeps the ReloadData
 * methods from re-entering a running reload.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    /// <summary>
    /// Payload of the ExpandItem event; the constructor sets row and column to -1 and the load
    /// origin to None until the raiser fills them.
    /// </summary>
    public class ExpandItemEventArgs : EventArgs
    {
        public NSObject Item { get; set; }

        public nint Row { get; set; }

        public nint Column { get; set; }

        public string CallFrom { get; set; }

        public FileNodeLoadFromEnum LoadFrom { get; set; }

        public Action Action { get; set; }

        public ExpandItemEventArgs() : base()
        {
            this.LoadFrom = FileNodeLoadFromEnum.None;
            this.CallFrom = "";
            this.Row = -1;
            this.Column = -1;
            this.Action = null;
        }

        public override string ToString()
        {
            // Reads the item's Name through an AirFileNode cast, so it expects Item to hold a
            // node.
            return string.Format("[ExpandItemEventArgs: Item={0}, Row={1}, Column={2}, CallFrom={3}, LoadFrom={4}]"
                , (Item as AirFileNode).Name, Row, Column, CallFrom, LoadFrom);
        }
    }
    public class FileOutlineViewDelegate : NSOutlineViewDelegate
    {
        #region Event Declare
        /// <summary>
        /// Raised by LoadNode for each directory being loaded; with no handler attached, LoadNode
        /// raises nothing.
        /// </summary>
        public event ExpandItemHandler ExpandItem;
        public event EventHandler SortDescriptorChanged;
        public event EventHandler<SelectionShouldChangeEventArg> SelectedChanged;
        #endregion
        public nint RowHeight { get; set; }

        public nint GroupRowHeight { get; set; }

        /// <summary>
        /// Chooses between a TBTableRowView and a plain NSTableRowView in RowViewForItem.
        /// </summary>
        public bool IsCustomRowView { get; set; }

        public AirFileNode LastItemOfAfterDelete { get; set; }

        public AirFileNode LastRootNode { get; set; }

        public NSOutlineView OutlineView { get; set; }

        /// <summary>
        /// Passes through to the attached data source's root; reads give null and writes are
        /// dropped when no FileOutlineViewDataSource is attached.
        /// </summary>
        public AirFileNode RootNode
        {
            get
            {
                if (DataSource != null)
                {
                    return DataSource.RootNode;
                }
                return null;
            }
            set
            {
                if (DataSource != null)
                {
                    DataSource.RootNode = value;
                }
            }
        }

        /// <summary>
        /// Null when nothing is selected (SelectedRow is -1) or when the selected row's item is not
        /// a node.
        /// </summary>
        public AirFileNode SelectedItem
        {
            get
            {
                AirFileNode selectedItem = null;
                if (OutlineView.SelectedRow != -1)
                {
                    selectedItem = OutlineView.ItemAtRowEx(OutlineView.SelectedRow) as AirFileNode;
                }
                return selectedItem;
            }
        }
        /// <summary>
        /// Forwards every selection change as SelectedChanged, with the outline view as sender and
        /// its current selected row, which is -1 when the selection was cleared.
        /// </summary>
        public override void SelectionDidChange(NSNotification notification)
        {
            SelectionShouldChangeEventArg e = new SelectionShouldChangeEventArg() { NewSelectedRow = (int)OutlineView.SelectedRow };
            if (SelectedChanged != null)
            {
                SelectedChanged(OutlineView, e);
            }
        }


        /// <summary>
        /// Counts only the root's direct children, not the visible rows of expanded directories.
        /// </summary>
        public int RowCount
        {
            get
            {
                if (RootNode != null)
                {
                    return RootNode.Children.Count;
                }
                return 0;
            }
        }

        /// <summary>
        /// Setting attaches the source to the outline view and, the first time a source with a root
        /// arrives, remembers that root's adapter; with no outline view the set does nothing.
        /// </summary>
        public FileOutlineViewDataSource DataSource
        {
            get
            {
                if (OutlineView != null)
                {
                    return (OutlineView.DataSource as FileOutlineViewDataSource);
                }
                return null;
            }
            set
            {
                if (OutlineView != null)
                {
                    OutlineView.DataSource = value;
                    if (fileAdapter == null && value.RootNode != null)
                    {
                        fileAdapter = value.RootNode.Adapter;
                    }
                }
            }
        }

        public bool AllowsColumnSort { get; set; } = true;

        #region Contructors
        public FileOutlineViewDelegate(NSOutlineView outlineview)
        {
            OutlineView = outlineview;
            // The focus ring is turned off as soon as the delegate is bound to its outline view.
            OutlineView.FocusRingType = NSFocusRingType.None;
        }

        public FileOutlineViewDelegate(NSOutlineView outlineview, ExpandItemHandler expanditemCallback)
            : this(outlineview)
        {
            this.ExpandItem = expanditemCallback;
        }

        /// <summary>
        /// Ignores non-directories and nodes whose AllowExpandItem is false. For a directory it
        /// records the adapter, taking it from the node if none is known yet, tells it which item
        /// is expanding, then raises ExpandItem. A node not yet loaded is reloaded before the
        /// event. Errors only go to the console.
        /// </summary>
        public void LoadNode(AirFileNode item, string fromModule)
        {
            try
            {
                if (!item.AllowExpandItem)
                {
                    return;
                }
                if (item.IsDirectory)
                {
                    if (fileAdapter == null)
                    {
                        fileAdapter = item.Adapter;
                    }
                    if (fileAdapter != null)
                    {
                        fileAdapter.CurrentExpandItem = item;
                    }
                    if (ExpandItem != null)
                    {
                        if (item.IsLoad == false)
                        {
                            // RowForItem is -1 when the node has no row, e.g. the root, so the
                            // whole view is reloaded instead of just that item and its children.
                            if (OutlineView.RowForItem(item) != -1)
                            {
                                OutlineView.ReloadItem(item, true);
                            }
                            else
                            {
                                OutlineView.ReloadData();
                            }
                            ExpandItem(OutlineView, new ExpandItemEventArgs()
                            {
                                CallFrom = "FileOutlineViewDelegate.LoadNode",
                                Item = item,
                                LoadFrom = FileNodeLoadFromEnum.OutlineView
                            });
                        }
                        else
                        {
                            ExpandItem(OutlineView, new ExpandItemEventArgs()
                            {
                                CallFrom = "FileOutlineViewDelegate.LoadNode",
                                Item = item,
                                LoadFrom = FileNodeLoadFromEnum.OutlineView
                            });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("tbOutlineViewDelegate.WillExpandItem.ex = " + e.Message);
            }
        }

        #endregion
        /// <summary>
        /// Full refresh: reloads the view, loads the root through LoadNode, then reapplies the
        /// header's current sort. It sets the reloadData flag for the duration so nested ReloadData
        /// calls return at once, but it does not check the flag itself.
        /// </summary>
        public void Reload()
        {
            if (DataSource == null || DataSource.RootNode == null)
            {
                return;
            }
            reloadData = true;
            OutlineView.ReloadData();
            LoadNode(DataSource.RootNode, "Reload");
            Sort();
            reloadData = false;
        }
        /// <summary>
        /// Adapter of the tree, taken from the first data source or node that supplies one, and
        /// told which item is expanding.
        /// </summary>
        AirFileAdapter fileAdapter;
        #region NSOutlineViewDelegate Methods
        /// <summary>
        /// Re-entry guard shared by Reload and both ReloadData methods.
        /// </summary>
        bool reloadData = false;

        public override void DidClickTableColumn(NSOutlineView outlineView, NSTableColumn tableColumn)
        {
            Sort(tableColumn);
        }
        /// <summary>
        /// Case-insensitively, identifier "modifytime" sorts by modified date, "size" by size, and
        /// any other column by name. GetSortMode picks the direction and records it on the view
        /// before the root is sorted and the view reloaded.
        /// </summary>
        public void Sort(NSTableColumn tableColumn)
        {
            AirFileNodeSortEnum sortField = AirFileNodeSortEnum.Name;
            switch (tableColumn.Identifier.ToLower())
            {
                case "modifytime":
                    sortField = AirFileNodeSortEnum.ModifiedDate;
                    break;
                case "size":
                    sortField = AirFileNodeSortEnum.Size;
                    break;
                default:
                    break;
            }
            SortMode_Enum mode = GetSortMode(tableColumn, sortField, null);
            DataSource.RootNode.Sort(sortField, mode);
            OutlineView.ReloadData();
            if (SortDescriptorChanged != null)
            {
                SortDescriptorChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Same steps as the single-argument Sort, except that the field comes from the header
        /// cell's identifier and the direction from that cell's SortAscending flag.
        /// </summary>
        public void Sort(NSTableColumn tableColumn, TBTableHeaderCell headerCell)
        {
            AirFileNodeSortEnum sortField = AirFileNodeSortEnum.Name;
            switch (headerCell.Identifier.ToLower())
            {
                case "modifytime":
                    sortField = AirFileNodeSortEnum.ModifiedDate;
                    break;
                case "size":
                    sortField = AirFileNodeSortEnum.Size;
                    break;
                default:
                    break;
            }
            SortMode_Enum mode = GetSortMode(tableColumn, sortField, headerCell);
            DataSource.RootNode.Sort(sortField, mode);
            OutlineView.ReloadData();
            if (SortDescriptorChanged != null)
            {
                SortDescriptorChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Reapplies the sort of the header cell that the custom header view marks as current, by
        /// finding the column with the same identifier. Does nothing with a plain header view or no
        /// current cell, and logs any failure.
        /// </summary>
        public void Sort()
        {
            try
            {
                var headerView = OutlineView.HeaderView.ToObject<TBTableHeaderView>();
                if (headerView != null && headerView.CurrentSortHeaderCell != null)
                {
                    var identifier = headerView.CurrentSortHeaderCell.Identifier;
                    foreach (var tc in OutlineView.TableColumns())
                    {
                        if (tc.Identifier.Compare(identifier))
                        {
                            Sort(tc, headerView.CurrentSortHeaderCell);
                            break;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "FileOutlineViewDelegate.Sort");
            }

        }
        /// <summary>
        /// Takes the direction from the given header cell if there is one, else from the column's
        /// own TBTableHeaderCell, else from the view's first sort descriptor. The first two give
        /// Desc when SortAscending is true and Asc otherwise. The last gives Asc unless the first
        /// descriptor has this key and is ascending, so repeated clicks on a plain "size" column go
        /// Asc, Desc, Asc.
        /// </summary>
        public SortMode_Enum GetSortMode(NSTableColumn tableColumn, AirFileNodeSortEnum sortField, TBTableHeaderCell headerCell)
        {
            SortMode_Enum mode = SortMode_Enum.Asc;
            // The key joins column and field, e.g. "size|Size", so a descriptor only matches the
            // same column sorted by the same field.
            string key = string.Format("{0}|{1}", tableColumn.Identifier, sortField.ToString());
            if(headerCell != null)
            {
                if (headerCell.SortAscending == true)
                {
                    mode = SortMode_Enum.Desc;
                }
                else
                {
                    mode = SortMode_Enum.Asc;
                }
            }
            else
            {
                if(tableColumn.HeaderCell.IsEqualOrSubclassOf<TBTableHeaderCell>())
                {
                    if (tableColumn.HeaderCell.ToObject<TBTableHeaderCell>().SortAscending == true)
                    {
                        mode = SortMode_Enum.Desc;
                    }
                    else
                    {
                        mode = SortMode_Enum.Asc;
                    }
                }
                else
                {
                    if (OutlineView.SortDescriptors.Length == 0 || OutlineView.SortDescriptors[0].Key.Compare(key) == false)
                    {
                        mode = SortMode_Enum.Asc;
                    }
                    else
                    {
                        if (OutlineView.SortDescriptors[0].Ascending)
                        {
                            mode = SortMode_Enum.Desc;
                        }
                        else
                        {
                            mode = SortMode_Enum.Asc;
                        }
                    }
                }

            }
            // Storing the chosen direction as the view's only descriptor gives the next call
            // something to compare against and toggle.
            tableColumn.SortDescriptorPrototype = new NSSortDescriptor(key, mode == SortMode_Enum.Asc ? true : false);
            OutlineView.SortDescriptors = new NSSortDescriptor[] { tableColumn.SortDescriptorPrototype };
            return mode;
        }
        #region ItemDidExpand
        public override void ItemDidExpand(NSNotification notification)
        {
            try
            {
                // AppKit puts the expanded item under the "NSObject" user-info key; the flag lets
                // the node keep its expanded state.
                var fileItem = notification.UserInfo["NSObject"] as AirFileNode;
                if (fileItem != null)
                {
                    fileItem.IsExpand = true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ItemDidExpand.ex = " + e.Message);
            }
        }
        #endregion

        #region ItemDidCollapse
        public override void ItemDidCollapse(NSNotification notification)
        {
            try
            {
                // Clears the node's expanded flag, mirroring ItemDidExpand; errors only go to the
                // console.
                var fileItem = notification.UserInfo["NSObject"] as AirFileNode;
                if (fileItem != null)
                {
                    fileItem.IsExpand = false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ItemDidCollapse.ex = " + e.Message);
            }
        }
        #endregion

        #region ItemWillExpand
        public override void ItemWillExpand(NSNotification notification)
        {
            // Runs before AppKit shows the children, so an unloaded directory starts loading
            // first.
            var item = notification.UserInfo["NSObject"] as AirFileNode;
            if (item != null)
            {
                LoadNode(item, "ItemWillExpand");
            }
        }
        #endregion
        /// <summary>
        /// Reloads the view and reapplies the current header sort, returning at once if a reload is
        /// already running.
        /// </summary>
        public void ReloadData(string fromModule)
        {
            if (reloadData)
            {
                return;
            }
            reloadData = true;
            OutlineView.ReloadData();
            Sort();
            reloadData = false;
        }
        /// <summary>
        /// Swaps in a new data source, reloads, and loads its root; unlike Reload it does not
        /// reapply a sort, and it returns at once if a reload is running.
        /// </summary>
        public void ReloadData(FileOutlineViewDataSource dataSource)
        {
            if (reloadData)
            {
                return;
            }
            reloadData = true;
            OutlineView.DataSource = dataSource;
            OutlineView.ReloadData();
            LoadNode(dataSource.RootNode, "ReloadData");
            reloadData = false;
        }
        /// <summary>
        /// Lock overlay, loaded on first use and reused for every read-only icon.
        /// </summary>
        NSImage _lockImage;

        /// <summary>
        /// Draws the icon scaled into a new 32 by 32 image, then the lock at x equal to 32 minus
        /// the lock width and y 0, so a 16 by 16 lock lands at (16, 0). A lock with no size is
        /// placed as 16 by 16. On any failure the original icon is returned unchanged.
        /// </summary>
        private NSImage getLockIcon(NSImage displayIcon)
        {
            var result = displayIcon;
            try
            {
                CGSize size = displayIcon.Size;
                CGSize lockSize = CGSize.Empty;
                var paintSize = new CGSize(32, 32);
                result = new NSImage(paintSize);
                if (_lockImage == null)
                {
                    _lockImage = NSImage_Extension.LocalImage("icon_lock.png");
                }
                lockSize = _lockImage.Size;
                if (lockSize.IsEmpty)
                {
                    lockSize = new CGSize(16, 16);
                }
                result.LockFocus();
                // Copy puts the icon onto the empty canvas as is; SourceOver then blends the lock
                // on top so its transparent parts show the icon.
                displayIcon.DrawInRect(new CGRect(CGPoint.Empty, paintSize), new CGRect(CGPoint.Empty, size), NSCompositingOperation.Copy, 1);
                _lockImage.Draw(new CGPoint(paintSize.Width - lockSize.Width, 0), new CGRect(CGPoint.Empty, lockSize), NSCompositingOperation.SourceOver, 1);
                result.UnlockFocus();
            }
            catch(Exception ex)
            {
                result = displayIcon;
                Log.Warning(ex.ToString(), "getLockIcon");
            }
            return result;
        }
        /// <summary>
        /// Group rows can't be selected, and the next method gives them no disclosure triangle
        /// either.
        /// </summary>
        public override bool ShouldSelectItem(NSOutlineView outlineView, NSObject item)
        {
            if (item != null)
            {
                if ((item as AirFileNode).IsGroup)
                {
                    return false;
                }
            }
            return true;
        }
        public override bool ShouldShowOutlineCell(NSOutlineView outlineView, NSObject item)
        {
            if (item != null)
            {
                if ((item as AirFileNode).IsGroup)
                {
                    return false;
                }
            }
            return true;
        }
        public override NSTableRowView RowViewForItem(NSOutlineView outlineView, NSObject item)
        {
            if (item == null)
            {
                return null;
            }
            var node = item as AirFileNode;
            if (node == null)
            {
                return null;
            }
            // Each node's FullName is the reuse identifier, so a recycled row view is only reused
            // for the same path.
            var cellId = node.FullName;
            var cellView = outlineView.MakeView(cellId, outlineView);
            if (IsCustomRowView)
            {
                if (cellView == null)
                {
                    // The custom row view is marked as a group row for group nodes and set not to
                    // paint a group background.
                    cellView = new TBTableRowView() { Identifier = cellId, IsGroupRow = node.IsGroup, AllowsDrawGroupBackground = false };
                }
            }
            else
            {
                if (cellView == null)
                {
                    cellView = new NSTableRowView() { Identifier = cellId };
                }
            }
            return cellView as NSTableRowView;
        }
        /// <summary>
        /// Fills the cell for one column; a column without an identifier gets no view. Errors are
        /// logged, and the cell is returned as far as it was filled.
        /// </summary>
        public override NSView GetView(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
        {
            if (tableColumn.Identifier == null)
            {
                Console.WriteLine("GetView is null");
                return null;
            }
            NSTableCellView cellView = null;
            try
            {
                var fileItem = item as AirFileNode;
                string identifier = tableColumn.Identifier;
                // Uses the view registered for the column identifier, or a bare NSTableCellView if
                // there is none.
                cellView = outlineView.MakeView(identifier, outlineView) as NSTableCellView;
                if (cellView == null)
                {
                    cellView = new NSTableCellView();
                }
                if (identifier != null)
                {
                    switch (identifier)
                    {
                        case "name":
                            cellView.TextField.StringValue = fileItem.Name;
                            // Read-only nodes show their icon with the lock overlay.
                            if (fileItem.IsReadOnly)
                            {
                                cellView.ImageView.Image = this.getLockIcon(fileItem.DisplayIcon);
                            }
                            else
                            {
                                cellView.ImageView.Image = fileItem.DisplayIcon;
                            }
                            break;
                        case "catalogname":
                            var normalColor = ThemeColor.Gray;
                            // Group rows show only the "groupname" label with the node's Title and
                            // hide every other subview; ordinary rows do the reverse below.
                            if (fileItem.IsGroup)
                            {
                                var views = cellView.Subviews;
                                for (int i = 0; i < views.Length; i++)
                                {
                                    var view = views[i];
                                    if (view.Identifier.Compare("groupname"))
                                    {
                                        (view as tbILabel).Hidden = false;
                                        (view as tbILabel).NormalTextColor = normalColor;
                                        (view as tbILabel).StringValue = fileItem.Title;
                                    }
                                    else
                                    {
                                        view.Hidden = true;
                                    }
                                }
                            }
                            else
                            {
                                // Ordinary rows show their Title and icon, and set a tooltip only
                                // when DisplayTip is not empty.
                                cellView.TextField.StringValue = fileItem.Title;
                                cellView.TextField.Hidden = false;
                                if (fileItem.DisplayTip.IsNotEmpty())
                                {
                                    cellView.TextField.ToolTip = fileItem.DisplayTip;
                                }
                                cellView.ImageView.Image = fileItem.DisplayIcon;
                                cellView.ImageView.Hidden = false;
                                var groupView = cellView.GetSubViewForIdentifier("groupname");
                                if (groupView != null)
                                {
                                    groupView.Hidden = true;
                                }
                                var countImageView = cellView.GetSubViewForIdentifier("count") as NSImageView;
                                if (countImageView != null)
                                {
                                    // Transfer nodes, whose FullName contains "#istrans#", show a
                                    // count badge that is hidden at zero, with a round progress
                                    // ring drawn over it once ProgressValue is above 0.
                                    if (fileItem.FullName.ContainsEx("#istrans#"))
                                    {
                                        countImageView.Hidden = fileItem.DisplayCount == 0;
                                        countImageView.ToolTip = fileItem.DisplayCount.ToString();
                                        NSColor fillColor = ThemeColor.LimeGreen;
                                        if (fileItem.ProgressValue > 0)
                                        {
                                            countImageView.Image = ImageHelper.GetTipCountImage(
                                                NSImage_Extension.LocalImage("file_trans_progress_light.png"),
                                                fileItem.DisplayCount,
                                                fillColor
                                            ).ToDrawRoundProgress(fileItem.ProgressValue, fillColor);
                                        }
                                        else
                                        {
                                            countImageView.Image = ImageHelper.GetTipCountImage(
                                                NSImage_Extension.LocalImage("file_trans_progress_light.png"),
                                                fileItem.DisplayCount,
                                                fillColor
                                            );
                                        }
                                    }
                                    else
                                    {
                                        countImageView.Hidden = true;
                                    }
                                }
                                var lblCount = cellView.GetSubViewForIdentifier("lblcount") as tbILabel;
                                if (lblCount != null)
                                {
                                    // Picture and favorite nodes show DisplayCount, hidden at
                                    // zero; other nodes show DisplayText if there is any, and
                                    // otherwise no label.
                                    if (fileItem.FullName.ContainsEx("#picture#") || fileItem.FullName.ContainsEx("#myfavorite#"))
                                    {
                                        lblCount.Hidden = fileItem.DisplayCount == 0;
                                        lblCount.NormalTextColor = normalColor;
                                        lblCount.StringValue = fileItem.DisplayCount.ToString();
                                    }
                                    else if (fileItem.DisplayText.IsNotEmpty())
                                    {
                                        lblCount.Hidden = false;
                                        lblCount.NormalTextColor = normalColor;
                                        lblCount.StringValue = fileItem.DisplayText;
                                    }
                                    else
                                    {
                                        lblCount.Hidden = true;
                                    }
                                }
                                var loadingView = cellView.GetSubViewForIdentifier("loading");
                                var loadView = loadingView == null ? null : loadingView.ToObject<tbButton>();
                                if (loadView != null)
                                {
                                    // The spinner's animation is set up once per view;
                                    // HasAnimationStyle keeps a reused view from being set up
                                    // again.
                                    if (!loadView.HasAnimationStyle)
                                    {
                                        loadView.SetAnimation(ThemeColor.DarkGray, 0, 1, 6, 320, true);
                                        loadView.Interval = 0.02;
                                    }
                                    // Only favorite nodes show the spinner, and only while IsLoad
                                    // is true; in every other case it is hidden and stopped.
                                    if (fileItem.FullName.ContainsEx("#myfavorite#"))
                                    {
                                        if (fileItem.IsLoad == true)
                                        {
                                            loadView.Hidden = false;
                                            if (!loadView.IsAnimation)
                                            {
                                                loadView.StartAnimation();
                                            }
                                        }
                                        else
                                        {
                                            loadView.Hidden = true;
                                            if (loadView.IsAnimation)
                                            {
                                                loadView.StopAnimation();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        loadView.Hidden = true;
                                        if (loadView.IsAnimation)
                                        {
                                            loadView.StopAnimation();
                                        }
                                    }
                                }
                            }
                            break;
                        case "modifytime":
                            // Monospaced digits keep dates and sizes aligned from row to row.
                            cellView.TextField.Font = ThemeFont.MonospacedDigitSystemFontOfSize(13);
                            cellView.TextField.StringValue = DateTimeHelper.FormatDateTime(fileItem.ModifiedDate);
                            break;
                        case "size":
                            cellView.TextField.Font = ThemeFont.MonospacedDigitSystemFontOfSize(13);
                            
                            // Directories show "--" instead of a size.
                            if (fileItem.IsFile)
                            {
                                cellView.TextField.StringValue = FileHelper.FormatFileSize(fileItem.Size);
                            }
                            else
                            {
                                cellView.TextField.StringValue = "--";
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "FileOutlineViewDelegate.GetView");
            }
            return cellView;
        }
        #endregion
    }

}
