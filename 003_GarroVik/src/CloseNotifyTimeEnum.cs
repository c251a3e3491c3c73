namespace GarroVik
{
	/// <summary>
	/// Close notify time enum.
	/// 设置屏幕关闭后，多久弹出关闭通知的通知的时间
	/// </summary>
	public enum CloseNotifyTimeEnum
	{
		/// <summary>
		///  5秒
		/// </summary>
		t5 = 0,
		/// <summary>
		/// 7秒
		/// </summary>
		t7,
		/// <summary>
		/// 15秒
		/// </summary>
		t15,
		/// <summary>
		/// 30秒
		/// </summary>
		t30,
		/// <summary>
		/// 60秒
		/// </summary>
		t60,
		/// <summary>
		/// 从不
		/// </summary>
		Never
	}
}
