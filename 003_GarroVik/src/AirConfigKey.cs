/*
 * Collects 86 string constants, all with distinct values, so other code can use a key by name
 * instead of repeating a literal. Each member is a const string with no behaviour. Const values
 * are copied into every compiled caller, so a changed value reaches other assemblies only after
 * they are rebuilt.
 */
using GarroVik;

namespace GarroVik
{
	/// <summary>
	/// A struct holding only const members has no instance state. Members are read through the type
	/// name, as AirConfigKey.UIDKey, and an instance would carry nothing.
	/// </summary>
	public struct AirConfigKey
	{
		/// <summary>
		/// Most values equal the field name with the trailing Key dropped, so
		/// ThirdLoginHistoryConfigKey maps to ThirdLoginHistoryConfig. Following that pattern lets
		/// a reader find a key's value from its field name.
		/// </summary>
		public const string ThirdLoginHistoryConfigKey = "ThirdLoginHistoryConfig";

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

		/// <summary>
		/// The value keeps the field's capitals unchanged, as with GACIDKey and AIDKey: UIDKey maps
		/// to UID.
		/// </summary>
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

		/// <summary>
		/// Unlike every other member, this field has no Key suffix, and its value equals its name.
		/// </summary>
		public const string AirConfig = "AirConfig";

		public const string AccountKey = "Account";

		public const string AutoTokenKey = "AutoToken";

		public const string AIDKey = "AID";

		/// <summary>
		/// Here the field name itself ends in Key, so PubKey and PriKey hold their full names
		/// rather than dropping a suffix.
		/// </summary>
		public const string PubKey = "PubKey";

		public const string PriKey = "PriKey";

		public const string LanguageKey = "Language";

		public const string LastUpdateVersionKey = "LastUpdateVersion";

		/// <summary>
		/// Version, VersionPrompt, LastUpdateVersion and IgnoreVersion share text but are four
		/// distinct exact strings, so each is a separate key.
		/// </summary>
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
		/// A field name cannot contain a hyphen but this value does, so field and value differ by
		/// more than the suffix: MCButtonClickKey maps to MC-ButtonClick.
		/// </summary>
		public const string MCButtonClickKey = "MC-ButtonClick";

		public const string AirCloudPhoneSettingGuidKey = "AirCloudPhoneSettingGuid";

		public const string FileManager4x4GuidKey = "FileManager4x4Guid";

		public const string ContactPageCountKey = "ContactPageCount";

		public const string AndroidQPopupDontSupportToutchKey = "AndroidQPopupDontSupportToutch";

		public const string DeleteLogFileNameKey = "DeleteLogFileName";

		/// <summary>
		/// A new member needs a value not used above, because two fields with the same string would
		/// name the same key.
		/// </summary>
		public const string LogStorageDaysKey = "LogStorageDays";
	}
}
