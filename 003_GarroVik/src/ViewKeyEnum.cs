namespace GarroVik
{
	/// <summary>
	/// tab item view key 用于更新数据时找到对应的ViewController
	/// </summary>
	public enum ViewKeyEnum
	{
		/// <summary>
		/// None is 0 and matches no view controller.
		/// </summary>
		None = 0,
		CallRecord,
		FileTrans,
		SMSRecord,
		Contact
	}
}
