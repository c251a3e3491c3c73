/*
 * Feeds a table of TaskInfo items and handles file drops onto it. Rows come from Items, and only
 * the name column yields a value. ValidateDrop offers Copy when the pasteboard carries a file URL,
 * then raises ValidateDropEventHandler; AcceptDrop hands the drop to the delegate given at
 * construction. Remove, Add, Insert and Clear edit Items and signal emptiness through
 * IsEmptyCallBack, and Remove also deletes the task through TransferManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using Serilog;

namespace GarroVik
{
    public class tbTbvDataSourceForTask : NSTableViewDataSource
    {
        /// <summary>
        /// ValidateDrop执行后，该事件的调用
        /// </summary>
        public event EventHandler ValidateDropEventHandler = delegate { };
        /// <summary>
        /// AcceptDrop执行后，该方法的调用
        /// </summary>
        private AcceptDropDelegateForTableView OnAcceptDrop = delegate { };

        /// <summary>
        /// Items and OriginalItems receive the same list reference, so edits made through Items
        /// show in OriginalItems until either property is reassigned.
        /// </summary>
        public tbTbvDataSourceForTask(List<TaskInfo> items, AcceptDropDelegateForTableView onAcceptDrop)
        {
            this.Items = items;
            this.OriginalItems = items;
            this.OnAcceptDrop = onAcceptDrop;
        }

        /// <summary>
        /// 当前的任务列表
        /// </summary>
        public List<TaskInfo> Items { get; set; }

        /// <summary>
        /// 原始的文件列表
        /// </summary>
        public List<TaskInfo> OriginalItems { get; set; }

        public string Identifier { get; set; }
        /// <summary>
        /// This event may have no subscribers, so every raise in this class checks it for null
        /// first.
        /// </summary>
        public event Action<bool> IsEmptyCallBack;

        /// <summary>
        /// 数据源count
        /// </summary>
        /// <returns></returns>
        public override nint GetRowCount(NSTableView tableView)
        {
            return Items.Count;
        }

        /// <summary>
        /// Keeps the part before the first comma, lowercased: "Name,200" gives "name". Without a
        /// comma, the identifier is returned as given.
        /// </summary>
        private string getTableColumnIdentifier(string identifier)
        {
            if (identifier.IndexOf(",") != -1)
            {
                string[] identifierParts = identifier.Split(new char[] { ',' });
                return identifierParts[0].ToLower();
            }
            else
            {
                return identifier;
            }
        }

        /// <summary>
        /// 返回cell绑定的数据
        /// </summary>
        /// <param name="tableView"></param>
        /// <param name="tableColumn"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            if (Items == null || tableColumn == null || row < 0 || row > Items.Count ||
                tableColumn.Identifier == null)
            {
                return null;
            }

            // Catches a row equal to Count, which the guard above lets through.
            if (row >= Items.Count) { return null; }
            try
            {
                TaskInfo trans = Items[(Int32)row];
                // Only the name column yields a value; other columns, and any exception, give
                // null.
                switch (getTableColumnIdentifier(tableColumn.Identifier.ToLower()))
                {
                    case "name": return new NSString(trans.FileName);
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// 接收文件拖放
        /// </summary>
        public override bool AcceptDrop(NSTableView tableView, NSDraggingInfo info, nint row, NSTableViewDropOperation dropOperation)
        {
            // Returns true after invoking OnAcceptDrop, whatever that callback does.
            if (tableView == null || info == null || row < 0)
            {
                return false;
            }

            if (OnAcceptDrop != null)
            {
                OnAcceptDrop(tableView, info);
            }

            return true;
        }

        private bool isValidFile(string filename)
        {
            return true;
        }

        /// <summary>
        /// 筛选合法的文件
        /// </summary>
        public override NSDragOperation ValidateDrop(NSTableView tableView, NSDraggingInfo info, nint row, NSTableViewDropOperation dropOperation)
        {
            // Copy is returned if any pasteboard item has a non-empty file URL. Because
            // isValidFile accepts every path, the URL's presence alone decides.
            NSDragOperation add = NSDragOperation.None;
            if (tableView == null || info == null || row < 0)
            {
                return add;
            }
            try
            {
                foreach (var item in info.DraggingPasteboard.PasteboardItems)
                {
                    string url = item.GetStringForType("public.file-url");
                    if (url.IsNotEmpty())
                    {
                        NSUrl nsUrl = NSUrl.FromString(url);
                        if (isValidFile(nsUrl.Path))
                        {
                            add = NSDragOperation.Copy;
                        }
                    }
                }

                if (ValidateDropEventHandler != null)
                {
                    // Raised with the dragging info as the sender on each validation that passes
                    // the guard and gets here without an exception.
                    ValidateDropEventHandler(info, EventArgs.Empty);
                }
            }
            catch
            {
            }
            return add;
        }

        public void Remove(TaskInfo item)
        {
            // Only an item already in the list is removed, and TransferManager deletes it only if
            // its status is not already Deleted.
            if (Items.Contains(item))
            {
                Items.Remove(item);
                if (item.Status != TaskStatusEnum.Deleted)
                {
                    TransferManager.GetInstance().Delete(item);
                }
            }
            // Fires with true whenever the list ends up empty, even if the item was not in it.
            if (Items.Count == 0)
            {
                if (IsEmptyCallBack != null)
                {
                    IsEmptyCallBack(true);
                }
            }
        }

        public void Add(TaskInfo item)
        {
            // Duplicates are ignored, and the callback still fires with false because the list is
            // non-empty either way.
            if (!Items.Contains(item))
            {
                Items.Add(item);
            }
            if (Items.Count != 0)
            {
                if (IsEmptyCallBack != null)
                {
                    IsEmptyCallBack(false);
                }
            }
        }

        public void Insert(int index, TaskInfo item)
        {
            // Clears the selection on every existing row's view controller before inserting; an
            // index outside 0..Count throws ArgumentOutOfRangeException.
            foreach (var trans in Items)
            {
                if (trans.ViewController != null)
                {
                    trans.ViewController.IsSelected = false;
                }
            }
            if (!Items.Contains(item))
            {
                Items.Insert(index, item);
            }
            if (Items.Count != 0)
            {
                if (IsEmptyCallBack != null)
                {
                    IsEmptyCallBack(false);
                }
            }
        }

        public void Clear()
        {
            try
            {
                int count = Items.Count;
                // Walks backwards so that removing index i does not shift entries not yet visited.
                // Only items with CanDelete are removed; for example, with three items where the
                // middle one cannot be deleted, one item remains.
                for (int i = count - 1; i >= 0; --i)
                {
                    if (Items[i].CanDelete)
                    {
                        Remove(Items[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TaskDataSource.Clear");
            }

            // Reports the final emptiness even if Remove already signalled true or an exception
            // cut the loop short.
            if (IsEmptyCallBack != null)
            {
                IsEmptyCallBack(Items.Count == 0);
            }
        }
    }
}
