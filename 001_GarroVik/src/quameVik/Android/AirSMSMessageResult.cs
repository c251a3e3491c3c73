/*
 * Holds the loaded messages of one conversation together with paging state. Insert merges a page
 * ahead of the current messages and drops duplicates, while Add appends a page behind them without
 * checking for duplicates. Both keep the smallest MinTimestamp seen and take IsEnd and GroupId
 * from the page.
 */
using System.Collections.Generic;

namespace quameVik.Android
{
    /// <summary>
    /// 短信记录集合
    /// </summary>
    public class AirSMSMessageResult
    {
        private int mGroupId;

        /// <summary>
        /// long.MaxValue means no page has been merged yet; each merge keeps the lower value.
        /// </summary>
        private long mMinTimestamp = long.MaxValue;

        private int mOrder;
        /// <summary>
        /// The selection fields start at -1 and are only written through their write-only setters.
        /// </summary>
        private long mSelectTimestamp = -1;
        private int mSelectMessageId = -1;
        private int mTotal;


        #region 短信记录总数

        private List<SMSMessage> mListSMSMessage = new List<SMSMessage>();

        public int GroupId
        {
            get
            {
                return this.mGroupId;
            }
            set
            {
                this.mGroupId = value;
            }
        }

        public int Order
        {
            set
            {
                this.mOrder = value;
            }
        }

        public int Total
        {
            get
            {
                return this.mTotal;
            }
            set
            {
                this.mTotal = value;
            }
        }


        public int Count
        {
            get
            {
                return this.mListSMSMessage.Count;
            }
        }

        public long MinTimestamp
        {
            get
            {
                return this.mMinTimestamp;
            }
            set
            {
                this.mMinTimestamp = value;
            }
        }
        #endregion

        #region 短信记录

        public long SelectTimestamp
        {
            set
            {
                this.mSelectTimestamp = value;
            }
        }

        public int SelectMessageId
        {
            set
            {
                this.mSelectMessageId = value;
            }
        }

        public List<SMSMessage> ListSMSMessage
        {
            get
            {
                return this.mListSMSMessage;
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


        public bool IsLoading
        {
            get;
            set;
        }
        #endregion


        #region 方法
        public AirSMSMessageResult()
        {
        }

        /// <summary>
        /// 插入记录
        /// </summary>
        /// <param name="smsMessageResult"></param>
        public void Insert(AirSMSMessageResult smsMessageResult)
        {
            if (smsMessageResult != null)
            {
                if (smsMessageResult.Count > 0)
                {
                    // Walks the page from last to first and inserts each new message at index 0,
                    // which keeps the page's own order ahead of the existing messages: [C] with
                    // page [A,B] becomes [B,C], then [A,B,C]. Walking backwards also lets the
                    // duplicate branch remove items from the page without skipping any.
                    for (int i = smsMessageResult.Count - 1; i >= 0; i--)
                    {
                        SMSMessage aItem = smsMessageResult.ListSMSMessage[i];
                        // Duplicates are found by MessageROWID, compared case-insensitively.
                        SMSMessage aSMSMsg = this.ListSMSMessage.Find(aa => { return string.Compare(aa.MessageROWID, aItem.MessageROWID, true) == 0; });
                        if (aSMSMsg == null)
                        {
                            this.ListSMSMessage.Insert(0, aItem);
                        }
                        else //存在一样
                        {
                            // An existing duplicate keeps its position but takes the page's
                            // timestamp and date. The copy is removed from the caller's page list,
                            // so this call changes that list.
                            aSMSMsg.Timestamp = aItem.Timestamp;
                            aSMSMsg.CreateDate = aItem.CreateDate;
                            smsMessageResult.ListSMSMessage.Remove(aItem);
                        }
                    }
                    // Metadata is taken only when the page had messages. An empty page leaves
                    // Total, GroupId, MinTimestamp and IsEnd as they were.
                    this.Total = smsMessageResult.Total;
                    this.GroupId = smsMessageResult.GroupId;
                    this.MinTimestamp = this.MinTimestamp <= smsMessageResult.MinTimestamp ? this.MinTimestamp : smsMessageResult.MinTimestamp;
                    this.IsEnd = smsMessageResult.IsEnd;
                    smsMessageResult = null;
                }
            }
        }
        /// <summary>
        /// 添加更多记录
        /// </summary>
        /// <param name="smsMessageResult"></param>
        public void Add(AirSMSMessageResult smsMessageResult)
        {
            if (smsMessageResult != null)
            {
                // Appends without checking for duplicates. Unlike Insert, it updates GroupId,
                // IsEnd and MinTimestamp even for an empty page, and it leaves Total unchanged.
                this.ListSMSMessage.AddRange(smsMessageResult.ListSMSMessage);
                this.GroupId = smsMessageResult.GroupId;
                this.IsEnd = smsMessageResult.IsEnd;
                this.MinTimestamp = this.MinTimestamp <= smsMessageResult.MinTimestamp ? this.MinTimestamp : smsMessageResult.MinTimestamp;
                smsMessageResult = null;
            }

        }
        #endregion

    }
}
