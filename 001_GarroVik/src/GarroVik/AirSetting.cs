/*
 * Holds the app's network endpoints and the server addresses it resolves at run time. Most members
 * are properties that read, and a few also write, URLs kept on AirUrl.Instance. LoadDomains runs
 * once at startup: it decides from locale, time zone and a reachability probe whether to ask a
 * location service for domain replacements, and stores any it gets in ReplaceDomains. GetPushUrl,
 * UrlPost, UrlPostNoPrivate and GetSession share the cached push and post addresses and the
 * mNeedRefreshLB flag. Each of them asks a load-balancer endpoint again when its cached value is
 * empty or ResetPushAndPostUrl has flagged a refresh.
 */
namespace GarroVik {
	using System;
	using System.Collections.Generic;
	using SeldeVia;


	public class AirSetting {
		/// <summary>
		/// Filled from the "domain" object of the location-service reply. Entries are overwritten
		/// by key and never removed in this class, so a second successful load merges into the
		/// first.
		/// </summary>
		public static Dictionary<string, string> ReplaceDomains = new Dictionary<string, string>();
		// 仅在App初始化时候调用一次
		public static bool? HadLoadedDomains { get; set; }
		/// <summary>
		/// HadLoadedDomains works as a three-state guard. null means not yet loaded, or a failed
		/// fetch, so a later call tries again. false means an attempt has started. true means it is
		/// finished. Any non-null value makes later calls return at once.
		/// </summary>
		public static void LoadDomains()
		{
			if (HadLoadedDomains != null)
				return;

			// The locale identifier is used twice: to detect a Chinese locale and as the first
			// argument of the location-service query.
			var currentLanguageName = Foundation.NSLocale.CurrentLocale.LocaleIdentifier;
			var allowCheck = false;
			// This is the whole-hour part of the standard UTC offset, so daylight saving is
			// ignored and minutes are dropped. For example, UTC+5:30 yields 5 and UTC+8 yields 8.
			var localTimeHours =  TimeZoneInfo.Local.BaseUtcOffset.Hours;

			// Any one of the four tests is enough. A device with locale "en_US" in a UTC+8 zone
			// still takes the Chinese branch.
			var isChinaLanguage = AirConfig.Share.CurrentUILanguage.ContainsEx("_cn")
			                      || currentLanguageName.ContainsEx("zh-")
			                      || currentLanguageName.ContainsEx("zh_")
			                      || localTimeHours == 8;

			// With no connection the method returns while HadLoadedDomains is still null, so a
			// later call repeats the whole check.
			if (!SCNetworkReachability.Shares.NetworkIsConnected)
			{
				return;
			}

			// Set only after connectivity is confirmed. From here on, a second call returns early
			// at the guard instead of starting a parallel load.
			HadLoadedDomains = false;
			// 0 means not probed (Chinese branch), 1 means the check domain answered, and -1 means
			// it failed. The value is logged and passed to the location service.
			var comCheckResult = 0;

			if (isChinaLanguage)
			{
				allowCheck = true;
			}
			else
			{
				// The reachability probe runs only outside the Chinese branch. The Chinese branch
				// goes straight to the location service without probing.
				comCheckResult = canAccessComDomain() ? 1 : -1;
			}

			Log.Information("LoadDomain->CurrentLocale={0},TimeLocal={1},AllowChecked={2},comcheck={3}", currentLanguageName, localTimeHours, allowCheck, comCheckResult);

			// The location service is queried when the Chinese branch was taken or the probe
			// failed. A successful probe (1) skips the query and marks loading done with
			// ReplaceDomains unchanged.
			if (allowCheck || comCheckResult == -1)
			{
				// The UrlGarrovikLbs template takes four placeholders in this order: locale
				// identifier, UTC offset hours, probe result and device type.
				var url = string.Format(UrlGarrovikLbs, currentLanguageName, localTimeHours, comCheckResult, AirHelper.Device_Type);
				var result = WebHelper.Share.GetString(url, 5, true, "", 1, false, false, false, false, false);
				// A transport failure resets the guard to null, so the next call to LoadDomains
				// retries from the start.
				if (!result.NoError)
				{
					HadLoadedDomains = null;
					return;
				}
				Log.Information("LoadDomain->Code={0}", result.Code);
				// Only reply code 1 copies mappings. Any other code still falls through to true,
				// so that case is not retried.
				if (result.Code == 1)
				{
					foreach (var domain in result.JsonObject.GetObject("domain"))
					{
						ReplaceDomains[domain.Key] = domain.Value.ToString();
					}
				}
			}
			HadLoadedDomains = true;
		}

		/// <summary>
		/// Reports reachability purely from whether the request to UrlCheckDomain completed without
		/// error; the response body is not examined.
		/// </summary>
		private static bool canAccessComDomain()
		{
			var comCheckResult = WebHelper.Share.GetString(UrlCheckDomain, 5, false, "", 1, true, false, false, false, false);
			Log.Information("Access domain->{0}", comCheckResult.ErrorCode);
			if (!comCheckResult.NoError)
				return false;
			return true;
		}

		/// <summary>
		/// The static prefixes here and the instance prefixes below all forward to the shared
		/// AirUrl.Instance. A value set through any AirSetting object is therefore seen by every
		/// caller.
		/// </summary>
		public static string UrlLbPrefix { 
			get { return AirUrl.Instance.UrlLbPrefix; } 
			set { AirUrl.Instance.UrlLbPrefix = value; } 
		}

		public static string UrlGarroVikPrefix { 
			get { return AirUrl.Instance.UrlGarroVikPrefix; } 
			set { AirUrl.Instance.UrlGarroVikPrefix = value; } 
		}

		public string UrlStat3Prefix { 
			get { return AirUrl.Instance.UrlStat3Prefix; } 
			set { AirUrl.Instance.UrlStat3Prefix = value; } 
		}

		public string UrlId4Prefix { 
			get { return AirUrl.Instance.UrlId4P20Prefix; } 
			set { AirUrl.Instance.UrlId4P20Prefix = value; } 
		}

		public string UrlSrv3Prefix { 
			get { return AirUrl.Instance.UrlSrv3Prefix; } 
			set { AirUrl.Instance.UrlSrv3Prefix = value; } 
		}
		public string UrlTDPrefix { 
			get { return AirUrl.Instance.UrlTDPrefix; } 
			set { AirUrl.Instance.UrlTDPrefix = value; } 
		}
		public string UrlUCPrefix { 
			get { return AirUrl.Instance.UrlUCPrefix; } 
			set { AirUrl.Instance.UrlUCPrefix = value; } 
		}
		public string UrlBizPrefix { 
			get { return AirUrl.Instance.UrlBizPrefix; } 
			set { AirUrl.Instance.UrlBizPrefix = value; } 
		}
		public string UrlHelpPrefix { 
			get { return AirUrl.Instance.UrlHelpPrefix; } 
			set { AirUrl.Instance.UrlHelpPrefix = value; } 
		}
		public string UrlForumsPrefix { 
			get { return AirUrl.Instance.UrlForumsPrefix; } 
			set { AirUrl.Instance.UrlForumsPrefix = value; } 
		}
		public string UrlPcPrefix { 
			get { return AirUrl.Instance.UrlPcPrefix; } 
			set { AirUrl.Instance.UrlPcPrefix = value; } 
		}
		public string UrlUcFilePrefix { 
			get { return AirUrl.Instance.UrlUcFilePrefix; } 
			set { AirUrl.Instance.UrlUcFilePrefix = value; } 
		}
		public string UrlStatPushPrefix { 
			get { return AirUrl.Instance.UrlStatPushPrefix; } 
			set { AirUrl.Instance.UrlStatPushPrefix = value; } 
		}
		public string UrlWebGarroVikPrefix { 
			get { return AirUrl.Instance.UrlWebGarroVikPrefix; } 
			set { AirUrl.Instance.UrlWebGarroVikPrefix = value; } 
		}

		/// <summary>
		/// Read-only forwarders are evaluated on every access, so a change made on AirUrl.Instance
		/// is visible immediately and nothing is cached in this class.
		/// </summary>
		public static string UrlGarrovikLbs { 
			get { return AirUrl.Instance.UrlGarrovikLbs; } 
		}
		public static string UrlCheckDomain { 
			get { return AirUrl.Instance.UrlCheckDomain; } 
		}
		public static string UrlPhoneVerify { 
			get { return AirUrl.Instance.UrlPhoneVerify; } 
		}
		public static string UrlGetSOSUploadAuth { 
			get { return AirUrl.Instance.UrlGetSOSUploadAuth; } 
		}
		public static string UrlHasBindPhone { 
			get { return AirUrl.Instance.UrlHasBindPhone; } }
		public static string UrlSetDeviceName { 
			get { return AirUrl.Instance.UrlSetDeviceName; } 
		}
		public static string UrlEmailVerify { 
			get { return AirUrl.Instance.UrlEmailVerify; } 
		}
		public static string UrlSendEmailVerify { 
			get { return AirUrl.Instance.UrlSendEmailVerify; } 
		}
		public static string UrlTurnServer { 
			get { return AirUrl.Instance.UrlTurnServer; } 
		}
		public static string UrlGoogleOAuth { 
			get { return AirUrl.Instance.UrlGoogleOAuth; } 
		}
		public static string UrlStreamingLog { 
			get { return AirUrl.Instance.UrlStreamingLog; } 
		}
		public static string UrlDialRecord { 
			get { return AirUrl.Instance.UrlDialRecord; } 
		}
		// 在切换账号时, 需要刷新LB
		public static void ResetPushAndPostUrl() {
			// Only raises the flag; the cached push and post URLs stay in place until the next
			// load-balancer reply replaces them. The next call to GetPushUrl, UrlPost,
			// UrlPostNoPrivate or GetSession queries the load balancer again.
			mNeedRefreshLB = true;
		}

		public static string UrlQueryUserInfo { 
			get { return AirUrl.Instance.UrlQueryUserInfo; } 
		}
		public static string UrlGetConnectStatus { 
			get { return AirUrl.Instance.UrlGetConnectStatus; } 
		}
		public static string UrlNonRootHelper { 
			get { return AirUrl.Instance.UrlNonRootHelper; } 
		}
		public static string UrlDeleteOfflineFile { 
			get { return AirUrl.Instance.UrlDeleteOfflineFile; } 
		}

		public static string UrlDeviceLinkGuid { 
			get { return AirUrl.Instance.UrlDeviceLinkFAQ; } 
		}
		public static string UrlAirMirrorPermissionsFAQ { 
			get { return AirUrl.Instance.UrlAirMirrorPermissionsFAQ; } 
		}
		public static string UrlDevice6xAuthorizeHelp { 
			get { return AirUrl.Instance.UrlDevice6xAuthorizeFAQ; } 
		}
		public static string UrlNonRootFAQ { 
			get { return AirUrl.Instance.UrlNonRootFAQ; } 
		}
		public static string UrlGarroVikHelp { 
			get { return AirUrl.Instance.UrlGarroVikFAQ; } 
		}
		public static string UrlWebUnbind { 
			get { return AirUrl.Instance.UrlWebUnbind; } 
		}
		public static string UrlQuickGuide { 
			get { return AirUrl.Instance.UrlQuickGuide; } 
		}

		// 下载地址
		public static string UrlApkBeta { 
			get { return AirUrl.Instance.UrlApkBeta; } }
		public static string UrlApkRelease { 
			get { return AirUrl.Instance.UrlApkRelease; } }
		public static string UrlGooglePlayBeta {
			get { return AirUrl.Instance.UrlGooglePlayBeta; } }
		public static string UrlGooglePlayRelease {
			get { return AirUrl.Instance.UrlGooglePlayRelease; } }
		public static string UrlPCBeta {
			get { return AirUrl.Instance.UrlPCBeta; } }

		public static string UrlSaveTeamMsg {
			get { return AirUrl.Instance.UrlSaveTeamMsg; }
		}
		public static string UrlGetAvatar {
			get { return AirUrl.Instance.UrlGetAvatar; }
		}
		public static string UrlChangeNickname {
			get { return AirUrl.Instance.UrlChangeNickname; }
		}
		public static string UrlS3PartAuth {
			get { return AirUrl.Instance.UrlS3PartAuth; }
		}
		public static string UrlS3PartComplete {
			get { return AirUrl.Instance.UrlS3PartComplete; }
		}
		public static string UrlS3PartUpload {
			get { return AirUrl.Instance.UrlS3PartUpload; }
		}
		public static string UrlSystemNotifyResp {
			get { return AirUrl.Instance.UrlSystemNotifyResp; }
		}
		public static string UrlSystemNotify {
			get { return AirUrl.Instance.UrlSystemNotify; }
		}
		public static string UrlSendByEmail {
			get { return AirUrl.Instance.UrlSendByEmail; }
		}
		public static string UrlGetBetaRelation { 
			get { return AirUrl.Instance.UrlGetBetaRelation; } }

		public static string UrlLog { 
			get { return AirUrl.Instance.UrlLog; } }
		public static string UrlPushCollect { 
			get { return AirUrl.Instance.UrlPushCollect; } }
		public static string UrlFriend { 
			get { return AirUrl.Instance.UrlFriend; } }
		public static string UrlAppMsgStat { 
			get { return AirUrl.Instance.UrlAppMsgStat; } }
		public static string UrlGetFindDevice { 
			get { return AirUrl.Instance.UrlGetFindDevice; } }
		public static string UrlPostActionData { 
			get { return AirUrl.Instance.UrlPostActionData; } }
		public static string UrlThirdPartyLogin { 
			get { return AirUrl.Instance.UrlThirdPartyLogin; } }
		public static string UrlThirdPartyRegUser { 
			get { return AirUrl.Instance.UrlThirdPartyRegUser; } }
		public static string UrlGetPCConfig { 
			get { return AirUrl.Instance.UrlGetPCConfig; } }
		public static string UrlPhoneOpStat { 
			get { return AirUrl.Instance.UrlPhoneOpStat; } }
		public static string UrlAirIMEStat { 
			get { return AirUrl.Instance.UrlAirIMEStat; } }
		public static string UrlVerifyAccount { 
			get { return AirUrl.Instance.UrlVerifyAccount; } }
		public static string UrlAirCloudStat { 
			get { return AirUrl.Instance.UrlAirCloudStat; } }
		public static string UrlGetWebSiteUrl { 
			get { return AirUrl.Instance.UrlGetWebSiteUrl; } }
		public static string UrlGetpublicity { 
			get { return AirUrl.Instance.UrlGetpublicity; } }
		public static string UrlLinkDeviceStat { 
			get { return AirUrl.Instance.UrlLinkDeviceStat; } }
		public static string UrlFeedback { 
			get { return AirUrl.Instance.UrlFeedback; } }
		public static string UrlDataLB { 
			get { return AirUrl.Instance.UrlDataLB; } }
		public static string UrlBitDataLB { 
			get { return AirUrl.Instance.UrlBitDataLB; } }
		public static string UrlSendPubKey { 
			get { return AirUrl.Instance.UrlSendPubKey; } }
		public static string UrlPushStat { 
			get { return AirUrl.Instance.UrlPushStat; } }
		public static string UrlForwardClient { 
			get { return AirUrl.Instance.UrlForwardClient; } }
		public static string UrlSendPubKeyStat { 
			get { return AirUrl.Instance.UrlSendPubKeyStat; } }
		public static string UrlStartUpStat { 
			get { return AirUrl.Instance.UrlStartUpStat; } }
		public static string UrlVNCForward { 
			get { return AirUrl.Instance.UrlVNCForward; } }
		public static string UrlCloudDownload { 
			get { return AirUrl.Instance.UrlCloudDownload; } }
		public static string UrlGetBlackList { 
			get { return AirUrl.Instance.UrlGetBlackList; } }
		public static string UrlManageMyAccount { 
			get { return AirUrl.Instance.UrlManageMyAccount; } }
		public static string UrlQuota { 
			get { return AirUrl.Instance.UrlQuota; } }
		public static string UrlUpdatePersonImage { 
			get { return AirUrl.Instance.UrlUpdatePersonImage; } }
		public static string UrlUpdateBlacklist { 
			get { return AirUrl.Instance.UrlUpdateBlacklist; } }
		/// <summary>
		/// Refreshes the post base when it is empty or flagged, then fills the {0} placeholder of
		/// UrlGetSession with that base. It returns an empty string when either the base or the
		/// template is empty. strRet and strErr carry the load-balancer reply and error only when a
		/// fetch actually happened; otherwise they stay empty.
		/// </summary>
		public static string GetSession(string acctID, out string strRet, out string strErr) {
			strRet = "";
			strErr = "";
			if (string.IsNullOrEmpty(mUrlPostBase) || mNeedRefreshLB) {
				GetPostUrl(acctID, out strRet, out strErr);
			}
			var strSession = AirUrl.Instance.UrlGetSession;
			if (string.IsNullOrEmpty(mUrlPostBase) || string.IsNullOrEmpty(strSession)) {
				return string.Empty;
			}
			return string.Format(strSession, mUrlPostBase);
		}
		public static string UrlErrorCollection { 
			get { return AirUrl.Instance.UrlErrorCollection; } }
		public static string UrlGetToken { 
			get { return AirUrl.Instance.UrlGetToken; } }
		public static string UrlOffLineMsg { 
			get { return AirUrl.Instance.UrlOffLineMsg; } }
		public static string UrlPCStat { 
			get { return AirUrl.Instance.UrlPCStat; } }
		public static string UrlUnbindPC { 
			get { return AirUrl.Instance.UrlUnbindPC; } }
		public static string UrlPushToDevice { 
			get { return AirUrl.Instance.UrlPushToDevice; } }
		public static string UrlGetCountry { 
			get { return AirUrl.Instance.UrlGetCountry; } }
		public static string UrlRegPC { 
			get { return AirUrl.Instance.UrlRegPC; } }
		public static string UrlUpdatePC { 
			get { return AirUrl.Instance.UrlUpdatePC; } }
		public static string UrlGetUserInfo { 
			get { return AirUrl.Instance.UrlGetUserInfo; } }
		public static string UrlGetUploadAuth { 
			get { return AirUrl.Instance.UrlGetUploadAuth; } }
		public static string UrlCloudResponse { 
			get { return AirUrl.Instance.UrlCloudResponse; } }
		public static string UrlGetRegUser { 
			get { return AirUrl.Instance.UrlGetRegUser; } }
		public static string UrlCaptcha { 
			get { return AirUrl.Instance.UrlCaptcha; } }
		public static string UrlForgetPassword { 
			get { return AirUrl.Instance.UrlForgetPassword; } }
		public static string UrlPushLB { 
			get { return AirUrl.Instance.UrlPushLB; } }
		public static string UrlPostLB { 
			get { return AirUrl.Instance.UrlPostLB; } }
		public static string UrlLogin { 
			get { return AirUrl.Instance.UrlLogin; } }
		public static string UrlChangePassword { 
			get { return AirUrl.Instance.UrlChangePassword; } }
		public static string UrlNotFoundNearbyFAQ { 
			get { return AirUrl.Instance.UrlNotFoundNearbyFAQ; } }
		public static string UrlGetUploadPersonIcon { 
			get { return AirUrl.Instance.UrlGetUploadPersonIcon; } }
		public static string UrlGetDataflow { 
			get { return AirUrl.Instance.UrlGetDataflow; } }
		public static string UrlLoginRecord { 
			get { return AirUrl.Instance.UrlLoginRecord; } }
		public static string UrlAppIcon { 
			get { return AirUrl.Instance.UrlAppIcon; } }
		public static string UrlUploadStat { 
			get { return AirUrl.Instance.UrlUploadStat; } }
		public static string UrlDownloadStat { 
			get { return AirUrl.Instance.UrlDownloadStat; } }
		public static string UrlCheckUpgrade { 
			get { return AirUrl.Instance.UrlCheckUpgrade; } }
		public static string UrlEula { 
			get { return AirUrl.Instance.UrlEula; } }
		public static string UrlSignup { 
			get { return AirUrl.Instance.UrlSignup; } }
		public static string UrlSeniorSNS { 
			get { return AirUrl.Instance.UrlSeniorSNS; } }
		public static string UrlSNS { 
			get { return AirUrl.Instance.UrlSNS; } }
		public static string UrlPrivacyPolicy { 
			get { return AirUrl.Instance.UrlPrivacyPolicy; } }
		public static string UrlUpgradeWebPackage { 
			get { return AirUrl.Instance.UrlUpgradeWebPackage; } }
		/// <summary>
		/// Uses the same refresh rule as UrlPost but returns the bare post base without "/push".
		/// The load-balancer reply and error are discarded, so callers get an empty string with no
		/// reason when the fetch fails.
		/// </summary>
		public static string UrlPostNoPrivate(string acctID) {
			var resultor = string.Empty;
			var strErr = string.Empty;
			if (string.IsNullOrEmpty(mUrlPostBase) || mNeedRefreshLB) {
				GetPostUrl(acctID, out resultor, out strErr);
			}
			return mUrlPostBase;
		}

		public static string UrlAutoLogin { 
			get { return AirUrl.Instance.UrlAutoLogin; } 
		}
		public static string UrlGarroVikPremium { 
			get { return AirUrl.Instance.UrlGarroVikPremium; } 
		}
		public static string UrlGarroVikAddDevices { 
			get { return AirUrl.Instance.UrlGarroVikAddDevices; } 
		}
		public static string UrlGarroVikRenewal { 
			get { return AirUrl.Instance.UrlGarroVikRenewal; } 
		}
		public static string UrlGarroVikBrowser {
			get { return AirUrl.Instance.UrlGarroVikBrowser; } 
		}
		public static string UrlGarroVik {
			get { return AirUrl.Instance.UrlGarroVik; } 
		}
		public static string UrlGarroVikDownload {
			get { return AirUrl.Instance.UrlGarroVikDownload; } 
		}
		public static string UrlGarroVikBeta {
			get { return AirUrl.Instance.UrlGarroVikBeta; } 
		}
		public static string UrlQiniu {
			get { return AirUrl.Instance.UrlQiniu; } 
		}
		public static string UrlOfRefreshToken {
			get { return AirUrl.Instance.UrlOfRefreshToken; } 
		}
		/// <summary>
		/// An empty value is turned into "false" on first read. bool.Parse accepts only "true" or
		/// "false" (case-insensitive, surrounding spaces allowed) and throws on any other text.
		/// </summary>
		private static string mUseTCP = string.Empty;
		public static bool UseTCP { get { 
				if (string.IsNullOrEmpty(mUseTCP)) {
					mUseTCP = "false";
				}
				return bool.Parse(mUseTCP);
			} }

		private static string mUrlPushBak = string.Empty;
		private static string mUrlPush = string.Empty;
		/// <summary>
		/// Set by ResetPushAndPostUrl. GetPostUrl clears it on a JSON reply containing
		/// push_pub_url, and GetPushUrl clears it when it hands out a non-empty primary push URL.
		/// </summary>
		private static bool mNeedRefreshLB = false;

		/// <summary>
		/// Resolves the subscriber push address. It fetches from UrlPushLB when nothing is cached
		/// or a refresh is flagged, then picks the backup or primary URL. strRet holds the raw
		/// reply only for code 1; strErr holds the message otherwise.
		/// </summary>
		public static string GetPushUrl(string acctID, int reConnectCount, bool userBackPushUrl, out string strRet, out string strErr) {
			strErr = string.Empty;
			strRet = string.Empty;

			if (mUrlPush.IsEmpty() || mNeedRefreshLB) {
				// UrlPushLB takes the account id as {0} and that account's PC push key as {1}.
				var result = WebHelper.Share.GetString(String.Format(UrlPushLB, acctID, AirHelper.GetPCPushKey(acctID)));
				if (result.Code == 1) {
					strRet = result.ToString();
				}else {
					strErr = result.Message;
					Log.Information("AirSocket->GetUrlPush -> Code={0},Message={1}", result.ReturnCode, result.Message);
				}
				// A failed or empty reply leaves every cached URL untouched, so the previous
				// addresses keep being returned.
				if (strRet.IsNotEmpty()) {
					var root = JsonParser.ParseString(strRet);
					if (root != null) {
						// TCP mode reads push_pub_url into the post base along with the TCP
						// subscriber URLs; the WebSocket branch reads only the wss URLs. A missing
						// or empty key keeps the earlier cached value.
						if (UseTCP) {
							var pubUrl = root.GetString("push_pub_url");
							if (pubUrl.IsNotEmpty()) {
								mUrlPostBase = pubUrl;
							}
							var subUrl = root.GetString("push_tcp_sub_url");
							if (subUrl.IsNotEmpty()) {
								mUrlPush = subUrl;
							}
							var subUrlBak = root.GetString("push_tcp_sub_url_bak");
							if (subUrlBak.IsNotEmpty()) {
								mUrlPushBak = subUrlBak;
							}
						} else {
							var subUrl = root.GetString("push_wss_sub_url");
							if (subUrl.IsNotEmpty()) {
								mUrlPush = subUrl;
							}
							var subUrlBak = root.GetString("push_wss_sub_url_bak");
							if (subUrlBak.IsNotEmpty()) {
								mUrlPushBak = subUrlBak;
							}
						}
					}
				}
			}
			// The backup falls back to the primary. If the reply held only push_wss_sub_url, both
			// paths return the same address.
			if (mUrlPushBak.IsEmpty()) {
				mUrlPushBak = mUrlPush;
			}

			// The backup is used once reConnectCount is strictly greater than the configured retry
			// count, or when the caller asks for it. With RetryConnectPushCount 3, counts 0 to 3
			// get the primary and 4 gets the backup. This branch leaves mNeedRefreshLB as it was.
			if (reConnectCount > AirConfig.Share.RetryConnectPushCount || userBackPushUrl) {
				return mUrlPushBak;
			}
			else {
				if (mUrlPush.IsNotEmpty()) {
					// The flag is cleared only when a usable primary URL exists. An empty primary
					// keeps the flag set, so the next call fetches again.
					if (mNeedRefreshLB) {
						mNeedRefreshLB = false;
					} 
				}
				return mUrlPush;
			}
		}

		/// <summary>
		/// Replaces the port with the configured PushPort. "host:443" with port "8443" becomes
		/// "host:8443". Everything after the first colon is dropped, so the input is expected to be
		/// a bare host:port. An empty PushPort returns the input unchanged.
		/// </summary>
		public static string GetUrlPush(string pushUrl) {
			var url = pushUrl;
			var port = AirConfig.Share.PushPort;
			if (port.IsNotEmpty()) {
				var hosts = pushUrl.Split(':');
				url = hosts[0] + ":" + port;
			}
			return url;
		}

		/// <summary>
		/// Setting this overwrites the cache directly and does not touch mNeedRefreshLB.
		/// </summary>
		public static string UrlPush { 
			get { 
				return mUrlPush; 
			} 
			set {
				mUrlPush = value;
			}
		}
		public static string UrlPushBack { 
			get { 
				return mUrlPushBak; 
			} 
			set {
				mUrlPushBak = value;
			}
		}


		private static string mUrlPost = string.Empty;
		private static string mUrlPostBase = string.Empty;
		public static string UrlPostBase { 
			get { 
				return mUrlPostBase; 
			} 
			set {
				mUrlPostBase = value;
				mUrlPost = String.Format("{0}/push", mUrlPostBase);
			}
		}
		/// <summary>
		/// The refresh test looks at mUrlPost, not the base, and the result can be empty when the
		/// fetch fails. strRet and strErr are filled only when a fetch ran.
		/// </summary>
		public static string UrlPost(string acctID, out string strRet, out string strErr) {
			strRet = String.Empty;
			strErr = String.Empty;
			if (string.IsNullOrEmpty(mUrlPost) || mNeedRefreshLB) {
				GetPostUrl(acctID, out strRet, out strErr);
			}
			return mUrlPost;
		}

		/// <summary>
		/// Queries UrlPostLB and, on a JSON object containing push_pub_url, updates the post base
		/// and the derived "/push" URL. With retryCount at 1 the loop makes exactly one attempt; an
		/// empty reply or one without the key just ends it. strRet always ends as the last reply
		/// text.
		/// </summary>
		private static void GetPostUrl(string acctID, out string strRet, out string strErr) {
			int retryCount = 1;
			int index = 0;

			strRet = "";
			strErr = "";
			while (index < retryCount) {
				var strUrl = String.Format(UrlPostLB, acctID, AirHelper.GetPCPushKey(acctID));
				var result = WebHelper.Share.GetString(strUrl);
				var resultor = result.ToString();
				strRet = resultor;
				if (result.Code != 1) {
					strErr = result.Message;
				}
				Log.Debug("AirSocket->GetPostUrl -> sub address: {0}, error: {1}", resultor, strErr);
				if (string.IsNullOrEmpty(resultor)) {
					index += 1;
					continue;
				}
				var jsonObj = JsonParser.ParseJson(resultor) as JsonObject;
				// A reply that has the key clears the refresh flag even when its value is empty,
				// in which case the old base is kept. A non-object or keyless reply leaves the
				// flag set for the next caller.
				if (jsonObj != null && jsonObj.ContainsKey("push_pub_url")) {
					if (!jsonObj.GetString("push_pub_url").IsEmpty()) {
						mUrlPostBase = (jsonObj["push_pub_url"] as JsonString).Value;
						mUrlPost = String.Format("{0}/push", mUrlPostBase);
					}
					mNeedRefreshLB = false;
					return ;
				}
				index += 1;			
			}
		}
		/// <summary>
		/// A fixed string with no lookup on AirUrl.Instance.
		/// </summary>
		public static string EnableNotificationAndroidSDKVersion {
			get { 
				return "13";
			}
		}
		/// <summary>
		/// The remaining members, like the earlier forwarders, read AirUrl.Instance on each access
		/// and hold no state of their own.
		/// </summary>
		public static string UrlS3FeedbackAuthPart {
			get { 
				return AirUrl.Instance.UrlS3FeedbackAuthPart;
			}
		}
		public static string UrlS3FeedbackComplete {
			get { 
				return AirUrl.Instance.UrlS3FeedbackComplete;
			}
		}
		public static string UrlFeedbackAuth {
			get { 
				return AirUrl.Instance.UrlFeedbackAuth;
			}
		}
		public static string UrlFeedbackBind {
			get { 
				return AirUrl.Instance.UrlFeedbackBind;
			}
		}
		public static string UrlPCFeedback {
			get { 
				return AirUrl.Instance.UrlPCFeedback;
			}
		}
		public static string UrlFriendRemark {
			get {
				return AirUrl.Instance.UrlFriendRemark; 
			}
		}
		public static string UrlFileManagerOfUpload {
			get { 
				return AirUrl.Instance.UrlFileManagerOfUpload;
			}
		}
		public static string UrlFileManagerOfDownload {
			get { 
				return AirUrl.Instance.UrlFileManagerOfDownload;
			}
		}
		public static string UrlNewLoginStat {
			get {
				return AirUrl.Instance.UrlNewLoginStat; 
			}
		}
		public static string UrlAirMirrorScreenshot {
			get { 
				return AirUrl.Instance.UrlAirMirrorScreenshot;
			}
		}
		public static string UrlAirMirrorCamera {
			get { 
				return AirUrl.Instance.UrlAirMirrorCamera;
			}
		}

		public static string UrlGetCommonConfig {
			get { 
				return AirUrl.Instance.UrlGetCommonConfig;
			}
		}
		public static string UrlGetFavorites {
			get { 
				return AirUrl.Instance.UrlGetFavorites;
			}
		}
		public static string UrlUpdateFavorites {
			get { 
				return AirUrl.Instance.UrlUpdateFavorites;
			}
		}
		public static string UrlHome { 
			get { return AirUrl.Instance.UrlHome; }
		}
	}
}
