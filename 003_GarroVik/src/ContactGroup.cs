/*
 * Contact group record tied to an account by name and type. It starts enabled, with empty strings.
 * Count and HasLoad are plain stored values that nothing here keeps in step with Members.
 */
using System.Collections.Generic;
using SeldeVia;

namespace GarroVik
{
	public class ContactGroup : BaseItem
	{
		public ContactGroup()
		{
			this.enabled = true;
			this.name = "";
			this.acctName = "";
			this.acctType = "";
		}

		public bool Enabled
		{
			get
			{
				return this.enabled;
			}
			set
			{
				this.enabled = value;
			}
		}

		public bool HasLoad
		{
			get
			{
				return this.hasLoad;
			}
			set
			{
				this.hasLoad = value;
			}
		}

		/// <summary>
		/// Set on its own; it is not derived from Members.Count.
		/// </summary>
		public int Count
		{
			get
			{
				return this.count;
			}
			set
			{
				this.count = value;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		/// <summary>
		/// Created lazily on first read, so the getter never returns null. After null is assigned,
		/// the next read builds a new empty dictionary.
		/// </summary>
		public Dictionary<string, SubItem> Members
		{
			get
			{
				if (this.members == null)
				{
					this.members = new Dictionary<string, SubItem>();
				}
				return this.members;
			}
			set
			{
				this.members = value;
			}
		}

		public string AcctName
		{
			get
			{
				return this.acctName;
			}
			set
			{
				this.acctName = value;
			}
		}

		public string AcctType
		{
			get
			{
				return this.acctType;
			}
			set
			{
				this.acctType = value;
			}
		}

		private bool enabled;

		private bool hasLoad;

		private int count;

		private string name;

		private Dictionary<string, SubItem> members;

		private string acctName;

		private string acctType;
	}
}
