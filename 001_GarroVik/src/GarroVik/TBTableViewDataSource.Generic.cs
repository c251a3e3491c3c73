using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// Base data source of the app's tables: it holds the rows as a list of items, hands the table
    /// their count, and offers the list operations the screens use. While InUpdating is set the
    /// screens' selection handlers skip their work (BeginUpdate wraps a reload in it).
    /// </summary>
    public class TBTableViewDataSource<T> : NSTableViewDataSource
    {
        protected NSTableView _tableView;
        List<T> _items = new List<T>();

        /// <summary>
        /// Raised after each change that the subclasses report through OnIsEmpty, whether the list
        /// is empty or not; the listener reads Count.
        /// </summary>
        public event EventHandler IsEmptyEvent;

        public TBTableViewDataSource()
        {
        }

        public NSTableView TableView
        {
            get { return _tableView; }
            set { _tableView = value; }
        }

        public virtual List<T> Items
        {
            get { return _items; }
            set { _items = value; }
        }

        public int Count
        {
            get { return Items == null ? 0 : Items.Count; }
        }

        public bool InUpdating { get; set; }

        public override nint GetRowCount(NSTableView tableView)
        {
            return Count;
        }

        protected void OnIsEmpty(int count)
        {
            IsEmptyEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs the action with InUpdating set, and clears it afterwards even when the action
        /// throws.
        /// </summary>
        public void BeginUpdate(Action action)
        {
            InUpdating = true;
            try
            {
                action?.Invoke();
            }
            finally
            {
                InUpdating = false;
            }
        }

        public void EndUpdate()
        {
            InUpdating = false;
        }

        public virtual int IndexOf(T item)
        {
            return Items == null ? -1 : Items.IndexOf(item);
        }

        public T Find(Predicate<T> match)
        {
            return Items == null ? default(T) : Items.Find(match);
        }

        public int FindIndex(Predicate<T> match)
        {
            return Items == null ? -1 : Items.FindIndex(match);
        }

        public T this[int index]
        {
            get { return Items[index]; }
        }

        public List<T> FindAll(Predicate<T> match)
        {
            return Items == null ? new List<T>() : Items.FindAll(match);
        }

        public int FindLastIndex(Predicate<T> match)
        {
            return Items == null ? -1 : Items.FindLastIndex(match);
        }

        public virtual void RemoveAt(int index)
        {
            Items.RemoveAt(index);
        }

        public int RemoveAll(Predicate<T> match)
        {
            return Items == null ? 0 : Items.RemoveAll(match);
        }

        public virtual void Insert(T item, int insertRow)
        {
            Items.Insert(insertRow, item);
        }

        public virtual void Add(T item)
        {
            Items.Add(item);
        }

        public virtual void Remove(T item)
        {
            Items.Remove(item);
        }

        public virtual void Clear()
        {
            if (Items != null)
                Items.Clear();
        }

        /// <summary>
        /// Takes the new items and reloads the table, when there is one, from this data source.
        /// </summary>
        public virtual void Reload(List<T> items)
        {
            InUpdating = true;
            Items = items;
            if (_tableView != null)
            {
                _tableView.DataSource = this;
                _tableView.ReloadData();
            }
            InUpdating = false;
        }

        /// <summary>
        /// Empties the table.
        /// </summary>
        public void SetEmpty()
        {
            Reload(new List<T>());
        }

        public new virtual void Dispose()
        {
            Clear();
            base.Dispose();
        }
    }
}
