namespace GarroVik
{
	/// <summary>
	/// Localized texts by their key: each name of KeyName is the key of its text.
	/// </summary>
	public static class LocalizeHelper
	{
		public static class KeyName
		{
			public static string hidden_number
			{
				get { return ResourcesHelper.GetString("hidden_number"); }
			}

			public static string read_contact_dialog__unknown
			{
				get { return ResourcesHelper.GetString("read_contact_dialog__unknown"); }
			}
		}
	}
}
