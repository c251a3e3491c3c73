/*
 * Keeps AirNotify items keyed by a string id in one dictionary. Add keeps the first item for a
 * duplicate key, and Remove ignores unknown keys. The two flag queries return false for keys that
 * are absent.
 */
namespace GarroVik
{
	using System.Collections.Generic;

	public class BlacklistManager
	{
		private Dictionary<string, AirNotify> _items;

		public BlacklistManager()
		{
			_items = new Dictionary<string, AirNotify>();
		}

		#region Getter Setter

		/// <summary>
		/// Replacing the dictionary swaps the storage that every method uses.
		/// </summary>
		public Dictionary<string, AirNotify> Items
		{ get { return _items; } set { _items = value; } }

		#endregion

		#region 黑名单操作

		public void Add(string sku, AirNotify item)
		{
			if (!_items.ContainsKey(sku))
			{
				_items.Add(sku, item);
			}
		}

		public void Remove(string sku)
		{
			if (_items.ContainsKey(sku))
			{
				_items.Remove(sku);
			}
		}

		public bool Exists(string sku)
		{
			if (_items.ContainsKey(sku))
			{
				return true;
			}
			return false;
		}

		public void Clear()
		{
			_items.Clear();
		}

		/// <summary>
		/// Presence alone is not enough: the result is the stored item's State flag.
		/// </summary>
		public bool IsBlacklist(string sku)
		{
			bool result = false;
			if (_items.ContainsKey(sku))
			{
				result = _items[sku].State;
			}
			return result;
		}

		/// <summary>
		/// 是否请求保存
		/// </summary>
		/// <param name="sku">通知ID</param>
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
		#endregion
	}
}
