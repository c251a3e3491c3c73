/*
 * Models SMS messages exchanged with a paired phone. SMSMessage holds the fields shared by every
 * message, AirSMS adds send bookkeeping (PID, source, icon, device), and SMSMessageCompare treats
 * messages as equal when their timestamps match. Incoming JSON becomes an AirSMS through
 * AirSMS.Parse or an SMSMessage through SMSMessage.Parse, and the two read different key sets.
 * Outgoing messages start in the Queued state through AirSMS.Create. SMSMessage equality and
 * hashing go by MessageRowID, so list lookups and removals over these objects compare row ids, not
 * references. SMSMessagePic describes one attached media part.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AppKit;
using Foundation;

namespace GarroVik
{
    //短信
    public class AirSMS : SMSMessage,IAirMsg
    {
        /// <summary>
        /// 判断时候可以刷新信息
        /// </summary>
        public bool CanRefreshSMS { set; get; }

        //短信发送成功后，返回的pid。serial错误则为：-1
        private string mPID = "-1";
        //用于ack中，判断是哪条消息
        private string mPIDSrc = "-1";
        private string mIdentifier = "";

        /// <summary>
        /// Filled by Parse from the base64 "icon" field and left null when that field is absent.
        /// </summary>
        public AppKit.NSImage Icon = null;
        private string mFrom = "-1";

        private string mPType = "-1";

        /// <summary>
        /// Create sets this to the device the message goes out through; Parse leaves it null.
        /// </summary>
        public AirDevice Device { get; set; }

        public string Identifier
        {
            get
            {
                return mIdentifier;
            }
            set
            {
                mIdentifier = value;
            }
        }

        public string PID
        {
            set
            {
                mPID = value;
            }
            get
            {
                return mPID;
            }
        }

        public string PIDSrc
        {
            set
            {
                mPIDSrc = value;
            }
            get
            {
                return mPIDSrc;
            }
        }

        public string From
        {
            set
            {
                mFrom = value;
            }
            get
            {
                return mFrom;
            }
        }

        public string PType
        {
            set
            {
                mPType = value;
            }
            get
            {
                return mPType;
            }
        }



        /// <summary>
        /// Returns null when dict is null or parsing throws, so a half filled message is never
        /// returned.
        /// </summary>
        public static AirSMS Parse(JsonObject dict)
        {
            AirSMS cm = null;

            try
            {
                if (dict != null)
                {
                    cm = new AirSMS();
                    // This generated pid is provisional: the last step of the parse overwrites PID
                    // with MessageRowID. A message with neither "id" nor "rid" therefore ends with
                    // PID equal to the constructor's empty MessageRowID.
                    cm.PID = AirCommon.CreatePid();
                    if (dict.ContainsKey("phone"))
                    {
                        cm.PhoneNumber = dict.GetString("phone");
                    }
                    if (dict.ContainsKey("displayadd"))
                    {
                        cm.Title = dict.GetString("displayadd");
                    }
                    if (dict.ContainsKey("body"))
                    {
                        cm.Content = dict.GetString("body");
                    }
                    if (dict.ContainsKey("time"))
                    {
                        cm.Timestamp = dict.GetLong("time");
                    }
                    if (dict.ContainsKey("threadId"))
                    {
                        // If threadId is not a JSON number, the as-cast yields null and the .Value
                        // access throws, so the whole parse returns null instead of a message
                        // without a group.
                        cm.GroupID = (dict["threadId"] as JsonNumber).Value.ToString();
                    }
                    if (dict.ContainsKey("id"))
                    {
                        cm.MessageRowID = (dict["id"] as JsonNumber).Value.ToString();
                    }
                    // When both "id" and "rid" are present, "rid" wins because it is assigned
                    // second; e.g. id 10 and rid 42 give MessageRowID "42".
                    if (dict.ContainsKey("rid"))
                    {
                        cm.MessageRowID = (dict["rid"] as JsonNumber).Value.ToString();
                    }
                    if (dict.ContainsKey("icon"))
                    {
                        cm.Icon = ImageHelper.Base64ConvertToNSImage((dict["icon"] as JsonString).Value);
                    }

                    //发送类型:未知/sent/fail/queued
                    if (dict.ContainsKey("type"))
                    {
                        // The integer is cast straight to SMSTypeEnum without a range check, so an
                        // unknown code becomes an unnamed enum value rather than an error.
                        cm.SMSType = (SMSTypeEnum)dict.GetInt("type");
                    }

                    cm.PID = cm.MessageRowID;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSMS.Convert");
                cm = null;
            }
            return cm;
        }

        /// <summary>
        /// 创建一条新的短信信息
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="phoneNumber"></param>
        /// <param name="groupID"></param>
        /// <param name="strContent"></param>
        /// <returns></returns>
        public static AirSMS Create(AirDevice dev, string phoneNumber, string groupID, string strContent)
        {
            // A locally composed outgoing message. IsSend marks it as sent from this side and
            // Queued as not yet confirmed. Its timestamp is the current Unix time in milliseconds,
            // which is also its Identity. MessageRowID stays at the constructor's empty string.
            AirSMS sms = new AirSMS()
            {
                PhoneNumber = phoneNumber,
                Content = strContent,
                GroupID = groupID,
                PIDSrc = "-1",
                Device = dev,
                Timestamp = DateTimeHelper.CurrentUnixMilliseconds,
                IsSend = true,
                SMSType = SMSTypeEnum.Queued
            };
            return sms;
        }

        public static AirSMS Create(AirDevice dev,AirSMSGroup smsGroup, string strContent)
        {
            // Works like the other overload, but the phone number and group id come from the
            // group, and the message keeps a reference to that group. The group's GroupId getter
            // may substitute its first message's id for "0".
            AirSMS sms = new AirSMS()
            {
                PhoneNumber = smsGroup.PhoneNumber,
                Content = strContent,
                GroupID = smsGroup.GroupId,
                PIDSrc = "-1",
                Device = dev,
                Timestamp = DateTimeHelper.CurrentUnixMilliseconds,
                IsSend = true,
                SMSType = SMSTypeEnum.Queued,
                Group = smsGroup
            };
            return sms;
        }
    }

    public class SMSMessageCompare : IEqualityComparer<SMSMessage>
    {
        /// <summary>
        /// Messages are equal when their timestamps match, because Identity is Timestamp as text.
        /// Two messages with the same millisecond timestamp therefore count as one in a Distinct or
        /// HashSet that uses this comparer.
        /// </summary>
        public bool Equals(SMSMessage x, SMSMessage y)
        {
            return x.Identity == y.Identity;
        }

        public int GetHashCode(SMSMessage obj)
        {
            // The hash comes from Identity, the same value Equals compares, so equal messages
            // always hash alike.
            return obj.Identity.GetHashCode();
        }
    }

    public class SMSMessage
    {
        /// <summary>
        /// The defaults keep every string non-null and mark a new message as received, unread and
        /// of type Sent. Pics stays null until attachments are set.
        /// </summary>
        public SMSMessage()
        {
            this.MessageRowID = "";
            this.GroupID = "";
            this.Country = "cn";
            this.PhoneNumber = "";
            this.Name = "";
            this.Content = "";
            this.IsSend = false;
            this.SMSType = SMSTypeEnum.Sent;
            this.Read = false;
            this.Pics = null;
            this.Title = "";
            this.FromSMSChanged = false;
        }

        /// <summary>
        /// Equality goes through LocalizationExtensions.Compare on MessageRowID. If that comparison
        /// throws, the exception is printed and the result falls back to comparing the two hash
        /// codes.
        /// </summary>
        public override bool Equals(object b)
        {
            try
            {
                return LocalizationExtensions.Compare(MessageRowID, ((SMSMessage)b).MessageRowID);
            }
            catch (Exception e)
            {
                Console.WriteLine("SMSMessage.Equals=>" + e.ToString());
                return GetHashCode() == ((SMSMessage)b).GetHashCode();
            }
        }

        public override int GetHashCode()
        {
            // The hash of MessageRowID as Equals compares it, trimmed and with case ignored, so
            // equal messages hash alike.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode((MessageRowID ?? "").Trim());
        }

        /// <summary>
        /// Timestamp rendered as a decimal string, e.g. 1234 gives "1234". SMSMessageCompare uses
        /// it as the message's identity.
        /// </summary>
        public string Identity
        {
            get
            {
                return this.Timestamp.ToString();
            }
        }
        public string MessageRowID
        {
            get;
            set;
        }
        public string GroupID
        {
            get;
            set;
        }
        public string Country
        {
            get;
            set;
        }
        public string PhoneNumber
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public string Content
        {
            get;
            set;
        }
        public bool FromSMSChanged
        {
            get;
            set;
        }
        public bool IsSend
        {
            get;
            set;
        }
        public SMSTypeEnum SMSType
        {
            get;
            set;
        }
        public bool Read
        {
            get;
            set;
        }
        public List<SMSMessagePic> Pics
        {
            get;
            set;
        }
        public string Title
        {
            get;
            set;
        }
        public long Timestamp
        {
            get;
            set;
        }
        public AirSMSGroup Group { get; set; }

        /// <summary>
        /// Reads the device-side keys thread_id, id, address, name, date, read, type and body with
        /// no presence checks. A null object yields null.
        /// </summary>
        public static SMSMessage Parse(JsonObject joMessage)
        {
            SMSMessage msg = null;
            if (joMessage != null)
            {
                int type = joMessage.GetInt("type");
                // The numeric ids are read as int and turned into strings, e.g. thread_id 7 gives
                // GroupID "7". Any non-zero "read" value counts as read.
                msg = new SMSMessage()
                {
                    GroupID = joMessage.GetInt("thread_id").ToString(),
                    MessageRowID = joMessage.GetInt("id").ToString(),
                    PhoneNumber = joMessage.GetString("address"),
                    Name = joMessage.GetString("name"),
                    Timestamp = joMessage.GetLong("date"),
                    Read = joMessage.GetInt("read") == 0 ? false : true,
                    SMSType = (SMSTypeEnum)type,
                    Content = joMessage.GetString("body"), 
                };
            }
            return msg;
        }

        public override string ToString()
        {
            // Produces a one-line JSON summary of five fields in the order of the Add calls, e.g.
            // {"Name":"","GroupID":"7","MessageROWID":"42","PhoneNumber":"","Content":"hi"}.
            Newtonsoft.Json.Linq.JObject jo = new Newtonsoft.Json.Linq.JObject();
            jo.Add("Name", this.Name);
            jo.Add("GroupID", this.GroupID);
            jo.Add("MessageROWID", this.MessageRowID);
            jo.Add("PhoneNumber", this.PhoneNumber);
            jo.Add("Content", this.Content);
            return jo.ToString(Newtonsoft.Json.Formatting.None);
        }
    }


    /// <summary>
    /// One media part of a message. The constructor sets every string to empty, the class to Image
    /// and the image to null.
    /// </summary>
    public class SMSMessagePic
    {
        public string PicID
        {
            get;
            set;
        }
        public string PicPath
        {
            get;
            set;
        }
        public string PicPathOnPC
        {
            get;
            set;
        }
        public MediaTypeEnum Class
        {
            get;
            set;
        }
        public string Type
        {
            get;
            set;
        }
        public string PartID
        {
            get;
            set;
        }


        public AppKit.NSImage NSPicture
        {
            get;
            set;
        }
        public SMSMessagePic()
        {
            this.PicID = "";
            this.PicPath = "";
            this.PicPathOnPC = "";
            this.Class = MediaTypeEnum.Image;
            this.Type = "";
            this.PartID = "";
            this.NSPicture = null;
        }
    }

}
