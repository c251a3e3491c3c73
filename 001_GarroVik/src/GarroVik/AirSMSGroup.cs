/*
 * Represents one SMS conversation: its messages, kept in a list sorted ascending by timestamp,
 * plus counters reported by the phone (MessageCount, UnReadMessageCount) and cached display
 * values. Groups arrive from JSON through Parse and are refreshed with Update, which copies the
 * counts and merges messages through Append. AddSMS, DeleteSMS and the Remove overloads edit the
 * list, and most of them adjust the counters. Several getters derive or repair state when read:
 * GroupId fills in from the first message, Summary follows the last message, and MessageCount
 * never reads negative. Equality between groups falls back from the group id to the phone number
 * when an id is "0".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;

namespace GarroVik
{
    public class AirSMSGroup
    {
        /// <summary>
        /// "0" stands for an id that is not known yet; the getter may replace it.
        /// </summary>
        private string mGroupId = "0";
        public string GroupId
        {
            get
            {
                // Once messages exist, an unknown id "0" is replaced by the first message's
                // GroupID and stored. For example, a group made with "0" whose first message has
                // GroupID "57" reports and keeps "57" from then on.
                if (string.Compare(mGroupId, "0") == 0 && Messages.Count > 0)
                {
                    // 解决捉出0的情况
                    mGroupId = Messages[0].GroupID;
                }
                return this.mGroupId;
            }
            set
            {
                this.mGroupId = value;
            }
        }

        public bool IsGroupItem { get; set; }
        public bool IsFirstGroupItem { get; set; }
        public bool IsLastGroupItem { get; set; }

        public int Count
        {
            get { return Messages.Count; }
        }

        /// <summary>
        /// Decrements such as those in DeleteSMS can drive this below zero. The getter then stores
        /// and returns 0.
        /// </summary>
        private int mMessageCount;
        public int MessageCount
        {
            get
            {
                if (mMessageCount < 0)
                    mMessageCount = 0;
                return mMessageCount;
            }
            set
            {
                this.mMessageCount = value;
            }
        }

        /// <summary>
        /// During a content search this is the number of matching ids. Otherwise it is the larger
        /// of the phone-reported MessageCount and the loaded Count: 120 reported with 20 loaded
        /// gives 120, while 20 reported with 25 loaded gives 25.
        /// </summary>
        public int TotalCount
        {
            get
            {
                if (IsContentSearch)
                {
                    return ContentSearchIds.Count;
                }
                else
                {
                    return MessageCount >= Count ? MessageCount : Count;
                }
            }
        }

        private int mUnReadMessageCount;
        public int UnReadMessageCount
        {
            get
            {
                return this.mUnReadMessageCount;
            }
            // Negative values are stored as 0, so decrementing at 0 stays at 0.
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                this.mUnReadMessageCount = value;
            }
        }

        public bool IsInitial { get; set; }

        private string mContactName = string.Empty;
        public string Name
        {
            get { return this.mContactName; }
            set { this.mContactName = value; }
        }

        private string mContactPhoneNumber = string.Empty;
        public string PhoneNumber
        {
            get { return this.mContactPhoneNumber; }
            set { this.mContactPhoneNumber = value; }
        }

        private string mSummary = string.Empty;
        /// <summary>
        /// Unless the group is a new message, every read replaces the stored value with the last
        /// list entry's Content, which is the newest message once the list is sorted. A set value
        /// shows only for new-message groups or an empty list.
        /// </summary>
        public string Summary
        {
            get
            {
                if (!this.IsNewMessage && Count > 0)
                {
                    this.mSummary = Messages[Count - 1].Content;
                }
                return this.mSummary;
            }
            set
            {
                this.mSummary = value;
            }
        }

        /// <summary>
        /// The smallest loaded message timestamp, or 0 when nothing is loaded. Unlike MaxTimestamp,
        /// it is computed rather than stored.
        /// </summary>
        public long MinTimestamp
        {
            get
            {
                if (Messages.Count == 0)
                {
                    return 0;
                }
                return Messages.Min(a => a.Timestamp);
            }
        }

        /// <summary>
        /// Stored, not derived from Messages: Parse sets it from "date", AddSMS raises it, and the
        /// delete methods reset it to the last message's timestamp.
        /// </summary>
        private long mMaxTimestamp;
        public long MaxTimestamp
        {
            get { return mMaxTimestamp; }
            set { mMaxTimestamp = value; }
        }

        /// <summary>
        /// Only Parse writes this, from the group's "type" field.
        /// </summary>
        private SMSTypeEnum OriginalType { get; set; }

        public bool HasPhoto { get; set; }

        public NSData PhotoData { get; set; }

        public bool IsNewMessage { get; set; }

        public bool IsLoading { get; set; }

        public bool IsDeleting { get; set; }

        public string SendCache { get; set; }

        public int CurrentSID { get; set; }

        #region Content search

        /// <summary>
        /// Any non-null ContentSearchIds, even an empty list, puts the group in content-search
        /// mode. That mode changes TotalCount and EqualsExt.
        /// </summary>
        public bool IsContentSearch
        {
            get
            {
                return ContentSearchIds != null;
            }
        }
        public List<int> ContentSearchIds { get; set; }

        #endregion

        #region Constructor
        public AirSMSGroup()
        {
            this.IsInitial = true;
            this.SendCache = string.Empty;
        }

        /// <summary>
        /// Name starts as the phone number until a contact name replaces it.
        /// </summary>
        public AirSMSGroup(string groupID, string phoneNumber) : this()
        {
            this.GroupId = groupID;
            this.PhoneNumber = phoneNumber;
            this.Name = phoneNumber;
        }
        #endregion

        #region Manage AirSMS

        public void AddSMS(SMSMessage sms, bool filtter = true, bool updateUnReadMessageCount = true)
        {
            // With filtter true, a message whose MessageRowID matches one already in the list is
            // skipped and logged. With filtter false the predicate is always false, so the message
            // is appended even if it is a duplicate.
            if (!Messages.Any(aa =>filtter && aa.MessageRowID.Compare(sms.MessageRowID)))
            {
                this.Messages.Add(sms);
                // Setting Summary here shows only for new-message groups; otherwise the getter
                // reports the last message's Content.
                this.Summary = sms.Content;
                if (sms.Timestamp > this.MaxTimestamp)
                {
                    this.MaxTimestamp = sms.Timestamp;
                }
                // The message goes at the end without re-sorting. The unread count rises for each
                // added message whose IsSend is false when updateUnReadMessageCount is set,
                // whatever its Read flag.
                MessageCount++;

                if (!sms.IsSend & updateUnReadMessageCount)
                {
                    UnReadMessageCount++;
                }
            }
            else
            {
                Log.Debug("AddSMS Exists MessageROWID = {0}", sms.MessageRowID);
            }
        }

        public void DeleteSMS(SMSMessage sms)
        {
            // List.Remove goes through SMSMessage.Equals, so this already matches any entry with
            // the same MessageRowID, not only the same instance.
            var removed = Messages.Remove(sms) ? sms : null;
            if (removed == null)
            {
                // Can not find exact object, let's try find others object which have same MessageROWId.
                var index = Messages.FindLastIndex(aa => !aa.MessageRowID.Compare("0") && aa.MessageRowID.Compare(sms.MessageRowID));
                if (index != -1)
                {
                    removed = Messages[index];
                    Messages.RemoveAt(index);
                }
            }

            // The counters drop only when a message was removed. The unread count drops only for a
            // received message that is still unread.
            if (removed != null)
            {
                MessageCount--;
                if (!removed.IsSend && !removed.Read)
                {
                    UnReadMessageCount--;
                }
            }

            // MaxTimestamp is reset to the last entry's timestamp, which is the newest when the
            // list is sorted ascending. An emptied list leaves MaxTimestamp unchanged.
            var num = Messages.Count;
            if (num > 0)
            {
                MaxTimestamp = Messages[num - 1].Timestamp;
            }
        }

        public void DeleteSMS(List<SMSMessage> smsList)
        {
            // Unread entries are counted before RemoveAll runs. Counting afterwards would find
            // none of them and leave the unread count too high.
            var unreadCount = Messages.Count(aa => !aa.IsSend && !aa.Read && smsList.Any(bb => bb.MessageRowID.Compare(aa.MessageRowID)));
            var removeCount = Messages.RemoveAll(aa => smsList.Any(bb => bb.MessageRowID.Compare(aa.MessageRowID)));

            // The counters drop by the messages actually removed, the unread count only by those
            // still unread.
            MessageCount -= removeCount;
            UnReadMessageCount -= unreadCount;

            var num = Messages.Count;
            if (num > 0)
            {
                MaxTimestamp = Messages[num - 1].Timestamp;
            }
        }

        /// <summary>
        /// Incoming messages replace stored ones with the same MessageRowID. With removeIsSend,
        /// every locally sent entry is also dropped, including the Queued ones that Create builds,
        /// so afterwards the only sent messages are those in msgs.
        /// </summary>
        public void Append(List<SMSMessage> msgs, bool removeIsSend = true)
        {
            // remove message which has the same ROW ID
            if (removeIsSend)
            {
                Messages.RemoveAll(a => msgs.Any(b => b.MessageRowID.Compare(a.MessageRowID)) || a.IsSend);
            }
            else
            {
                Messages.RemoveAll(a => msgs.Any(b => b.MessageRowID.Compare(a.MessageRowID)));
            }

            if (msgs != null && msgs.Count > 0)
            {
                this.Messages.AddRange(msgs);
                // Sorting after AddRange keeps the list ascending. The Summary getter and the
                // MaxTimestamp resets in the delete methods read the last entry and depend on this
                // order.
                SortAscByTimestamp();
            }

            // Append changes MessageCount only when the list ends up empty; then both MessageCount
            // and Summary are cleared.
            if (Messages.Count <= 0)
            {
                this.Summary = "";
                this.MessageCount = 0;
            }
        }

        public void SortAscByTimestamp()
        {
            // List.Sort is not stable, so messages with equal timestamps may swap order.
            Messages.Sort((x, y) =>
            {
                if (x.Timestamp > y.Timestamp)
                    return 1;
                if (x.Timestamp == y.Timestamp)
                    return 0;
                return -1;
            });
        }

        /// <summary>
        /// Unlike the other two overloads, this one always lowers MessageCount by the number
        /// removed. An empty list is skipped.
        /// </summary>
        public void Remove(Predicate<SMSMessage> match)
        {
            if (Messages != null && Messages.Count > 0)
            {
                var removeCount = Messages.RemoveAll(match);
                MessageCount -= removeCount;
            }
        }

        public void Remove(SMSMessage sms, bool modifyMessageCount = false)
        {
            // Matches by MessageRowID; MessageCount changes only when modifyMessageCount is set.
            var removeCount = Messages.RemoveAll(a => a.MessageRowID.Compare(sms.MessageRowID));
            if (modifyMessageCount)
            {
                MessageCount -= removeCount;
            }
        }

        public void Remove(List<SMSMessage> smsList, bool modifyMessageCount = false)
        {
            // Matching goes through SMSMessage.Equals, so entries are compared by MessageRowID.
            var removeCount = Messages.RemoveAll(aa => smsList.Any(bb => bb.Equals(aa)));
            if (modifyMessageCount)
            {
                MessageCount -= removeCount;
            }
        }
        #endregion

        #region Compare
        /// <summary>
        /// Equals the specified obj.
        /// </summary>
        /// <param name="obj">Object.</param>
        public bool Equals(AirSMSGroup obj)
        {
            bool ret = false;
            if (obj != null)
            {
                // When either id is "0", the phone number decides instead. For example, a group
                // with id "0" and phone "123" equals a group with id "57" and phone "123" if both
                // have the same IsNewMessage. Reading GroupId can itself replace a "0" with the
                // first message's id.
                if (GroupId.Compare("0") || obj.GroupId.Compare("0"))
                {
                    ret = (PhoneNumber.Compare(obj.PhoneNumber)) && (IsNewMessage == obj.IsNewMessage);
                }
                else
                {
                    ret = (GroupId.Compare(obj.GroupId)) && (IsNewMessage == obj.IsNewMessage);
                }
            }
            return ret;
        }

        public bool EqualsExt(AirSMSGroup obj)
        {
            bool ret = false;
            if (obj != null)
            {
                if (GroupId.Compare("0") || obj.GroupId.Compare("0"))
                {
                    // Uses the same rule as Equals(AirSMSGroup), and both groups must also agree
                    // on content-search mode.
                    ret = (PhoneNumber.Compare(obj.PhoneNumber)) && (IsNewMessage == obj.IsNewMessage) && (IsContentSearch == obj.IsContentSearch);
                }
                else
                {
                    ret = (GroupId.Compare(obj.GroupId)) && (IsNewMessage == obj.IsNewMessage) && (IsContentSearch == obj.IsContentSearch);
                }
            }
            return ret;
        }

        public bool IsSameObject(AirSMSGroup obj)
        {
            if (obj == null)
            {
                return false;
            }
            // AirSMSGroup does not override GetHashCode, so this compares the runtime's
            // identity-based hash codes rather than contents.
            return GetHashCode() == obj.GetHashCode();
        }

        /// <summary>
        /// Equals the specified obj.
        /// </summary>
        /// <param name="obj">Object.</param>
        public bool Equals(SMSMessage obj)
        {
            var ret = false;
            if (obj != null)
            {
                // A matching group id or a matching phone number is enough.
                ret = GroupId.Compare(obj.GroupID) || PhoneNumber.Compare(obj.PhoneNumber);
            }
            return ret;
        }

        public bool Equals(AirSMS obj)
        {
            var ret = false;
            if (obj != null)
            {
                // A group whose id is "0" matches on phone number only. A message whose GroupID is
                // also "0" therefore does not match it by id alone.
                if (GroupId.Compare("0"))
                {
                    ret = PhoneNumber.Compare(obj.PhoneNumber);
                }
                else
                {
                    ret = GroupId.Compare(obj.GroupID) || PhoneNumber.Compare(obj.PhoneNumber);
                }
            }
            return ret;
        }
        #endregion

        #region JSON parse and update

        /// <summary>
        /// Parse the specified strGroup.
        /// </summary>
        /// <param name="strGroup">String group.</param>
        public static AirSMSGroup Parse(string strGroup)
        {
            AirSMSGroup smsGroup = null;
            // Null or empty text gives null, and so does text the parser returns null for.
            if (!string.IsNullOrEmpty(strGroup))
            {
                var jsonObject = JsonParser.ParseString(strGroup);
                if (jsonObject != null)
                {
                    smsGroup = Parse(jsonObject);
                }
            }
            return smsGroup;
        }

        /// <summary>
        /// Parse the specified jsonObject.
        /// </summary>
        /// <param name="joGroup">Json object.</param>
        public static AirSMSGroup Parse(JsonObject joGroup)
        {
            AirSMSGroup smsGroup = null;
            if (joGroup != null)
            {
                smsGroup = new AirSMSGroup();
                // The numeric "id" becomes the string GroupId, e.g. 57 gives "57". "addresses"
                // fills PhoneNumber and "date" fills MaxTimestamp.
                smsGroup.GroupId = joGroup.GetInt("id").ToString();
                smsGroup.MessageCount = joGroup.GetInt("msg_count");
                smsGroup.UnReadMessageCount = joGroup.GetInt("unread_count");
                smsGroup.Name = joGroup.GetString("name", false);
                // The parsed summary stays visible only until messages are loaded; the Summary
                // getter then reports the last message.
                smsGroup.Summary = joGroup.GetString("summary", false);
                smsGroup.OriginalType = (SMSTypeEnum)joGroup.GetInt("type");

                smsGroup.PhoneNumber = joGroup.GetString("addresses", false);
                smsGroup.MaxTimestamp = joGroup.GetLong("date");

                smsGroup.HasPhoto = joGroup.GetBool("has_photo");
            }
            return smsGroup;
        }

        /// <summary>
        /// Copies the counts, name and photo flag, then merges messages through Append with
        /// removeIsSend true. Summary, PhoneNumber, MaxTimestamp and IsNewMessage keep this group's
        /// own values.
        /// </summary>
        public void Update(AirSMSGroup smsGroup)
        {
            if (smsGroup != null)
            {
                GroupId = smsGroup.GroupId;
                MessageCount = smsGroup.MessageCount;
                UnReadMessageCount = smsGroup.UnReadMessageCount;
                Name = smsGroup.Name;

                HasPhoto = smsGroup.HasPhoto;

                Append(smsGroup.Messages);

                smsGroup = null;
            }
        }
        #endregion

        private List<SMSMessage> _lstMessages;

        public List<SMSMessage> Messages
        {
            get
            {
                // The list is created on first read, so Messages is never null when read, even
                // after Dispose.
                if (_lstMessages == null)
                {
                    _lstMessages = new List<SMSMessage>();
                }
                return _lstMessages;
            }
            set { _lstMessages = value; }
        }

        /// <summary>
        /// Releases the message list, the search ids and the photo data. A later read of Messages
        /// starts a fresh empty list.
        /// </summary>
        public void Dispose()
        {
            if (Messages != null) Messages.Clear();
            _lstMessages = null;

            if (ContentSearchIds != null) ContentSearchIds.Clear();
            ContentSearchIds = null;

            if (PhotoData != null) PhotoData.Dispose();
            PhotoData = null;
        }
    }
}
