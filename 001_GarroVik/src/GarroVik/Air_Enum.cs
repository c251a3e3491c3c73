using System;
using AppKit;
using Foundation;

namespace GarroVik
{
	public delegate void AcceptDropDelegateForTableView(NSTableView tableView, NSDraggingInfo info);

	public delegate void AcceptDropHandler(NSObject sender, AcceptDropEventArg e);

	public delegate void AddRecipientDelegate(string args);

	public delegate bool AirDataCollectorTaskHandler(object objData);

	public delegate void AirFileDownloadHandler(AirFileOperateArgs e);

	public enum ActionDataType
	{
		View = 1,
		Click = 2,
		Download = 3,
		Search = 4,
		Install = 5
	}

	public enum AirClipboardWebType
	{
		SetLoading = 0,
		SetSuccess = 1,
		SetFailure = 2,
		SetIsNull = 3,
		GetLoading = 10,
		GetSuccess = 11,
		GetFailure = 12,
		GetIsNull = 13
	}

	public enum AirCloudItemType
	{
		Image,
		Video
	}

	public enum AirCloudStateEnum
	{
		None,
		Running,
		Cancel,
		Completed,
		NetWorkError,
		MD5Error,
		MD5CheckFail = MD5Error,
		DataFlowInsufficient,
		NoFileError,
		NoTempFile,
		Start,
		End,
		ReceivedResponse,
		WriteFail,
		Fail,
		ExistsFile,
		Begin,
		Finish,
		Close,
		DeviceOffLine,
		LinkDevice,
		DiskSpaceFail,
		DataFlowFail,
		ReplaceFail,
		MoveFail,
		NoPermission,
		DeviceOnLine,
		FileNameIsNotValid,
		LinkDeviceFail,
		SendPing,
		AddNew,
		Deleted,
		Pause,
		Stop,
		WillSkip,
		ShowNotify,
		EnumDirectory,
		CreateDirectory,
		NotRemoteAccess
	}

	/// <summary>
	/// Air device type.
	/// </summary>
	public enum AirDeviceType
	{
		/// <summary>
		/// The unknow.
		/// </summary>
		Unknow,

		/// <summary>
		/// The android.
		/// </summary>
		Android,

		/// <summary>
		/// The windows.
		/// </summary>
		Windows,

		/// <summary>
		/// The mac.
		/// </summary>
		Mac,

		/// <summary>
		/// The web.
		/// </summary>
		Web,

		/// <summary>
		/// The I os.
		/// </summary>
		iOS,

		/// <summary>
		/// The friend.
		/// </summary>
		Friend,

		/// <summary>
		/// The and d roi d_ remote support.
		/// </summary>
		AndDroid_RemoteSupport = 51,

		/// <summary>
		/// The I os_ remote support.
		/// </summary>
		iOS_RemoteSupport,

		/// <summary>
		/// The wi n_ remote support.
		/// </summary>
		Win_RemoteSupport,

		/// <summary>
		/// The ma c_ remote support.
		/// </summary>
		Mac_RemoteSupport,
		madroid = Mac,
		Android_Attended_RemoteSupport = 91,
		iOS_Attended_RemoteSupport,
		Win_Attended_RemoteSupport,
		Unattended_RemoteSupport = 95,
		Win_Unattended_RemoteSupport = 97

	}

	/// <summary>
	/// Air linkmode.
	/// </summary>
	public enum AirLinkMode
	{
		/// <summary>
		/// The wan.
		/// </summary>
		WAN,

		/// <summary>
		/// The lan.
		/// </summary>
		LAN

	}

    public enum AirEncryptType
    {
        None = 0,
        DES = 1,
        RSA = 2,
        AES = 3
    }

	/// <summary>
	/// Air friend err code.
	/// </summary>
	public enum AirFriendErrCode
	{
		/// <summary>
		/// The unknow.
		/// </summary>
		Unknow,

		/// <summary>
		/// The success.
		/// </summary>
		Success,

		/// <summary>
		/// The not garrovik user.
		/// </summary>
		NotGarroVikUser=100,

		/// <summary>
		/// The exists.
		/// </summary>
		Exists

	}

	/// <summary>
	/// Air common error enum.
	/// </summary>
	public enum AirCommonErrorEnum
	{
		/// <summary>
		/// The none.
		/// </summary>
		None,

		/// <summary>
		/// The network error.
		/// </summary>
		NetworkError = -999

	}

	/// <summary>
	/// Air device status.
	/// </summary>
	public enum AirDeviceStatus
	{
        /// <summary>
        /// default
        /// </summary>
		Default=100,

		/// <summary>
		/// The lan.
		/// </summary>
		Lan = 1,

		/// <summary>
		/// The wan.
		/// </summary>
		Wan,

		/// <summary>
		/// The off line.
		/// </summary>
		OffLine,

		// The names the older screens use.
		LAN = Lan,
		WAN = Wan,
		OFFLINE = OffLine

	}

	/// <summary>
	/// Air call state type.
	/// </summary>
	public enum AirCallStateType
	{
		/// <summary>
		/// The ringing.
		/// </summary>
		Ringing,

		/// <summary>
		/// The hook off.
		/// </summary>
		HookOff,

		/// <summary>
		/// The end call.
		/// </summary>
		EndCall,

		/// <summary>
		/// The miss call.
		/// </summary>
		MissCall,

		/// <summary>
		/// The mute result.
		/// </summary>
		MuteResult,

		/// <summary>
		/// The endcall result.
		/// </summary>
		EndcallResult,
		Calling,
		Connected,
		Hangup

	}

	/// <summary>
	/// The string values are the actual lookup names for stored settings, so changing one changes
	/// which saved value is read.
	/// </summary>
	public struct AirConfigKey
	{
		public const string BugTypeKey = "BugType";
		public const string BugIDKey = "BugID";

		public const string NearbyAlwaysKey = "NearbyAlways";
		public const string UseStreamKey = "UseStream";

		public const string NearestKey = "Nearest";

		public const string AirMirrorCloseTypeKey = "AirMirrorCloseType";

		public const string NotShowPushFailureKey = "NotShowPushFailure";

		public const string HasRenameKey = "HasRename";

		public const string NearbyShowStateKey = "NearbyShowState";

		public const string LastTimeOSKey = "LastTimeOS";

		public const string TmpRunSecondsKey = "TmpRunSeconds";

		public const string ExtendCreationTimeKey = "ExtendCreationTime";

		public const string IgnoreVersionKey = "IgnoreVersion";

		public const string IsEmailGuideNotTipKey = "IsEmailGuideNotTip";
		public const string StartBlockSizeKey = "StartBlockSize";

		public const string GACIDKey = "GACID";

		public const string UIDKey = "UID";

		public const string IconUpdateDateKey = "IconUpdateDate";

		public const string AWSBlockSizeKey = "AWSBlockSize";
		public const string QiniuBlockSizeKey = "QiniuBlockSize";

		public const string TransferBufferSizeKey = "TransferBufferSize";

		public const string LaunchTimeKey = "LaunchTime";

		public const string TerminateTimeKey = "TerminateTime";

		public const string OtherDayTimeKey = "OtherDayTime";

		public const string SendTextTypeKey = "SendTextType";

		public const string AlwayShowAuthorizeDialogKey = "AlwayShowAuthorizeDialog";

		public const string PushPortKey = "PushPort";

        public const string SearchSMSTimeCountKey = "SearchSMSTimeCount";

        public const string DoNotDisburbKey = "DoNotDisburb";

        public const string AutoDownloadCloundKey = "AutoDownloadClound";

        public const string OpenNotFazeInDisplaySleepKey = "OpenNotFazeInDisplaySleep";

        public const string OpenNoFazeInMirroringKey = "OpenNoFazeInMirroring";

        public const string TurnVoicePromptsKey = "TurnVoicePrompts";

        public const string ShowUnreadMessagesInDockKey = "ShowUnreadMessagesInDock";

        public const string ShowUnreadMessagesInWindowKey = "ShowUnreadMessagesInWindow";

        public const string ContactSortOrderKey = "ContactSortOrder";

        public const string ContactDisplayOrderKey = "ContactDisplayOrder";

        public const string CloseSMSNotifyTimeKey = "CloseSMSNotifyTime";

        public const string CloseNotifyTimeKey = "CloseNotifyTime";

		public const string AirConfig = "AirConfig";
		public const string AccountKey = "Account";
		public const string AutoTokenKey = "AutoToken";
		public const string AIDKey = "AID";
		public const string PubKey = "PubKey";
		public const string PriKey = "PriKey";
		public const string LanguageKey = "Language";
		public const string LastUpdateVersionKey = "LastUpdateVersion";
		public const string VersionKey = "Version";
		public const string VersionPromptKey = "VersionPrompt";
		public const string StoreKey = "Store";
		public const string SmallestCacheDaysKey = "SmallestCacheDays";
		public const string ScreenshotPathKey = "ScreenshotPath";
		public const string AutoDialTimerKey = "AutoDialTimer";
		public const string RepairAirCloudKey = "RepairAirCloud";
		public const string AirCloudPathKey = "AirCloudPath";
		public const string ReceivedFilePathKey = "ReceivedFilePath";
		public const string TransferFailedAlertKey = "TransferFailedAlert";
		public const string UseExperienceKey = "UseExperience";
		public const string AutoCloseNotifyKey = "AutoCloseNotify";
		public const string UseAirMirrorKey = "UseAirMirror";
		public const string FilterContactModeKey = "FilterContactMode";
		public const string HideDockKey = "HideDock";
		public const string FileShowModeKey = "FileShowMode";
		public const string DontShowSMSContentKey = "DontShowSMSContent";
		public const string NormalImageQualityKey = "NormalImageQuality";
		public const string StreamFPSKey = "StreamFPS";
		public const string DynamicImageQualityKey = "DynamicImageQuality";
		public const string FullScreenDNDKey = "FullScreenDND";
		public const string AutoLoginKey = "AutoLogin";
		public const string LaunchAtLoginKey = "LaunchAtLogin";
		public const string ShowDialTipKey = "ShowDialTip";
		public const string FirstStartupKey = "FirstStartup";
		public const string IsFirstStartCameraKey = "IsFirstStartCamera";
		public const string CloudIndexKey = "CloudIndex";
		public const string NewCloudIndexKey = "NewCloudIndex";
		public const string LatestPushMidKey = "LatestPushMid";
		public const string LatestContactKey = "LatestContact";
		public const string MyFavoritesKey = "MyFavorites";
		/// <summary>
		/// Contains a hyphen, unlike the other keys; it is used exactly as written.
		/// </summary>
		public const string MCButtonClickKey = "MC-ButtonClick";
		public const string AirCloudPhoneSettingGuidKey = "AirCloudPhoneSettingGuid";
		public const string FileManager4x4GuidKey = "FileManager4x4Guid";
		public const string ContactPageCountKey = "ContactPageCount";
        public const string AndroidQPopupDontSupportToutchKey = "AndroidQPopupDontSupportToutch";
		public const string DeleteLogFileNameKey = "DeleteLogFileName";
		public const string LogStorageDaysKey = "LogStorageDays";
		
	}

	public struct AirKeys
	{
		public const string Open_CallKey = "Open_Call";

		public const string Open_NotifyKey = "Open_Notify";

		public const string Open_SMSKey = "Open_SMS";

		public const string Open_FileKey = "Open_File";

		public const string OpenPersonCenterKey = "openPersonCenter";

		public const string OpenSNSKey = "openSNS";

		public const string OpenFileTransferKey = "openFileTransfer";

		public const string CloudAlertKey = "CloudAlert";

		public const string SelectDeviceKey = "selectDevice";

		public const string SendMessageFromContactKey = "SendMessageFromContact";

		public const string DialCallKey = "dialCall";

		public const string Disable_Notify_Key = "disable";

		public const string Refresh_System_Notify_Key = "refreshSystem";

		public const string OpenSystem_Notify_Key = "openSystemNotify";

		public const string ResizePushFailedView = "resizePushFailedView";

        public const string Open_AirMirror = "Open_AirMirror";

		public const string SOS_InputCode_Identifier = "sos_inputcode_window";

		public const string SOS_MainWindow_Identifier = "sos_main_window";

		public const string AirMirror_Device_Identifier = "AirMirror_Device";

		public const string PhoneVerifyKey = "phoneVerify";
	}

	/// <summary>
	/// Keys wrapped in # are placeholders, while the "fc." keys name fixed list entries.
	/// </summary>
	public static class AirDeviceKey
	{
		public const string HomeKey = "fc.home";
		public const string NearbyKey = "fc.nearby";
		public const string FriendKey = "fc.friend";
		public const string NearestKey = "fc.nearest";
		public const string EmailKey = "fc.email";
		public const string SysNotificationKey = "fc.notify";
		public const string NoDeviceKey = "#devices_none#";
		public const string NoNearbyKey = "#nearbys_none#";
		public const string BindDeviceKey = "#bind.device#";
		public const string DeviceGroupKey = "#devices_group#";
		public const string LoginKey = "fc.login";
		public const string NonRootKey = "#nonroot#";
	}

	public enum AirErrorCode
	{
		None,

		/// <summary>
		/// The success.
		/// </summary>
        Success              = 1,

		/// <summary>
		/// Codes of the token refresh reply (AirSocket.RefreshJToken): success is Success; the other two
		/// are guessed, as no file gives them, next to the 40001/40002 token codes WebHelper handles.
		/// </summary>
		ERROR_CODE_SUCCESS = Success,
		ERROR_CODE_API_KEY_BLACK = 40003,
		ERROR_CODE_REFRESH_TOKEN_EXPIRED = 40004,

		/// <summary>
		/// 本地登录失败
		/// </summary>
		Signin             = -1100000,

		/// <summary>
		/// 用户名或密码错误
		/// </summary>
        UserNameOrPwdError  = Signin - 20001,

		/// <summary>
		/// 其他原因导致失败
		/// </summary>
        SignInOtherException = Signin - 20002,

		/// <summary>
		/// 用户名或密码不匹配，返回session之后失败
		/// </summary>
        UserAccountDontMatch = Signin - 20003,

		/// <summary>
		/// 获取session失败
		/// </summary>
        GetSession = Signin - 20005,

        /// <summary>
        /// 收到没有的消息
        /// </summary>
        RecvWrongPushMsg      = -1210001,

        /// <summary>
        /// 没有获取到推送地址
        /// </summary>
        GetPushAddress = -1210002,

        /// <summary>
        /// 未知原因无法连接推送服务器
        /// </summary>
        ConnectPushSocket = -1210003,

        /// <summary>
        /// 登录服务器成功时推送socket被关闭，提示网络异常
        /// </summary>
        PushSocketClosedOnLogin = -1210004,

        /// <summary>
        /// 线路切换时推送socket被关闭，提示网络异常
        /// </summary>
        PushSocketClosedOnReconnect = -1210005,

        /// <summary>
        /// The knockout.
        /// </summary>
		Knockout              = -10210000,

        /// <summary>
        /// 本机被踢下线
        /// </summary>
        KnockoutByMyself     = Knockout - 1,

        /// <summary>
        /// 取消绑定
        /// </summary>
        UnbindByWeb          =Knockout - 2,

        /// <summary>
        /// 违规被踢下线
        /// </summary>
        ViolationsAccount = Knockout - 3,

        /// <summary>
        /// These codes are spaced 1,000 apart, leaving room for related codes between them.
        /// </summary>
        SMSManageSendSMS     = -50000,

        /// <summary>
        /// 短信通知发送短信
        /// </summary>
        SMSNotifySendSMS     = -51000,

        /// <summary>
        /// 短信发送成功
        /// </summary>
        SMSSendSMSSucceed    = -52000,

        //send email success
        SendEmailSuccess = -71000,

		/// <summary>
		/// Far below every other code, so it can mark a value that has not been assigned.
		/// </summary>
		UnSet = -9999999
    }

	public enum AirFileMsg
	{
        None,
		/// <summary>
		/// The not link.
		/// </summary>
        NotLink,

		/// <summary>
		/// The upload3 g.
		/// </summary>
        Upload3G,

		/// <summary>
		/// The initialize bit data fail.
		/// </summary>
        InitBitDataFail,

		/// <summary>
		/// The space not enough.
		/// </summary>
        SpaceNotEnough,

		/// <summary>
		/// The transfer.
		/// </summary>
        Transfer,

        Text,

        Qiniu,

        AWS,

        Garrovik,
        
        Cloud
	}

	/// <summary>
	/// Unlisted members take the previous value plus one: HeartBeatResponse is 3 and AuthResponse
	/// is 8.
	/// </summary>
	public enum AirIMOperation
	{
		Unknow,

		HeartBeatRequest = 2,

		HeartBeatResponse,

		Message = 5,

		AuthRequest = 7,

		AuthResponse
	}

	public enum AirIMEUIState
	{
		Open,
		Hide,
		Show,
		Disconnected
	}

	public enum AirMirrorIMEType
	{
		None,
		Show,
		Hide
	}
	/// <summary>
	/// Failed is 0 and Success is 1 because Unknow takes -1.
	/// </summary>
	public enum AirLoginState
	{
		Unknow = -1,
		Failed,
		Success
	}
	/// <summary>
	/// Numbering starts at 1, so 0 matches no account type.
	/// </summary>
	public enum AirAccountType
	{
		/// <summary>
		/// The premium.
		/// </summary>
		Premium = 1,

		/// <summary>
		/// The free.
		/// </summary>
		Free = 2,

		/// <summary>
		/// The unlock.
		/// </summary>
		Unlock = 3,

		GarroVikTeam   = 4,

        /// <summary>
        /// File Manager 4x4用的账户类型
        /// </summary>
        NotAccountLogin=5,

        NonRootLogin=6
	}

	/// <summary>
	/// Each group starts on its own base code: -200000 for auto switch, -200010 for USB, -200014
	/// for manual.
	/// </summary>
	public enum AirImeStatEnum
	{
		AirIMEAutoSwitch = -200000,						//切换超时或者输入法已切换但连接失败均上报这个码
		AirIMEAutoSwitchSuccess = -200001,             	//输入法切换成功
		AirIMEAutoSwitchFailure = -200002,             	//输入法是AirIM，但连接有问题

		AirIMEUsb = -200010,                            //USB方式开启过AirIME均上报这个码
		AirIMEUsbGetInfoFailure = -200011,             	//USB方式已装有AirIME但无法获取正确的状态
		AirIMEUsbGetInfoSuccess = -200012,             	//USB方式已装有AirIME，并获取正确的状态，即正常运行
		AirIMEUsbSuccess = -200013,                    	//squ开启AirIME成功

		AirIMEManual = -200014,                        	//手动开启AirIME均上报这个码
		AirIMEManualSuccess = -200015,                 	//手动开启AirIME成功
		AirIMEManualFailure = -200016,                 	//手动开启AirIME失败
	}

	/// <summary>
	/// Values are not contiguous (4, 6 and 7 are unused), so no member can be assumed to follow
	/// another.
	/// </summary>
	public enum AirDeviceOpStatEnum
	{
        AirMirror = 1,

		SMS = 2,

		Mail = 3,

		SoftUpdate = 5,

		AirIME = 8,
        
        WebRTC = 9,
        AirMirrorStreaming
	}


	/// <summary>
    /// The air log level.
	/// </summary>
	public enum AirLogLevel
	{
		/// <summary>
		/// The fatal.
		/// </summary>
		Fatal,

		/// <summary>
		/// The error.
		/// </summary>
		Error,

		/// <summary>
		/// The debug.
		/// </summary>
		Debug

	}

	/// <summary>
	/// Codes count down from -100001; a new code takes the next lower number (-100015).
	/// </summary>
	public enum AirCloudStatEnum
	{
		None = 0,

		AirCloudNetworkDiff = -100001,	//检测到网络发生过变化

		AirCloudPhoneNoSetting = -100002,	//手机没有选择云端备份位置

		AirCloudFobidden = -100003,		//AirCloud被禁止

		AirCloudStartBackup = -100004,	//AirCloud开始备份

		AirCloudUpToDate = -100005,		//AirCloud已是最新

		AirCloudBackupComplete = -100006,	//AirCloud备份完成

		AirCloudBackupCancel = -100007,	//AirCloud备份取消

		AirCloudBackupFailed = -100008,	//AirCloud备份错误

		AirCloudLinkFailed = -100009,		//AirCloud网络连接失败

		AirCloudIncomplete = -100010,

		AirCloudDownloadLinkFail = -100011,

		AirCloudDownloadFail = -100012,

		AirCloudWriteFileError = -100013,

		AirCloudGetUTSFail = -100014
	}

	public enum AirCloudCancelEnum
	{
		/// <summary>
		/// The user.
		/// </summary>
		User,

		/// <summary>
		/// The phone.
		/// </summary>
		Phone,

		/// <summary>
		/// The heart.
		/// </summary>
		Heart
	}

	/// <summary>
	/// Unknow is 0, so an unset value reads as Unknow.
	/// </summary>
	public enum AirCloudType
	{
	
		Unknow,
        
		/// <summary>
		/// The progress.
		/// </summary>
		Progress,

		/// <summary>
		/// The begining.
		/// </summary>
		Begining,

		/// <summary>
		/// The link failed.
		/// </summary>
		LinkFailed,

		/// <summary>
		/// The ended.
		/// </summary>
		Ended,

		/// <summary>
		/// The disconnected.
		/// </summary>
		Disconnected,

		/// <summary>
		/// The completed.
		/// </summary>
		Completed,

		/// <summary>
		/// The canceled.
		/// </summary>
		Canceled,

		/// <summary>
		/// The up to date.
		/// </summary>
		UpToDate,

		/// <summary>
		/// The failure.
		/// </summary>
		Failure,

		/// <summary>
		/// The running.
		/// </summary>
		Running,

		/// <summary>
		/// The incomplete.
		/// </summary>
		Incomplete,

		/// <summary>
		/// The nofiles.
		/// </summary>
		NoFiles,

		/// <summary>
		/// The download fail.
		/// </summary>
		DownloadFail,

		DownloadLinkFail,

		GetUTSFail,

		WriteFileError
	}

	public enum AirLinkDeviceType
	{
        None = 0,
		/// <summary>
		/// The startup.
		/// </summary>
        Startup = 1,

		/// <summary>
		/// The interface.
		/// </summary>
        Interface = 2,

		/// <summary>
		/// The push websocket closed.
		/// </summary>
        WebsocketClosed = 3,

		/// <summary>
		/// The heartbeat failed.
		/// </summary>
        HeartbeatFailed = 4,

		/// <summary>
		/// The IP changed.
		/// </summary>
        IPChanged = 5,

		/// <summary>
		/// The manual.
		/// </summary>
        Manual = 6,

        PSZero = 7,

	    /// <summary>
	    /// WebsocketError takes 12, the first value after RefreshStatus, so it has its own value
	    /// distinct from StartConnect and the values that follow StartManager.
	    /// </summary>
	    WebsocketError = 12,

	    /// <summary>
	    /// StartManager follows at 9.
	    /// </summary>
	    StartConnect = 8,

        /// <summary>
        /// MobileView
        /// </summary>
        StartManager = 9,
        CreateTcpSocketFailed,
        RefreshStatus
	}

	/// <summary>
	/// Garrovik file attribute.
	/// </summary>
	public enum GarroVikFileAttributeEnum
	{
		None,
		ReadOnly,
		WriteOnly,
		All
	}

	public enum GarroVikStateEnum
	{
		None,
		Connected,
		Knockout,
		Terminate,
		Login,
		ClientNetWorkError,
		TimeOut
	}

	/// <summary>
	/// Ai r file node sort enum.
	/// </summary>
	public enum AirFileNodeSortEnum
	{
		/// <summary>
		/// The name.
		/// </summary>
		Name,
		/// <summary>
		/// The date.
		/// </summary>
		Date,
		/// <summary>
		/// The size.
		/// </summary>
		Size,
		/// <summary>
		/// The modified date.
		/// </summary>
		ModifiedDate
	}

    /// <summary>
    /// Ai r file operate enum.
    /// </summary>
    public enum AirFileOperateEnum
    {
        None,
        Download,
        Upload,
        Rename,
        DeleteFile,
        MoveTo,
        CreateDirectory,
        Refresh,
        Search,
        RefreshNode,
        RefreshMenu,
        DownloadPhoto,
        DownloadThumbnail,
        OrientationChanged,
        CheckFileName,
        CheckFilePath
    }

	/// <summary>
	/// Air featue type enum.
	/// </summary>
	public enum AirFeatureTypeEnum
	{
		/// <summary>
		/// Starts at 24, so a cast from 0 yields no named member.
		/// </summary>
		AirMirror = 24,
		Camera = 25,
		VirtualDisplay = 26,
		RealVirtualDisplay
		
	}

	/// <summary>
	/// Air file task state enum.
	/// </summary>
	public enum AirFileTaskStateEnum
	{
		/// <summary>
		/// The wait.
		/// </summary>
		Wait,
		/// <summary>
		/// The start.
		/// </summary>
		Start,
		/// <summary>
		/// The running.
		/// </summary>
		Running,
		/// <summary>
		/// The stop.
		/// </summary>
		Stop,
		/// <summary>
		/// The pause.
		/// </summary>
		Pause,
		/// <summary>
		/// The deleted.
		/// </summary>
		Deleted,
		/// <summary>
		/// The fail.
		/// </summary>
		Fail,
		/// <summary>
		/// The completed.
		/// </summary>
		Completed,
		/// <summary>
		/// The calculate size.
		/// </summary>
		CalculateSize
	}


    /// <summary>
    /// Only one member, so its value is 0, the same as default(AirAlertType).
    /// </summary>
    public enum AirAlertType
    {
        BatchTaskFromNearby
    }

    /// <summary>
    /// SD, HD and LD are 3, 4 and 5; the D_ members use a separate range (15, 35, 70) and do not
    /// follow the same order.
    /// </summary>
    public enum AirMirrorQualityEnum
    {
        SD = 3,
        HD = 4,
        LD = 5,

        D_LD = 15,
        D_SD = 35,
        D_HD = 70
    }

    public enum AirMirrorCloseType
    {
        Unknow = -1,
        AskEveryTime = 0,
        Close = 1,
        None = AskEveryTime,
        Unknow2 = 2
    }

    public enum AirMirrorState
    {
        /// <summary>
        /// All failure states are negative; OK is 0 and refusals or unsupported states are
        /// positive.
        /// </summary>
        InitTimeOutToNoRoot = -6,//AirMirrorError.StartAirMirrorTimeoutToNoRoot，当初始化等了足够久仍然不行，用non_root连接成功的请求
        USBConnectFailure = -5,//usb因端口号已被使用无法连接AirMirror，需要提示用户使用Wifi
        InitTimeoutButUnlinked = -4,
        InitTimeoutButLinked = -3,
        GetUrlFailed = -2,
		Unknow = -1,
        OK = 0,
        Unsupport = 1,
        VersionUnsupport = 2,
        RootTimeout = 3,
        RootDeny = 4,
        NoRoot = 5,
        PluginNotInstalled = 6,
        KillFailure = 7,
        StartFailure = 8,
        NonRootFailure = 9,
        NoRemoteAccess = 10,
        Addon_On = 11,
        Addon_Uninstall = 12,
        Addon_UnPermission = 13,
        RtcUseByOtherClient = 14,
        RtcRootFail = 15,
        RtcInvalidMqtt = 16,
        RtcRootNoAllow = 17,
        RtcRootBreak = 18,
        RtcConnectFail = 19,
        RtcNetworkFail = 20,
        RtcGetConfigFail=21,
        Vnc_alive = 22,
        UseAddon,
    }

    /// <summary>
    /// Each tag is a distinct power of two, so tags can be combined with bitwise OR and tested with
    /// a mask; a new tag needs the next free bit (16384).
    /// </summary>
    public enum AirMirrorButtonTag
    {
		/// <summary>
		/// The none.
		/// </summary>
		None = 0,

        /// <summary>
        /// The ok.
        /// </summary>
        OK = 1,

        /// <summary>
        /// The close.
        /// </summary>
        Close = 2,

        /// <summary>
        /// The retry.
        /// </summary>
        Retry = 4,

        /// <summary>
        /// The update check.
        /// </summary>
        UpdateCheck = 8,

        /// <summary>
        /// The show guid.
        /// </summary>
        ShowGuid = 16,

        /// <summary>
        /// The use not root.
        /// </summary>
        UseNotRoot = 32,

        ShowPermissionSet = 64,

		CameraFirstUse = 128,

		Backup = 256,

		ScreenIsntReady = 512,
        /// <summary>
        /// switch the AirMirror to MCSimple.
        /// </summary>
        SwitchToSimple = 1024,

		Upgrade = 2048,

        DataFlowNotEnough = 4096,

        IsAccessibilityOn = 8192
    }

	public enum AirMirrorDisplayImageTypeEnum
	{
		Suitable,
		Customized
	}

	public enum AirMirrorError
	{
		/// <summary>
		/// The unknow.
		/// </summary>
		Unknow = -1,

		/// <summary>
		/// The not root.
		/// </summary>
		NotRoot,

		/// <summary>
		/// The start failure.
		/// </summary>
		StartFailure,

		/// <summary>
		/// The root break.
		/// </summary>
		RootBreak,

		/// <summary>
		/// The root no allow.
		/// </summary>
		RootNoAllow,

		/// <summary>
		/// The cant kill service.
		/// </summary>
		CantKillService,

		/// <summary>
		/// The start timeout.
		/// </summary>
		StartTimeout,

		/// <summary>
		/// The will support addon.
		/// </summary>
		WillSupportAddon,

		/// <summary>
		/// The connect fail.
		/// </summary>
		ConnectFail,

		/// <summary>
		/// The connect fail by self.
		/// </summary>
		ConnectFailBySelf,

		/// <summary>
		/// The connect break.
		/// </summary>
		ConnectBreak,

		/// <summary>
		/// The cant recv image.
		/// </summary>
		CantRecvImage,

		/// <summary>
		/// The cant recv headbeat.
		/// </summary>
		CantRecvHeadbeat,

		/// <summary>
		/// The recv image break.
		/// </summary>
		RecvImageBreak,

		/// <summary>
		/// The unsupported.
		/// </summary>
		Unsupported,

		DataflowOvertop,

		CannotStartNotRoot,

		NotRootCancel,

		StartServerFromADBFailure,

		WebSocketCreateFail,

		StartAirMirrorTimeoutToNoRoot,


		VDSUserCancel,

		VDSServiceStateNotCorrect,

		VDSCantConnect,

		VDSVersionNotSupport,

		VDSAuthTimeOut,

		VDSUnknow,

		VDSException,

		VDSCantRecvImage,


		CameraDestroyed,

		CameraOpenFail,

		CameraUnPermission,

		CameraFirstUse,

		ForwardServiceFail,

		CreatePipeFail,

		MaxUseAirMirrorCount,

		UsebyOtherClient,

		VDSScreenLocked,
		MoreThanMaxConnect,

		RS_ScreenIsntReady,

		RS_ScreenIsStop,

		RS_ConnectTimeout,

		RS_ConnectFail,

		RS_ConnectTakeup,

		RS_ConnectRefused,

		RS_CantRecvImage,

        GetUrlFailed,

        VersionUnsupport,

        ImageError,

        SocketError,

        LinkDeviceFail,

        InitTimeoutButUnlinked,

        Addon_Uninstall,

        Addon_UnPermission,
        ScreenshotDiffX,
        ScreenshotDiffY,
        DisconnectBySelf,
        NetWorkLinkDead


    }

	public enum AirMirrorToolTag
	{
		/// <summary>
		/// The screenshot.
		/// </summary>
		Screenshot,

		/// <summary>
		/// The record.
		/// </summary>
		Record,

		/// <summary>
		/// The resolution.
		/// </summary>
		Resolution,

		/// <summary>
		/// The turn left.
		/// </summary>
		TurnLeft
	}

    public enum AirMirrorStatusEnum
    {
        /// <summary>
        /// The none.
        /// </summary>
        None = 0,
        /// <summary>
        /// The connect.
        /// </summary>
        Connect = 1,
        /// <summary>
        /// The connect fail.
        /// </summary>
        Fail,
        /// <summary>
        /// The display.
        /// </summary>
        Display
    } 

}
