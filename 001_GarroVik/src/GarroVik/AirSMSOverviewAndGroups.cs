/*
 * Holds SMS summary counters (AirSMSOverview) and the list of conversations for one device
 * (AirSMSGroups). AirSMSGroups grows through NewGroup for a single conversation and through Append
 * for a page of groups. Both remove matching earlier entries before adding at the end, and both
 * name groups from the contact list through UpdateName. SortAscByMaxTimestamp orders groups newest
 * first, and BrightFront moves a group to the front by giving it the highest timestamp.
 * MinTimestamp and LastTimestamp together tell whether paging has reached the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarroVik
{
    /// <summary>
    /// Plain stored counters with no logic of their own.
    /// </summary>
    public class AirSMSOverview
    {
        private int mAll;
        private int mUnRead;
        private int mDraft;
        private int mError;

        private int mThreadCount;
        private int mThreadUnreadCount;
        private int mThreadDraftCount;
        private int mThreadFailCount;

        /// <summary>
        /// 全部短消息数量
        /// </summary>
        public int All
        {
            get
            {
                return mAll;
            }
            set
            {
                mAll = value;
            }
        }
        /// <summary>
        /// 未读短消息数量
        /// </summary>
        public int UnRead
        {
            get
            {
                return mUnRead;
            }
            set
            {
                mUnRead = value;
            }
        }
        /// <summary>
        /// 草稿箱短消息数量
        /// </summary>
        public int Draft
        {
            get
            {
                return mDraft;
            }
            set
            {
                mDraft = value;
            }
        }
        /// <summary>
        /// 失败箱短消息数量
        /// </summary>
        public int Error
        {
            get
            {
                return mError;
            }
            set
            {
                mError = value;
            }
        }
        /// <summary>
        /// 群发邮件数量
        /// </summary>
        public int ThreadCount
        {
            get
            {
                return mThreadCount;
            }
            set
            {
                mThreadCount = value;
            }
        }
        /// <summary>
        /// 未读群发邮件数量
        /// </summary>
        public int ThreadUnreadCount
        {
            get
            {
                return mThreadUnreadCount;
            }
            set
            {
                mThreadUnreadCount = value;
            }
        }
        /// <summary>
        /// 草稿箱群发邮件数量
        /// </summary>
        public int ThreadDraftCount
        {
            get
            {
                return mThreadDraftCount;
            }
            set
            {
                mThreadDraftCount = value;
            }
        }
        /// <summary>
        /// 失败箱群发邮件数量
        /// </summary>
        public int ThreadFailCount
        {
            get
            {
                return mThreadFailCount;
            }
            set
            {
                mThreadFailCount = value;
            }
        }
    }

    public class AirSMSGroups
    {
        private List<AirSMSGroup> _lstGroups;
        /// <summary>
        /// 所属设备
        /// </summary>
        public AirDevice Device { get; set; }
        public AirSMSGroups(AirDevice dev)
        {
            Device = dev;
        }

        /// <summary>
        /// 获取短信列表，0为成功，其他为失败
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// Groups的数量
        /// </summary>
        public int Count { get { return Groups.Count; } }

        /// <summary>
        /// Groups最小的TS
        /// </summary>
        public long MinTimestamp
        {
            get
            {
                if (Groups.Count == 0) return 0;
                // Takes each group's MaxTimestamp, not its messages' timestamps, e.g. groups at
                // 300, 200 and 100 give 100.
                return Groups.Min(a => { return a.MaxTimestamp; });
            }
        }

        /// <summary>
        /// Set by callers; IsEnd compares it with MinTimestamp.
        /// </summary>
        public long LastTimestamp { get; set; }

        /// <summary>
        /// 创建一个分组
        /// </summary>
        public AirSMSGroup NewGroup(string groupID, string phoneNumber, GarrovikContact airContact, bool includeNewMessage = true, bool isNewMessage = false)
        {
            // The new group's MaxTimestamp is the current time, and the group is added at the end
            // without sorting.
            AirSMSGroup smsGroup = new AirSMSGroup(groupID, phoneNumber)
            {
                MaxTimestamp = DateTimeHelper.CurrentUnixMilliseconds,
                IsNewMessage = isNewMessage,
            };
            // Drops earlier groups that equal the new one by AirSMSGroup.Equals, meaning the same
            // group id, or the same phone number when an id is "0", plus the same IsNewMessage.
            // With includeNewMessage false, matching groups that have IsNewMessage set are kept.
            if (includeNewMessage)
            {
                this.Groups.RemoveAll(a => { return a.Equals(smsGroup); });
            }
            else
            {
                this.Groups.RemoveAll(a => { return a.Equals(smsGroup) && !a.IsNewMessage; });
            }
            this.UpdateName(smsGroup, airContact);
            this.Groups.Add(smsGroup);
            return smsGroup;
        }

        public void SortAscByMaxTimestamp()
        {
            this.Groups.Sort((x, y) =>
            {
                // Returns 1 when x is older, so the larger MaxTimestamp sorts first; e.g. 100,
                // 300, 200 become 300, 200, 100.
                if (x.MaxTimestamp < y.MaxTimestamp) return 1;
                if (x.MaxTimestamp == y.MaxTimestamp) return 0;
                return -1;
            });
        }

        public void BrightFront(AirSMSGroup smsGroup)
        {
            // Gives the group a timestamp one above the current maximum, e.g. 501 when the newest
            // is 500, so the sort puts it first. With no groups the current time is used. The
            // group's timestamp changes even if it is not in Groups.
            long ts = this.Groups.Count == 0 ? DateTimeHelper.CurrentUnixMilliseconds : this.Groups.Max(a => { return a.MaxTimestamp; });
            smsGroup.MaxTimestamp = ts + 1;
            this.SortAscByMaxTimestamp();
        }

        /// <summary>
        /// 所有消息
        /// </summary>
        public List<AirSMSGroup> Groups
        {
            get
            {
                if (_lstGroups == null)
                {
                    _lstGroups = new List<AirSMSGroup>();
                }
                return _lstGroups;
            }
            set
            {
                // Setting null empties the old list first, so any other reference to that list
                // sees it cleared. The getter then lazily creates a new list.
                if (value == null && _lstGroups != null)
                {
                    _lstGroups.Clear();
                }
                _lstGroups = value;
            }
        }
        /// <summary>
        /// 标记当前是否正在加载更多
        /// </summary>
        public bool IsLoading { get; set; }

        public bool IsEnd { get { return LastTimestamp == MinTimestamp; } }

        /// <summary>
        /// 尾部添加
        /// </summary>
        /// <param name="groups"></param>
        public void Append(AirSMSGroups groups, GarrovikContact airContact)
        {
            if (groups != null)
            {
                if (groups.Groups.Count > 0)
                {
                    //去重
                    this.Groups.RemoveAll(a =>
                    {
                        // Existing groups whose GroupId matches an incoming one are replaced by
                        // the incoming version.
                        return groups.Groups.Any(b => { return b.GroupId.Compare(a.GroupId); });
                    });
                    // A failure while naming is logged, and the incoming groups are still added,
                    // possibly with some names unset.
                    try
                    {
                        if (airContact != null && airContact.Contacts.Count > 0)
                        {
                            groups.Groups.ForEach(obj =>
                            {
                                this.UpdateName(obj, airContact);
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "AirSMSGroupResult.Add");
                    }

                    //添加
                    this.Groups.AddRange(groups.Groups);
                    groups = null;
                }
            }
        }

        public static AirSMSGroups TryParse(object value)
        {
            AirSMSGroups r = null;
            try
            {
                if (value != null)
                {
                    // as returns null for anything that is not an AirSMSGroups, so a wrong type
                    // gives null rather than an exception.
                    r = value as AirSMSGroups;
                }
            }
            catch
            {

            }
            return r;
        }

        public void Dispose()
        {
            if (this.Groups != null)
            {
                // Each group releases its messages and photo data before the list is cleared and
                // dropped.
                this.Groups.ForEach(obj => { obj.Dispose(); });
                this.Groups.Clear();
                this.Groups = null;
            }

            this.Device = null;
        }

        public void UpdateName(AirSMSGroup group, GarrovikContact airContact)
        {
            // Uses the first contact that has a phone number whose value matches the group's
            // PhoneNumber. Without a match, the group is left unchanged.
            var ret =
                airContact.Contacts.Find(item => {
                    return item.HavePhoneNumber &&
                    item.PhoneNumbers.Any(phone=> {
                        return phone.Value != null && phone.Value.Compare(group.PhoneNumber);
                    });
                });

            if (ret != null)
            {
                string name = tbCommon.GetContactName(ret);
                group.HasPhoto = ret.HasPhoto;
                // HasPhoto follows the contact even when its name is empty, but an empty name
                // keeps the group's current Name.
                if (name.IsNotEmpty())
                {
                    group.Name = name;
                }
            }
        }

        
    }

}
