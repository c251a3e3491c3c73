namespace GarroVik
{
	/// <summary>
	/// These codes are explicit. GetUrlFailed, VersionUnsupport, InitTimeoutButUnlinked,
	/// Addon_Uninstall and Addon_UnPermission share names with AirMirrorState but not numbers, so a
	/// cast between the two enums lands on a different member.
	/// </summary>
	public enum AirMirrorError
	{
		Unknow = -1,
		NotRoot = 0,
		StartFailure = 1,
		RootBreak = 2,
		RootNoAllow = 3,
		CantKillService = 4,
		StartTimeout = 5,
		WillSupportAddon = 6,
		ConnectFail = 7,
		ConnectFailBySelf = 8,
		ConnectBreak = 9,
		CantRecvImage = 10,
		CantRecvHeadbeat = 11,
		RecvImageBreak = 12,
		Unsupported = 13,
		DataflowOvertop = 14,
		CannotStartNotRoot = 15,
		NotRootCancel = 16,
		StartServerFromADBFailure = 17,
		WebSocketCreateFail = 18,
		StartAirMirrorTimeoutToNoRoot = 19,
		VDSUserCancel = 20,
		VDSServiceStateNotCorrect = 21,
		VDSCantConnect = 22,
		VDSVersionNotSupport = 23,
		VDSAuthTimeOut = 24,
		VDSUnknow = 25,
		VDSException = 26,
		VDSCantRecvImage = 27,
		CameraDestroyed = 28,
		CameraOpenFail = 29,
		CameraUnPermission = 30,
		CameraFirstUse = 31,
		ForwardServiceFail = 32,
		CreatePipeFail = 33,
		MaxUseAirMirrorCount = 34,
		UsebyOtherClient = 35,
		VDSScreenLocked = 36,
		MoreThanMaxConnect = 37,
		RS_ScreenIsntReady = 38,
		RS_ScreenIsStop = 39,
		RS_ConnectTimeout = 40,
		RS_ConnectFail = 41,
		RS_ConnectTakeup = 42,
		RS_ConnectRefused = 43,
		RS_CantRecvImage = 44,
		GetUrlFailed = 45,
		VersionUnsupport = 46,
		ImageError = 47,
		SocketError = 48,
		LinkDeviceFail = 49,
		InitTimeoutButUnlinked = 50,
		Addon_Uninstall = 51,
		Addon_UnPermission = 52
	}
	/// <summary>
	/// The negative run counts up from -6 to GetUrlFailed at -2 and meets the explicit Unknow = -1.
	/// A member added inside that run would share a value with another member, which C# allows
	/// without error. OK is 0 and UseAddon is 23.
	/// </summary>
	public enum AirMirrorState
	{
		InitTimeOutToNoRoot = -6,
		USBConnectFailure,
		InitTimeoutButUnlinked,
		InitTimeoutButLinked,
		GetUrlFailed,
		Unknow = -1,
		OK,
		Unsupport,
		VersionUnsupport,
		RootTimeout,
		RootDeny,
		NoRoot,
		PluginNotInstalled,
		KillFailure,
		StartFailure,
		NonRootFailure,
		NoRemoteAccess,
		Addon_On,
		Addon_Uninstall,
		Addon_UnPermission,
		RtcUseByOtherClient,
		RtcRootFail,
		RtcInvalidMqtt,
		RtcRootNoAllow,
		RtcRootBreak,
		RtcConnectFail,
		RtcNetworkFail,
		RtcGetConfigFail,
		Vnc_alive,
		UseAddon
	}
}
