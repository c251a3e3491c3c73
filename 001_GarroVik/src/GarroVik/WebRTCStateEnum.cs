
namespace GarroVik
{
	public enum WebRTCStateEnum
	{
		/// <summary>
		/// Zero is Unknow; Connected is 1, so values do not follow connection order.
		/// </summary>
		Unknow = 0,
		/// <summary>
		/// connected
		/// </summary>
		Connected = 1,
		/// <summary>
		/// 初始化
		/// </summary>
		Initial = 2,

		/// <summary>
		///主动发送邀请方
		/// </summary>
		Offering = 3,

		/// <summary>
		/// 被邀请方
		/// </summary>
		Ready = 4,

		/// <summary>
		/// enter stable connection state (the default state)
		/// </summary>
		Stable = 5,

		/// <summary>
		///connection to remote is lost
		/// </summary>
		Disconnected = 6,

		/// <summary>
		///connection to peer has been closed
		/// </summary>
		Closed = 7,

		/// <summary>
		/// 建立连接出错了
		/// </summary>
		Error = 8,
	}
}
