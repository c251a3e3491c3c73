/*
 * Keeps AirNotify entries keyed by SKU and answers whether a SKU is blacklisted or saving from the
 * stored entry's State and IsSaving flags. A SKU with no entry counts as neither, so Exists can be
 * true while IsBlacklist is false.
 */
using System.Collections.Generic;


namespace GarroVik
{
    public class BlacklistManager
    {
        Dictionary<string, AirNotify> _items;

        public BlacklistManager()
        {
            _items = new Dictionary<string, AirNotify>();
        }

        /// <summary>
        /// Setting Items swaps in a new dictionary that every later call uses.
        /// </summary>
        public Dictionary<string, AirNotify> Items { get { return _items; } set { _items = value; } }

        /// <summary>
        /// A duplicate SKU is ignored and the first entry is kept; call Remove first to replace
        /// one.
        /// </summary>
        public void Add(string sku, AirNotify item)
        {
            if (!_items.ContainsKey(sku))
            {
                _items.Add(sku, item);
            }
        }

        public void Remove(string sku)
        {
            if (_items.ContainsKey(sku) == true)
            {
                _items.Remove(sku);
            }
        }

        public bool Exists(string sku)
        {
            if (_items.ContainsKey(sku) == true)
            {
                return true;
            }

            return false;
        }

        public void Clear()
        {
            _items.Clear();
        }

        public bool IsBlacklist(string sku)
        {
            bool result = false;

            if (_items.ContainsKey(sku))
            {
                result = _items[sku].State;
            }

            return result;
        }

        public bool IsSaving(string sku)
        {
            bool result = false;

            if (_items.ContainsKey(sku))
            {
                result = _items[sku].IsSaving;
            }

            return result;
        }

        public void LoadFromDevice(AirDevice device)
        {
        }
    }
}
