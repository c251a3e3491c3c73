
namespace GarroVik
{
	public enum VoipStateEnum
	{
		/// <summary>
		/// Fail is -1, so the zero default reads as None, not as a failed call.
		/// </summary>
		Fail = -1,
		None = 0,
		/// <summary>
		/// 发起呼叫，等待对方接听
		/// </summary>
		Call = 1,
		/// <summary>
		/// 取消呼叫
		/// </summary>
		Cancel = 2,
		/// <summary>
		/// 接听
		/// </summary>
		Accept = 3,
		/// <summary>
		/// 拒绝
		/// </summary>
		Refuse = 4,

		/// <summary>
		/// 完成一次会话
		/// </summary>
		Finish=5,

		/// <summary>
		/// 超时
		/// </summary>
		Timeout =6,
	}
}
