/*
 * Holds a paged list of SMS conversation groups together with paging state. Add merges a newly
 * fetched page into this list: any group already present is replaced by its incoming copy. Total
 * and IsEnd are taken from the page, and MinTimestamp keeps the smaller value.
 */
using System.Collections.Generic;

namespace quameVik.Android
{
    /// <summary>
    /// 短消息群组集合
    /// </summary>
    public class AirSMSGroupResult
    {
        private int mToital;
        /// <summary>
        /// Starts at long.MaxValue so the first merge always takes the page's value.
        /// </summary>
        private long mMinTimestamp = long.MaxValue;


        private List<AirSMSGroup> mListSMSGroup = new List<AirSMSGroup>();

        #region 短信组信息

        public int Count
        {
            get
            {
                return mListSMSGroup.Count;
            }
        }

        public int Total
        {
            get
            {
                return mToital;
            }
            set
            {
                mToital = value;
            }
        }

        public long MinTimestamp
        {
            get
            {
                return mMinTimestamp;
            }
            set
            {
                mMinTimestamp = value;
            }
        }


        public List<AirSMSGroup> ListSMSGroup
        {
            get
            {
                return mListSMSGroup;
            }
        }


        /// <summary>
        /// 是否有更多短信记录
        /// </summary>
        public bool IsEnd
        {
            get;
            set;
        }


        /// <summary>
        /// 是否处于加载更多记录状态
        /// </summary>
        public bool IsLoading
        {
            get;
            set;
        }
        #endregion


        #region 方法
        public AirSMSGroupResult()
        {
        }


        public void Add(AirSMSGroupResult smsGroupResult)
        {
            if (smsGroupResult != null)
            {

                // Walks backwards so that removing the current item does not shift indices that
                // have not been visited yet.
                for (int i = this.Count - 1; i >= 0; i--)
                {
                    AirSMSGroup aItem = this.ListSMSGroup[i];
                    // Ids match case-insensitively. A matching group is dropped here and re-added
                    // from the page below, so [A,B,C] merged with [B,D] becomes [A,C,B,D].
                    AirSMSGroup bItem = smsGroupResult.ListSMSGroup.Find(aa => { return string.Compare(aa.GroupId, aItem.GroupId, true) == 0; });
                    if (bItem != null)
                    {
                        this.ListSMSGroup.Remove(aItem);

                    }
                }

                this.ListSMSGroup.AddRange(smsGroupResult.ListSMSGroup);

                this.MinTimestamp = this.MinTimestamp <= smsGroupResult.MinTimestamp ? this.MinTimestamp : smsGroupResult.MinTimestamp;

                this.Total = smsGroupResult.Total;                

                this.IsEnd = smsGroupResult.IsEnd;

                smsGroupResult = null;
            }
        }

        #endregion
    }
}
