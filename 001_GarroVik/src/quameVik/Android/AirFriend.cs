/*
 * Represents a friend account as an AirDevice. FriendID, Mail and NickName read and write the base
 * device fields. The parameterless constructor sets defaults, and Convert then overlays values
 * from a server JSON object.
 */
using System;
using System.IO;
using GarroVik;
using quameVik.CoreFoundation;

namespace quameVik.Android
{
	public class AirFriend : AirDevice
	{
		public AirFriend()
		{
			FriendID = String.Empty;
			Mail = String.Empty;
			NickName = String.Empty;
			AvatarFile = String.Empty;
			AvatarUrl = String.Empty;
			IsVerifying = false;
			IsDeleting = false;
			IsRefuse = true;
			IsValid = false;
			TransferFrom = AirTransferFrom.Friend;
			// The constructor reads AirSocket.Instance.User, so a user must already be set on the
			// socket before any AirFriend is created.
			AccountId = AirSocket.Instance.User.ID;
			DeviceType = AirDeviceType.Friend;
		}

		/// <summary>
		/// Calling this() first applies the defaults, so any key that Convert does not set keeps
		/// its default value.
		/// </summary>
		public AirFriend(JsonObject jsFriend):this()
		{
			Convert(jsFriend);
		}

		public String FriendID
		{
			get { return this.DeviceID; }
			set { DeviceID = value; }
		}

		new public String Mail
		{
			get { return base.Mail; }
			set { base.Mail = value; }
		}

		new public String NickName
		{
			get { return base.NickName; }
			set { base.NickName = value; }
		}

		/// <summary>
		/// 显示时的本地路径
		/// </summary>
		public String AvatarFile
		{
			get;
			set;
		}

		/// <summary>
		/// 从服务器下载时的Url
		/// </summary>
		public String AvatarUrl
		{
			get;
			set;
		}

		public AirFriendErrCode ErrorCode { get; set; }

		public Boolean IsValid
		{
			get;
			set;
		}
		public Boolean IsVerifying
		{
			get;
			set;
		}
		public Boolean IsDeleting
		{
			get;
			set;
		}
		public Boolean IsRefuse
		{
			get;
			set;
		}

		public void Convert(JsonObject jsFriend)
		{
			if (jsFriend != null)
			{
				var fid = jsFriend.GetLong("fid");
				FriendID = fid.ToString();
				Mail = jsFriend.GetString("fmail");
				NickName = jsFriend.GetString("fnickname");
				Name = NickName;

				AvatarUrl = jsFriend.GetString("favatar");

				//本地头像根据服务器返回的时间来判断
				int status;
				// When "status" is missing, IsVerifying stays false and IsRefuse stays true from
				// the constructor. Status 0 means verifying, 2 means refused, and any other value
				// clears both.
				if(jsFriend.ContainsKey("status"))
				{
					status = jsFriend.GetInt("status");
					IsVerifying = (status == 0);
					IsRefuse = (status == 2);
				}
				var favatarTime = jsFriend.GetLong("favatar_time").ToString();
				if (!AvatarUrl.IsEmpty())
				{
					// The local avatar path is built from the cache folder, the time value, an
					// underscore and the URL's file name. For example, time 1700 and a URL ending
					// in a.png give "1700_a.png". A new time from the server therefore produces a
					// new file name.
					AvatarFile = Folder.CachePersonImageFolder + favatarTime + "_" + Path.GetFileName(AvatarUrl);
				}
				// The friend is valid only when the ID fails Compare("0") and the mail is not
				// empty.
				IsValid = !FriendID.Compare("0") && !Mail.IsEmpty();
			}
		}
		/// <summary>
		/// Only the display and status fields are copied. FriendID, Mail and IsValid keep their
		/// current values.
		/// </summary>
		public void Update(AirFriend aFrd)
		{
			AvatarFile = aFrd.AvatarFile;
			AvatarUrl = aFrd.AvatarUrl;
			NickName = aFrd.NickName;
			IsVerifying = aFrd.IsVerifying;
			IsRefuse = aFrd.IsRefuse;
		}
	}
}
