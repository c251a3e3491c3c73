/*
 * Assigns integer codes to UI actions and events, arranged in feature blocks whose base members
 * sit at round values such as 3010000 for login and 3020000 for popup notifications, with 9000000
 * starting a last block. Inside a block most members carry no value and take the previous member
 * plus one, so position decides the number, and an explicit value restarts the count from that
 * point. Adding or removing a member therefore renumbers every following member up to the next
 * explicit value. The underlying type is int, and the highest code, 9000036, fits well within it.
 */
using System;
namespace GarroVik
{
	public enum AirModelKey
	{
		Exception = -1,
		None = 0,
		/// <summary>
		/// Exception and None sit below every block; the two members after this one count on to 2
		/// and 3, far under the first block at 3000000.
		/// </summary>
		AirSokcetLogin = 1,
		AirSocketReconnect,
		AirSocketDeviceLink,
		/// <summary>
		/// NearbyDeviceCount and ResponseAddFriendResult follow implicitly as 3000001 and 3000002.
		/// </summary>
		NoActionEvent = 3000000,
		NearbyDeviceCount, // 查询附近设备的数量
		ResponseAddFriendResult, // 通知收到添加好友请求

		//Login
		Login = 3010000,
		LoginGuide,
		AirSocketReConnecting,
		AirSocketReConnectingNoHint,
		NoAccountLogin,
		NoAccountRoot,
		NoAccountReLogin,
		Register,
		/// <summary>
		/// ForgotPwd ends the login block at 3010008, eight steps after Login.
		/// </summary>
		ForgotPwd,
		//PopupNotification
		PopupNotification = 3020000,
		CloseSMS,
		ReplySMS,
		DeleteSMS,
		SendSMSFromNotification,
		CloseCall,
		AcceptCall,
		MuteCall,
		DeclineCall,
		DeclineAndReply,
		CloseMissedCall,
		CloseNotification,
		GotoAirMirrorFromNotificatin,
		DeclineAndReplySMS,
		NotifyAction,
		SendDeclineSMS,
		NotifyDismissAction,
		NotifyBlockAction,
		ShowAlert,
		ShowNotification,
		ShowSMS,
		ShowCall,
		ShowNotificationWithAction,
		ShowMissedCall,
		AcceptCallSuccess,
		MuteCallSuccess,
		DeclineCallSuccess,
		AllowAddFriend,
		DenyAddFriend,
		CloseFriendVerify,
		SendReply,
		/// <summary>
		/// SendReplyStatus closes the popup notification block at 3020031.
		/// </summary>
		SendReplyStatus,
	    //MCCenter
		MCCenter = 3030000,
		MCCenterDataFlowExchange,
		MCClickDeviceLinkGuid,
		//UserCenter
		UserCenter = 3040000,
		ManageAccount,
		GoPremium,
		BuyQuata,
		AddDevice,
		EditAvatar,
		GotoAirMirrorFromUserCenter,
		UnBindDevice,
		CancelRecurrentPay,
		ChangeNickNameInUserCenter,
		UpdateUseDeviceCount,
		UserRenewal,
		PopupDataFlowInsufficient,
		UserCenterLogout,
		UserCenterRefreshDevices,
		/// <summary>
		/// This restarts the count at 3040100, leaving a gap after UserCenterRefreshDevices at
		/// 3040014; the five members after it run to 3040105.
		/// </summary>
		UnbindDeviceWindow = 3040100,
		UpgradEquipmentNumber,
		UpgradeToPowerUsers,
		UnbundingDevices,
		UnbindDeviceWindowForVip,
		ExchangePowerUsers,
		//FileTransfer
		FileTransfer = 3050000,
		SendFile,
		SendFolder,
		DeleteTransferRecords,
		OpenFolder,
		RetryTransfer,
		DownloadCloudFile,
		CancelTransfer,
		Neibourhood,
		AddDeviceToFriend,
		Friends,
	    /// <summary>
	    /// Friends is 3050010, so setting 3050012 here leaves 3050011 without a member; SendText
	    /// follows at 3050013.
	    /// </summary>
	    DragAndDrop = 3050012,
		SendText,
		UploadCloud,
		RetryUploadCloud,
		ClickScreenShot,
		AllowTransfer,
		DenyTransfer,
		TrustTransfer,
		OpenFile,
		MyDevice,
		AddFriend,
		RemoveFriend,
		RemoveAllTransferRecords,
		CancelRemoveTransferRecords,
		FolderTransferPromote,
		AlertButtonShowSNS,
		AlertButtonBuyPremium,
		SingleFileOverSize,
		SendFileByEmail,
		AddAttachment,
		SendEmail,
		CancelSendEmail,
		NewEmail,
		AddAttachmentDragAndDrop,
		/// <summary>
		/// HomePage skips 3050036, one past AddAttachmentDragAndDrop at 3050035.
		/// </summary>
		HomePage = 3050037,
		FacebookInHomePage,
		GoogleInHomePage,
		TwitterInHomePage,
		SelectRecentTransfer,
		RemoveRecentTransfer,
		AddFriendInTransferHistory,
		FacebookInNoNearby,
		GoogleInNoNearby,
		TwitterInNoNearby,
		AddFriendInNoFriend,
		AddFriendInFriendListView,
		/// <summary>
		/// SaveNickName at 3050050 leaves 3050049 unused, since AddFriendInFriendListView is
		/// 3050048.
		/// </summary>
		SaveNickName = 3050050,
		SkipChangeNickName,
		ShowMoreTransferRecord,
		/// <summary>
		/// ConfertAddFriend at 3050054 skips 3050053; counting on, ClickSendButton is 3050059 and
		/// ClickSendLog 3050060.
		/// </summary>
		ConfertAddFriend = 3050054,
		CancelAddFriend,
		SearchNearbyDevice,
		SearchFriends,
		ChangeFriendRemark,
		
		ClickSendButton,
		ClickSendLog,
		/// <summary>
		/// ClickSendClipBoard at 3050064 leaves 3050061 to 3050063 unused; the implicit run after
		/// it reaches SendScreenShot at 3050082.
		/// </summary>
		ClickSendClipBoard = 3050064,//t
		ClickGetClipBoard,
		RetrySendClipBoard,
		RetryGetClipBoard,
		ClickAirCloud,
		ClickDialPanel,
		ClickShowNearbyRecord,
		ClickClearNearbyRecord,
		ClickCloseNearbyGifButton,
		ClickCloseNearbyBackButton,
		DragFilesToNearbyFromIcon,
		DragFilesToFriendFromIcon,
		ClickNearbyIconToView,
		ClickFriendIconToView,
		CloseNearbyTaskView,
		ClickNearbyFindInFinder,
		DoubleClickNearbyOpenFile,
		ClickStartSearchNearby,
		SendScreenShot,

		CancelBuyPremium,//t
		FolderTransferUserTrafficexceeded,
		/// <summary>
		/// FolderTransferUserTrafficexceeded is 3050084, so 3050085 is skipped. The values below
		/// run up to ClickGarroVikTeam = 3050112.
		/// </summary>
		TransferSizeGreaterStandard = 3050086,
		TransFolderShowBuyFromMain,
		TransFolderShowBuyFromPopup,
		TransSingleFileOverSizeFromMain,
		EditDeviceName,
		DialDelCharacter,
		DialInputNumbers,
		DialStartAuto,
		DialStopAuto,
		DialFeedback,
		DialClearNumbers,
		DialSetting,
		DialStartCall,
		DialStopCall,
		DialSkipCall,
		AlertButtonExchange,
		DialInputBuyPremium,
		DialInputExchange,
		DialCallBuyPremium,
		DialCallExchange,
		FileTransferFolderExchange,
		DragFolderTrans,
		NeedLogin,
		ClickNotScanDeviceDetail,
		ClickFileTransferRefreshDevices,
		ClickFileTransferRefreshFriends,
		ClickGarroVikTeam,
		// SMS#t
		SMS = 3060000,
		NewSMS,
		DeleteSMSGroup,
		AddEmotion,
		SendSMS,
		SendGroupSMS,
		DeleteBatchSMS,
		SearchSMS,
		RetrySendSMS,
		//CallHistory#t
		CallHistory = 3070000,
		AllCalls,
		MissedCalls,
		DeleteCall,
		NewSMSFromCallHistory,
		DialFromCallHistory,
		//ConstactList#t
		Contact = 3080000,
		NewSMSFromContact,
		SearchContact,// t
		DialContact,

		//Notification#t
		Notification = 3090000,
		AllNotifications,
		BlackList,
		DeleteNotification,
		DeleteAllNotifications,
		AddToBlackList,
		RemoveFromBlackList,
		SysNotification,
		PassFriendVerifyInSysNotification,
		DenyFriendVerifyInSysNotification,
		ClickSysNotificationURL,
		RemoveSysNotification,
		RemoveAllUnReadNotify,

		//AirMirror
		AirMirror = 3100000,
		AirMirrorScreenShot,
		SaveScreenShotAs,
		OpenScreenShotFolder,
		PressHome,
		PressMenu,
		PressBack,
		/// <summary>
		/// PressBack is 3100006, so setting SwitchInput to 3100008 leaves 3100007 unused.
		/// </summary>
		SwitchInput = 3100008,
		NotSupportAirMirror,
		StillTryAirMirror,
		NoLongerShowNotSupportAirMirror,
		/// <summary>
		/// PressTaskList at 3100021 leaves a gap after NoLongerShowNotSupportAirMirror at 3100011,
		/// and AirMirrorNormalModel then restarts at 3100030.
		/// </summary>
		PressTaskList = 3100021,
		AirMirrorNormalModel = 3100030,
		AirMirrorFullModel,
		AirMirrorFullEscExit,
		AirMirrorFullRightTopExit,
		AirMirrorCloseHint,
		/// <summary>
		/// The explicit 3100036 skips 3100035, which follows AirMirrorCloseHint at 3100034.
		/// </summary>
		AirMirrorCloseHintKeepAlive = 3100036,
		AirMirrorCloseHintDirectClose,
		AirMirrorShowGuide,
		AirMirrorUseNoRoot,
		AirMirrorRecordsBegin,
		AirMirrorRecordsSuccess,
		AirMirrorRecordsFailure,
		AirMirrorMoveToNewWindow,
		AirMirrorMoveToMainWindow,
		AirMirrorMore,
		AirMirrorSwithResolution,
		AirMirrorRotateScreen,
		AirMirrorOpenRecords,
		AirMirrorCopyToPaste,
		AirMirrorToScreenShot,

		/// <summary>
		/// This explicit 3100051 equals what AirMirrorToScreenShot (3100050) plus one would give,
		/// so it changes nothing now but pins the value: a member added just above would also
		/// become 3100051, and C# accepts two names sharing one value without error.
		/// </summary>
		ScreenShotCapture = 3100051,
		ScreenShotSaveCaptureAs,
		ScreenShotOpenCaptureFolder,
		ScreenShotRecordsBegin,
		ScreenShotRecordsSuccess,
		ScreenShotRecordsFailure,
		ScreenShotMore,
		ScreenShotSwithResolution,
		ScreenShotRotateScreen,
		ScreenShotOpenRecords,
		ScreenShotCopyToPaste,
		ScreenShotNormalModel,
		ScreenShotFullModel,
		ScreenShotFullEscExit,
		ScreenShotFullRightTopExit,
		ScreenShotCloseHintKeepAlive,
		ScreenShotCloseHintDirectClose,
		ScreenShotCloseHint,
		AirMirrorCloseWindow,

		/// <summary>
		/// Also equal to the implicit successor of AirMirrorCloseWindow (3100069); the run after it
		/// ends at CameraCloseWindow, 3100115.
		/// </summary>
		ScreenShotCloseWindow = 3100070,
		AMClickCamera,
		AMClickIME,
		AMClickVDS,
		AMClickMirror,
		AMClickSwitchCamera,
		AMClickOpenFlash,
		AMClickCloseFlash,
		AMClickPauseCamera,
		AMClickResumeCamera,
		AMClickPauseVDS,
		AMCLickResumeVDS,
		AMCLickRefreshCamera,
		AMClickRefreshVDS,
		CameraCloseHintDirectClose,
		CameraClickMore,
		CameraRotateScreen,
		CameraRecordsBegin,
		CameraRecordsSuccess,
		AirMirrorUseTime,
		ScreenshotUseTime,
		CameraUseTime,
		AirMirrorDisconnectUseTime,
		ScreenshotDisconnectUseTime,
		CameraDisconnectUseTime,
		CameraCloseHint,
		CameraNormalModel,
		CameraFullModel,
		CameraFullRightTopExit,
		CameraFullEscExit,
		ScreenShotMoveToMainWindow,
		CameraMoveToMainWindow,
		AirMirrorCallbackToMainWindow,
		ScreenShotCallbackToMainWindow,
		CameraCallbackToMainWindow,
		CameraSaveCaptureAs,
		CameraOpenRecords,
		CameraOpenCaptureFolder,
		CameraCopyToPaste,
		AirMirrorClose,
		ScreenShotClose,
		CameraClose,
		ScreenShotMoveToNewWindow,
		CameraMoveToNewWindow,
		CameraScreenShot,
		CameraCloseWindow,
		/// <summary>
		/// Pinned at 3100116, the successor of CameraCloseWindow; the run after it ends at
		/// AirMirrorLockScreen, 3100122.
		/// </summary>
		AirMirrorCloseButton = 3100116,
		AirMirrorZoominButton,
		AirMirrorZoomoutButton,
		ClickNonRootNode,
		AirMirrorVolumnUp,
		AirMirrorVolumnDown,
		AirMirrorLockScreen,
		/// <summary>
		/// These four explicit values step by ten: 3100130, 3100140, 3100150 and 3100160.
		/// </summary>
		AirMirrorQualityButtonClick = 3100130,
		AirMirrorScreenUpClick = 3100140,
		AirMirrorScreenDownClick = 3100150, //t
		/// <summary>
		/// From 3100160 the count runs on without gaps to ClickAirMirrorErrorButton at 3100178.
		/// </summary>
		AirMirrorSelectedHD = 3100160,
		AirMirrorSelectedSD,
		AirMirrorSelectedLD,
		FreeUserUseCameraPopupUpgrade,
		FreeUserUseVoicePopupUpgrade,
		AirMirrorOpenVAudioMonitor,
		AirMirrorOpenCAudioMonitor,
		AirMirrorCloseVAudioMonitor,
		AirMirrorCloseCAudioMonitor,
		AirMirrorSwitchToSimple,
		AirMirrorMorethanUser,
		StartDeviceNonRootLogin,//t
		StartDeviceNonRootNoLogin,
		AirMirrorConcurrentExchange,
		ClickNonRootHelper,
		ClickNonRootDetail,
		ShowOpenRemoteAccess,
		ShowAirMirrorError,//t
		ClickAirMirrorErrorButton,
		//store0
		Store0 = 3110000,//3110000

		//store1
		Store1 = 3120000,

		//AutoLoginWeb
		AutoLoginWeb = 3130000,

		Feedback = 3140000,
		FeedbackHelperUrl = 3140001,
		FeedbackUploadPic,
		FeedbackUploadPicFail,
		FeedbackUploadLog,//t
		FeedbackSubmit,
		FeedbackClose,
		FeedbackContinue,
		FeedbackDeletePic,
		FeedbackSuccHelperUrl,
		FeedbackUploadLogFail,//t
		/// <summary>
		/// FeedbackOtherUrl jumps to 3141000, and the next member goes back down to 3140011, right
		/// after FeedbackUploadLogFail at 3140010, so declaration order does not match numeric
		/// order here; FeedbackRetryTransfer then becomes 3140012, not 3141001.
		/// </summary>
		FeedbackOtherUrl = 3141000,
		FeedbackComfirmUploadPic = 3140011,
		FeedbackRetryTransfer,

		Setting = 3150000,
		AutoStartup,
		NoDisturb,
		EnableSound,
		ShowUnreadNumber,
		GotoAirMirrorWhenClickOnNotification,
		AutoCloseSMS,
		ContactDisplayOrder,
		ContactSortOrder,
		ActionWhenTransferFail,
		ShowUnreadMessagesInDock,
		AutoCloseNotification,
		TrustedDeviceList,
		FullScreenNoDisturb,
		DontShowSMSContent,
		HideDock,
		CloseAirMirrorType,
		ClipboardSync,
		AutoDownloadClound,
		SwitchToUseStream,
		SwitchToSimple,
		/// <summary>
		/// ImageQuality is 3150021, the 21st member counted on from Setting.
		/// </summary>
		ImageQuality,
		//Unlock
		Unlock = 3160000,
		
		//PopupWindow
		PopupWindow = 3170000,
		PopupOpenPersonCenter,
		PopupDoNoDisturb,
		PopupOpenAirMirror,
		/// <summary>
		/// The popup block restarts several times, so 3170004, 3170007 to 3170011, 3170014,
		/// 3170017, 3170018, 3170027 and 3170028 have no member.
		/// </summary>
		PopupAddFileTransfer = 3170005,
		PopupDragFileTransfer,
		PopupCancelTransfer = 3170012,
		PopupHome,
		PopupAddFriendFromNearby = 3170015,
		PopupDoubleClickToDevice,
		PopupDoubleClickToNotify = 3170019,
		PopupRemoveNotify,
		PopupSettings,
		PopupSettingsPreference,
		PopupSettingsUpdate,
		PopupSettingsFeedback,
		PopupSettingsQuit,
		PopupTabDevice,
		PopupTabNotify = 3170029,
		PopupAddFriendFromEmail,
		PopupWindowFolderExchange,
		PopupWindowFileExchange,


		//ContextMenu
		ContextMenu = 3180000,
		/// <summary>
		/// Logout is 3180004, so in this block only ContextMenu holds a lower value; the two
		/// members after it are 3180005 and 3180006.
		/// </summary>
		Logout = 3180004,
		ShowFeedBackFromMenu,
		CheckForUpdate,
		
		OpenNotifyGuidance = 3190000,
		OpenNotifyGuidanceNoHint,

		AirIME = 3220000,
		AirIMEUsbSetting,
		AirIMEManual,
		AirIMEHowOpen,
		AirIMENoFound,
		AirIMEStartRetry,
		AirIMEClose,
		AirIMECloseWhenOpend,
		AirIMESelectOtherIME,
		AirIMEEmoji,
		AirIMEReconnect,

		//AirCloud
		AirCloud = 3230000,
		BackupNow,
		AirCloudSettingComplete,
		AirCloudSkipSetting,
		StartBackup,
		CancelBackup,
		ContinueBackup,
		ComfirmCancelBackup,
		CloseCacelBackup,
		OpenBackupFolder,
		VideoBackupBuyPremium,
		VideoBackupUpdatePhone,
		VideoBackupExchange, //t
		/// <summary>
		/// H5Game starts its own block at 3240000, right after VideoBackupExchange at 3230012.
		/// </summary>
		H5Game = 3240000,

		//FileManager
		FileManager= 3250000,
		FMClickRootPathCatalog,
		FMClickSDCardCatalog,
		FMClickOuterSDCardCatalog,
		FMClickSearchCatalog,
		FMClickTransCatalog,
		FMClickPhotoCatalog, // 3250006
		FMFileSelectListMode,
		FMFileSelectBrowserMode,
		FMClickFileRefresh,
		FMClickFileDelete,
		FMFileSearch,
		FMFileCopy,
		FMFilePaste,
		FMFileCut,
		FMReturnUpperFolder,
		FMDisplayUpperFolder,
		FMCreateNewFolder,
		FMRename, //3250018
		/// <summary>
		/// 3250019 is skipped after FMRename; counting on from here gives
		/// FMUploadDataflowGSGoPremium at 3250065.
		/// </summary>
		FMSearchCurrMenuItemClick = 3250020,
		FMSearchAllMenuItemClick,
		FMCancelSearch,
		FMDropUpload, //落盘
		FMDropDownload, //推送
		FMUploadSuccNum,
		FMDownloadSuccNum,
		FMStartTransTool, //3250027
		FMStopTransTool,
		FMDeleteTransTool,
		FMStartTransView,
		FMStopTransView, //txt
		FMDeleteTransView,
		FMRestartTransView,
		FMSelectAllTransView,
		FMUploadDataflowSkip, //txt 3250035
		FMUploadDataflowStop,
		FMUploadDataflowGoPremium,
		FMUploadExistsFileSkip,
		FMUploadExistsFileKeepboth,
		FMUploadExistsFileReplace,
		FMUploadExistsApplyAll, //txt
		FMDownloadExistsFileSkip,
		FMDownloadExistsFileKeepboth,
		FMDownloadExistsFileReplace,
		FMDownloadExistsFileApplyAll, //txt 3250045
		FMToolUploadFileClick,
		FMToolDownloadFileClick,
		FMFileRefreshFromCatalog,
		FMFileRefreshNode,
		FMFileRefreshMyFavorite,
		FMClickMyFavoriteCatalog,
		FMFileAddFavorite,
		FMFileRemoveFavorite,
		FMEditMenuitemClick,
		FMEditButtonClick,
		FMEditDoubleClick,
		FMEditorSaveButtonClick,
		FMEditorDeleteButtonClick,
		FMEditorSaveFromCloseClick,
		FMEditorDonotSaveFromCloseClick,
		FMEditorCancelFromCloseClick,
		FMEditorSettingButtonClick,
		FMUploadDataflowGSSkip, //tx
		FMUploadDataflowGSStop,
		FMUploadDataflowGSGoPremium,

		/// <summary>
		/// Equal to the implicit next value after 3250065, so it only pins FMFolderExchange in
		/// place.
		/// </summary>
		FMFolderExchange = 3250066, //tx

        FMPhotoManager = 3270000,
		// 相册菜单点击后，会触发 only folder change key
		FMPhotoRefreshClick = 3270002,
		FMPhotoDeleteClick,
		FMPhotoZoomClick,
		FMPhotoListShowClick,
		FMPhotoListTitleClick, //以下是照片浏览器event, from(int value, 1:nomal file manager, 2:outside)
		FMPhotoViewFromBrowser,
		FMPhotoViewFromFile = 3270009, // edit tag string, is:1, 视频:2
		FMPhotoViewPrevClick, //3270010
		FMPhotoViewNextClick,
		FMPhotoViewZoomoutClick,
		FMPhotoViewZoominClick,
		FMPhotoViewActualSizeClick,
		FMPhotoViewSuitableSizeClick,
		FMPhotoViewTurnLeftClick,
		FMPhotoViewTurnRightClick,
		FMPhotoViewCloseClick,
		FMPhotoTurnLeftClick, //3270019
		FMPhotoTurnRightClick,  //以下是照片编辑器event
		FMPhotoTurnSaveClick, // 3270021
		FMToolUploadPhotoClick,
		FMToolDownloadPhotoClick,
		FMToolUploadPhotoDrag,
		FMToolDownloadPhotoDrag,
		FMPhotoViewEscClose,
		FMDataflowExchange, // t 3270027
		FMFileExchange,

		Other = 3990000,
		DataFlowNotEnoughPromote,
		ChangeSize,
		NoDeviceGuide,
		EnableAutoCloseEmoji,
		RefreshJToken,
		UseHomePageTime,

		/// <summary>
		/// 3990007 is what UseHomePageTime (3990006) plus one would already give.
		/// </summary>
		DecryptoE2eeFail = 3990007,

		System = 9000000,

		/// <summary>
		/// The members after System count up from 9000001 in alphabetical order of their names to
		/// ScreenShotSaveFloder at 9000036, so inserting a name in alphabetical place renumbers
		/// every member after it.
		/// </summary>
		AMCloseVoice,
		AMOpenVoice,
		AirMirrorFullEsc,
		AirMirrorFullNormalMenu,
		BuyGarroVikPremium,
		CameraCloseVoice,
		CameraFullEsc,
		CameraFullNormalMenu,
		CameraLastPhoto,
		CameraOpenVoice,
		CameraSaveFloder,
		ClickCancelButton,
		DialOneNumberHandUp,
		DialOneNumberWillCall,
		DialStartAll,
		DialStopAll,
		GetFreePremium,
		JumpClick,
		MessageCenter,
		PopupAddFriendFromNearbyCancel,
		PopupAddFriendFromNearbyProceed,
		PopupAlertCloud,
		PopupAlertFileCloud,
		PopupChargeForTransFolderLimit,
		PopupChargeForTransFolderLimitCancel,
		PopupChargeForTransFolderLimitProceed,
		PopupChargeForTransSizeLimit,
		PopupChargeForTransSizeLimitCancel,
		PopupChargeForTransSizeLimitProceed,
		RecordingPhotoFolder,
		RemoteAndRtcPopupUpgradeClick,
		ScreenShotFullEsc,
		ScreenShotFullNormalMenu,
		ScreenShotLastPhoto,
		ScreenShotPhotoFolder,
		ScreenShotSaveFloder
	}
}
