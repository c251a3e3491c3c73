/*
 * Carries a contact's new and old identifiers when Contact.Identifier changes. The two-argument
 * constructor stores both values exactly as given, after first setting them to empty.
 */
using System;

namespace GarroVik
{
	public class ContactEventArgs : EventArgs
	{
		private string newID;

		private string oldID;

		public string NewID
		{
			get
			{
				return newID;
			}
			set
			{
				newID = value;
			}
		}

		public string OldID
		{
			get
			{
				return oldID;
			}
			set
			{
				oldID = value;
			}
		}

		public ContactEventArgs()
		{
			newID = string.Empty;
			oldID = string.Empty;
		}

		public ContactEventArgs(string newID, string oldID)
		{
			this.newID = string.Empty;
			this.oldID = string.Empty;
			this.newID = newID;
			this.oldID = oldID;
		}
	}
}
