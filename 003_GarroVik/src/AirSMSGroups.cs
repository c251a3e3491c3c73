/*
 * Holds an in-memory list of AirSMSGroup entries tied to one Device. NewGroup and Append add
 * entries and replace matching ones, and both fill in names and photo flags from a contact book
 * through UpdateName. BrightFront and SortAscByMaxTimestamp order the list by each group's
 * MaxTimestamp, highest first. MinTimestamp and LastTimestamp together drive IsEnd. Groups is
 * created lazily, so readers never get null from it, even after Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Serilog;
namespace GarroVik
{
    public class AirSMSGroups
    {
        private AirDevice _device = null;
        private int _code;
        private List<AirSMSGroup> _groups = null;
        private bool _isLoading = false;
        private long _lastTimestamp = 0;

        public AirDevice Device
        {
            get { return _device; }
            set { _device = value; }
        }
        public AirSMSGroups(AirDevice dev)
        {
            Device = dev;
        }

        /// <summary>
        /// 获取或设置获取在线设备的状态码
        /// </summary>
        public int Code
        {
            get { return _code; }
            set
            {
                _code = value;
            }
        }

        /// <summary>
        /// 获取消息列表个数
        /// </summary>
        public int Count { get { return Groups.Count; } }

        /// <summary>
        /// 获取最小的时间间隔戳
        /// </summary>
        public long MinTimestamp
        {
            get
            {
                if (Groups.Count == 0)
                    return 0;

                // This is the smallest of the groups' own MaxTimestamp values, which is the oldest
                // group currently held; an empty list reports 0.
                return Groups.Min(a => a.MaxTimestamp);
            }
        }

        /// <summary>
        /// 构建一个新的请求组
        /// </summary>
        /// <param name="groupID">组ID</param>
        /// <param name="phoneNumber">对方手机号</param>
        /// <param name="airContact">联系人</param>
        /// <param name="includeNewMessage">是否降请求合并到新的组中（不包括top短信）</param>
        /// <param name="isNewMessage"></param>
        /// <returns>构建完后的组对像</returns>
        public AirSMSGroup NewGroup(string groupID, string phoneNumber, GarrovikContact airContact, bool includeNewMessage = true, bool isNewMessage = false)
        {
            // The new group is stamped with the current time in milliseconds. It is appended to
            // the end of the list rather than placed in order.
            var smsGroup = new AirSMSGroup(groupID, phoneNumber)
            {
                MaxTimestamp = DateTimeHelper.CurrentUnixMilliseconds,
                IsNewMessage = isNewMessage
            };
            
            // With includeNewMessage set, every group equal to the new one is dropped; otherwise
            // equal groups flagged IsNewMessage are kept, so two equal groups can then be listed.
            if (includeNewMessage)
                Groups.RemoveAll(a => a.Equals(smsGroup));
            else
                Groups.RemoveAll(a => a.Equals(smsGroup) && !a.IsNewMessage);
            // UpdateName dereferences airContact, so it must not be null here.
            UpdateName(smsGroup, airContact);
            Groups.Add(smsGroup);

            return smsGroup;
        }

        /// <summary>
        /// 进行排序
        /// </summary>
        public void SortAscByMaxTimestamp()
        {
            Groups.Sort((x, y) =>
            {
                // The comparison returns -1 when x is larger, so the list ends in descending
                // order: timestamps 5, 9, 7 become 9, 7, 5.
                return x.MaxTimestamp > y.MaxTimestamp ? -1 : x.MaxTimestamp == y.MaxTimestamp ? 0 : 1;
            });
        }

        /// <summary>
        /// 将组置前
        /// </summary>
        /// <param name="smsGroup">待置前的组对象</param>
        public void BrightFront(AirSMSGroup smsGroup)
        {
            long maxTimestamp = Groups.Count == 0
                    ? DateTimeHelper.CurrentUnixMilliseconds
                    : Groups.Max(a => a.MaxTimestamp);
            // One more than the current maximum makes the group sort to index 0; with a maximum of
            // 1000 it gets 1001. The group only moves if it is already in Groups.
            smsGroup.MaxTimestamp = maxTimestamp + 1;
            SortAscByMaxTimestamp();
        }

        /// <summary>
        /// 获取请求组列表
        /// </summary>
        public List<AirSMSGroup> Groups
        {
            get
            {
                if (_groups == null)
                    _groups = new List<AirSMSGroup>();
                return _groups;
            }
            set
            {
                // Clearing before replacing empties the old list for any other code still holding
                // the same reference; the next get then creates a fresh empty list.
                if (value == null && _groups != null)
                    _groups.Clear();
                _groups = value;
            }
        }

        /// <summary>
        /// 是否正在加载
        /// </summary>
        public bool IsLoading { get { return _isLoading; } set { _isLoading = value; } }

        /// <summary>
        /// 最近已查询的记录的时间戳
        /// </summary>
        public long LastTimestamp { get { return _lastTimestamp; } set { _lastTimestamp = value; } }

        /// <summary>
        /// 是否到头了
        /// </summary>
        public bool IsEnd { get { return LastTimestamp == MinTimestamp; } }

        /// <summary>
        /// 追加
        /// </summary>
        /// <param name="groups">新接到的组记录列表</param>
        /// <param name="airContact"></param>
        public void Append(AirSMSGroups groups, GarrovikContact airContact)
        {
            if (groups != null && groups.Groups.Count > 0)
            {
                // 如果处于编辑状态下，还是有可能会出现数据重复，这时调用一下这个
                Groups.RemoveAll(a => groups.Groups.Any(b => LocalizationExtensions.Compare(b.GroupId, a.GroupId)));

                try
                {
                    // Name lookup is skipped when there is no contact book or it is empty; a
                    // failure here is only logged, and the groups are still added.
                    if (airContact != null && airContact.Contacts.Count > 0)
                    {
                        groups.Groups.ForEach(obj =>
                        {
                            UpdateName(obj, airContact);
                        });
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e, "AirSMSGroup.Append");
                }

                // The incoming groups are appended unsorted at the end, and the same AirSMSGroup
                // objects now sit in both collections.
                Groups.AddRange(groups.Groups);
                groups = null;
            }
        }

        /// <summary>
        /// 实例化群
        /// </summary>
        /// <param name="value">实例参数</param>
        /// <returns>成功则返回对象 否则返回空</returns>
        public static AirSMSGroups TryParse(object value)
        {
            AirSMSGroups ret = null;
            try
            {
                if (value != null)
                {
                    // A value of any other type yields null rather than an exception.
                    ret = value as AirSMSGroups;
                }
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        /// Disposes the object calls.
        /// </summary>
        public void Dispose()
        {
            if (Groups != null)
            {
                // Each group is disposed before the list is cleared. Setting Groups to null then
                // clears it again through the setter, and a later read creates a new empty list.
                Groups.ForEach(obj =>
                {
                    obj.Dispose();
                });
                Groups.Clear();
                Groups = null;
            }
            Device = null;
        }

        /// <summary>
        /// 更新名字
        /// </summary>
        /// <param name="group"></param>
        /// <param name="airContact"></param>
        public void UpdateName(AirSMSGroup group, GarrovikContact airContact)
        {
            // Picks the first contact that has a non-null number matching the group's phone number
            // under LocalizationExtensions.Compare.
            Contact find = airContact.Contacts.Find(a => a.HavePhoneNumber && a.PhoneNumbers.Any(b => b.Value != null && LocalizationExtensions.Compare(b.Value, group.PhoneNumber)));
            if (find != null)
            {
                string name = tbCommon.GetContactName(find);
                // HasPhoto is taken from any matched contact, but Name is only overwritten when
                // the resolved name is non-empty, so an existing name survives a blank contact
                // name.
                group.HasPhoto = find.HasPhoto;
                if (name.IsNotEmpty())
                {
                    group.Name = name;
                }
            }
        }
    }
}
