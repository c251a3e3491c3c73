/*
 * Carries the outcomes of VDS and camera requests, and models a friend as an AirDevice whose
 * friend id is its device id. AirFriend starts from fixed defaults. Convert overlays fields from a
 * JSON friend record, and Update refreshes avatar, nickname and request-status fields from another
 * AirFriend.
 */
using System;
using System.Text;
namespace GarroVik
{
    public class ExecuteVDSResult
    {
        public ExecuteVDSResult()
        {
            Code = VDSResultEnum.Unknow;
            MqttKey = "";
        }
        public VDSResultEnum Code { get; set; }
        public string MqttKey{ set; get; }
 
    }

    public class ExecuteCameraResult
    {
        public ExecuteCameraResult()
        {
            Code = CameraResultEnum.Unknow;
            CameraCount = 0;
            CameraId = 0;
            Orientation = -99;
            IsSupport = false;
            MqttKey = "";
        }

        public override string ToString()
        {
            return string.Format("Code={0},CameraId={1},Orientation={2},CameraCount={3}",Code,CameraId,Orientation,CameraCount);
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one sets only Code. Orientation therefore
        /// stays 0, and MqttKey and IsSupport stay null, instead of -99, empty and false.
        /// </summary>
        public ExecuteCameraResult(CameraResultEnum defaultCode)
        {
            this.Code = defaultCode;
        }

        public CameraResultEnum Code { get; set; }
        public int CameraCount { get; set; }
        public int Orientation { get; set; }
        public int CameraId { get; set; }
        public bool? IsSupport { get; set; }
        public bool? HasPermission { get; set; }
        public bool? SupportFlash { get; set; }
        public bool? HasRemoteAccess { set; get; }
        public string MqttKey { set; get; }
    }

    /// <summary>
    /// 添加好友使用的设备，和正常未登录的设备的不一样
    /// </summary>
    public class AirFriend : AirDevice
    {
        /// <summary>
        /// Reads and writes the inherited DeviceID, so a friend's id and its device id are always
        /// the same value.
        /// </summary>
        public string FriendID
        {
            get
            {
                return this.DeviceID;
            }
            set
            {
                this.DeviceID = value;
            }
        }

        public string ID { get { return FriendID; } }

        // verify error code
        public AirFriendErrCode ErrorCode { set; get; }
        // is deleting a friend
        public bool IsDeleting { set; get; }
        // is refusing to be friend
        public bool IsRefuse { set; get; }

        public AirFriend()
        {
            this.FriendID = string.Empty;
            this.Mail = string.Empty;
            this.NickName = string.Empty;
            this.IsVerifying = false;
            this.IsDeleting = false;
            // A new friend counts as refused until Convert finds a status key. The account id is
            // read from the shared current user when the object is built.
            this.IsRefuse = true;
            this.IsValid = false;
            this.TransferFrom = AirTransferFrom.Friend;
            this.AccountId = AirSocket.Shares.User.AccountId;
            this.DeviceType = AirDeviceType.Friend;
        }

        public AirFriend(JsonObject jsFriend)
            : this()
        {
            this.Convert(jsFriend);
        }

        public void Convert(JsonObject jsFriend)
        {
            // A null record leaves every constructor default in place.
            if (null != jsFriend)
            {
                this.FriendID = jsFriend.GetLong("fid").ToString();
                this.Mail = jsFriend.GetString("fmail");
                this.NickName = jsFriend.GetString("fnickname");
                // When the nickname is empty, a name derived from the mail address is used
                // instead, and Name then mirrors whichever nickname was chosen.
                if (this.NickName.IsEmpty())
                {
                    this.NickName = AirHelper.GetNickName(this.Mail);
                }

                this.Name = this.NickName;
                this.AvatarUrl = jsFriend.GetString("favatar");
                this.AvatarTime = jsFriend.GetLong("favatar_time");
                this.Remark = jsFriend.GetString("fremark");
                this.AccountType = (AirAccountType)jsFriend.GetInt("faccount_type");

                // Status 0 marks a pending verification and 2 a refusal, while any other value,
                // such as 1, clears both flags. Without the key, both flags keep their earlier
                // values.
                if (jsFriend.ContainsKey("status"))
                {
                    int status = jsFriend.GetInt("status");
                    this.IsVerifying = (0 == status);
                    this.IsRefuse = (2 == status);
                }

                // A friend is valid only when its id does not compare to "0" and a mail address is
                // present.
                this.IsValid = (!this.FriendID.Compare("0") && !this.Mail.IsEmpty());
            }
        }

        /// <summary>
        /// Copies only the avatar, the nickname and the two status flags, so Name, Mail, Remark and
        /// IsValid keep their current values.
        /// </summary>
        public void Update(AirFriend aFrd)
        {
            this.AvatarTime = aFrd.AvatarTime;
            this.AvatarUrl = aFrd.AvatarUrl;
            this.NickName = aFrd.NickName;
            this.IsVerifying = aFrd.IsVerifying;
            this.IsRefuse = aFrd.IsRefuse;
        }
    }
}
