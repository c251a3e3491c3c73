namespace GarroVik
{
	/// <summary>
	/// The website types that the phone sends in a website row's label (Android's
	/// ContactsContract Website.TYPE_* values).
	/// </summary>
	public static class WebsiteDefine
	{
		public enum WebsiteType
		{
			Custom = 0,
			HomePage = 1,
			Blog = 2,
			Profile = 3,
			Home = 4,
			Work = 5,
			Ftp = 6,
			Other = 7
		}
	}
}
