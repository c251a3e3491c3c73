/*
 * Holds one SMS conversation as an in-memory list of SMSMessage objects, plus the counts, summary,
 * timestamps and photo shown for it in a conversation list. AddSMS, the DeleteSMS and Remove
 * overloads, Append and Update all change that list, and most of them also adjust MessageCount and
 * UnReadMessageCount. GroupId and Summary are computed lazily from the message list. The Equals
 * overloads match a group against another group, an SMSMessage or an AirSMS, using the group id,
 * or the phone number when the id is "0". Parse builds a group from a JSON string or JsonObject,
 * and Dispose releases the list and the photo data.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Security.Cryptography;

using Foundation;

namespace GarroVik
{
    public class AirSMSGroup
    {
        public bool IsGroupItem { get; set; }
        public bool IsFirstGroupItem { get; set; } = false;
        public bool IsLastGroupItem { get; set; } = false;
        public bool IsInitial { get; set; } = true;

        public List<int> ContentSearchIds { get; set; }
        /// <summary>
        /// Scans every message on each read and returns 0 for an empty list, so an empty group
        /// reports 0 rather than the smallest possible long.
        /// </summary>
        public long MinTimestamp
        {
            get
            {
                return Messages.Count > 0 ? Messages.Min(a => a.Timestamp) : 0;
            }
        }
        public bool IsLoading { get; set; } = false;

        public int CurrentSID { get; set; } = 0;
        /// <summary>
        /// A non-null ContentSearchIds list counts as a content search even when it is empty;
        /// TotalCount then reports 0.
        /// </summary>
        public bool IsContentSearch
        {
            get { return ContentSearchIds != null; }
        }

        string _GroupId = "";
        /// <summary>
        /// 组id
        /// 相同组ID的单信其实已经是一个群发调性的组了
        /// 所以群发功能如果没有批量支持的接口，就用相同的组ID
        /// </summary>
        /// <value>The identifier.</value>
        public string GroupId
        {
            set { _GroupId = value; }
            // The constructor stores "0", so an id that was never set falls back to the first
            // message's GroupID once a message exists. For example, a new group with one message
            // whose GroupID is "17" reports "17" and caches it. While the list is empty it keeps
            // returning "0".
            get
            {
                if (0 == string.Compare(_GroupId, "0"))
                {
                    if (Messages.Count > 0)
                        _GroupId = Messages[0].GroupID;
                }
                return _GroupId;
            }
        }

        public int Count
        {
            get { return Messages.Count; }
        }
        /// <summary>
        /// 此对话消息总数量
        /// </summary>
        /// <value>The count.</value>
        int _MessageCount;
        public int MessageCount
        {
            // Negative stored values, such as after deletes on an already-zero count, read back as
            // 0, but the field itself is only reset on a read.
            get
            {
                if (_MessageCount < 0)
                    _MessageCount = 0;
                return _MessageCount;
            }
            set
            {
                _MessageCount = value;

            }
        }

        public int TotalCount
        {
            get
            {
                // A search result reports how many ids matched. Otherwise it reports the larger of
                // the stored count and the loaded messages; for example, MessageCount 5 with 8
                // loaded messages gives 8.
                if (IsContentSearch)
                {
                    return ContentSearchIds.Count;
                }
                else if (MessageCount < Count)
                {
                    return Count;
                }
                else
                {
                    return MessageCount;
                }
            }
        }

        int _UnReadMessageCount;
        /// <summary>
        /// 此对话未读消息总数量
        /// </summary>
        /// <value>The un read message count.</value>
        public int UnReadMessageCount
        {
            set
            {
                // Clamping here keeps the decrements in DeleteSMS from driving the unread count
                // below zero.
                if (value < 0)
                    value = 0;
                _UnReadMessageCount = value;
            }
            get
            {
                return _UnReadMessageCount;
            }
        }

        /// <summary>
        /// 对应的联系人
        /// </summary>
        /// <value>The name.</value>
        string _Name;
        public string Name
        {
            set { _Name = value; }
            get
            {
                return _Name;
            }
        }

        string _PhoneNumber;
        public string PhoneNumber
        {
            get { return _PhoneNumber; }
            set { _PhoneNumber = value; }
        }

        string _Summary;
        /// <summary>
        /// 摘要:对话中后一条纯文本消息
        /// 摘要不出现显示媒体消息
        /// </summary>
        /// <value>The summary.</value>
        public string Summary
        {
            set { _Summary = value; }
            // Unless IsNewMessage is set, a non-empty list overrides any value assigned through
            // the setter with the last message's content. An assigned summary, such as the one
            // from Parse, therefore only sticks while the list is empty or the group is marked
            // new.
            get
            {
                if (!IsNewMessage && Count > 0)
                    _Summary = Messages[Count - 1].Content;
                return _Summary;
            }
        }

        /// <summary>
        /// 此组最大时间
        /// </summary>
        /// <value>The max timestamp.</value>
        public long MaxTimestamp { get; set; }
        SMSTypeEnum _Type;

        /// <summary>
        ///a message from one type to one address
        /// </summary>
        /// <value>单信:0;群发:1</value>
        SMSTypeEnum Type
        {
            get { return _Type; }
            set
            {
                _Type = value;

            }
        }

        public bool HasPhoto { get; set; }

        public NSData PhotoData { get; set; }

        /// <summary>
        /// 新加的消息框需要有动画出来
        /// 旧的消息框列表的消息框直接加载出来就好了
        /// </summary>
        /// <value><c>true</c> if is new message; otherwise, <c>false</c>.</value>
        public bool IsNewMessage { get; set; } = false;

        /// <summary>
        /// 删除时的动画需要异步
        /// </summary>
        /// <value><c>true</c> if is deleting; otherwise, <c>false</c>.</value>
        public bool IsDeleting { get; set; } = false;

        /// <summary>
        /// 合并消息后的net请求可用缓存的文本(由于发送错误可能会丢文本)
        /// </summary>
        /// <value>The send cache.</value>
        public string SendCache { get; set; } = "";

        /// <summary>
        /// AirSMSGroup的新建函数
        /// 防止GroupID和Messages.Count出错
        /// </summary>
        public AirSMSGroup()
        {
            // Starting from "0" enables the GroupId fallback, and starting the strings at "" lets
            // the Equals methods call Compare on them without a null check.
            _GroupId = "0";
            _Name = "";
            _PhoneNumber = "";
            _Summary = "";
            IsInitial = true;
            SendCache = "";
        }
        public AirSMSGroup(string groupID, string phoneNumber)
            : this()
        {
            // Name defaults to the phone number until a contact name is assigned.
            GroupId = groupID;
            PhoneNumber = phoneNumber;
            Name = phoneNumber;
        }

        List<SMSMessage> _Messages;
        /// <summary>
        /// 此对话框内容
        /// </summary>
        /// <value>The messages.</value>
        public List<SMSMessage> Messages
        {
            set { _Messages = value; }
            // Created on first access, so reads after Dispose sets it to null get a fresh empty
            // list instead of null.
            get
            {
                if (_Messages == null)
                    _Messages = new List<SMSMessage>();
                return _Messages;
            }
        }

        /// <summary>
        /// 增加一条SMSMessage,更新相应的属性
        /// </summary>
        /// <param name="sms">Sms.</param>
        public void AddSMS(SMSMessage sms, bool filtter = true, bool updateUnReadMessageCount = true)
        {
            // When filtter is false the predicate is always false, so a message whose row id
            // already exists is added again and counted twice. Otherwise a matching MessageRowID
            // skips the add and all count updates.
            if (!Messages.Any(aa => filtter && aa.MessageRowID.Compare(sms.MessageRowID)))
            {
                Messages.Add(sms);
                Summary = sms.Content;
                if (sms.Timestamp > MaxTimestamp)
                    MaxTimestamp = sms.Timestamp;
                MessageCount++;
                // Only received messages raise the unread count, and callers loading history can
                // pass false to leave it unchanged.
                if (!sms.IsSend && updateUnReadMessageCount)
                    UnReadMessageCount++;
            }
            else
            {
                Log.Debug("AddSMS message exist: {0}", sms.MessageRowID);
            }
        }

        /// <summary>
        /// 删除一条AirSMS ID不匹配的时候找本条目
        /// </summary>
        /// <param name="sms">Sms.</param>
        public void DeleteSMS(SMSMessage sms)
        {
            // First tries to remove the same object. If that fails, it falls back to the last
            // message whose row id matches the given one and is not "0", so unsaved "0" ids never
            // match each other.
            SMSMessage removed = Messages.Remove(sms) ? sms : null;
            if (removed == null)
            {
                int index = Messages.FindLastIndex(aa => (!aa.MessageRowID.Compare("0") && aa.MessageRowID.Compare(sms.MessageRowID)));
                if (index != -1)
                {
                    removed = Messages[index];
                    Messages.RemoveAt(index);
                }
            }

            //保证ConversationListAdapter的更新通知
            // The counts drop only for a message removed, the unread count only if it was unread.
            if (removed != null)
            {
                MessageCount--;
                if (!removed.IsSend && !removed.Read)
                    UnReadMessageCount--;
            }
            int length = Messages.Count;
            // Takes the last element's timestamp, which is the largest only while the list is in
            // ascending order as SortAscByTimestamp leaves it. An emptied list keeps the previous
            // MaxTimestamp.
            if (length > 0)
                MaxTimestamp = Messages[length - 1].Timestamp;
        }

        /// <summary>
        /// 删除多条AirSMS ID不匹配的时候找本条目
        /// </summary>
        /// <param name="smsList">Sms list.</param>
        public void DeleteSMS(List<SMSMessage> smsList)
        {
            // Counts drop by the messages that matched, the unread count only by those still
            // unread.
            int unreadCount = Messages.Count(aa => !aa.IsSend && !aa.Read && smsList.Any(bb => bb.MessageRowID.Compare(aa.MessageRowID)));
            // The unread tally above must be taken before this RemoveAll, because afterwards the
            // matching messages are gone. Both counts drop by exact tallies, and the setters or
            // getters clamp the results at zero.
            int removeCount = Messages.RemoveAll(aa => smsList.Any(bb => bb.MessageRowID.Compare(aa.MessageRowID)));
            //保证ConversationListAdapter的更新通知
            MessageCount = MessageCount - removeCount;
            UnReadMessageCount = UnReadMessageCount - unreadCount;

            int length = Messages.Count;
            if (length > 0)
                MaxTimestamp = Messages[length - 1].Timestamp;
        }

        /// <summary>
        /// 合并消息列表到组
        /// 先清空内容，再添加
        /// </summary>
        /// <param name="msgs">Interleave.</param>
        public void Append(List<SMSMessage> msgs, bool removeIsSend = true)
        {
            if (removeIsSend)
            {
                // Existing messages with the same row id as an incoming one are dropped so the
                // incoming copies replace them. With removeIsSend, every sent message is dropped
                // as well.
                Messages.RemoveAll(a => msgs.Any(b => b.MessageRowID.Compare(a.MessageRowID)) || a.IsSend);
            }
            else
            {
                Messages.RemoveAll(a => msgs.Any(b => b.MessageRowID.Compare(a.MessageRowID)));
            }
            if (msgs != null && msgs.Count > 0)
            {
                Messages.AddRange(msgs);
                // Sorting after AddRange keeps the ascending order that DeleteSMS relies on when
                // it reads the last message as the newest.
                SortAscByTimestamp();
            }
            if (Messages.Count == 0)
            {
                // Only an emptied group has its Summary and MessageCount reset. Otherwise
                // MessageCount is left as it was, even though messages were removed and added.
                Summary = "";
                MessageCount = 0;
            }
        }

        public void SortAscByTimestamp()
        {
            // Orders oldest first. List.Sort is not stable, so messages with equal timestamps may
            // change their relative order.
            Messages.Sort((x, y) => x.Timestamp > y.Timestamp ? 1 : (x.Timestamp == y.Timestamp ? 0 : -1));
        }

        public void Remove(Predicate<SMSMessage> match)
        {
            if (Messages != null && Messages.Count > 0)
            {
                // MessageCount drops by the number removed, and its getter hides any negative
                // result.
                var ret = Messages.RemoveAll(match);
                MessageCount -= ret;
            }
        }

        /// <summary>
        /// 删除本组一条信息
        /// </summary>
        /// <param name="sms">Sms.</param>
        public void Remove(SMSMessage sms, bool modifyMessageCount = false)
        {
            // Matches by row id, so every message sharing that id is removed. Counts change only
            // when modifyMessageCount is true.
            var ret = Messages.RemoveAll(a => a.MessageRowID.Compare(sms.MessageRowID));
            if (modifyMessageCount)
            {
                MessageCount -= ret;
            }
        }

        public void Remove(List<SMSMessage> smsList, bool modifyMessageCount = false)
        {
            // Unlike the single-message overload, this one matches with SMSMessage.Equals rather
            // than by row id.
            var ret = Messages.RemoveAll(a => smsList.Any(b => b.Equals(a)));
            if (modifyMessageCount)
            {
                MessageCount -= ret;
            }
        }

        /// <summary>
        /// 严格比较不同对话
        /// 包括组ID，手机号，以及最后一条是不是新消息
        /// </summary>
        /// <returns><c>true</c>, if equals was oned, <c>false</c> otherwise.</returns>
        /// <param name="obj">Object.</param>
        public bool Equals(AirSMSGroup obj)
        {
            bool result = false;
            if (obj != null)
            {
                // A "0" id on either side means the group has no usable id, so the phone number
                // decides instead. IsNewMessage must also agree, so a freshly animated entry does
                // not match the same conversation's old entry.
                if (GroupId.Compare("0") || obj.GroupId.Compare("0"))
                {
                    result = PhoneNumber.Compare(obj.PhoneNumber) && IsNewMessage == obj.IsNewMessage;
                }
                else
                {
                    result = GroupId.Compare(obj.GroupId) && IsNewMessage == obj.IsNewMessage;
                }
            }
            return result;
        }
        public bool EqualsExt(AirSMSGroup obj)
        {
            bool result = false;
            if (obj != null)
            {
                if (GroupId.Compare("0") || obj.GroupId.Compare("0"))
                {
                    // Same as Equals, but a search result and a normal entry for one conversation
                    // are also kept apart.
                    result = PhoneNumber.Compare(obj.PhoneNumber) && IsNewMessage == obj.IsNewMessage && IsContentSearch == obj.IsContentSearch;
                }
                else
                {
                    result = GroupId.Compare(obj.GroupId) && IsNewMessage == obj.IsNewMessage && IsContentSearch == obj.IsContentSearch;
                }
            }
            return result;
        }

        /// <summary>
        /// 用来判断是否是本次更新或总体检测有无消息改变的对象
        /// 因为
        /// Equal只是为了识别出和更新前的结果的对话条目，是同一个条目
        /// 只是有可能出内容的更新
        /// </summary>
        /// <returns><c>true</c>, if same object was ised, <c>false</c> otherwise.</returns>
        /// <param name="obj">Object.</param>
        public bool IsSameObject(AirSMSGroup obj)
        {
            if (obj == null)
            {
                return false;
            }
            // AirSMSGroup does not override GetHashCode, so this compares the runtime's
            // per-instance hash values rather than the fields that the Equals overloads use.
            return this.GetHashCode() == obj.GetHashCode();
        }

        /// <summary>
        /// 对话和消息的对比
        /// </summary>
        /// <returns><c>true</c>, if equals was oned, <c>false</c> otherwise.</returns>
        /// <param name="obj">Object.</param>
        public bool Equals(SMSMessage obj)
        {
            bool result = false;
            if (obj != null)
            {
                // A message belongs to this group if either its group id or its phone number
                // matches.
                result = GroupId.Compare(obj.GroupID) || PhoneNumber.Compare(obj.PhoneNumber);
            }
            return result;
        }

        /// <summary>
        /// 对话和消息的对比
        /// 目前GroupId比较排除群发
        /// </summary>
        /// <returns><c>true</c>, if equals was oned, <c>false</c> otherwise.</returns>
        /// <param name="obj">Object.</param>
        public bool Equals(AirSMS obj)
        {
            bool result = false;
            if (obj != null)
            {
                // When this group has no id, only the phone number is compared.
                if (GroupId.Compare("0"))
                {
                    result = PhoneNumber.Compare(obj.PhoneNumber);
                }
                else
                {
                    result = GroupId.Compare(obj.GroupID) || PhoneNumber.Compare(obj.PhoneNumber);
                }
            }
            return result;
        }


        /// <summary>
        /// Two groups of one conversation thread.
        /// </summary>
        static public bool UsingSameThread(AirSMSGroup group1, AirSMSGroup group2)
        {
            // Returns false if either group is null, otherwise compares only the two group ids.
            return group1 != null && group2 != null && group1.GroupId.Compare(group2.GroupId);
        }

        static public AirSMSGroup Parse(String strGroup)
        {
            AirSMSGroup group = null;
            // Returns null for null or empty input, and also when JsonParser yields no object.
            if (!String.IsNullOrEmpty(strGroup))
            {
                var jo = JsonParser.ParseString(strGroup);
                if (jo != null)
                {
                    group = Parse(jo);
                }
            }
            return group;
        }
        static public AirSMSGroup Parse(JsonObject joGroup)
        {
            AirSMSGroup group = null;
            if (joGroup != null)
            {
                group = new AirSMSGroup();
                // The numeric "id" becomes the string GroupId. Negative counts from "unread_count"
                // are clamped by its setter.
                group.GroupId = joGroup.GetInt("id").ToString();
                group.MessageCount = joGroup.GetInt("count");
                group.UnReadMessageCount = joGroup.GetInt("unread_count");
                group.Name = joGroup.GetString("name");
                // This summary survives only while the group has no messages or is marked new,
                // because the Summary getter otherwise replaces it.
                group.Summary = joGroup.GetString("content");
                group.Type = (SMSTypeEnum)joGroup.GetInt("type");
                group.PhoneNumber = joGroup.GetString("mobiles");
                group.MaxTimestamp = joGroup.GetLong("date");
                group.HasPhoto = joGroup.GetBool("has_photo");
            }
            return group;
        }


        public void Update(AirSMSGroup smsGroup)
        {
            if (smsGroup != null)
            {
                // Copies the id, counts, name and photo flag from the other group. Summary,
                // PhoneNumber and MaxTimestamp are not copied. Messages are merged through Append
                // with removeIsSend, which drops this group's sent messages.
                this.GroupId = smsGroup.GroupId;
                this.MessageCount = smsGroup.MessageCount;
                this.UnReadMessageCount = smsGroup.UnReadMessageCount;
                this.Name = smsGroup.Name;
                this.HasPhoto = smsGroup.HasPhoto;
                this.Append(smsGroup.Messages, true);
                smsGroup = null;
            }
        }

        public void Dispose()
        {
            // After Dispose the group can still be read, because the Messages getter rebuilds an
            // empty list. The NSData is disposed to release the native photo buffer.
            if (Messages != null)//解决Messages为NULL的exception，后来发现是因为设置lvw的adapter为null时，导致进入触发了ListAdapterInDataSource
                Messages.Clear();
            Messages = null;
            if (ContentSearchIds != null)
                ContentSearchIds.Clear();
            ContentSearchIds = null;
            if (PhotoData != null)
                PhotoData.Dispose();
            PhotoData = null;

        }
    }
}
