/*
 * One labelled string value of a contact, such as a phone or email entry; the value starts as "".
 */
namespace GarroVik
{
	public class ContactItem : LabelItem
	{
		private string value;

		public string Value
		{
			get
			{
				return value;
			}
			set
			{
				this.value = value;
			}
		}

		public ContactItem()
		{
			this.value = string.Empty;
		}
	}
}
