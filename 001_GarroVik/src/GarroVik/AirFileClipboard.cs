/*
 * Holds the file nodes picked for copy or cut, with IsCut telling the two apart, and raises
 * ItemChanged after Clear, after SetItems, or after a Remove that took out at least one node. The
 * backing list is created lazily by Items, so Count, HasElements and GetHash never meet a null
 * list, even after SetItems(null).
 */
using System;
using System.Collections.Generic;
namespace GarroVik
{
    public class AirFileClipboard
    {
        
        /// <summary>
        /// ItemChanged is a plain delegate field rather than an event, so any holder can assign
        /// over it or invoke it directly.
        /// </summary>
        public EventHandler ItemChanged;
        List<AirFileNode> _items;
        public bool IsCut { get; set; }

        /// <summary>
        /// Raises ItemChanged only when the list existed and held items, so clearing an empty
        /// clipboard is silent.
        /// </summary>
        public void Clear() {
            if (_items != null && _items.Count > 0) {
                _items.Clear();

                ItemChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public List<AirFileNode> Items 
        {
            get {
                if (_items == null)
                    _items = new List<AirFileNode>();
                return _items;
            }
        }

        public int Count
        {
            get
            {
                return Items.Count;
            }
        }

        /// <summary>
        /// Stores the given list reference as-is and always raises ItemChanged, even for null, in
        /// which case the next read of Items creates a new empty list.
        /// </summary>
        public void SetItems(List<AirFileNode> items)
        {
            _items = items;
            if (ItemChanged != null)
            {
                
                ItemChanged(this,EventArgs.Empty);
            }
        }

        /// <summary>
        /// Joins the hash codes of all nodes in list order with no separator: codes 12 and 345 give
        /// "12345". An empty clipboard yields an empty string.
        /// </summary>
        public string GetHash() {
            string hashstr = "";
            foreach (AirFileNode node in Items) {
                hashstr += node.GetHashCode().ToString();
            }
            return hashstr;
        }

        public bool HasElements {
            get {
                return Items.Count > 0;
            }
        }

        /// <summary>
        /// Under a lock on the list, removes every node for which CompareTo(item) returns true, and
        /// raises ItemChanged only when at least one node was removed.
        /// </summary>
        public void Remove(AirFileNode item) {
            if (_items != null && _items.Count > 0)
            {
                lock (_items)
                {
                    var cout = _items.RemoveAll((AirFileNode a) =>
                    {
                        return a.CompareTo(item);
                    });
                    if (cout > 0)
                    {
                        if (ItemChanged != null)
                        {

                            ItemChanged(this, EventArgs.Empty);
                        }
                    }
                }
            }
        }
    }
}
