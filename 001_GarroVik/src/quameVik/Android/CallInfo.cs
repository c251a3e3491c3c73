/*
 * Describes one call log entry: id, contact name, phone number, photo, date, duration, call type
 * and the linked PhoneContact. Ordering, equality and hashing all depend only on Id, so sorted or
 * hashed collections treat two entries with the same Id as the same call. CPhoneNumber derives a
 * string of mapped digits from the phone number.
 */
using System;

using AppKit;

namespace quameVik.Android
{    
    public   class CallInfo:IComparable<CallInfo> ,IEquatable<CallInfo>
    {

        private string mId = string.Empty;
        private string mName = string.Empty;
        private bool mHasPhoto;
        private NSImage mPhoto;
        private string mPhoneNumber = string.Empty;
        private string mCallShowDate = string.Empty;
        private DateTime mCallDate = DateTime.MinValue;
        /// <summary>
        /// TimeSpan.MinValue is the duration until a value is set.
        /// </summary>
        private TimeSpan mCallTimeSpan = TimeSpan.MinValue;
        private CallType mCallType;
        private PhoneContact mPhoneContact;
        
       
        # region"Id Name  HasPhoto Photo  PhoneNumber   CallShowDate CallDate CallTimeSpan CallType"
        public string Id
        {
            get
            {
                return mId;
            }
            set
            {
                mId = value;
            }
        }

        public string Name
        {
            get
            {
                return mName;
            }
            set
            {
                mName= value;
            }
        }




        public string PhoneNumber
        {
            get
            {
                // A null number is turned into an empty string on read, so callers get
                // string.Empty rather than null.
                if (mPhoneNumber == null)
                {
                    mPhoneNumber = string.Empty;
                }
                return mPhoneNumber;
            }
            set
            {
                mPhoneNumber = value; 
            }
        }

        public string CPhoneNumber
        {
            get
            {
                // Reads the field rather than PhoneNumber, so a null number makes ToCharArray
                // throw and the catch returns an empty string.
                string num = mPhoneNumber;
                string result = string.Empty;
                try
                {
                    char[] cChatNumbers = num.ToCharArray();
                    foreach (char cNumber in cChatNumbers)
                    {
                        // Only numeric characters are mapped and all others are skipped, so "1-2"
                        // uses just 1 and 2. A numeric character that int.Parse rejects throws,
                        // and the catch returns whatever was built so far.
                        if (char.IsNumber(cNumber))
                        {
                            int iNum = int.Parse(cNumber.ToString());
                            // Each input is a single digit d, so qian, bai and shi are always 0
                            // and ge is d. Adding 9 modulo 10 turns the zeros into 9 and ge into
                            // (d + 9) % 10.
                            int qian = iNum / 1000;
                            int bai = (iNum - 1000 * qian) / 100;
                            int shi = (iNum - 1000 * qian - 100 * bai) / 10;
                            int ge = iNum - 1000 * qian - 100 * bai - 10 * shi;
                            qian += 9;
                            qian = qian % 10;
                            bai += 9;
                            bai = bai % 10;
                            shi += 9;
                            shi = shi % 10;
                            ge += 9;
                            ge = ge % 10;
                            // The result is 9099 + 100 * ((d + 9) % 10), always four digits: digit
                            // 3 gives 9299 and digit 0 gives 9999. Each input digit therefore adds
                            // four characters to the output.
                            iNum = shi * 1000 + ge * 100 + qian * 10 + bai;
                            result += iNum.ToString();
                        }
                    }
                }
                catch (Exception)
                { }
                return result;
            }
        }

        public bool HasPhoto
        {
            get
            {
                return mHasPhoto;
            }
            set
            {
                mHasPhoto = value;
            }
        }

        public NSImage Photo
        {
            get
            {
                return mPhoto;
            }
            set
            {
                mPhoto = value;
            }
        }

        public string CallShowDate
        {
            set
            {
                mCallShowDate = value;
            }
        }

        public DateTime CallDate
        {
            get
            {
                return mCallDate;
            }
            set
            {
                mCallDate = value;
            }
        }

        public TimeSpan CallTimeSpan
        {
            get
            {
                return mCallTimeSpan;
            }
            set
            {
                mCallTimeSpan = value;
            }
        }

        public CallType CallType
        {
            get
            {
                return mCallType;
            }
            set
            {
                mCallType = value;
            }
        }

        public PhoneContact PhoneContact
        {
            get
            {
                return mPhoneContact;
            }
            set
            {
                mPhoneContact = value;
            }
        }
        # endregion


        public CallInfo()
        {
        }

        public int CompareTo(CallInfo other)
        {
            // Uses culture-sensitive string.CompareTo on Id, whereas Equals below compares Id
            // ordinally.
            return this.Id.CompareTo(other.Id);
        }

        public bool Equals(CallInfo other)
        {
            return this.Id.Equals(other.Id);
        }

        public override int GetHashCode()
        {
            // Hashes the same Id that Equals compares, using 0 for a null Id, so equal entries
            // produce the same hash.
            return mId == null ? 0 : mId.GetHashCode();
        }
    }
}
