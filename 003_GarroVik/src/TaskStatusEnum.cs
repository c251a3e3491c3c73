namespace GarroVik
{
	public enum TaskStatusEnum
	{
		/// <summary>
		/// Wait is 0, so a new task starts out waiting, and later values follow declaration order.
		/// </summary>
		Wait = 0, //等待，其他同水平下的任务会先执行
		Start,    //正在传输
		Completed,	//传输完成
		Failed,		//传输失败
		Deleted,	//任务删除
		Cancel,		//取消
		Connecting, //正在连接，本地socket后，到对端数据返回前
		SocketFailed, //socket连接失败
		LengthLimit, //对端存储空间不足
		Refused, //拒绝
		CancelledByOther,//对方取消
		NotPermissions, //主叫没有RemoteAccess权限
		NotRemoteAccess, //被叫无许可开关
		Playing,//播放音频中
		Confirm,
		Not_Confirm,
		Stop,
		Play = Playing,
		None = Wait,
		Queue = Wait,
		WatingDownload = Wait
	}
}
