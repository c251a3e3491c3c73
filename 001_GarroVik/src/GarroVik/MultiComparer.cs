/*
 * Sorts objects by one or more property paths given as strings, read through reflection. Compare
 * walks the fields in order. For each field it reads both values with getValue, which caches the
 * PropertyInfo for each path prefix in _dictProps, and then passes them to CompareTo. CompareTo
 * picks a branch from the runtime type of the first value and handles DateTime, string, Int32,
 * Double and Int64. FileEntryComparer is a separate, plain name comparer for AirFileNode.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Data;
using Foundation;
using AppKit;

namespace GarroVik
{
    public class FileEntryComparer : Comparer<AirFileNode>
	{
		/// <summary>
		/// String.Compare treats a null Name as less than any string, so nameless nodes come first.
		/// </summary>
		public override int Compare(AirFileNode x, AirFileNode y)
		{
			return String.Compare (x.Name, y.Name);
		}
	}
	public class MultiComparer<T> : IComparer<T>
	{
		#region 成員

		private string[] _SortFields;
		private SortMode_Enum[] _Sortby;
		private Dictionary<string, PropertyInfo> _dictProps = new Dictionary<string, PropertyInfo>();

		#endregion

		#region 建構函數

		/// <summary>
		/// 排序
		/// </summary>
		/// <param name="sortfield">要排序的欄位(屬性)</param>
		/// <param name="sortby">排序的方式</param>
		public MultiComparer(string sortfield, SortMode_Enum sortby)
		{
			this._SortFields = new string[] { sortfield };
			this._Sortby = new SortMode_Enum[] { sortby };
		}
		/// <summary>
		///  多欄位排序
		/// </summary>
		/// <param name="sortfields">多欄位屬性</param>
		/// <param name="sortby">要排序的方式</param>
		public MultiComparer(string[] sortfields, SortMode_Enum[] sortby)
		{
			// The two arrays are parallel: Compare indexes _Sortby with each field's index, so
			// _Sortby must be at least as long as _SortFields.
			this._SortFields = sortfields;
			this._Sortby = sortby;
		}

		#endregion

		#region IComparer<T> Members

		public int Compare(T x, T y)
		{
			int result = 0;
			// The first non-zero result decides. For example, with fields {"Name","Size"}, two
			// items with the same Name are ordered by Size.
			for (int i = 0; i < this._SortFields.Length; i++)
			{
				var a = this.getValue(x, this._SortFields[i]);
				var b = this.getValue(y, this._SortFields[i]);
				result = this.CompareTo(a, b, this._Sortby[i]);
				if (result != 0)
					break;//假如已經分出階層了，那就代表這是上一個欄的勝出者了，我用不著再跑下個迴圈
			}
			return result;
		}

		public int CompareTo(Object x, Object y, SortMode_Enum sortby)
		{
			int result = 0;
			//避免null物件的比較
			if (x == null || y == null)
				return 0;

			// The branch is chosen from x's runtime type alone, and y is converted with Convert,
			// so a y that cannot be converted throws. A null on either side counts as equal, which
			// passes the decision to the next field.
			string type = x.GetType().ToString();
			switch (type)
			{
				case "System.DateTime":
					if (sortby == SortMode_Enum.Desc)
					{
						result = DateTime.Compare(Convert.ToDateTime(x), Convert.ToDateTime(y));
						if (result < 0)
						{
							return -1;
						}
						else if (result == 0)
						{
							return 0;
						}
						else
						{
							return 1;
						}
					}
					else
					{
						result = DateTime.Compare(Convert.ToDateTime(x), Convert.ToDateTime(y));
						if (result > 0)
						{
							return -1;
						}
						else if (result == 0)
						{
							return 0;
						}
						else
						{
							return 1;
						}
					}
				case "System.String":
					if (sortby == SortMode_Enum.Desc)
					{
						result = String.Compare(x.ToString(), y.ToString());
						if (result >= 0)
						{
							if (result == 0)
							{
								return 0;
							}
							else
							{
								return 1;
							}
						}
						else
							return -1;
					}
					else
					{
						result = String.Compare(x.ToString(), y.ToString());
						if (result > 0)
						{
							return -1;
						}
						else if (result == 0)
						{
							return 0;
						}
						else
						{
							return 1;
						}
					}
				case "System.Int32":
					if (sortby == SortMode_Enum.Desc)
					{
						if (Convert.ToInt32(x) < Convert.ToInt32(y))
						{
							return -1;
						}
						else if (Convert.ToInt32(x) > Convert.ToInt32(y))
						{
							return 1;
						}
						else
						{
							return 0;
						}
					}
					else
					{
						if (Convert.ToInt32(x) > Convert.ToInt32(y))
						{
							return -1;
						}
						else if (Convert.ToInt32(x) < Convert.ToInt32(y))
						{
							return 1;
						}
						else
						{
							return 0;
						}
					}
				// Unlike the other branches, this one returns the raw CompareTo value with its
				// sign kept or flipped, not a clamped -1, 0 or 1.
				case "System.Double":
					result = Convert.ToDouble(x).CompareTo(Convert.ToDouble(y));
					if (sortby == SortMode_Enum.Desc)
					{
						return result;
					}
					else
					{
						return -result;
					}
				case "System.Int64":
					if (sortby == SortMode_Enum.Desc)
					{
						if (Convert.ToInt64(x) < Convert.ToInt64(y))
						{
							return -1;
						}
						else if (Convert.ToInt64(x) > Convert.ToInt64(y))
						{
							return 1;
						}
						else
						{
							return 0;
						}
					}
					else
					{
						if (Convert.ToInt64(x) > Convert.ToInt64(y))
						{
							return -1;
						}
						else if (Convert.ToInt64(x) < Convert.ToInt64(y))
						{
							return 1;
						}
						else
						{
							return 0;
						}
					}
				// Any other type, such as bool or decimal, compares as equal.
				default:
					return 0;
			}
		}

		/// <summary>
		/// 依屬性名稱取得排序值
		/// </summary>
		/// <param name="propertyname">屬性名稱</param>
		/// <returns>排序值</returns>
		private object getValue(object source, string propertyname)
		{
			// A dotted path such as "Owner.Name" is walked one segment at a time, each step
			// reading a property of the previous value.
			var names = propertyname.Split('.');

			//依據names將節點一層層的解開
			object obj = source;
			string propertyfullname = "";
			for (int i = 0; i < names.Length; i++)
			{
				PropertyInfo info = null;
				// Cache keys are path prefixes, for example "Owner" and then "Owner.Name", so
				// later calls reuse the PropertyInfo found on the first object.
				propertyfullname = string.Join(".", names, 0, i + 1);
				//檢查 屬性對應的 具現 是否曾經存在
				if (this._dictProps.ContainsKey(propertyfullname))
				{
					//如果有 就直接取得
					info = this._dictProps[propertyfullname];
				}
				else
				{
					//否則 透過反射取得 並 保存起來
					info = this.getProperty(obj, names[i]);
					this._dictProps[propertyfullname] = info;
				}//if

				if (info != null)
				{
					//遞迴的將節點解析開來
					obj = info.GetValue(obj, null);
					if (obj == null)
					{
						return null; //停止遞迴
					}
				}

			}//for

			return obj;
		}

		/// <summary>
		/// 依屬性名稱取得屬性資訊
		/// </summary>
		/// <param name="typename">屬性名稱</param>
		/// <returns>屬性資訊</returns>
		private PropertyInfo getProperty(object source, string typename)
		{
			// Scans the public properties of the runtime type for an exact name match and returns
			// null when there is none.
			PropertyInfo[] infos = source.GetType().GetProperties();
			foreach (PropertyInfo info in infos)
			{
				if (info.Name.CompareTo(typename) == 0)
				{
					return info;
				}
			}

			return null;
		}



		#endregion
	}
}
