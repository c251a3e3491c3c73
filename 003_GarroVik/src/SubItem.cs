/*
 * Base keyed item: each instance gets a fresh uppercase GUID string as Key, a default ID from a
 * stored string, and ChangeType.None.
 */
using System;
using SeldeVia;
using Serilog.Events;

namespace GarroVik
{
	public class SubItem
	{
		public SubItem()
		{
			this.id = HiddenStrings.Get(40548);
			this.mKey = string.Empty;
			this.changeType = ChangeType.None;
			// Replaces the empty key just set, so no instance starts without a key.
			this.mKey = NewGuidString();
		}

		/// <summary>
		/// Chains to the default constructor first, so the key is still generated. strID is stored
		/// directly, bypassing the setter's null check.
		/// </summary>
		public SubItem(string strID) : this()
		{
			this.id = strID;
		}

		public string ID
		{
			get
			{
				return this.id;
			}
			set
			{
				if (value != null && value != this.id)
				{
					this.id = value;
				}
			}
		}

		public virtual string Key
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

		public static string NewGuidString()
		{
			return Guid.NewGuid().ToString(HiddenStrings.Get(46946)).ToUpper();
		}

		public ChangeType ChangeType
		{
			get
			{
				return this.changeType;
			}
			set
			{
				this.changeType = value;
			}
		}

		private string id;

		protected string mKey;

		private ChangeType changeType;
	}
}
