namespace GarroVik
{
	public enum TaskVerifyType
	{
		//用于新建任务未发送前
		Default=0,//默认状态 即未知状态，用于表示没有填充该值
		RequestVerify, //任务开始传输，但是需要对方验证，发信息告诉被叫
		Allows,//被叫同意
		Refuse,//被叫拒绝
		NoNeedVerify,//不需要验证
		Cancelled, //被叫取消
		NearbyRetry, //免配置时，对方接受任务后，超过30s未连接时，需要重试消息
		Request = RequestVerify,
		Rejected = Refuse,
		Rejects = Refuse
	}
}
