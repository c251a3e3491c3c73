namespace GarroVik
{
	public enum VoipStateEnum
	{
		/// <summary>
		/// Fail is -1, so None is 0 and the default.
		/// </summary>
		Fail = -1,
		None,			//等待开始
		Call,			//主叫
		Cancel,			//取消
		Accept,			//被叫接受
		Refuse,			//被叫拒绝
		Finish,			//结束
		Timeout,		//建立连接等待超时
	}
}
