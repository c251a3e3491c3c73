/*
 * Numbers message kinds for login, registration, device, socket, contact, notification, friend,
 * camera and connection events. Only Unknown, UserLoginFailed and LoginAbnormal carry explicit
 * values; every other member takes the previous value plus one, so RefreshDevices, the last, is
 * 184. Inserting, deleting or reordering members shifts every value after the change.
 */
namespace GarroVik
{
	public enum AirMsgType
	{
		Unknown = 0,
		/// <summary>
		/// Pinned at 1, so the login results after it are 2 to 13, followed by GoogleRegister at
		/// 14, GoogleLogin at 15 and ServicesError at 16.
		/// </summary>
		UserLoginFailed = 1,
		UserLoginCanNotAnalysisData,
		UserLoginReturnErrorCode,
		UserLoginSuccess,
		UserLoginAccountDoesnotExist,
		UserLoginPasswordIsNotCorrect,
		UserLoginTokenInvalid,
		UserLoginFailedCountNimiety,
		UserLoginMaintenance,
		UserAccountDoesNotMatch,
		UserLoginVersionIsLow,
		UserInfoRefresh, // 用户信息刷新
		UnsupportTwoStepAuth, //不支持2步验证

		GoogleRegister,
		GoogleLogin,

		ServicesError,//服务器异常
		/// <summary>
		/// The explicit 17 matches what ServicesError (16) plus one gives, so it fixes
		/// LoginAbnormal at 17: a member added above would push ServicesError to 17 as well, and
		/// both names would then share the value.
		/// </summary>
		LoginAbnormal = 17,//账号异常
		/// <summary>
		/// Counting resumes from 17, so CallState is 18 and RemoteSupportConnect, further down, is
		/// 172.
		/// </summary>
		CallState, // 电话状态发生变化
		CheckAllDeviceStatus,
		DeviceGetSocketAddress,
		DeviceGetSocketAddressFaild,
		ResetNotifyWindowLocation,
		DeviceCanNotAnalysisData,
		DeviceMatchSuccess,
		DeviceAuthSuccess,
		DeviceChanged,
		DeviceRemoved,
		StartRefreshDevices,
		EndRefreshDevices,
		DeviceNeedsDiaplay,
		Unbind,
		Knockout,
		KnockoutByJToken, // 被TOKEN顶下线的
		DeleteAccount,
		ViolationsAccount,
		PwdChange,
		SwitchAccount,
		ChangedLanguageAndAutoLogin,
		ChangedLanguageNotLogin,
		Logout, // 注销账号
		SocketDisconnect,
		SocketNotify,
		SocketSystemNotify,
		SocketFileTransfer,
		SocketBatchTask,
		SocketBatchTaskCanceled,
		SocketBatchAllows,
		SocketStatus,
		WebSocketListenSuccess,
		WebSocketReListenSuccess,
		WebSocketListenFail,
		WebSocketClose,
		WebSocketListenUrlIsNull,
		SocketSms,
		SocketSmsIsRead,
		SocketSmsRevice,
		SocketSmsSend,
		SocketSmsSendFailed,
		SocketSmsSendNoPermission,
		SocketSmsSendResult,
		SocketSmsDelete,
		RegisterFailed,
		RegisterInterfaceAstrict,
		RegisterVerificationCodeEfficacy,
		RegisterVerificationCodeFailed,
		RegisterEmailEmpty,
		RegisterEmailExist,
		RegisterEmailFormatFailed,
		RegisterNickMecism,
		RegisterPasswordEmpty,
		RegisterPasswordFormatFailed,
		RegisterPasswordVerificationFailed,
		RegisterCanntAnalysisData,
		RegisterReturnErrorCode,
		RegisterInvalidNickname,
		RegisterSuccess,
		RegisterValid,
		RegisterMaintenance,
		RegisterValidTimeout,
		RegisterValidError,
		RegisterValidFail,
		RegisterOperateFrequency,
		LoadContactFail,
		LoadContactSuccess,
		LoadContactNoPermission,
		LoadContactNoRemoteAccess,//attention!!!
		LoadContactIsEmpty,
		DeviceStatusChange,
		UserImage, // 用户头像更新
		TipCountClear, // 清除提示的标记
		NotificationNotSupport, // 不FX
		TipCountChange, // 实时通知消息提示计数发生变化
		TipCountOfSystemChanged, // 系统通知消息提示计数发生变化
		RefreshUserImage, // 刷新用户的头像
		NotifyIsRead, // 实时通知已经被读
		SocketNotifyClose,
		DeviceNameChanged,
		NetworkDisconnected, // 本地的网络连接断开了
		NetworkConnected, // 网络连接可用
		DataFlowInsufficient, // 流量不足
		DeviceDiskSpaceNotenough,
		NearbyDeviceFound,
		NearbyDeviceRemove,
		NearbyDeviceRefresh,
		FriendAddRequest,
		FriendAddResponse,
		FriendAddPending, // 让MC显示消息提示
		FriendAddNew, // 字面上的意思
		FriendDelete, // 一个好友被删除
		FriendRefresh, // 好友信息刷新
		NewAlert, // 除notify外的其他公告
		ShowAlert,
		PushReconnecting,
		ImeChange,
		ImeForegroundProcessChange, // ime前台应用改变
		PSIsZero,
		IsSocketError,
		DevicePipeBreak,
		DevicePipeConnected,
		DevicePipeConnecting,
		DevicePipeAutoReconnectFailed,
		DevicePowerSavingMode,
		DeviceOffLine,
		VDSInit,
		CreateBonjour,
		StopBonjour,
		CameraDestroyed, // 摄像头退出
		CameraFlashOff,
		CameraFlashOn,
		CameraFlashFail,
		CameraSwitched,
		CameraResume,
		CameraPasuse,
		AudioPlayState,
		ChangedQuality,
		ChangedStreamMode,
		StartHomePageWatch, // 开始监控HomePage的Actvie状态
		StopHomePageWatch,
		IpaddressChanged,
		UseNonRoot,// Airtmirror上报是否使用non-root
		SelectedItem,
		AfterGetAirConfig, // 获取配置后
		NoRemoteAccess, // Accessibility没有打开
		BindAirMirrorWindowEvent, // 时间统计
		RtcNoRoot,
		RtcInvalidMqtt,
		RtcIceConnectFail,
		RtcDisconnected,
		RtcDisconnectedBySelf,
		RtcIceDisconnected,
		RtcCantRecvImage,
		RtcGetConfigFail,
		RtcIceConnected,
		RtcUserDisconnected,
		RtcUserCancelConnect,
		RtcRetryConnect,
		RtcNetworkFail,
		RtcConnectFail,
		RtcUseByOtherClient,
		RtcRootFail,
		RtcRootNoAllow,
		RtcRootBreak,
		SOSReceivedText,
		SOSReceivedFile,
		SendScreenReady,
		StartScreensharing,
		PauseScreensharing,
		CloseScreenshot,
		ResumeScreensharing,
		StartupPluginFail,
		VoipState,
		RemoteSupportConnect,

		//广告活动
		RefreshAdvertising,
		StartNewDay,

		//用户的手机绑定
		AlreadyPhoneVerify,
		Bind_Phone,
		DeviceOn,
		DeviceOff,
		Camera_Stop,
		Camera_pause,
		Invalid,
		LoadContactNeedFresh,
		Message,
		RefreshDevices
	}
}
