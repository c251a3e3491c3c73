/*
 * Represents an SMS exchanged with an Android device, extending SMSMessage with a device, an icon
 * and id strings. Convert builds an incoming message from parsed JSON, and Create builds an
 * outgoing one queued for sending. CreatePid supplies random numeric id strings and is also used
 * by AirNotify.
 */
using System;
using quameVik.CoreFoundation;
using AppKit;

namespace quameVik.Android
{
    public class AirSMS : SMSMessage, IAirMsg
    {
        private string mPID = "-1";
        private string mPIDSrc = "-1";
        private string mIdentifier = string.Empty;
        private string mFrom = "-1";
        private string mPType = "-1";
        public NSImage Icon = null;
        public string Identifier
        {
            get { return mIdentifier; }
        }

        public string PID
        {
            set { mPID = value; }
            get
            {
                return mPID;
            }
        }

        public string PIDSrc
        {
            set { mPIDSrc = value; }
        }

        public string From
        {
            set { mFrom = value; }
        }

        public AirSMS()
        {
            
        }

        private AirDevice mDevice;
        public AirDevice Device
        {
            set { mDevice = value; }
            get
            {
                return mDevice;
            }
        }


        public string PType
        {
            set { mPType = value; }
        }

        /// <summary>
        /// Returns null for a null input and also after any exception, which is logged. The final
        /// PID is the MessageROWID, replacing the random one set first.
        /// </summary>
        public static AirSMS Convert(JsonObject dict)
        {
            AirSMS asSmsObj = null;
            try
            {
                if (dict!=null)
                {
                    asSmsObj = new AirSMS();
                    asSmsObj.PID = CreatePid();
                    if (dict.ContainsKey("phone"))
                        asSmsObj.PhoneNumber = (dict["phone"] as JsonString).Value;
                    if (dict.ContainsKey("displayadd"))
                        asSmsObj.Title = (dict["displayadd"] as JsonString).Value;
                    if (dict.ContainsKey("body"))
                        asSmsObj.Content = (dict["body"] as JsonString).Value;
                    if (dict.ContainsKey("time"))
                    {
                        asSmsObj.Timestamp = (long)(dict["time"] as JsonNumber).Value;
                        asSmsObj.CreateDate = DateTimeHelper.ToLocaltimeFromMilliseconds(asSmsObj.Timestamp);
                    }
                    // Numeric ids (thread, id, rid) are stored as the string form of the JSON
                    // number's value.
                    if (dict.ContainsKey("threadId"))
                        asSmsObj.GroupID = (dict["threadId"] as JsonNumber).Value.ToString();
                    if (dict.ContainsKey("id"))
                        asSmsObj.MessageROWID = (dict["id"] as JsonNumber).Value.ToString();

                    // Read after id, so when both keys are present rid wins and becomes the
                    // MessageROWID.
                    if (dict.ContainsKey("rid"))
                        asSmsObj.MessageROWID = (dict["rid"] as JsonNumber).Value.ToString();

                    if (dict.ContainsKey("icon"))
                        asSmsObj.Icon = AirHelper.ConvertToNSImage((dict["icon"] as JsonString).Value);

                    asSmsObj.PID = asSmsObj.MessageROWID;
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "AirSMS.Convert");
                asSmsObj = null;
            }
            return asSmsObj;
        }

        /// <summary>
        /// Builds an outgoing message stamped with the current time. Timestamp is derived from
        /// CreateDate so the two agree. PID keeps its default "-1" because nothing here sets it.
        /// </summary>
        public static AirSMS Create(AirDevice dev, string phoneNumber,string groupID, string strContent)
        {
            AirSMS asSmsObj = new AirSMS();
            asSmsObj.PhoneNumber = phoneNumber;
            asSmsObj.Content = strContent;
            asSmsObj.GroupID = groupID;
            asSmsObj.PIDSrc = "-1";
            asSmsObj.Device = dev;
            asSmsObj.CreateDate = DateTime.Now;
            asSmsObj.Timestamp = DateTimeHelper.CurrentTimeMilliseconds(asSmsObj.CreateDate);
            asSmsObj.IsSend = true;
            asSmsObj.SendRecieveStatus = SMSSendRecieveStatus.Queued;
            return asSmsObj;
        }

        /// <summary>
        /// Takes the first 8 of the 32 hex digits of a new GUID and parses them as base 16, giving
        /// a decimal string from 0 to 4294967295; for example, hex 0000001f becomes "31". The
        /// values are random, so duplicates are unlikely but possible.
        /// </summary>
        public static string CreatePid()
        {
            string id = Guid.NewGuid().ToString("N").Substring(0, 8);

            return System.Convert.ToInt64(id, 16).ToString();
        }
    }
}
