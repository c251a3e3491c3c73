/*
 * Models one SMS conversation: counts, contact, summary text and last date, plus the loaded
 * messages in SMSMessageResult. A group is built either from a JSON object by ParseSMSGroup or
 * from a group id and phone number. It then grows through AddSMS, shrinks through DeleteSMS, and
 * takes in another group for the same conversation through Add, which passes message merging to
 * AirSMSMessageResult.Insert. Several getters derive their values from the loaded message list, so
 * both constructors create that list before any property is read.
 */
using System;
using System.Collections.Generic;
using quameVik.CoreFoundation;

namespace quameVik.Android
{
    /// <summary>
    /// 短信组信息
    /// </summary>
        public class AirSMSGroup
    {
        private int mMessageCount;
        private int mUnReadMessageCount;
        /// <summary>
        /// "0" marks an id that is not yet known; the GroupId getter replaces it with the id of the
        /// first loaded message.
        /// </summary>
        private string mGroupId = "0";
        private string mContactName = string.Empty;
        private string mContactPhoneNumber = string.Empty;
        private string mSummary = string.Empty;
        /// <summary>
        /// Max values stand for "not yet set" until ParseSMSGroup, AddSMS or DeleteSMS assigns a
        /// real date or timestamp.
        /// </summary>
        private DateTime mMaxDate = DateTime.MaxValue;
        private long mMaxTimestamp = long.MaxValue;
        private SMSSendRecieveStatus mLastSMSType;


        #region 短信组信息

        public string GroupId
        {
            get
            {
                // Fills in the id lazily from the first message once messages exist. An id set to
                // anything other than "0" is never overridden.
                if (string.Compare(this.mGroupId, "0") == 0 && this.SMSMessageResult.Count > 0)
                {
                    this.mGroupId = this.SMSMessageResult.ListSMSMessage[0].GroupID;
                }
                return this.mGroupId;
            }
            set
            {
                this.mGroupId = value;
            }
        }

        /// <summary>
        /// Number of messages actually loaded. MessageCount, by contrast, is the reported or
        /// counted total.
        /// </summary>
        public int Count
        {
            get
            {
                return this.SMSMessageResult.Count;
            }
        }

        public int MessageCount
        {
            get
            {
                return this.mMessageCount;
            }
            set
            {
                this.mMessageCount = value;
            }
        }

        public int TotalCount
        {
            get
            {
                // Returns the larger of the two values. For example, a MessageCount of 40 with 55
                // messages loaded gives 55.
                if (this.MessageCount < this.Count)
                {
                    return this.Count;
                }
                return this.MessageCount;
            }
        }



        public int UnReadMessageCount
        {
            get
            {
                return this.mUnReadMessageCount;
            }
            set
            {
                this.mUnReadMessageCount = value;
            }
        }



        public string ContactName
        {
            get
            {
                return this.mContactName;
            }
            set
            {
                this.mContactName = value;
            }
        }


        public string ContactPhoneNumber
        {
            get
            {
                return this.mContactPhoneNumber;
            }
            set
            {
                this.mContactPhoneNumber = value;
            }
        }


        public string Summary
        {
            get
            {
                // Unless IsNewMessage is set, the content of the last loaded message takes
                // precedence over any assigned value. The setter's value only shows when
                // IsNewMessage is true or no message is loaded.
                if (this.IsNewMessage == false && this.SMSMessageResult.Count > 0)
                {
                    this.mSummary = this.SMSMessageResult.ListSMSMessage[this.SMSMessageResult.Count - 1].Content;
                }
                return this.mSummary;
            }
            set
            {
                this.mSummary = value;
            }
        }

        public DateTime MaxDate
        {
            get
            {
                return this.mMaxDate;
            }
            set
            {
                this.mMaxDate = value;
            }
        }


        public long MaxTimestamp
        {
            get
            {
                return this.mMaxTimestamp;
            }
            set
            {
                this.mMaxTimestamp = value;
            }
        }


        private SMSSendRecieveStatus LastSMSType
        {
            set
            {
                mLastSMSType = value;
            }
        }



        public bool HasPhoto
        {
            get;
            set;
        }
        #endregion

        #region 短信群组记录
        public string SendCache
        {
            get;
            set;
        }


        public AirSMSMessageResult SMSMessageResult
        {
            get;
            set;
        }

        public bool IsNewMessage
        {
            get;
            set;
        }

        public bool IsDeleting
        {
            get;
            set;
        }
        #endregion


        #region 方法
        public AirSMSGroup()
        {
            this.SendCache = string.Empty;
            // Created here so that Count, GroupId, Summary and TotalCount can dereference
            // SMSMessageResult without a null check.
            this.SMSMessageResult = new AirSMSMessageResult();
        }

        public AirSMSGroup(string groupID, string phoneNumber)
            : this()
        {
            // Goes through the setter, so an id of "0" still falls back to the first message's id
            // once messages are loaded.
            this.GroupId = groupID;
            //用户名 默认为电话号码
            this.ContactPhoneNumber = phoneNumber;
            this.ContactName = phoneNumber;

        }

        /// <summary>
        /// 添加短信
        /// </summary>
        /// <param name="sms"></param>
        public void AddSMS(SMSMessage sms)
        {
            // Appends at the end, and the Summary getter and DeleteSMS both treat the last element
            // as the latest. MaxDate takes this message's date whatever its position.
            this.SMSMessageResult.ListSMSMessage.Add(sms);
            this.Summary = sms.Content;
            this.MessageCount++;
            this.MaxDate = sms.CreateDate;
            // Messages not flagged IsSend count as unread. For example, adding two received
            // messages raises UnReadMessageCount by 2.
            if (!sms.IsSend)
            {
                this.UnReadMessageCount++;
            }
        }

        /// <summary>
        /// 删除短信
        /// </summary>
        /// <param name="sms"></param>
        public void DeleteSMS(SMSMessage sms)
        {
            // MessageCount drops only when the message was in the list.
            if (this.SMSMessageResult.ListSMSMessage.Remove(sms))
            {
                this.MessageCount--;
            }
            // MaxDate moves to the date of the message that is now last in the list. If the list
            // is empty, the previous MaxDate stays.
            if (this.Count > 0)
            {
                SMSMessage aSms = this.SMSMessageResult.ListSMSMessage[this.Count - 1];
                this.MaxDate = aSms.CreateDate;
            }
        }



        public static AirSMSGroup ParseSMSGroup(quameVik.CoreFoundation.JsonObject joGroup)
        {
            // Returns null for a null input.
            AirSMSGroup aGroup = null;
            if (joGroup != null)
            {
                aGroup = new AirSMSGroup();

                // The numeric id is kept as its decimal string, so id 12 becomes "12", the same
                // form SMSMessage.Convert uses for thread ids.
                aGroup.GroupId = JsonGetValue.GetJsonInt(joGroup, "id").ToString();

                aGroup.MessageCount = JsonGetValue.GetJsonInt(joGroup, "msg_count");
                aGroup.UnReadMessageCount = JsonGetValue.GetJsonInt(joGroup, "unread_count");
                aGroup.ContactName = JsonGetValue.GetJsonString(joGroup, "name");
                aGroup.Summary = JsonGetValue.GetJsonString(joGroup, "summary");
                aGroup.LastSMSType = (SMSSendRecieveStatus)JsonGetValue.GetJsonInt(joGroup, "type");
                aGroup.ContactPhoneNumber = JsonGetValue.GetJsonString(joGroup, "addresses");
                aGroup.MaxTimestamp = JsonGetValue.GetJsonLong(joGroup, "date");
                aGroup.HasPhoto = JsonGetValue.GetJsonBool(joGroup, "has_photo");
                // MaxDate comes from the millisecond timestamp. FromMilliseconds clamps negative
                // values to the epoch, and ToLocalTime shifts the result to local time.
                aGroup.MaxDate = DateTimeHelper.FromMilliseconds(aGroup.mMaxTimestamp).ToLocalTime();
                // The JSON object supplies no messages, so the group starts with an empty list.
                aGroup.SMSMessageResult = new AirSMSMessageResult();
            }
            return aGroup;
        }

        public void Add(AirSMSGroup smsGroup)
        {
            if (smsGroup != null)
            {

                // Id, name and photo are overwritten by the incoming group, while counts are
                // summed. For example, 10 + 3 gives a MessageCount of 13 even if some incoming
                // messages duplicate loaded ones.
                this.GroupId = smsGroup.GroupId;

                this.MessageCount = this.MessageCount + smsGroup.MessageCount;

                this.UnReadMessageCount = this.UnReadMessageCount + smsGroup.UnReadMessageCount;

                this.ContactName = smsGroup.ContactName;

                this.HasPhoto = smsGroup.HasPhoto;

                // Insert drops incoming messages whose MessageROWID is already loaded and places
                // the rest ahead of the loaded ones.
                this.SMSMessageResult.Insert(smsGroup.SMSMessageResult);
                smsGroup = null;
            }

        }
        #endregion
    }
}
