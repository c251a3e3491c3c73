/*
 * Models an address book contact with its phone list, name, organization fields, addresses, groups
 * and photo, plus a Phone type for one typed number. Name and Remark are derived on first read
 * from the other fields and cached in private fields. They should therefore be read only after
 * FirstName, Phones, the organization fields and the groups are filled in. Phone.Number never
 * returns an empty value, and the derived name relies on that.
 */
using System;
using System.Collections.Generic;

using AppKit;

namespace quameVik.Android
{
    public class PhoneContact
    {
        private string mIdentifier = string.Empty;
        private List<Phone> mPhones = new List<Phone>();
        private string mFirstName = string.Empty;
        private string mNickName = string.Empty;
        private string mCompanyName = string.Empty;
        private string mDepartment = string.Empty;
        private string mJobTitle = string.Empty;
        private List<AddressItem> mAddresses = new List<AddressItem>();



        private GarroVik.PictureItem mPictureItem;

        public GarroVik.PictureItem PictureItem
        {
            set { mPictureItem = value; }
        }        
        /// <summary>
        /// 联系人电话
        /// </summary>
        public string PhoneNumber
        {
            get
            {
                // Returns the first phone's number, which Phone.Number turns into "unknown" when
                // empty. With no phones, it returns an empty string.
                if (mPhones != null && mPhones.Count > 0)
                {
                    return mPhones[0].Number;
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Index
        /// </summary> 
        public string Identifier
        {
            get { return mIdentifier; }
            set { mIdentifier = value; }
        }
        /// <summary>
        /// 电话列表
        /// </summary>
        public List<Phone> Phones
        {
            get { return mPhones; }
            set { mPhones = value; }
        }
        /// <summary>
        /// First Name  *
        /// </summary> 
        public string FirstName    
        {
            get { return mFirstName; }
            set { mFirstName = value; }
        }
        /// <summary>
        /// NickName  *
        /// </summary>
        public string NickName
        {
            set { mNickName = value; }
        }

        /// <summary>
        /// Organization     *
        /// </summary> 
        public string CompanyName
        {
            get
            {
                // These getters turn a null assignment back into an empty string, so GetRemark's
                // emptiness checks see "" rather than null.
                if (mCompanyName == null)
                {
                    mCompanyName = string.Empty;
                }
                return mCompanyName;
            }
            set
            {
                mCompanyName = value;
            }
        }


        /// <summary>
        /// Department    *
        /// </summary>
        public string Department
        {
            get
            {
                if (mDepartment == null)
                {
                    mDepartment = string.Empty;
                }
                return mDepartment;
            }
            set
            {
                mDepartment = value;
            }
        }


        /// <summary>
        /// Job Title     *
        /// </summary> 
        public string JobTitle
        {
            get
            {
                if (mJobTitle == null)
                {
                    mJobTitle = string.Empty;
                }
                return mJobTitle;
            }
            set
            {
                mJobTitle = value;
            }
        }


        public List<AddressItem> Addresses
        {
            get { return mAddresses;}
            set { mAddresses = value;}
        }

        private string mPhoneType = string.Empty;
        private NSImage mPhoto;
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
        /// <summary>
        /// Pairs of group id and name. Only the first pair's name is used, by GetRemark.
        /// </summary>
        private List<KeyValuePair<int, string>> mGoups =new List<KeyValuePair<int,string>>();
        public List<KeyValuePair<int, string>> Goups
        {
            get
            {
                return mGoups;
            }
            set
            {
                mGoups = value;
            }
        }
        /// <summary>
        /// Starts at 1 rather than 0.
        /// </summary>
        private int mMissCount = 1;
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
        private string mRemark = string.Empty;
        public string Remark
        {
            get
            {
                // The remark is cached only when non-empty. An empty remark is recomputed on every
                // read, while a non-empty one stays fixed even if the fields change later.
                if (mRemark.Length == 0)
                {
                    mRemark = GetRemark(this);
                }                
                return mRemark;
            }
        }
        private string mName = string.Empty;         
        public string Name
        {
            get
            {
                // GetName never returns an empty string, so the name is computed on first read and
                // then kept. Later changes to FirstName or Phones are not reflected.
                if (mName.Length == 0)
                {
                    mName = GetName(this);
                }
                return mName;
            }
        }
        private string GetName(PhoneContact contact)
        {
            string rs = string.Empty;
            // Falls back from FirstName to the first phone number, then to "unknown". A phone with
            // an empty number already yields "unknown" through Phone.Number.
            if (!string.IsNullOrEmpty(contact.FirstName))
            {
                rs= contact.FirstName;
            }
            else if (contact.Phones.Count > 0)
            {
                rs= contact.Phones[0].Number;
            }
            else
            {
                rs = "unknown";
            }
            return rs;
        }
        /// <summary>
        /// 备注获取逻辑
        /// </summary>
        /// <param name="contact"></param>
        private string GetRemark(PhoneContact contact)
        {
            string remark = string.Empty;
            // Organization fields take priority: when any of company, department or job title is
            // set, the phone type and groups are ignored.
            if (!string.IsNullOrEmpty(contact.CompanyName) || !string.IsNullOrEmpty(contact.Department) || !string.IsNullOrEmpty(contact.JobTitle))
            {
                if (!string.IsNullOrEmpty(contact.CompanyName))
                {
                    remark = contact.CompanyName;
                }
                // Joins the non-empty parts with "-". Company A, an empty department and job title
                // T give A, then A-T. Department D and title T alone give D-T.
                if (!string.IsNullOrEmpty(contact.Department) && !string.IsNullOrEmpty(remark))
                {
                    remark = remark + "-" + contact.Department;
                }
                else
                {
                    remark = remark + contact.Department;
                }

                if (!string.IsNullOrEmpty(contact.JobTitle) && !string.IsNullOrEmpty(remark))
                {
                    remark = remark + "-" + contact.JobTitle;
                }
                else
                {
                    remark = remark + contact.JobTitle;
                }
            }//查找是否有组
            else if (contact.Phones.Count > 0 && !string.IsNullOrEmpty(contact.Phones[0].Type) || contact.Goups.Count > 0&&!string.IsNullOrEmpty(contact.Goups[0].Value))
            {

                // This branch is reached when the first phone has a type or the first group has a
                // name, because && binds tighter than || in the condition above. The phone type is
                // taken first.
                if (contact.Phones.Count > 0 && !string.IsNullOrEmpty(contact.Phones[0].Type))
                {
                    remark = contact.Phones[0].Type;
                }
                
                if (contact.Goups.Count>0)
                {
                    KeyValuePair<int, string> g = contact.Goups[0]; 
                    if (!string.IsNullOrEmpty(g.Value))
                    {
                        // The group name goes in front, so group Work with phone type mobile gives
                        // Work-mobile. A group alone gives just its name.
                        remark = (contact.Goups[0].Value + ((!string.IsNullOrEmpty(remark)) ? "-" + remark : remark));
                    }
                }
               
            }

            return remark;
        }
    }


    /// <summary>
    /// 电话号码
    /// </summary>
    public class Phone
    {
        private string mType = string.Empty;   //电话类型
        private string mNumber = string.Empty; //电话号码

        public Phone()
        {
        }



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
                // Never returns null or empty: a missing number reads as "unknown", which GetName
                // and PhoneContact.PhoneNumber pass on.
                return string.IsNullOrEmpty(mNumber) ? "unknown" : mNumber;
            }
            set
            {
                mNumber = value;
            }
        }
    }
}
