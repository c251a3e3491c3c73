using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    /// <summary>
    /// SMS message compare.
    /// </summary>
    public class SMSMessageCompare : IEqualityComparer<SMSMessage>
    {
        /// <summary>
        /// Equals the specified x and y.
        /// </summary>
        /// <returns><c>true</c>, if equals was ised, <c>false</c> otherwise.</returns>
        /// <param name="x">The first message.</param>
        /// <param name="y">The second message.</param>
        public bool Equals(SMSMessage x, SMSMessage y)
        {
            // Two messages are equal when their Identity values match, and Identity is just the
            // Timestamp. Two different messages with the same time count as one, e.g. in Distinct.
            // Passing null for either argument throws.
            return (x.Identity == y.Identity);
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns>The hash code.</returns>
        /// <param name="obj">Object.</param>
        public int GetHashCode(SMSMessage obj)
        {
            // The hash comes from Identity, the same value Equals compares, so messages that are
            // equal here always hash alike.
            return obj.Identity.GetHashCode();
        }
    }

    /// <summary>
    /// SMS message.
    /// </summary>
    public class SMSMessage
    {
        /// <summary>
        /// The m message rowID.
        /// </summary>
        private string _mMessageRowID;

        /// <summary>
        /// The m group I.
        /// </summary>
        private string _mGroupID;

        /// <summary>
        /// The m country.
        /// </summary>
        private string _mCountry;

        /// <summary>
        /// The m phone number.
        /// </summary>
        private string _mPhoneNumber;

        /// <summary>
        /// The m name.
        /// </summary>
        private string _mName;

        /// <summary>
        /// The m content.
        /// </summary>
        private string _mContent;

        /// <summary>
        /// The m from m smschanged.
        /// </summary>
        private bool _mFromMSMSChanged;

        /// <summary>
        /// The is send.
        /// </summary>
        private bool _isSend;

        /// <summary>
        /// The type of the sms.
        /// </summary>
        private SMSTypeEnum _smsType;

        /// <summary>
        /// The read.
        /// </summary>
        private bool _read;

        /// <summary>
        /// The pics.
        /// </summary>
        private List<SMSMessagePic> _pics;

        /// <summary>
        /// The m title.
        /// </summary>
        private string _mTitle;

        /// <summary>
        /// The time.
        /// </summary>
        private long _time;

        /// <summary>
        /// The group.
        /// </summary>
        private AirSMSGroup _group;

        /// <summary>
        /// Initializes a new instance of the <see cref="GarroVik.SMSMessage"/> class.
        /// </summary>
        public SMSMessage()
        {
            MessageRowID = "";
            GroupID = "";
            // New messages default to country "cn" and to SMSTypeEnum.Sent. IsSend starts false,
            // and nothing keeps it in step with SMSType.
            Country = "cn";
            PhoneNumber = "";
            Name = "";
            Content = "";
            IsSend = false;
            SMSType = SMSTypeEnum.Sent;
            Read = false;
            Pics = null;
            Title = "";
            FromSMSChanged = false;
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to the current <see cref="GarroVik.SMSMessage"/>.
        /// </summary>
        /// <param name="b">The <see cref="System.Object"/> to compare with the current <see cref="GarroVik.SMSMessage"/>.</param>
        /// <returns><c>true</c> if the specified <see cref="System.Object"/> is equal to the current
        /// <see cref="GarroVik.SMSMessage"/>; otherwise, <c>false</c>.</returns>
        public override bool Equals(object b)
        {
            try
            {
                // Equality here uses MessageRowID, not the Timestamp identity that
                // SMSMessageCompare uses. The same pair of messages can therefore be equal by one
                // rule and not by the other.
                return MessageRowID.Compare(((SMSMessage)b).MessageRowID);
            }
            catch (Exception err)
            {
                Console.WriteLine("SMSMessage.Equals: " + err.ToString());
                // The fallback casts b again. If b is null or not an SMSMessage, this line throws
                // too, and that exception reaches the caller.
                return GetHashCode() == ((SMSMessage)b).GetHashCode();
            }
        }

        /// <summary>
        /// The hash of MessageRowID as Equals compares it, trimmed and with case ignored, so equal messages hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode((MessageRowID ?? "").Trim());
        }

        /// <summary>
        /// Gets the identity.
        /// </summary>
        /// <value>The identity.</value>
        public string Identity
        {
            // Identity is the decimal text of Timestamp, e.g. 1500000000000 gives "1500000000000".
            // Messages that were never parsed all share "0".
            get { return Timestamp.ToString(); }
        }

        /// <summary>
        /// Gets or sets the message rowID.
        /// </summary>
        /// <value>The message rowID.</value>
        public string MessageRowID
        {
            get { return _mMessageRowID; }
            set { _mMessageRowID = value; }
        }

        /// <summary>
        /// Gets or sets the group I.
        /// </summary>
        /// <value>The group I.</value>
        public string GroupID
        {
            get { return _mGroupID; }
            set { _mGroupID = value; }
        }

        /// <summary>
        /// Gets or sets the country.
        /// </summary>
        /// <value>The country.</value>
        public string Country
        {
            get { return _mCountry; }
            set { _mCountry = value; }
        }

        /// <summary>
        /// Gets or sets the phone number.
        /// </summary>
        /// <value>The phone number.</value>
        public string PhoneNumber
        {
            get { return _mPhoneNumber; }
            set { _mPhoneNumber = value; }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return _mName; }
            set { _mName = value; }
        }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>The content.</value>
        public string Content
        {
            get { return _mContent; }
            set { _mContent = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the message is form SMSChanged.
        /// </summary>
        /// <value><c>true</c> if from SMSChanged; otherwise, <c>false</c>.</value>
        public bool FromSMSChanged
        {
            get { return _mFromMSMSChanged; }
            set { _mFromMSMSChanged = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is send.
        /// </summary>
        /// <value><c>true</c> if this instance is send; otherwise, <c>false</c>.</value>
        public bool IsSend
        {
            get { return _isSend; }
            set { _isSend = value; }
        }

        /// <summary>
        /// Gets or sets the type of the SMS.
        /// </summary>
        /// <value>The type of the SMS.</value>
        public SMSTypeEnum SMSType
        {
            get { return _smsType; }
            set { _smsType = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="GarroVik.SMSMessage"/> read.
        /// </summary>
        /// <value><c>true</c> if read; otherwise, <c>false</c>.</value>
        public bool Read
        {
            get { return _read; }
            set { _read = value; }
        }

        /// <summary>
        /// Gets or sets the pics.
        /// </summary>
        /// <value>The pics.</value>
        public List<SMSMessagePic> Pics
        {
            get { return _pics; }
            set { _pics = value; }
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get { return _mTitle; }
            set { _mTitle = value; }
        }

        /// <summary>
        /// Gets or sets the time.
        /// </summary>
        /// <value>The time.</value>
        public long Timestamp
        {
            get { return _time; }
            set { _time = value; }
        }

        /// <summary>
        /// Gets or sets the group.
        /// </summary>
        /// <value>The group.</value>
        public AirSMSGroup Group
        {
            get { return _group; }
            set { _group = value; }
        }

        /// <summary>
        /// Parse the specified joMessage.
        /// </summary>
        /// <returns>The parse.</returns>
        /// <param name="joMessage">Jo message.</param>
        public static SMSMessage Parse(JsonObject joMessage)
        {
            SMSMessage sms = null;
            if (joMessage != null)
            {
                // Numeric JSON fields are read as integers and then turned into strings for the ID
                // properties. Read is true for any nonzero value, and an unknown type number is
                // cast to SMSTypeEnum without being checked. Country, Title, IsSend and Pics are
                // not read, so they keep their constructor defaults.
                int type = joMessage.GetInt("type");
                sms = new SMSMessage
                {
                    GroupID = joMessage.GetInt("group_id").ToString(),
                    MessageRowID = joMessage.GetInt("messageid").ToString(),
                    PhoneNumber = joMessage.GetString("phone_number", false),
                    Name = joMessage.GetString("name", false),
                    Timestamp = joMessage.GetLong("time"),
                    Read = joMessage.GetInt("read") != 0,
                    SMSType = (SMSTypeEnum)type,
                    Content = joMessage.GetString("content", false),
                };
            }
            return sms;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="GarroVik.SMSMessage"/>.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="GarroVik.SMSMessage"/>.</returns>
        public override string ToString()
        {
            // Only name, group_id, messageid, phone_number and content are written. The IDs are
            // written as strings, although Parse reads them as ints. time, read and type are left
            // out, so feeding this output back to Parse does not restore them. The hash in
            // SMSMessageCompare depends on this exact field set.
            var jo = new JObject();
            jo.Add("name", Name);
            jo.Add("group_id", GroupID);
            jo.Add("messageid", MessageRowID);
            jo.Add("phone_number", PhoneNumber);
            jo.Add("content", Content);
            return jo.ToString(Formatting.None);
        }
    }
}
