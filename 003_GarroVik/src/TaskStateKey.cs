namespace GarroVik
{
	public struct TaskStateKey
	{
		//账户级任务状态
		public const int Transmitting = 1;//正在传输
		public const int Failure = 2; //route 解析时需要，意为发送失败
		public const int Success = 3; // 完成
		public const int Connecting = 4;// 连接中
		public const int Cancel = 5; // 取消
		public const int Waiting = 6; // 等待
		public const int WaitResults = 7; // 验证结果中
		//发送方清空：多语言
		public const int WaitUserConfirm = 8; // 等待用户确认
		public const int RefusedAccept = 9; // 被拒绝接收
		public const int SpaceInsufficient = 10; // 发送方有错误存在:（被叫直接返回-1）
		public const int CancelsSending = 11; // 传输过程中被对端取消发送
		public const int StatePlay = 12;//播放音频中
		public const int UnreadStatus = 13;//远程机器上的未读状态
		//发送方根据此状态，为多语言  Cancels sending
		public const string TransferFrom = "3";//查询被叫任务状态  type为4
		public const string TransferSelf = "1";//查询主叫任务状态
	}
}
