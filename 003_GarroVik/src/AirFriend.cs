/*
 * Represents a friend as an AirDevice. The constructor sets defaults, Convert fills fields from a
 * JSON object, and Update copies avatar, nickname and status flags from another friend.
 */
using System;
using System.Text;

namespace GarroVik
{
	public enum AirFriendErrCode
	{
		NoError		= 0
	,	SystemError	= 200
	,	NotFound	= 201
	,	Denied		= 202
	}
	
	public class AirFriend : AirDevice
	{
		public string FriendID	{ get { return DeviceID;} set {DeviceID = value;}}

		AirFriendErrCode _errorCode = AirFriendErrCode.NoError;

		public AirFriendErrCode ErrorCode {get {return _errorCode;} set {_errorCode = value;}}

		bool _deleting = false;
		public bool IsDeleting {get {return _deleting;} set {_deleting = value;}}

		bool _refuse = false;
		public bool IsRefuse {get {return _refuse;} set {_refuse = value;}}

		public AirFriend()
		{
			FriendID 		= string.Empty;
			Mail 			= string.Empty;
			NickName		= string.Empty;
			IsVerifying		= false;
			IsDeleting		= false;
			// Refused is the default until a "status" key says otherwise.
			IsRefuse		= true;
			IsValid			= false;
			TransferFrom	= AirTransferFrom.Friend;
			// The owning account is read from the shared user when the object is built.
			AccountId		= AirSocket.Shares.User.AccountId;
			DeviceType		= AirDeviceType.Friend;
		}

		public AirFriend(JsonObject jsFriend) : this()
		{
			Convert(jsFriend);
		}

		public void Convert(JsonObject jsFriend)
		{
			if (jsFriend != null)
			{
				FriendID		= jsFriend.GetLong("friend_id").ToString();
				Mail			= jsFriend.GetString("email");
				NickName		= jsFriend.GetString("nickname");

				if (NickName.IsEmpty())
				{
					// Name is assigned after this fallback, so it gets the derived nickname too.
					NickName = AirHelper.GetNickName(Mail);
				}

				Name			= NickName;
				AvatarUrl		= jsFriend.GetString("avatar");
				AvatarTime		= jsFriend.GetLong("avatar_time");
				Remark			= jsFriend.GetString("remark");
				AccountType		= (AirAccountType)jsFriend.GetInt("account");

				// Status 0 means verifying and 2 means refused, and any other value clears both.
				// Without the key, both flags keep their earlier values.
				if (jsFriend.ContainsKey("status"))
				{
					int s = jsFriend.GetInt("status");
					IsVerifying	= s == 0;
					IsRefuse	= s == 2;
				}

				// Valid only when the id does not compare to "0" and an email is present.
				IsValid = !FriendID.Compare("0") && !Mail.IsEmpty();
			}
		}

		public void Update(AirFriend aFrd)
		{
			// Only avatar, nickname and status flags are copied; id, mail, Name and remark stay as
			// they were.
			AvatarTime		= aFrd.AvatarTime;
			AvatarUrl		= aFrd.AvatarUrl;
			NickName		= aFrd.NickName;
			IsVerifying		= aFrd.IsVerifying;
			IsRefuse		= aFrd.IsRefuse;
		}
	}
}
