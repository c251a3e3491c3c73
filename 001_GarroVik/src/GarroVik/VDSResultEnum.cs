
namespace GarroVik
{
	public enum VDSResultEnum
	{

		/// <summary>
		/// Underscored codes 1 to 7 overlap in meaning with later codes such as
		/// ServiceStateNotCorrect 19, so handlers must check both.
		/// </summary>
		Unknow = -1,
		None = 0,
		_VersionNotSupport = 1,
		_StillAsk = 2,
		_CanNotConnect = 3,
		_Exception = 4,
		_ServiceStateNotCorrect = 5,
		_UseByOtherClient = 6,
		_Screen_Locked = 7,
		


		/// <summary>
		///初始数据
		/// </summary>
		InitVDS = 8,
		/// <summary>
		/// 开始初始化 VDS 投屏服务
		/// </summary>
		StartVDS = 9,
		/// <summary>
		/// 等待验证
		/// </summary>
		AuthVDS = 10,
		/// <summary>
		/// 远程状态发生了变化
		/// </summary>
		StopVDS = 11,

		/// <summary>
		///收到画面图片数据包
		/// </summary>
		RecvImage = 12,
		/// <summary>
		/// Raised when the authorization wait in AuthVDS runs out.
		/// </summary>
		AuthTimeout = 13,
		/// <summary>
		/// 收不到画面
		/// </summary>
		CantRecvImage = 14,
		InitVDSFail = 15,
		/// <summary>
		/// 这台设备，拒绝允许远程
		/// </summary>
		Denied = 16,

		/// <summary>
		/// websocket 连接失败
		/// </summary>
		WebsocketConnectFailed=17,
		/// <summary>
		/// 连接不上手机
		/// </summary>
		CantConnect = 18,
		/// <summary>
		/// 设备状态不正确
		/// </summary>
		ServiceStateNotCorrect = 19,


		/// <summary>
		/// 为开启远程访问
		/// </summary>
		NoRemoteAccess = 20,
		Ok = None,
		Successful = None

	}
}
