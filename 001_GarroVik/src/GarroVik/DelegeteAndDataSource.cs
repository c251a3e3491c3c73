/*
 * Fills an AppKit NSTableView with a list of DeviceInfo and draws each device row. The data source
 * gives the row count and the name-column value, and it accepts file drags, passing each accepted
 * drop to a callback given at construction. The delegate reads the same Items list by casting
 * tableView.DataSource, so it works only when the table's data source is a
 * tbTbvDataSourceForDevice. It then sets the image, title and online flags on a tbDeviceCell. Both
 * classes index Items by row number, so each row the table asks for must still exist in Items.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace GarroVik
{
    public class tbTbvDataSourceForDevice : NSTableViewDataSource
    {
        public List<DeviceInfo> Items
        {
            get;
            set;
        }

        public List<DeviceInfo> OriginalItems
        {
            get;
            set;
        }

        public string Identifier
        {
            get;
            set;
        }

        /// <summary>
        /// Default no-op callback. The constructor replaces it, possibly with null, which
        /// AcceptDrop checks before calling it.
        /// </summary>
        private AcceptDropDelegateForTableView OnAcceptDrop = (tableView, info) =>
        {
        };

        /// <summary>
        /// 构造tbTableViewDataSourceForDevice
        /// </summary>
        /// <param name="items">填充到tbTableView中的Items</param>
        public tbTbvDataSourceForDevice(List<DeviceInfo> items, AcceptDropDelegateForTableView onAcceptDrop)
        {
            // Both properties get the same list reference, so until one of them is reassigned,
            // changes made through either are seen by both.
            Items = items;
            OriginalItems = items;
            OnAcceptDrop = onAcceptDrop;
        }

        /// <summary>
        /// 返回TableView中所有行数=源视图中Items.Count
        /// </summary>
        /// <param name="tableView"></param>
        /// <returns></returns>
        public override nint GetRowCount(NSTableView tableView)
        {
            return Items.Count;
        }

        /// <summary>
        /// 获取SortDescriptor的具体值
        /// </summary>
        private string getTableColumnIdentifier(string identifier)
        {
            // Column identifiers may carry a comma-separated suffix: "Name,asc" gives "name",
            // while "name" is returned unchanged. Only the first part is lowercased here, but the
            // caller already lowercases the whole identifier.
            if (identifier.IndexOf(",") != -1)
            {
                string[] attributes = identifier.Split(',');
                return attributes[0].ToLower();
            }
            return identifier;
        }

        /// <summary>
        /// 为rowIndex相对应的行中的指定的列整理数据
        /// </summary>
        public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            // Out-of-range rows and missing columns yield null, which is an empty cell. With 3
            // items, row 3 passes this test but is caught by the next one.
            if (Items == null || tableColumn == null || row < 0 || row > Items.Count || tableColumn.Identifier == null)
            {
                return null;
            }

            if (row >= Items.Count)
            {
                return null;
            }

            // Only the "name" column produces a value. Any other column, or an exception while
            // reading, yields null.
            try
            {
                DeviceInfo di = Items[(int)row];

                string _Identifier = getTableColumnIdentifier(tableColumn.Identifier.ToLower());

                switch (_Identifier)
                {
                    case "name":
                        return new NSString(di.DeviceName);
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        public override bool AcceptDrop(NSTableView tableView, NSDraggingInfo info, nint row, NSTableViewDropOperation dropOperation)
        {
            if (tableView == null || info == null || row < 0)
                return false;
            // The callback gets only the table and the drag info, not the row or the drop
            // operation. The drop is reported as accepted whether or not a callback is set.
            if (OnAcceptDrop != null)
            {
                OnAcceptDrop(tableView, info);
            }
            return true;
        }


        #region ValidateDrop
        /// <summary>
        /// Accepts every filename, so ValidateDrop treats each dropped file URL as valid.
        /// </summary>
        private bool isValidFile(string filename)
        {
            return true;
        }

        public override NSDragOperation ValidateDrop(NSTableView tableView, NSDraggingInfo info, nint row, NSTableViewDropOperation dropOperation)
        {
            if (tableView == null || info == null || row < 0) return NSDragOperation.None;

            NSDragOperation dragOp = NSDragOperation.None;
            // Each pasteboard item is read as a file URL. One accepted item is enough to offer
            // Copy; otherwise the drag is refused with None.
            foreach (NSPasteboardItem item in info.DraggingPasteboard.PasteboardItems)
            {
                NSUrl nsUrl = NSUrl.FromString(item.GetStringForType("public.file-url"));
                if (isValidFile(nsUrl.Path))
                {
                    dragOp = NSDragOperation.Copy;
                }
            }
            return dragOp;
        }
        #endregion
    }

    public class tbTbvDelegateForDevice : NSTableViewDelegate
    {
        public tbTbvDelegateForDevice() { }

        /// <summary>
        /// 绘制列表中的行
        /// </summary>
        /// <param name="tableView"></param>
        /// <param name="cell"></param>
        /// <param name="tableColumn"></param>
        /// <param name="row"></param>
        public override void WillDisplayCell(NSTableView tableView, NSObject cell, NSTableColumn tableColumn, nint row)
        {
            // -1 means no row, so it is skipped before indexing into Items.
            if (row == -1)
            {
                return;
            }

            if (tableColumn.Identifier == null)
            {
                return;
            }

            // The pool releases the native objects created while drawing this cell.
            using (NSAutoreleasePool pool = new NSAutoreleasePool())
            {
                tbTbvDataSourceForDevice dataSource = tableView.DataSource as tbTbvDataSourceForDevice;
                //在返回的TableView中索引出需要绘制的行
                DeviceInfo di = dataSource.Items[(int)row];
                //并且判断指定的行是否被选中
                bool isRowSelected = tableView.IsRowSelected(row);
                //在生成表头的时候，获取列表头的tableColumn 从而获取其Identifier
                //设置绘制cell类型 进行判断 在列表头对应的行生成相应的控件
                switch (tableColumn.Identifier.ToLower())
                {
                    // The cell in the name column must be a tbDeviceCell, or the cast throws.
                    case "name":
                        //cell转换成tbCell在其Image中设置需要加载的Image
                        tbDeviceCell myCell = (tbDeviceCell)cell;

                        // Selection picks the active or unactive image, then being offline
                        // overrides both: an offline, selected device still shows OfflineImage.
                        if (!isRowSelected)
                        {
                            myCell.Image = di.UnactiveImage;
                        }
                        else
                        {
                            myCell.Image = di.ActiveImage;
                        }

                        if (!di.IsOnline)
                        {
                            myCell.Image = di.OfflineImage;
                        }

                        myCell.Title = di.DeviceName;
                        myCell.IsOnline = di.IsOnline;
                        myCell.IsRowSelected = isRowSelected;
                        break;
                }
            }
        }

        /// <summary>
        /// Every cell is read-only.
        /// </summary>
        public override bool ShouldEditTableColumn(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            return false;
        }
    }
}
