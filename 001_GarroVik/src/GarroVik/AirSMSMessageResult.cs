/*
 * Holds the messages of one SMS conversation together with paging state. Insert merges a newer
 * batch at the front, skipping rows whose MessageRowID is already present and refreshing their
 * times. Add appends an older batch at the end. Both keep the smallest timestamp seen and take the
 * group id and end flag from the batch.
 */
using System.Collections.Generic;

namespace GarroVik
{
    public class AirSMSMessageResult
    {
        private int mGroupId;
        private int mOrder;
        private int mTotal;
        private List<SMSMessage> mListSMSMessage;
        /// <summary>
        /// long.MaxValue, so the first merged batch sets the minimum.
        /// </summary>
        private long mMinTimestamp = long.MaxValue;
        /// <summary>
        /// -1 means no message is selected.
        /// </summary>
        private long mSelectTimestamp = -1;
        private int mSelectMessageId = -1;


        public AirSMSMessageResult()
        {
            
        }


        public int GroupId
        { 
            get { return mGroupId; } 
            set { mGroupId = value; } 
        }

        public int Order
        { 
            get { return mOrder; } 
            set { mOrder = value; } 
        }

        public int Total
        { 
            get { return mTotal; } 
            set { mTotal = value; }
        }

        public int Count
        { 
            get { return this.ListSMSMessage.Count; } 
        }

        public long MinTimestamp
        {
            get { return mMinTimestamp; }
            set { mMinTimestamp = value; }
        }

        public long SelectTimestamp
        {
            get { return mSelectTimestamp; }
            set { mSelectTimestamp = value; }
        }
        
        public int SelectMessageId
        {
            get { return mSelectMessageId; }
            set { mSelectMessageId = value; }
        }

        public List<SMSMessage> ListSMSMessage
        {
            get 
            { 
                if (mListSMSMessage == null)
                {
                    mListSMSMessage = new List<SMSMessage>();
                }
                return mListSMSMessage;
            }
            set { mListSMSMessage = value; }
        }

        public bool IsLoading { get; set; }

        public bool IsEnd { get; set; }

        public bool IsBegin { get; set; }

        
        /// <summary>
        /// Walks the batch from last to first and inserts each new item at index 0, so the batch
        /// keeps its order at the head: batch [a,b] before [c] gives [a,b,c]. Row ids compare
        /// case-insensitively. An existing row only gets its Timestamp and CreateDate updated and
        /// is removed from the incoming batch, so afterwards the batch holds only newly inserted
        /// messages. Walking backwards keeps these removals from shifting items still to be
        /// visited. A null or empty batch changes nothing.
        /// </summary>
        public void Insert(AirSMSMessageResult smsMessageResult)
        {
            if (smsMessageResult != null && smsMessageResult.Count > 0)
            {
                for (int i = smsMessageResult.Count - 1; i >= 0; i--)
                {
                    var messageRowId = smsMessageResult.ListSMSMessage[i];
                    var sMessage = this.ListSMSMessage.Find(aa => string.Compare(aa.MessageRowID, messageRowId.MessageRowID, true) == 0);
                    if (sMessage == null)
                    {
                        this.ListSMSMessage.Insert(0, messageRowId);
                    }
                    else
                    {
                        sMessage.Timestamp = messageRowId.Timestamp;
                        sMessage.CreateDate = messageRowId.CreateDate;
                        smsMessageResult.ListSMSMessage.Remove(messageRowId);
                    }
                }
                this.Total = smsMessageResult.Total;
                this.GroupId = smsMessageResult.GroupId;
                this.MinTimestamp = this.MinTimestamp > smsMessageResult.MinTimestamp ? smsMessageResult.MinTimestamp : this.MinTimestamp;
                this.IsEnd = smsMessageResult.IsEnd;
            }
        }

        /// <summary>
        /// Appends without checking for duplicates and, unlike Insert, leaves Total unchanged; a
        /// null batch is ignored.
        /// </summary>
        public void Add(AirSMSMessageResult smsMessageResult)
        {
            if (smsMessageResult != null)
            {
                this.ListSMSMessage.AddRange(smsMessageResult.ListSMSMessage);
                this.GroupId = smsMessageResult.GroupId;
                this.IsEnd = smsMessageResult.IsEnd;
                this.MinTimestamp = this.MinTimestamp > smsMessageResult.MinTimestamp ? smsMessageResult.MinTimestamp : this.MinTimestamp;
            }
        }
    }
}
