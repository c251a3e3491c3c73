/*
 * Represents one text message with its row id, conversation id, phone number, date, body and
 * send/receive status. Convert builds a message from a JSON object, mapping its fields and turning
 * the millisecond date into local time. Several fields are write-only and kept in private fields.
 */
using System;
using System.Collections.Generic;

namespace quameVik.Android{
	public class SMSMessage
	{
	    private string mCountry;
	    private string mName;
        private bool mRead;
        private List<SMSMessagePic> mPics;

        public SMSMessage()
        {
            // Every field gets a non-null default. The date defaults to now and the status to Sent
            // until Convert or a caller overwrites them.
            MessageROWID = string.Empty;
            GroupID = string.Empty;
            Country = "cn";
            PhoneNumber = string.Empty;
            Name = string.Empty;
            CreateDate = DateTime.Now;
            Content = string.Empty;
            IsSend = false;
            SendRecieveStatus = SMSSendRecieveStatus.Sent;
            Read = false;
            Pics = null;
            Title = string.Empty;

            Identity = AirSMS.CreatePid();
        }


        #region App/Device/Common


        public string Identity { get; set; }
        #endregion
        #region[收发]
        //主ID
        public string MessageROWID { get; set; }
        //会话ID
        public string GroupID { get; set; }

        public string Country { set { mCountry = value; } }

        public string PhoneNumber { get; set; }


        public string Name { set { mName = value; } }


        public DateTime CreateDate { get; set; }

        public string Content { get; set; }

        public bool IsSend { get; set; }

        public SMSSendRecieveStatus SendRecieveStatus { get; set; }


        public bool Read { set { mRead = value; } }


        public List<SMSMessagePic> Pics { set { mPics = value; } }
        public string Title { get; set; }


        public long Timestamp { get; set; }

        public static SMSMessage Convert(quameVik.CoreFoundation.JsonObject joMessage)
        {
            SMSMessage rs = null;
            // Returns null for a null input.
            if (joMessage != null)
            {
                rs = new SMSMessage();
                // Both ids are read as ints and stored as decimal strings, which AirSMSGroup and
                // AirSMSMessageResult then compare as text.
                rs.GroupID = JsonGetValue.GetJsonInt(joMessage, "thread_id").ToString();

                rs.MessageROWID = JsonGetValue.GetJsonInt(joMessage, "id").ToString();
                rs.PhoneNumber = JsonGetValue.GetJsonString(joMessage, "address");
                rs.Name = JsonGetValue.GetJsonString(joMessage, "name");
                rs.Timestamp = JsonGetValue.GetJsonLong(joMessage, "date");
                // CreateDate is derived from the same millisecond value stored in Timestamp.
                // ToLocaltimeFromMilliseconds clamps negative values to the epoch and falls back
                // to now if the value is out of range.
                rs.CreateDate = DateTimeHelper.ToLocaltimeFromMilliseconds(rs.Timestamp);
                // Any nonzero read value means the message has been read.
                rs.Read = JsonGetValue.GetJsonInt(joMessage, "read") == 0 ? false : true;
                // The integer type is cast directly to SMSSendRecieveStatus.
                rs.SendRecieveStatus = (SMSSendRecieveStatus)JsonGetValue.GetJsonInt(joMessage, "type");
                rs.Content = JsonGetValue.GetJsonString(joMessage, "body");
            }
            return rs;

        }

        #endregion
	}
}
