namespace GarroVik
{
	public enum TaskReplyType
	{
		/// <summary>
		/// Negative values are errors and Fail is 0, so any value greater than 0 is not an error.
		/// </summary>
		NotRemoteAccess = -5,   //被叫未开启许可开关
		NotPermissions = -4,    //主叫没有RemoteAccess权限
		DeviceNotExists = -2,   //设备不存在
		NotEnoughSpace = -1,   //空间不足
		Fail = 0, //用于处理接收方返回的异常信息，导致发送失败
		Success,	//成功
		Verifying,	//正在验证
		Cancelled,	//取消
		Allows,		//接收方允许传输(只判断可以接收，不作逻辑处理)
		Rejected = -3,
		Rejects = Rejected
	}
}
