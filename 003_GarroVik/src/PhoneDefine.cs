namespace GarroVik
{
	/// <summary>
	/// The phone number types that the phone sends in a phone row's label (Android's
	/// ContactsContract Phone.TYPE_* values).
	/// </summary>
	public static class PhoneDefine
	{
		public enum PhoneType
		{
			Custom = 0,
			Home = 1,
			Mobile = 2,
			Work = 3,
			FaxWork = 4,
			FaxHome = 5,
			Pager = 6,
			Other = 7,
			Callback = 8,
			Car = 9,
			CompanyMain = 10,
			Isdn = 11,
			Main = 12,
			OtherFax = 13,
			Radio = 14,
			Telex = 15,
			TtyTdd = 16,
			WorkMobile = 17,
			WorkPager = 18,
			Assistant = 19,
			Mms = 20
		}
	}
}
