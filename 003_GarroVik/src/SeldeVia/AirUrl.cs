/*
 * Central table of server addresses for the client. One lazily created shared AirUrl holds fifteen
 * base prefixes. The constructor picks most of them between a debug host and a release host
 * according to Common.IsDebug. Every endpoint property appends a fixed path to one of those
 * prefixes each time it is read, so assigning a prefix through its setter redirects every endpoint
 * built on it from then on. A few endpoints ignore the prefixes: some test Common.IsDebug again on
 * every read, and others are literals that neither the flag nor the setters change.
 */
namespace SeldeVia
{
	/// <summary>
	/// Does nothing but join strings. Instance is the shared copy, but the public constructor still
	/// lets code build separate copies. Their setters do not touch Instance, and they skip the
	/// logging step that Instance performs.
	/// </summary>
	public class AirUrl
	{
		/// <summary>
		/// Stays null until the first read of Instance, which then creates it at most once.
		/// </summary>
		private static AirUrl instance;

		/// <summary>
		/// Guards the creation of instance, so two threads first reading Instance at the same time
		/// still end up with one object.
		/// </summary>
		private static object instanceLock = new object();

		/// <summary>
		/// The constructor fills each prefix once, and every assigned value ends in a slash. The
		/// endpoint properties rely on that slash because they append paths such as "api/log" with
		/// no separator. A prefix set without its trailing slash therefore runs host and path
		/// together.
		/// </summary>
		private string urlStat3Prefix;

		private string urlId4P20Prefix;

		private string urlId4P25Prefix;

		private string urlSrv3Prefix;

		private string urlLbPrefix;

		private string urlGarroVikPrefix;

		private string urlTDPrefix;

		private string urlUCPrefix;

		private string urlBizPrefix;

		private string urlHelpPrefix;

		private string urlForumsPrefix;

		private string urlPcPrefix;

		private string urlUcFilePrefix;

		/// <summary>
		/// Starts with the same hosts as urlStat3Prefix but is stored apart, so reassigning it
		/// moves only UrlPushStat.
		/// </summary>
		private string urlStatPushPrefix;

		private string urlWebGarroVikPrefix;

		/// <summary>
		/// Each setter replaces its prefix without any check. Endpoints are derived on read, so a
		/// change reaches every later read of the endpoints built on that prefix. Strings already
		/// handed out keep the old value.
		/// </summary>
		public string UrlStat3Prefix
		{
			get
			{
				return urlStat3Prefix;
			}
			set
			{
				urlStat3Prefix = value;
			}
		}

		public string UrlId4P20Prefix
		{
			get
			{
				return urlId4P20Prefix;
			}
			set
			{
				urlId4P20Prefix = value;
			}
		}

		public string UrlId4P25Prefix
		{
			get
			{
				return urlId4P25Prefix;
			}
			set
			{
				urlId4P25Prefix = value;
			}
		}

		public string UrlSrv3Prefix
		{
			get
			{
				return urlSrv3Prefix;
			}
			set
			{
				urlSrv3Prefix = value;
			}
		}

		public string UrlLbPrefix
		{
			get
			{
				return urlLbPrefix;
			}
			set
			{
				urlLbPrefix = value;
			}
		}

		public string UrlGarroVikPrefix
		{
			get
			{
				return urlGarroVikPrefix;
			}
			set
			{
				urlGarroVikPrefix = value;
			}
		}

		public string UrlTDPrefix
		{
			get
			{
				return urlTDPrefix;
			}
			set
			{
				urlTDPrefix = value;
			}
		}

		public string UrlUCPrefix
		{
			get
			{
				return urlUCPrefix;
			}
			set
			{
				urlUCPrefix = value;
			}
		}

		public string UrlBizPrefix
		{
			get
			{
				return urlBizPrefix;
			}
			set
			{
				urlBizPrefix = value;
			}
		}

		public string UrlHelpPrefix
		{
			get
			{
				return urlHelpPrefix;
			}
			set
			{
				urlHelpPrefix = value;
			}
		}

		public string UrlForumsPrefix
		{
			get
			{
				return urlForumsPrefix;
			}
			set
			{
				urlForumsPrefix = value;
			}
		}

		public string UrlPcPrefix
		{
			get
			{
				return urlPcPrefix;
			}
			set
			{
				urlPcPrefix = value;
			}
		}

		public string UrlUcFilePrefix
		{
			get
			{
				return urlUcFilePrefix;
			}
			set
			{
				urlUcFilePrefix = value;
			}
		}

		public string UrlStatPushPrefix
		{
			get
			{
				return urlStatPushPrefix;
			}
			set
			{
				urlStatPushPrefix = value;
			}
		}

		public string UrlWebGarroVikPrefix
		{
			get
			{
				return urlWebGarroVikPrefix;
			}
			set
			{
				urlWebGarroVikPrefix = value;
			}
		}

		public static AirUrl Instance
		{
			get
			{
				// Fast path: once the object exists, reads return it without taking the lock.
				if (instance != null)
				{
					return instance;
				}
				lock (instanceLock)
				{
					// Checked again inside the lock because another thread may have created the
					// object between the outer check and acquiring the lock.
					if (instance == null)
					{
						instance = new AirUrl();
						// Runs only at the single creation, so the logging test mode copies
						// Common.IsDebug as it stood at that moment. Later changes to the flag are
						// not carried over.
						quameVik.Android.MyLog.IsTestMode = Common.IsDebug;
					}
				}
				return instance;
			}
		}

		public string UrlHasBindPhone => UrlId4P25Prefix + "v1/user/get-user-has-bind-phone";

		public string UrlGetSOSUploadAuth => UrlUCPrefix + "api/cloud/sos/init";

		public string UrlGarrovikLbs
		{
			get
			{
				// Unlike the prefix-based endpoints, these three test Common.IsDebug on every read
				// and have no setter. Reassigning the LB prefix therefore does not move them.
				if (Common.IsDebug)
				{
					return "http://lbs.devstage.example/v2/lbs";
				}
				return "http://lbs.mobilelink.example/v2/lbs";
			}
		}

		public string UrlCheckDomain
		{
			get
			{
				if (Common.IsDebug)
				{
					return "http://lbs.devstage.example/v2/check";
				}
				return "http://lbs.mobilelink.example/v2/check";
			}
		}

		public string UrlPhoneVerify
		{
			get
			{
				if (Common.IsDebug)
				{
					return "http://verify.devstage.example/api.php/Service/Phoneverify";
				}
				return "http://verify.mobilelink.example/api.php/Service/Phoneverify";
			}
		}

		public string UrlSetDeviceName => UrlSrv3Prefix + "api/set_device_name";

		public string UrlSendEmailVerify => UrlId4P20Prefix + "AddOnApi/send_verify_email";

		public string UrlEmailVerify => UrlId4P20Prefix + "AddOnApi/email_confirm";

		public string UrlStreamingLog => UrlStat3Prefix + "api/java_streaming";

		public string UrlDialRecord => UrlStat3Prefix + "api/dial_record";

		public string UrlTurnServer => UrlSrv3Prefix + "api/transform_info";

		/// <summary>
		/// Same address as UrlGetToken. Both derive from UrlId4P20Prefix, so they always agree.
		/// </summary>
		public string UrlGoogleOAuth => UrlId4P20Prefix + "oauth2/token";

		public string UrlQueryUserInfo => UrlSrv3Prefix + "api/query_user_info";

		public string UrlNonRootHelper => UrlBizPrefix + "addnotify/help";

		public string UrlGetConnectStatus => UrlSrv3Prefix + "api/get_connect_link_state";

		public string UrlDeleteOfflineFile => UrlUCPrefix + "api/del_offlinefile";

		public string UrlWebUnbind => UrlSrv3Prefix + "api/add_unbind_device_notify";

		/// <summary>
		/// The constructor gives the help prefix one host in both modes, so debug builds open the
		/// same help pages as release builds.
		/// </summary>
		public string UrlDeviceLinkFAQ => UrlHelpPrefix + "android/faq/help_5834/63_8078/";

		public string UrlAirMirrorPermissionsFAQ => UrlHelpPrefix + "android/faq/help_5834/63_8012/";

		public string UrlGarroVikFAQ => UrlHelpPrefix + "android/help_5834/";

		public string UrlDevice6xAuthorizeFAQ => UrlHelpPrefix + "android/faq/help_5834/63_8021/";

		public string UrlNonRootFAQ => UrlHelpPrefix + "android/faq/help_5834/63_8113/";

		public string UrlQuickGuide => UrlForumsPrefix + "plugin.php?id=tutorials";

		public string UrlApkBeta => UrlSrv3Prefix + "api/upgrade_apk_beta";

		public string UrlApkRelease => UrlSrv3Prefix + "api/upgrade_apk";

		public string UrlPCBeta => UrlSrv3Prefix + "api/upgrade_pc_client_beta";

		/// <summary>
		/// Fixed to the local machine on port 8793; neither the debug flag nor any setter changes
		/// it.
		/// </summary>
		public string UrlGetSession => "http://localhost:8793/api/session";

		public string UrlSaveTeamMsg => UrlSrv3Prefix + "api/save_garrovik_team_msg";

		public string UrlGetAvatar => UrlSrv3Prefix + "api/android_get_avatar";

		public string UrlChangeNickname => UrlId4P20Prefix + "AddOnApi/update_nickname";

		public string UrlS3PartAuth => UrlUCPrefix + "api/cloud/part/auth";

		/// <summary>
		/// Built on the UC prefix without the "api/" segment that UrlS3PartAuth uses. The two
		/// therefore resolve to different paths on the same host.
		/// </summary>
		public string UrlS3PartComplete => UrlUCPrefix + "cloud/part/complete";

		public string UrlSystemNotifyResp => UrlSrv3Prefix + "api/system_notify_resp";

		public string UrlSystemNotify => UrlSrv3Prefix + "api/get_system_notify";

		public string UrlSendByEmail => UrlSrv3Prefix + "api/send_email_link";

		public string UrlGetBetaRelation => UrlSrv3Prefix + "api/get_pc_beta_cohorts_version";

		public string UrlLog => UrlStat3Prefix + "api/log";

		public string UrlPushCollect => UrlStat3Prefix + "api/push_collect";

		public string UrlFriend => UrlSrv3Prefix + "api/friend";

		public string UrlAppMsgStat => UrlStat3Prefix + "api/app_msg_stat";

		public string UrlGetFindDevice => UrlSrv3Prefix + "api/get_find_device";

		public string UrlPostActionData => UrlTDPrefix + "api/tdengine/postActionData";

		public string UrlThirdPartyLogin => UrlId4P20Prefix + "AddOnApi/third_login";

		public string UrlThirdPartyRegUser => UrlId4P20Prefix + "third_login.html";

		public string UrlGetPCConfig => UrlSrv3Prefix + "api/get_pc_config";

		public string UrlPhoneOpStat => UrlStat3Prefix + "api/touch_stat";

		public string UrlAirIMEStat => UrlStat3Prefix + "api/view_stat";

		public string UrlAirCloudStat => UrlStat3Prefix + "api/cloud_stat";

		/// <summary>
		/// Same path as UrlEmailVerify. Likewise UrlGetWebSiteUrl below repeats UrlGetPCConfig, so
		/// each pair always resolves to one address.
		/// </summary>
		public string UrlVerifyAccount => UrlId4P20Prefix + "AddOnApi/email_confirm";

		public string UrlGetWebSiteUrl => UrlSrv3Prefix + "api/get_pc_config";

		public string UrlGetpublicity => UrlSrv3Prefix + "api/get_publicity";

		public string UrlLinkDeviceStat => UrlStat3Prefix + "api/qrstat";

		public string UrlFeedback => UrlPcPrefix + "support/index";

		public string UrlDataLB => UrlLbPrefix + "nf";

		public string UrlBitDataLB => UrlLbPrefix + "dev/nf";

		/// <summary>
		/// Fixed release address. Unlike UrlGarrovikLbs, it does not switch host under
		/// Common.IsDebug.
		/// </summary>
		public string UrlSendPubKey => "http://lbs.mobilelink.example/v2/secure_update";

		public string UrlPushStat => UrlStatPushPrefix + "api/app_msg_stat";

		public string UrlForwardClient => UrlStat3Prefix + "api/forward_client";

		public string UrlSendPubKeyStat => UrlStat3Prefix + "api/secure_update_stat";

		public string UrlStartUpStat => UrlStat3Prefix + "api/app_startup_stat";

		public string UrlVNCForward => UrlLbPrefix + "r";

		public string UrlCloudDownload => UrlUcFilePrefix + "download_file";

		public string UrlGetBlackList => UrlSrv3Prefix + "api/get_blacklist";

		/// <summary>
		/// Account pages share the "mcp?subui=" form on the site prefix and differ only in the
		/// query value. UrlQuota adds a second suffix parameter.
		/// </summary>
		public string UrlManageMyAccount => UrlGarroVikPrefix + "mcp?subui=billing";

		public string UrlQuota => UrlGarroVikPrefix + "mcp?subui=unified_storage&suffix=quota";

		public string UrlUpdatePersonImage => UrlId4P20Prefix + "AddOnApi/update_person_image";

		public string UrlUpdateBlacklist => UrlSrv3Prefix + "api/update_blacklist";

		public string UrlErrorCollection => UrlStat3Prefix + "api/crash";

		public string UrlGetToken => UrlId4P20Prefix + "oauth2/token";

		public string UrlOfRefreshToken => UrlId4P20Prefix + "oauth2/token/refresh";

		/// <summary>
		/// Fixed HTTPS address with explicit port 2052, the same host and port as UrlPushToDevice
		/// and UrlPostToDevice. None of the three follows the debug flag or the LB prefix.
		/// </summary>
		public string UrlOffLineMsg => "https://lbs.mobilelink.example:2052/v1/message";

		public string UrlPCStat => UrlStat3Prefix + "api/pc_msg_stat";

		public string UrlUnbindPC => UrlSrv3Prefix + "api/unbind_pc";

		public string UrlPushToDevice => "https://lbs.mobilelink.example:2052/v1/push/device";

		public string UrlGetCountry => UrlId4P20Prefix + "AddOnApi/get_country_code_list";

		public string UrlRegPC => UrlSrv3Prefix + "api/reg_pc";

		public string UrlUpdatePC => UrlSrv3Prefix + "api/update_pc";

		public string UrlGetUserInfo => UrlSrv3Prefix + "api/get_user_info";

		public string UrlGetUploadAuth => UrlUCPrefix + "api/get_upload_auth";

		public string UrlCloudResponse => UrlUCPrefix + "api/cloud_response";

		public string UrlGetRegUser => UrlId4P20Prefix + "EU/signup_d";

		public string UrlCaptcha => UrlId4P20Prefix + "AddOnApi/captcha";

		public string UrlForgetPassword => UrlGarroVikPrefix + "reset/";

		public string UrlPushLB => UrlLbPrefix + "push/nf";

		public string UrlPostLB => UrlLbPrefix + "post/nf";

		// AirSocket.Login formats the account, the password, the app type, the device id, the client name and the
		// device type into this address: no file gives their field names, so "mail", "pwd" and "device_type" are
		// those of the sign-in request (AirHelper.GetLoginReq) and the others are named after their values.
		public string UrlLogin => UrlId4P20Prefix + "LogApi/login?mail={0}&pwd={1}&app_type={2}&device_id={3}&client_name={4}&device_type={5}";

		// No file gives the next four endpoints: each is built on the host and path form of its neighbour
		// (UrlLogin, UrlSetDeviceName, UrlPushToDevice, UrlGetSOSUploadAuth), named after its property.
		public string UrlLoginWithUid => UrlId4P20Prefix + "LogApi/login_with_uid";

		public string UrlBindPush => UrlSrv3Prefix + "api/bind_push";

		// AirSocket.createPushUrl formats the post server's address, the device's push key, its validate code, the
		// extra, the client ("mac"), the encryption ("default"), the expiry, the session token, the device's public
		// key md5 and the account's push key into this address: no file gives their field names, so each is named
		// after its value, and the post server's address has none, as the host is UrlPushToDevice's.
		public string UrlPostToDevice => "https://lbs.mobilelink.example:2052/v1/post/device?key={1}&sign={2}&extra={3}&client={4}&enc={5}&expire={6}&session={7}&pubkey_md5={8}&acct_key={9}";

		public string UrlGetSOSShare => UrlUCPrefix + "api/cloud/sos/share";

		public string UrlChangePassword => UrlGarroVikPrefix + "mcp?subui=setting";

		public string UrlNotFoundNearbyFAQ => UrlHelpPrefix + "android/faq/help_5834/63_7993/";

		public string UrlGetUploadPersonIcon => UrlUCPrefix + "cloud/upload_person_icon";

		public string UrlGetDataflow => UrlSrv3Prefix + "api/get_dataflow";

		public string UrlLoginRecord => UrlGarroVikPrefix + "mcp?subui=user&suffix=list";

		public string UrlAppIcon => UrlSrv3Prefix + "api/load_app_icon";

		public string UrlUploadStat => UrlStat3Prefix + "api/pc_upload_stat";

		public string UrlDownloadStat => UrlStat3Prefix + "api/pc_download_stat";

		public string UrlCheckUpgrade => UrlSrv3Prefix + "api/check_version";

		public string UrlEula => UrlGarroVikPrefix + "eula/";

		public string UrlSignup => UrlGarroVikPrefix + "reg";

		public string UrlSeniorSNS => UrlPcPrefix + "sns/index";

		public string UrlSNS => UrlPcPrefix + "support/sns";

		public string UrlPrivacyPolicy => UrlGarroVikPrefix + "privacy/";

		public string UrlUpgradeWebPackage => UrlSrv3Prefix + "api/check_web_version";

		public string UrlAutoLogin => UrlId4P20Prefix + "AddOnApi/auto_login";

		public string UrlGarroVikPremium => UrlGarroVikPrefix + "mcp?subui=benefit_history";

		public string UrlGarroVikAddDevices => UrlGarroVikPrefix + "extraBuying/1";

		public string UrlGarroVikRenewal => UrlGarroVikPrefix + "renewPayment";

		/// <summary>
		/// Reads Common.IsDebug on each access to choose the path. The host comes from a prefix the
		/// constructor fixes in both modes. Debug therefore gives ".../web/dev/app" and release
		/// gives ".../web/app".
		/// </summary>
		public string UrlGarroVikBrowser => UrlWebGarroVikPrefix + (Common.IsDebug ? "dev/app" : "app");

		/// <summary>
		/// Appending an empty string yields the prefix itself, the site root.
		/// </summary>
		public string UrlGarroVik => UrlGarroVikPrefix + "";

		public string UrlGarroVikDownload => UrlGarroVikPrefix + "download";

		public string UrlGarroVikBeta => UrlGarroVikPrefix + "beta";

		public string UrlQiniu => "http://upload.qiniu.com/";

		public string UrlS3FeedbackAuthPart => UrlUCPrefix + "api/cloud/feedback/part/auth";

		public string UrlS3FeedbackComplete => UrlUCPrefix + "api/tool/feedback/multipart/complete";

		public string UrlFeedbackAuth => UrlUCPrefix + "api/get_feedback_auth";

		public string UrlFeedbackBind => UrlUCPrefix + "api/bind_feedback";

		public string UrlPCFeedback => UrlSrv3Prefix + "api/pc_feedback";

		public string UrlFriendRemark => UrlSrv3Prefix + "api/friend_remark";

		public string UrlFileManagerOfUpload => UrlStat3Prefix + "api/filemanager_upload_stat";

		public string UrlFileManagerOfDownload => UrlStat3Prefix + "api/filemanager_download_stat";

		public string UrlNewLoginStat => UrlStat3Prefix + "api/user_login_info";

		public string UrlAirMirrorScreenshot => UrlStat3Prefix + "api/screenshot_stat";

		public string UrlAirMirrorUseLog => UrlStat3Prefix + "api/common_op_record";

		public string UrlAirMirrorCamera => UrlStat3Prefix + "api/camera_stat";

		public string UrlGetCommonConfig => UrlSrv3Prefix + "api/common_config";

		public string UrlGetFavorites => UrlSrv3Prefix + "api/favorites";

		public string UrlUpdateFavorites => UrlSrv3Prefix + "api/favorites_op";

		public string UrlHome => UrlPcPrefix + "home";

		/// <summary>
		/// Google Play links are literals unaffected by the debug flag. UrlGooglePlayRelease stops
		/// at "id=", so the caller must append a package id, while UrlGooglePlay already carries
		/// one.
		/// </summary>
		public string UrlGooglePlayBeta => "https://play.google.com/apps/testing/com.sand.garrovik";

		public string UrlGooglePlayRelease => "https://play.google.com/store/apps/details?id=";

		/// <summary>
		/// Fixed host, unlike UrlS3PartAuth and UrlS3PartComplete, which follow UrlUCPrefix and its
		/// setter.
		/// </summary>
		public string UrlS3PartUpload => "http://www.phonesuite.example/cloud/part/upload";

		public string UrlGooglePlay => "https://play.google.com/store/apps/details?id=com.sand.garrovik";

		/// <summary>
		/// Reads Common.IsDebug once per prefix, so the flag must hold its final value before the
		/// first read of Instance. Each conditional picks the release host when the flag is false.
		/// </summary>
		public AirUrl()
		{
			urlStat3Prefix = ((!Common.IsDebug) ? "http://stat3.mobilelink.example/" : "http://stat3.devstage.example/");
			urlId4P20Prefix = ((!Common.IsDebug) ? "http://id4.mobilelink.example/" : "http://id4.devstage.example/");
			urlId4P25Prefix = ((!Common.IsDebug) ? "http://id4.mobilelink.example/api/" : "http://id4.devstage.example/api/");
			urlSrv3Prefix = ((!Common.IsDebug) ? "http://srv3.mobilelink.example/" : "http://srv3.devstage.example/");
			urlLbPrefix = ((!Common.IsDebug) ? "http://lbs.mobilelink.example/" : "http://lbs.devstage.example/");
			urlGarroVikPrefix = ((!Common.IsDebug) ? "http://www.mobilelink.example/" : "http://www.devstage.example/");
			// In release, the TD and UC prefixes use HTTPS. The TD debug host falls back to plain
			// HTTP, while UC keeps HTTPS in both modes.
			urlTDPrefix = ((!Common.IsDebug) ? "https://td.mobilelink.example/" : "http://td.devstage.example/");
			urlUCPrefix = ((!Common.IsDebug) ? "https://uc.phonesuite.example/" : "https://uc.devstage.example/");
			urlBizPrefix = ((!Common.IsDebug) ? "http://biz.phonesuite.example/" : "http://biz.devstage.example/");
			// The help, forums and web prefixes take no debug alternative, so they are identical
			// in both modes.
			urlHelpPrefix = "http://help.phonesuite.example/";
			urlForumsPrefix = "http://forums.phonesuite.example/";
			urlPcPrefix = ((!Common.IsDebug) ? "http://www.phonesuite.example/" : "http://www.devstage.example/");
			urlUcFilePrefix = ((!Common.IsDebug) ? "http://file.mobilelink.example/" : "http://file.devstage.example/");
			urlStatPushPrefix = ((!Common.IsDebug) ? "http://stat3.mobilelink.example/" : "http://stat3.devstage.example/");
			// Carries an explicit port 8020 and ends in "web/". UrlGarroVikBrowser extends it with
			// its mode-dependent path.
			urlWebGarroVikPrefix = "http://account.phonesuite.example:8020/web/";
		}
	}
}
