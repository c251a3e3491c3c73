/*
 * Models a phone contact and its numbers. PhoneContact stores raw fields and derives two display
 * strings on first read: Name from the first name or first number, and Remark from company details
 * or from phone type and group. Each is cached until it is set back to empty. PhoneNumber exposes
 * the first entry of Phones and adds a new entry on set instead of replacing one. Phone reports
 * "unknown" in place of an empty number, and that value flows into Name and PhoneNumber.
 */
using System;
using System.Collections.Generic;

namespace GarroVik
{
    public class PhoneContact
    {
        // 联系人ID
        private string mIdentifier = string.Empty;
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
         
        // 电话号码（多个电话，如iPhone之类的，默认取第一个）
        public string PhoneNumber
        {
            // Reads Phones[0].Number, so a first phone with an empty number yields "unknown",
            // while no phones at all yields "".
            get
            {
                if (Phones.Count > 0)
                {
                    return Phones[0].Number; 
                }
                return ""; 
            }
            set
            {
                // Adds a phone labelled "Label" only when no existing number matches
                // case-insensitively. Setting "123" twice leaves one entry; setting "456"
                // afterwards keeps "123" first, so the getter still returns "123".
                if (Phones.Find(obj => { return string.Compare(obj.Number, value, true) == 0;}) == null) 
                        {
                    Phones.Add(new Phone("Label", value));
                }
            }
        }
        public PictureItem PictureItem { get; set; } //头像

        // 电话
        private List<Phone> mPhones = null;
        public List<Phone> Phones 
        {
            get
            {
                if (mPhones == null)
                {
                    mPhones = new List<Phone>();
                }
                return mPhones;
            }
            set
            {
                mPhones = value;
            }
        }
        // 名字
        private string mFirstName = string.Empty;
        public string FirstName
        {
            get
            {
                return mFirstName;
            }
            set
            {
                mFirstName = value;
            }
        }
        // 昵称
        private string mNickName = string.Empty;
        public string NickName
        {
            get
            {
                return mNickName;
            }
            set
            {
                mNickName = value;
            }
        }
       
        // 公司
        private string mCompanyName = string.Empty;
        public string CompanyName
        {
            get
            {
                // A stored null is replaced by "" on read; Department and JobTitle do the same.
                if (mCompanyName == null)
                {
                    mCompanyName = "";
                }
                return mCompanyName;
            }
            set
            {
                mCompanyName = value;
            }
        }
        // 部门
        private string mDepartment = string.Empty;
        public string Department
        {
            get
            {
                if (mDepartment == null)
                {
                    mDepartment = "";
                }
                return mDepartment;
            }
            set
            {
                mDepartment = value;
            }
        }
        // 职位
        private string mJobTitle = string.Empty;
        public string JobTitle
        {
            get
            {
                if (mJobTitle == null)
                {
                    mJobTitle = "";
                }
                return mJobTitle;
            }
            set
            {
                mJobTitle = value;
            }
        }
        private List<AddressItem> mAddresses = null;
        public List<AddressItem> Addresses
        {
            get
            {
                if (mAddresses == null)
                {
                    mAddresses = new List<AddressItem>();
                }
                return mAddresses;
            }
            set
            {
                mAddresses = value;
            }
        }
        
         
        // 头像图片
        private AppKit.NSImage mPhoto = null;
        public AppKit.NSImage Photo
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

        // 电话类型
        private string mPhoneType = string.Empty;
        public string PhoneType 
        {
            get
            {
                return mPhoneType;
            }
            set
            {
                mPhoneType = value;
            }
        }

        // 分组
        private List<KeyValuePair<int, string>> mGoups = null;
        public List<KeyValuePair<int, string>> Goups
        {
            get
            {
                if (mGoups == null)
                {
                    mGoups = new List<KeyValuePair<int, string>>();
                }
                return mGoups;
            }
            set
            {
                mGoups = value;
            }
        }

        
        // 未接次数
        private int mMissCount = 1;
        /// <summary>
        /// Starts at 1 rather than 0.
        /// </summary>
        public int MissCount
        {
            get 
            {
                return mMissCount;
            }
            set
            {
                mMissCount = value;
            }
        }

        // 备注
        private string mRemark = string.Empty;
        /// <summary>
        /// The derived remark is cached, so later changes to company, department, job title, phones
        /// or groups do not show. An empty result is recomputed on every read.
        /// </summary>
        public string Remark
        {
            get
            {
                // 如果为空，则重设备注信息
                if (mRemark.Length == 0)
                {
                    mRemark = getRemark(this);
                }
                return mRemark;
            }
            set
            {
                mRemark = value;
            }
        }

        private string mName = string.Empty;

        public string Name
        {
            get
            {
                // Cached like Remark: once computed, changes to FirstName or Phones show only
                // after Name is set back to "".
                if (mName.Length == 0)
                {
                    mName = getName(this);
                }
                return mName; 
            }
            set
            {
                mName = value;
            }
        }

        /// <summary>
        /// Falls back from FirstName to the first phone's number, which may itself be "unknown".
        /// With no phones it returns "unknown".
        /// </summary>
        private string getName(PhoneContact contact)
        { 
            string name = string.Empty;
            if (!string.IsNullOrEmpty(contact.FirstName))
            {
                name = contact.FirstName;
            }
            else if (contact.Phones.Count > 0)
            {
                name = contact.Phones[0].Number;
            }
            else
            {
                name = "unknown"; 
            }
            return name;
        }

        /// <summary>
        /// Company, department and job title are joined with "-", skipping empty ones: "A", "" and
        /// "C" give "A-C", and only "C" gives "C". Without any of them, the first group name goes
        /// before the first phone's type: group "Friends" and type "Mobile" give "Friends-Mobile".
        /// With neither, the result is "".
        /// </summary>
        private string getRemark(PhoneContact contact)
        {
            string remark = string.Empty;
            // 如果有公司，部门或者职位
            if (!string.IsNullOrEmpty(contact.CompanyName)
                || !string.IsNullOrEmpty(contact.Department)
                || !string.IsNullOrEmpty(contact.JobTitle))
            {
                if (!string.IsNullOrEmpty(contact.CompanyName))
                {
                    remark = contact.CompanyName;
                }
                if (!string.IsNullOrEmpty(contact.Department) &&
                    !string.IsNullOrEmpty(remark))
                {
                    remark += "-" + contact.Department;
                }
                else
                {
                    remark += contact.Department;
                }
                if (!string.IsNullOrEmpty(contact.JobTitle) &&
                    !string.IsNullOrEmpty(remark))
                {
                    remark += "-" + contact.JobTitle;
                }
                else
                {
                    remark += contact.JobTitle;
                }
            }
            // 如果没有公司，部门及职位，则取电话类型，分群组
            else if ((contact.Phones.Count > 0 && !string.IsNullOrEmpty(contact.Phones[0].Type)) ||
                (contact.Goups.Count > 0 && !string.IsNullOrEmpty(contact.Goups[0].Value)) //第一个群组
                )
            {
                if (contact.Phones.Count > 0 && !string.IsNullOrEmpty(contact.Phones[0].Type))
                {
                    remark = contact.Phones[0].Type;
                }
                if (contact.Goups.Count > 0)
                {
                    if (!string.IsNullOrEmpty(contact.Goups[0].Value))
                    {
                        remark = contact.Goups[0].Value + (string.IsNullOrEmpty(remark) ? remark : "-" + remark);
                    }
                }   
            }
            return remark;
        }
    }

    public class Phone
    {
        private string mType = string.Empty;
        private string mNumber = string.Empty;

        public Phone()
        {

        }

        /// <summary>
        /// Stores both values as given; Number still reads an empty one as "unknown".
        /// </summary>
        public Phone(string sType, string sNumber)
        {
            mType = sType;
            mNumber = sNumber;
        }

        /// <summary>
        /// 电话类型
        /// </summary>
        public string Type
        {
            get
            {
                return mType;
            }
            set
            {
                mType = value;
            }
        }

        /// <summary>
        /// 电话号码
        /// </summary>
        public string Number
        {
            get
            {
                // An empty or null number reads as "unknown", so this getter never returns an
                // empty number.
                if (string.IsNullOrEmpty(mNumber))
                {
                    return "unknown";
                }
                return mNumber;
            }
            set
            {
                mNumber = value;
            }
        }
    }
    


    

}
