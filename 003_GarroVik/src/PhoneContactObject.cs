/*
 * Models a contact and its phone numbers. Several string and list properties are lazily defaulted,
 * so reads of them never return null. On first read, Name and Remark are derived from FirstName,
 * phones, company fields and groups, then cached. So those inputs must be set before Name or
 * Remark is first read, or the cached value must be reset to empty afterwards. PhoneNumber reads
 * the first Phone, and on write it adds a Phone only for a number not already stored. Phone
 * substitutes hidden_number for an empty number.
 */
using System;
using System.Collections.Generic;

namespace GarroVik
{
    /// <summary>
    /// 联系人
    /// </summary>
    public class PhoneContact
    {
        public PhoneContact()
        {
            // Name and Remark are set to empty through their setters, which leaves them in the
            // not-yet-derived state so their first read computes them.
            this.Identifier = string.Empty;
            this.FirstName = string.Empty;
            this.NickName = string.Empty;
            this.CompanyName = string.Empty;
            this.Department = string.Empty;
            this.JobTitle = string.Empty;
            this.PhoneType = string.Empty;
            this.MissCount = 1;
            this.Remark = string.Empty;
            this.Name = string.Empty;
        }


        /// <summary>
        /// 获取或设置联系人图片
        /// </summary>
        public PictureItem PictureItem { get; set; }


        /// <summary>
        /// 获取或设置联系人电话号码
        /// </summary>
        public string PhoneNumber
        {
            get
            {
                // Returns the first phone's Number (hidden_number if that number is empty), or ""
                // when there are no phones.
                if (this.Phones.Count > 0)
                {
                    return this.Phones[0].Number;
                }
                else
                {
                    return "";
                }
            }
            set
            {
                // Compares case-insensitively against each stored Number, so an existing number
                // changes nothing. A new number is appended with the read_contact_dialog__unknown
                // type rather than replacing the first phone, so the getter keeps returning the
                // earlier first number.
                if (this.Phones.Find(obj => string.Compare(obj.Number, value, true) == 0) == null)
                {
                    this.Phones.Add(new Phone(LocalizeHelper.KeyName.read_contact_dialog__unknown, value));
                }
            }
        }

        /// <summary>
        /// 获取或设置联系人Id
        /// </summary>
        public string Identifier { get; set; }


        /// <summary>
        /// 获取或者设置手机号码的集合
        /// </summary>
        public List<Phone> Phones
        {
            get
            {
                // Created on first read, so the PhoneNumber setter and CallLog.SetPhoneContact can
                // Add without a null check.
                if (this.m_Phones == null)
                {
                    this.m_Phones = new List<Phone>();
                }
                return m_Phones;
            }
            set { m_Phones = value; }
        }


        public string FirstName { get; set; }

        /// <summary>
        /// 获取或设置人物昵称
        /// </summary>
        public string NickName { get; set; }

        /// <summary>
        /// 获取或设置公司名称
        /// </summary>
        public string CompanyName
        {
            get
            {
                // An assigned null reads back as "", so GetRemark always sees a string.
                if (m_CompanyName == null)
                {
                    m_CompanyName = "";
                }
                return m_CompanyName;
            }
            set { m_CompanyName = value; }
        }

        /// <summary>
        /// 获取或设置部门名称
        /// </summary>
        public string Department
        {
            get
            {
                if (m_DepartmentName == null)
                {
                    m_DepartmentName = "";
                }
                return m_DepartmentName;
            }
            set { m_DepartmentName = value; }
        }

        /// <summary>
        /// 获取或设置职位
        /// </summary>
        public string JobTitle
        {
            get
            {
                if (m_Jobtile == null)
                {
                    m_Jobtile = "";
                }
                return m_Jobtile;
            }
            set { m_Jobtile = value; }
        }

        /// <summary>
        /// 获取或设置地址
        /// </summary>
        public List<AddressItem> Addresses
        {
            get
            {
                if (this.m_Address == null)
                {
                    this.m_Address = new List<AddressItem>();
                }
                return m_Address;
            }
            set { m_Address = value; }
        }

        /// <summary>
        /// 联系人的照片
        /// </summary>
        public AppKit.NSImage Photo { get; set; }

        /// <summary>
        /// 联系人的类型
        /// </summary>
        public string PhoneType { get; set; }


        /// <summary>
        /// 联系人分组
        /// </summary>
        public List<KeyValuePair<int, string>> Goups
        {
            get
            {
                // Created on first read, so GetRemark can test Goups.Count without a null check.
                if (this.m_jobject == null)
                {
                    this.m_jobject = new List<KeyValuePair<int, string>>();
                }
                return this.m_jobject;
            }
            set { this.m_jobject = value; }
        }

        public int MissCount { get; set; }

        /// <summary>
        /// 备注信息
        /// </summary>
        public string Remark
        {
            get
            {
                // Derived only while the stored text is empty. Once GetRemark returns non-empty
                // text, it is cached, and later changes to company, department, job title, phones
                // or groups do not show until Remark is set back to empty. An empty result is
                // recomputed on every read.
                if (string.IsNullOrEmpty(m_Remark))
                {
                    m_Remark = GetRemark(this);
                }
                return m_Remark;
            }
            set { this.m_Remark = value; }
        }

        /// <summary>
        /// 获取或设置联系人的名称
        /// </summary>
        public string Name
        {
            get
            {
                // Cached like Remark: after the first non-empty result, changes to FirstName or
                // Phones do not show until Name is set to empty.
                if (string.IsNullOrEmpty(m_Name))
                {
                    m_Name = GetName(this);
                }
                return m_Name;
            }
            set { m_Name = value; }
        }


        /// <summary>
        /// 获取Name
        /// </summary>
        private string GetName(PhoneContact o)
        {
            string sName = string.Empty;
            // Precedence is FirstName, then the first phone's number, then hidden_number. For
            // example, an empty FirstName with phones ["123"] gives "123".
            if (!string.IsNullOrEmpty(o.FirstName))
            {
                sName = o.FirstName;
            }
            else if (o.Phones.Count > 0)
            {
                sName = o.Phones[0].Number;
            }
            else
            {
                sName = LocalizeHelper.KeyName.hidden_number;
            }
            return sName;
        }

        /// <summary>
        /// 获取备注
        /// </summary>
        private string GetRemark(PhoneContact o)
        {
            string sRemark = string.Empty;
            // Joins the non-empty company parts with " - ". For example, company "A", department
            // "" and title "B" give "A", then "A", then "A - B". Department "D" alone gives "D".
            if (!string.IsNullOrEmpty(o.CompanyName) || !string.IsNullOrEmpty(o.Department) || !string.IsNullOrEmpty(o.JobTitle))
            {
                if (!string.IsNullOrEmpty(o.CompanyName))
                {
                    sRemark = o.CompanyName;
                }

                if (!string.IsNullOrEmpty(o.Department) && !string.IsNullOrEmpty(sRemark))
                {
                    sRemark = sRemark + " - " + o.Department;
                }
                else
                {
                    sRemark = sRemark + o.Department;
                }

                if (!string.IsNullOrEmpty(o.JobTitle) && !string.IsNullOrEmpty(sRemark))
                {
                    sRemark = sRemark + " - " + o.JobTitle;
                }
                else
                {
                    sRemark = sRemark + o.JobTitle;
                }
            }
            else if (o.Phones.Count > 0 && !string.IsNullOrEmpty(o.Phones[0].Type) || o.Goups.Count > 0 && !string.IsNullOrEmpty(o.Goups[0].Value))
            {
                if (o.Phones.Count > 0 && !string.IsNullOrEmpty(o.Phones[0].Type))
                {
                    sRemark = o.Phones[0].Type;
                }

                if (o.Goups.Count > 0)
                {
                    if (!string.IsNullOrEmpty(o.Goups[0].Value))
                    {
                        sRemark = o.Goups[0].Value + (string.IsNullOrEmpty(sRemark) ? sRemark : " - " + sRemark);
                    }
                }
            }

            return sRemark;
        }


        #region 字段

        List<Phone> m_Phones;
        string m_Name;
        string m_Remark;
        string m_CompanyName;
        string m_DepartmentName;
        string m_Jobtile;
        List<AddressItem> m_Address;
        List<KeyValuePair<int, string>> m_jobject;
        #endregion
    }

    /// <summary>
    /// 电话号码
    /// </summary>
    public class Phone
    {
        public Phone()
        {
            m_Type = string.Empty;
            m_Number = string.Empty;
        }

        public Phone(string sType, string sNumber)
        {
            m_Type = string.Empty;
            m_Number = string.Empty;
            m_Type = sType;
            m_Number = sNumber;
        }

        /// <summary>
        /// 电话号码的类型,home/mobile/work
        /// </summary>
        public string Type { get { return m_Type; } set { m_Type = value; } }

        /// <summary>
        /// 电话号码
        /// </summary>
        public string Number
        {
            get
            {
                // A null or empty stored number reads back as
                // LocalizeHelper.KeyName.hidden_number, which also affects the duplicate check in
                // PhoneContact.PhoneNumber.
                if (string.IsNullOrEmpty(m_Number))
                {
                    return LocalizeHelper.KeyName.hidden_number;
                }
                else
                {
                    return m_Number;
                }
            }
            set { m_Number = value; }
        }



        #region 字段

        /// <summary>
        /// 电话号码的类型
        /// </summary>
        string m_Type;
        /// <summary>
        /// 电话号码
        /// </summary>
        string m_Number;
        #endregion
    }




}
