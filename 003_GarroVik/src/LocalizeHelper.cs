namespace GarroVik
{
	/// <summary>
	/// Localized strings of the contact and call lists, each looked up by its name as the key.
	/// </summary>
	public static class LocalizeHelper
	{
		public static class KeyName
		{
			public static string hidden_number
			{
				get { return "hidden_number".LocalString(); }
			}

			public static string read_contact_dialog__unknown
			{
				get { return "read_contact_dialog__unknown".LocalString(); }
			}
		}
	}
}
