namespace GarroVik
{
	/// <summary>
	/// The email types that the phone sends in an email row's label (Android's ContactsContract
	/// Email.TYPE_* values).
	/// </summary>
	public static class EmailDefine
	{
		public enum EmailType
		{
			Custom = 0,
			Home = 1,
			Work = 2,
			Other = 3,
			Mobile = 4
		}
	}
}
