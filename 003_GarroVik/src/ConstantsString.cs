namespace GarroVik
{
	/// <summary>
	/// The keys, addresses and log texts of the friend calls (AirSocket.Friend.cs) and of the SMS calls
	/// to the phone (AirSocket.SMS.cs). The values are the ones that the older friend and SMS calls
	/// of 001 (AirSocket.NearbyFriendsAndCallLog, AirPhoneInterface, SMSRecordController) send and read.
	/// </summary>
	public static class ConstantsString
	{
		#region 好友请求的键
		public const string UserJKey_AccountID = "aid";
		public const string UserJKey_FriendID = "fid";
		public const string UserJKey_FriendMail = "fmail";
		public const string UserJKey_Remark = "remark";
		public const string UserJKey_DeviceID = "device_id";
		public const string UserJKey_DeviceType = "device_type";
		public const string UserJKey_Operation = "agree";
		public const string UserJKey_Country = "country";
		// 推送给对方的消息：1 表示推送，消息为 loc-key 和 loc-args
		public const string UserJKey_Type = "isapn";
		public const string UserJKey_PushMsg = "apnmsg";
		public const string ShareJsonKey_Title = "loc-key";
		public const string ShareJsonKey_Content = "loc-args";
		public const string ScreenSharingFeedback_msg26 = "APNs_Friend_Request";
		public const string ScreenSharingFeedback_msg27 = "APNs_Friend_Accept";
		#endregion

		#region 通过Email发送文件的键
		public const string UserJKey_Title = "subject";
		public const string UserJKey_Content = "content";
		public const string UserJKey_CloudKey = "file_name";
		public const string UserJKey_TaskInfo = "local_file_name";
		public const string UserJKey_Language = "lang";
		public const string ApiKey_Data = "q";
		#endregion

		#region 服务器回复的键
		public const string Key_State = "code";
		public const string ApiKey_Reason = "data";
		public const string UserAndDeviceJKey_Value = "friends";
		#endregion

		#region 好友接口，接在 AirSetting.UrlFriend 之后
		public const string URL_sendAddFriendRequest = "addreq?q=";
		public const string URL_ResponseOfAddFriend = "addresp?q=";
		public const string URL_GETfRIENDLISTEXT = "newlist?q=";
		public const string URL_REMOVEFRIEND = "delete?q={0}";
		public const string URL_REFERRERMAIL = "sendreferrermail?q={0}";
		#endregion

		#region 日志
		public const string ModifyFriendRemark_Error = "AirSocket->FriendRemark -> Code={0}, Message={1}";
		public const string Request_FriendList_Error = "AirSocket->Friend -> Code={0}, Message={1}";
		public const string Reponse_FriendRequest_Error = "AirSocket->ResponseOfAddFriend -> Code={0}, Message={1}";
		public const string URL_REMOVEFRIEND_TITLE = "AirSocket->RemoveFriend -> Code={0}, Message={1}";
		public const string SendByEmail_Title = "SendFileByEmail";
		public const string SearchSMS_Title = "SearchSMS";
		#endregion

		#region 短信（手机端接口）
		public const string ClearUnreadSMSGroup = "/sdctl/sms/thread/readed/{0}";
		public const string ClearUnreadSMSMessage = "/sdctl/sms/readed/{0}";
		public const string URL_DeleteSMSByID = "/sdctl/sms/del/thread/{0}";
		// 阅读内容搜索
		public const string searchAllByValue = "/sdctl/sms/search/?kw={0}";
		// 电话和日期搜索
		public const string searchAllByCondition = "/sdctl/sms/search/thread_by_name/?name={0}";
		// 搜索结果的键：SMSRecord 读取 "SMS"（内容）和 "Name"（号码）
		public const string SearchSMS_Content = "SMS";
		public const string SearchSMS_Number = "Name";
		// 已读的条数
		public const string Key_state = "set_counts";
		// 删除的条数
		public const string Key_Num = "delcounts";
		#endregion
	}
}
