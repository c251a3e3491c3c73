/*
 * Adds a string label, empty by default, to the keyed item, plus a static comparer that orders
 * keys by the integer after their last stored marker.
 */
using SeldeVia;
using Serilog.Events;

namespace GarroVik
{
	public class BaseItem : SubItem
	{
		public BaseItem()
		{
			this.label = string.Empty;
		}

		public override string Key
		{
			get
			{
				return this.mKey;
			}
			set
			{
				if (this.mKey != value)
				{
					this.mKey = value;
				}
			}
		}

		public string Label
		{
			get
			{
				return this.label;
			}
			set
			{
				this.label = value;
			}
		}

		/// <summary>
		/// Keys without the marker (position 0) sort after marked ones: if x is unmarked and y has
		/// it at 4, the result is 4 - 0 = 4. Otherwise a suffix that does not parse counts as 0.
		/// </summary>
		public static int Compare(string xKey, string yKey)
		{
			int result = 0;
			int num = Strings.InStrRev(xKey, HiddenStrings.Get(22820), 0);
			int num2 = Strings.InStrRev(yKey, HiddenStrings.Get(22820), 0);
			int num3 = 0;
			int num4 = 0;
			if (num == 0 || num2 == 0)
			{
				if (num == num2)
				{
					result = 0;
				}
				else
				{
					result = num2 - num;
				}
			}
			else
			{
				int.TryParse(Strings.Right(xKey, xKey.Length - num), out num3);
				int.TryParse(Strings.Right(yKey, yKey.Length - num2), out num4);
				result = num3 - num4;
			}
			return result;
		}

		private string label;
	}
}
