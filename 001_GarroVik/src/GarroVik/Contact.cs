/*
 * Models address-book contacts and their parts for a macOS app. A chain of item classes (SubItem,
 * BaseItem, LabelItem, then ContactItem and the others) gives every part an ID, a Key that starts
 * as a GUID string, and a change state. Contact builds its name, organization, picture and list
 * parts lazily and exposes them as flat string properties. Setting Contact.ChangeType to Del or
 * None pushes that value down to the items of six lists, and None first drops items already marked
 * Del. The comparers at the end order items by the number after the last slash in their keys,
 * order contacts by name or numeric identifier, and match duplicate contacts by their first phone
 * number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GarroVik;
using SeldeVia;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// Root of the item hierarchy: an ID, a Key that starts as a fresh GUID string, and a
    /// ChangeType that starts as None.
    /// </summary>
    public class SubItem
    {
        #region Fileds

        /// <summary>
        /// ID starts as "0"; the setter ignores null and ignores a value equal to the current one,
        /// so it can never be set to null through the property.
        /// </summary>
        private string mID = "0";
        public string ID
        {
            get { return mID; }
            set
            {
                if (value != null && value != mID)
                {
                    mID = value;
                }
            }
        }

        /// <summary>
        /// Protected so that BaseItem's override of Key reads and writes this same field rather
        /// than a separate one.
        /// </summary>
        protected string mKey = string.Empty;
        public virtual string Key
        {
            get { return mKey; }
            set
            {
                if (mKey != value)
                {
                    mKey = value;
                }
            }
        }

        /// <summary>
        /// None:None,Add:Add,Mod:Moded,Del:Deleted
        /// </summary>
        private ChangeType mChangeType = GarroVik.ChangeType.None;

        #endregion

        #region Private/Public Methods

        /// <summary>
        /// Format "D" gives 32 hex digits in 8-4-4-4-12 groups joined by hyphens, and ToUpper
        /// capitalises the letters, so every generated key is 36 characters long and contains no
        /// slash.
        /// </summary>
        public static string NewGuidString()
        {
            Guid guid = Guid.NewGuid();
            return guid.ToString("D").ToUpper();
        }

        #endregion

        #region Public Properities

        public ChangeType ChangeType
        {
            get { return mChangeType; }
            set { mChangeType = value; }
        }

        #endregion

        #region Constructed

        /// <summary>
        /// Every instance gets a new GUID key, including those made through the string constructor,
        /// which chains here.
        /// </summary>
        public SubItem()
        {
            mKey = NewGuidString();
        }

        /// <summary>
        /// The call to this() runs first, so the key is already set; the ID field is then written
        /// directly, so here a null strID is stored as is, unlike through the ID setter.
        /// </summary>
        public SubItem(string strID) : this()
        {
            mID = strID;
        }

        #endregion

    }

    /// <summary>
    /// Contact All Base Item
    /// </summary>
    public class BaseItem : SubItem
    {
        #region Fileds

        /// <summary>
        /// Label
        /// </summary>
        private string mLabel = string.Empty;

        #endregion

        #region Public Properities

        /// <summary>
        /// Uses the same mKey field and the same only-on-change check as the base property.
        /// </summary>
        public override string Key
        {
            get { return mKey; }
            set
            {
                if (mKey != value)
                {
                    mKey = value;
                }
            }
        }

        public string Label
        {
            get { return mLabel; }
            set { mLabel = value; }
        }

        #endregion

        /// <summary>
        /// Orders two keys by the integer after their last "/". For example, "phone/3" against
        /// "phone/12" gives 3 - 12 = -9. If either key has no slash, both without a slash compare
        /// equal, and otherwise the key without a slash sorts after the other.
        /// </summary>
        public static int Compare(string xKey,string yKey)
        {
            int result = 0;
            // InStrRev returns the 1-based position of the last "/", or 0 when there is none.
            int xIndex = Microsoft.VisualBasic.Strings.InStrRev(xKey, "/");
            int yIndex = Microsoft.VisualBasic.Strings.InStrRev(yKey, "/");
            if (xIndex == 0 || yIndex == 0)
            {
                if (xIndex == yIndex)
                {
                    result = 0;
                }
                else
                {
                    // For example, x = "abc" and y = "a/5" give xIndex 0 and yIndex 2, so the
                    // result is 2 - 0 = 2 and x sorts after y.
                    result = yIndex - xIndex;
                }
            }
            else
            {
                int x = 0, y = 0;
                // Right(key, Length - index) keeps only the text after the slash. For "phone/12",
                // the index is 6 and the length is 8, so "12" is parsed. A failed parse leaves 0,
                // so "phone/x" ranks as 0.
                int.TryParse(Microsoft.VisualBasic.Strings.Right(xKey, xKey.Length - xIndex), out x);
                int.TryParse(Microsoft.VisualBasic.Strings.Right(yKey, yKey.Length - yIndex), out y);
                result = x - y;
            }
            return result;
        }
    }

    /// <summary>
    /// Adds a LabelType, which starts as None, on top of BaseItem.
    /// </summary>
    public class LabelItem : BaseItem
    {
        #region Fileds

        private LabelType mLabelType = GarroVik.LabelType.None;

        #endregion

        #region Public Properities

        public LabelType LabelType
        {
            get { return mLabelType; }
            set { mLabelType = value; }
        }

        #endregion
    }

    public class BackupItem : LabelItem
    {
        #region Fileds

        private string mKeyBackup = "";

        public string KeyBackup
        {
            get
            {
                return mKeyBackup;
            }
            set
            {
                // Null is ignored, so KeyBackup never becomes null once the object is constructed.
                if (value != null)
                {
                    mKeyBackup = value;
                }
            }
        }

        #endregion 
    }

    /// <summary>
    /// Contact group
    /// </summary>
    public class ContactGroup : BaseItem
    {
        #region Fileds

        private bool mEnabled = true;

        private bool mHasLoad = false;

        /// <summary>
        /// A stored number that is set from outside; it is not computed from Members, and nothing
        /// here keeps the two in step.
        /// </summary>
        private int mCount;

        private string mName = "";

        private Dictionary<string, SubItem> mMembers;

        #endregion

        #region Public Properities

        public bool Enabled
        {
            get { return mEnabled; }
            set { mEnabled = value; }
        }

        public bool HasLoad
        {
            get { return mHasLoad; }
            set { mHasLoad = value; }
        }

        public int Count
        {
            get { return mCount; }
            set { mCount = value; }
        }

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        /// <summary>
        /// Created on first read. Setting it to null just means the next read returns a new empty
        /// dictionary, so callers never get null.
        /// </summary>
        public Dictionary<string, SubItem> Members
        {
            get
            {
                if (mMembers == null)
                {
                    mMembers = new Dictionary<string, SubItem>();
                }
                return mMembers;
            }
            set
            {
                mMembers = value;
            }
        }

        private string mAcctName = "";
        public string AcctName { get { return mAcctName; } set { mAcctName = value; } }

        private string mAcctType = "";
        public string AcctType { get { return mAcctType; } set { mAcctType = value; } }

        #endregion
    }

    /// <summary>
    /// Contact
    /// </summary>
    public class Contact
    {
        #region Fileds

        /// <summary>
        /// Holds a copy of an identifier; only the IdentifierBackup property touches it, and its
        /// setter refuses null.
        /// </summary>
        private string mIdentifierBackup = "";

        private string mName = "";

        private string mPinYin = "";

        private string mIdentifier = "";

        private bool mHasPhoto;

        private PictureItem mPictureItem;

        private NameItem mNameItem;

        /// <summary>
        /// 生日
        /// </summary>
        private DateTime mBirthday = DateTime.MinValue;

        private string mNickName = string.Empty;
        /// <summary>
        /// 备用昵称
        /// </summary>
        private List<ContactItem> mListNickName;

        private string mNotes = string.Empty;
        /// <summary>
        /// Notes
        /// </summary>
        private List<ContactItem> mListNote;

        private OrganizationItem mOrganization;
        private List<ContactItem> mListPhoneNumber;
        private List<ContactItem> mListEmail;
        private List<ContactItem> mListRelated;
        private List<ContactItem> mListURL;
        private List<ContactItem> mListDate;
        private List<AddressItem> mListAddress;
        private List<IMItem> mListIM;

        /// <summary>
        /// None:None,Add:Add,Mod:Moded,Del:Deleted
        /// </summary>
        private ChangeType mChangeType = GarroVik.ChangeType.None;

        #endregion

        #region Event

        /// <summary>
        /// Raised by the Identifier setter before the new value is stored, with the new and old
        /// values in the event arguments.
        /// </summary>
        public event EventHandler<ContactEventArgs> IdentifierChanged;
        #endregion

        #region Private/Public Methods

        /// <summary>
        /// Produces "Name=...,PhoneNumber=..." with the numbers joined by ";". If the display name
        /// is empty, it falls back to the first, middle and last names run together with no
        /// separator: "Ann", "" and "Lee" give "Name=AnnLee". Reading NameItem creates an empty
        /// NameItem when there was none.
        /// </summary>
        public override string ToString()
        {
            var name = this.NameItem.DisplayName;
            var numbers = HavePhoneNumber ? string.Join(";", PhoneNumbers.Select(a =>  a.Value)) : "";
            if (name.IsEmpty()) {
                name = $"{FirstName}{MiddleName}{LastName}";
            }
            return $"Name={name},PhoneNumber={numbers}";
        }

        /// <summary>
        /// True as soon as one phone number matches through the string Compare extension; an empty
        /// number list gives false.
        /// </summary>
        public bool Exists(string number)
        {
            foreach (ContactItem item in PhoneNumbers)
            {
                if (item.Value.Compare(number))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike Exists, this is a substring test: a stored "13800138000" contains "0013", so
        /// Contains("0013") is true.
        /// </summary>
        public bool Contains(string number)
        {
            foreach (ContactItem item in PhoneNumbers)
            {
                if (item.Value.Contains(number))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes every item whose ChangeType is Del. Matches are gathered into temp first because
        /// removing from a List while enumerating it with foreach throws InvalidOperationException.
        /// </summary>
        private void RemoveDelItem<T>(List<T> list)
        {
            List<T> temp = new List<T>();
            // T must derive from BaseItem, or the cast gives null and reading ChangeType throws;
            // the callers in ChangeType pass AddressItem, ContactItem and IMItem, which all do.
            foreach (T item in list) if (((item as BaseItem).ChangeType == GarroVik.ChangeType.Del)) temp.Add(item);
            foreach (T obj in temp) list.Remove(obj);
        }

        /// <summary>
        /// Overwrites the ChangeType of every item in the list; it has the same BaseItem
        /// requirement on T as RemoveDelItem.
        /// </summary>
        private void SetItemChangeType<T>(List<T> list, ChangeType type)
        {
            foreach (T item in list) (item as BaseItem).ChangeType = type;
        }
        #endregion

        #region Public Properities

        /// <summary>
        /// 备份
        /// </summary>
        public string IdentifierBackup
        {
            get
            {
                return mIdentifierBackup;
            }
            set
            {
                if (value != null)
                {
                    mIdentifierBackup = value;
                }
            }
        }

        public DateTime Birthday
        {
            get { return mBirthday; }
            set { mBirthday = value; }
        }

        /// <summary>
        /// Grouping fields: GroupCode defaults to 1 and GroupKey to "", and the constructor assigns
        /// those same values again.
        /// </summary>
        public bool IsBusy { get; set; } = false;
        public bool IsGroup { get; set; } = false;
        public int GroupCode { get; set; } = 1;
        public string GroupKey { get; set; } = "";
        public bool IsFirstGroupItem { get; set; } = false;
        public bool IsLastGroupItem { get; set; } = false;
        public string DeviceID { get; set; }


        /// <summary>
        /// Null means the path has not been worked out yet; once the getter has run, it holds
        /// either a path or "".
        /// </summary>
        private string _photoTempFile = null;
        public string PhotoTempFile
        {
            get
            {
                // The path is built only once and cached. Later changes to the name, the numbers
                // or DeviceID do not change it until the setter resets it to null.
                if (_photoTempFile == null)
                {
                    string path = "";
                    try
                    {
                        // The key starts as the display name and has the first non-empty phone
                        // number appended; the break stops after that one number.
                        string key = this.NameItem.DisplayName;
                        var latestTime = AirConfig.Share.GetLatestContactTime(DeviceID);
                        foreach (var item in PhoneNumbers) { if (item.Value.IsNotEmpty()) { key += item.Value; break; }}
                        // When there is neither a display name nor a number, the contact's
                        // GUID-style Identifier is used instead, so the file name still has a key
                        // part.
                        if (key.IsEmpty()) {
                            key = this.Identifier;
                        }

                        // The file name joins DeviceID, a hash of the key and the latest contact
                        // time for the device, so a newer time gives a different file name.
                        var filename = $"{DeviceID}_{key.GetHash()}_{latestTime}.png";
                        path = System.IO.Path.Combine(Folder.ContactImageCacheFolder, filename);
                    }
                    catch (Exception ex)
                    {
                        // On any failure the warning is logged and path stays "", which is still
                        // cached, so later reads return "" without trying again.
                        Log.Warning(ex, "getContactImageTempFile");
                    }
                    _photoTempFile = path;
                }
                return _photoTempFile ?? "";
            }
            // Assigning null makes the next read rebuild the path; any other value is returned
            // exactly as it was given.
            set
            {
                _photoTempFile = value;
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

        /// <summary>
        /// Contact View id
        /// </summary>
        public string Identifier
        {
            // A null value or an unchanged value is ignored. Handlers run before mIdentifier is
            // updated, so inside a handler Identifier still returns the old value, and the new one
            // is in the event arguments.
            get { return mIdentifier; }
            set
            {
                if (value != null && value != mIdentifier)
                {
                    if (IdentifierChanged != null)
                    {
                        IdentifierChanged(this, new ContactEventArgs(value, mIdentifier));
                    }
                    mIdentifier = value;
                }
            }
        }

        #region SubItems

        /// <summary>
        /// Contact Name
        /// </summary>
        public string Name
        {
            // The getter turns a stored null into "", so callers can treat the result as a string
            // without a null check.
            get { return mName ?? string.Empty; }
            set { mName = value; }
        }

        /// <summary>
        /// 拼音
        /// </summary>
        public string PinYin
        {
            get { return mPinYin ?? string.Empty; }
            set { mPinYin = value; }
        }

        /// <summary>
        /// 名字
        /// </summary>
        public string FirstName
        {
            // Same pattern for every name part below: the getter returns "" when there is no
            // NameItem and does not create one, while the setter creates the NameItem on first
            // write.
            get
            {
                if (mNameItem == null)
                {
                    return string.Empty;
                }
                return mNameItem.GivenName;
            }
            set
            {
                if (mNameItem == null)
                {
                    mNameItem = new NameItem();
                }
                mNameItem.GivenName = value;
            }
        }

        /// <summary>
        /// True when the first, middle and last names are all empty; prefix, suffix and display
        /// name are not checked.
        /// </summary>
        public bool IsEmptyName { get => FirstName.IsEmpty() && LastName.IsEmpty() && MiddleName.IsEmpty();}

        /// <summary>
        /// 名字 拼音
        /// </summary>
        public string FirstNamePinyin
        {
            get
            {
                if (mNameItem == null)
                {
                    return string.Empty;
                }
                return mNameItem.PhoneticGivenName;
            }
            set
            {
                if (mNameItem == null)
                {
                    mNameItem = new NameItem();
                }
                mNameItem.PhoneticGivenName = value;
            }
        }

        /// <summary>
        /// Assigning null when there is no PictureItem creates nothing, so clearing a photo never
        /// adds an empty picture part.
        /// </summary>
        public AppKit.NSImage Photo
        {
            get
            {
                if (mPictureItem == null)
                {
                    return null;
                }
                return mPictureItem.Photo;
            }
            set
            {
                if (mPictureItem == null)
                {
                    if (value != null)
                    {
                        mPictureItem = new PictureItem();
                        mPictureItem.Photo = value;
                    }
                }
                else
                {
                    // Goes through PictureItem.Photo, which disposes the previous image when it
                    // differs from the new one, so callers must not keep using the old NSImage
                    // afterwards.
                    mPictureItem.Photo = value;
                }
            }
        }

        /// <summary>
        /// Works like Photo, but PictureItem.PhotoData is a plain property: it neither disposes
        /// anything nor marks the picture as changed.
        /// </summary>
        public Foundation.NSData PhotoData
        {
            get
            {
                if (mPictureItem == null)
                {
                    return null;
                }
                return mPictureItem.PhotoData;
            }
            set
            {
                if (mPictureItem == null)
                {
                    if (value != null)
                    {
                        mPictureItem = new PictureItem();
                        mPictureItem.PhotoData = value;
                    }
                }
                else
                {
                    mPictureItem.PhotoData = value;
                }
            }
        }

        /// <summary>
        /// Contact picture
        /// </summary>
        public PictureItem PictureItem
        {
            get { return mPictureItem; }
            set { mPictureItem = value; }
        }

        /// <summary>
        /// 姓
        /// </summary>
        public string LastName
        {
            get
            {
                if (mNameItem == null)
                {
                    return string.Empty;
                }
                return mNameItem.FamilyName;
            }
            set
            {
                if (mNameItem == null)
                {
                    mNameItem = new NameItem();
                }
                mNameItem.FamilyName = value;
            }
        }

        /// <summary>
        /// 姓 拼音
        /// </summary>
        public string LastNamePinyin
        {
            get
            {
                if (mNameItem == null)
                {
                    return string.Empty;
                }
                return mNameItem.PhoneticFamilyName;
            }
            set
            {
                if (mNameItem == null)
                {
                    mNameItem = new NameItem();
                }
                mNameItem.PhoneticFamilyName = value;
            }
        }

        /// <summary>
        /// 中间名
        /// </summary>
        public string MiddleName
        {
            get
            {
                if (mNameItem == null)
                {
                    return string.Empty;
                }
                return mNameItem.MiddleName;
            }
            set
            {
                if (mNameItem == null)
                {
                    mNameItem = new NameItem();
                }
                mNameItem.MiddleName = value;
            }
        }

        /// <summary>
        /// 中间名 拼音
        /// </summary>
        public string MiddleNamePinyin
        {
            get
            {
                if (mNameItem == null)
                {
                    return string.Empty;
                }
                return mNameItem.PhoneticMiddleName;
            }
            set
            {
                if (mNameItem == null)
                {
                    mNameItem = new NameItem();
                }
                mNameItem.PhoneticMiddleName = value;
            }
        }

        /// <summary>
        /// 后缀
        /// </summary>
        public string Suffix
        {
            get
            {
                if (mNameItem == null)
                {
                    return string.Empty;
                }
                return mNameItem.Suffix;
            }
            set
            {
                if (mNameItem == null)
                {
                    mNameItem = new NameItem();
                }
                mNameItem.Suffix = value;
            }
        }

        /// <summary>
        /// 前缀
        /// </summary>
        public string Prefix
        {
            get
            {
                if (mNameItem == null)
                {
                    return string.Empty;
                }
                return mNameItem.Prefix;
            }
            set
            {
                if (mNameItem == null)
                {
                    mNameItem = new NameItem();
                }
                mNameItem.Prefix = value;
            }
        }

        /// <summary>
        /// Contact name
        /// </summary>
        public NameItem NameItem
        {
            // Unlike the individual name properties, this getter creates the NameItem, so any read
            // through it (as in ToString or PhotoTempFile) adds an empty NameItem.
            get
            {
                if (mNameItem == null)
                {
                    mNameItem = new NameItem();
                }
                return mNameItem;
            }
            set { mNameItem = value; }
        }


        /// <summary>
        /// NickName
        /// </summary>
        public string NickName
        {
            // The first entry of NickNameEx wins; mNickName is returned only while that list is
            // empty.
            get {
                if (NickNameEx.Count > 0)
                {
                    return NickNameEx[0].Value;
                }
                return mNickName;
            }

            // With an empty list, the value is added as a new entry. Otherwise, each entry equal
            // to the previously stored mNickName is rewritten. For example, the list ["Bo", "Al"]
            // with mNickName "Bo" becomes ["Bob", "Al"] after setting "Bob". mNickName is then
            // updated either way.
            set
            {
                if (NickNameEx.Count > 0)
                {
                    foreach (var item in NickNameEx)
                    {
                        if (item.Value == mNickName)
                        {
                            item.Value = value;
                        }
                    }
                }
                else
                {
                    var item = new ContactItem();
                    item.Value = value;
                    NickNameEx.Add(item);
                }
                mNickName = value;
            }
        }

        /// <summary>
        /// Created on first read; entries added straight to this list do not change mNickName, so
        /// the NickName setter only matches entries equal to whatever mNickName last held.
        /// </summary>
        public List<ContactItem> NickNameEx
        {
            get
            {
                if (mListNickName == null)
                {
                    mListNickName = new List<ContactItem>();
                }
                return mListNickName;
            }
            set { mListNickName = value; }
        }

        /// <summary>
        /// Notes
        /// </summary>
        public string Notes
        {
            // Same scheme as NickName: the first entry of NotesEx is preferred, and the setter
            // rewrites entries equal to the old mNotes or adds the first entry.
            get
            {
                if (NotesEx.Count > 0)
                {
                    return NotesEx[0].Value;
                }
                return mNotes;
            }
            set
            {
                if (NotesEx.Count > 0)
                {
                    foreach (var item in NotesEx)
                    {
                        if (item.Value == mNotes)
                        {
                            item.Value = value;
                        }
                    }
                }
                else
                {
                    var item = new ContactItem();
                    item.Value = value;
                    NotesEx.Add(item);
                }
                mNotes = value;
            }
        }

        public List<ContactItem> NotesEx
        {
            get
            {
                if (mListNote == null)
                {
                    mListNote = new List<ContactItem>();
                }
                return mListNote;
            }
            set { mListNote = value; }
        }

        public OrganizationItem Organization
        {
            get { return this.mOrganization; }
            set { this.mOrganization = value; }
        }

        /// <summary>
        /// The company name is stored in the organization's inherited Value. Like Department and
        /// JobTitle, the getter returns "" without an organization, and the setter creates one.
        /// </summary>
        public string CompanyName
        {
            get
            {
                if (mOrganization == null)
                {
                    return string.Empty;
                }
                return mOrganization.Value;
            }
            set
            {
                if (mOrganization == null)
                {
                    mOrganization = new OrganizationItem();
                }
                mOrganization.Value = value;
            }
        }
        /// <summary>
        /// 部门
        /// </summary>
        public string Department
        {
            get
            {
                if (mOrganization == null)
                {
                    return string.Empty;
                }
                return mOrganization.Department;
            }
            set
            {
                if (mOrganization == null)
                {
                    mOrganization = new OrganizationItem();
                }
                mOrganization.Department = value;
            }
        }

        /// <summary>
        /// 职务
        /// </summary>
        public string JobTitle
        {
            get
            {
                if (mOrganization == null)
                {
                    return string.Empty;
                }
                return mOrganization.Title;
            }
            set
            {
                if (mOrganization == null)
                {
                    mOrganization = new OrganizationItem();
                }
                mOrganization.Title = value;
            }
        }

        /// <summary>
        /// Contact Numbers
        /// CNPhoneNumber
        /// </summary>
        public List<ContactItem> PhoneNumbers
        {
            get
            {
                if (mListPhoneNumber == null)
                {
                    mListPhoneNumber = new List<ContactItem>();
                }
                return mListPhoneNumber;
            }
            set { mListPhoneNumber = value; }
        }

        /// <summary>
        /// True when there is at least one entry; reading it creates the list if it was missing.
        /// </summary>
        public bool HavePhoneNumber
        {
            get
            {
                return PhoneNumbers != null && PhoneNumbers.Count > 0;
            }
        }

        /// <summary>
        /// Contact Emails
        /// </summary>
        public List<ContactItem> Emails
        {
            get
            {
                if (mListEmail == null)
                {
                    mListEmail = new List<ContactItem>();
                }
                return mListEmail;
            }
            set { mListEmail = value; }
        }

        /// <summary>
        /// Related Names
        /// </summary>
        public List<ContactItem> Relateds
        {
            get
            {
                if (mListRelated == null)
                {
                    mListRelated = new List<ContactItem>();
                }
                return mListRelated;
            }
            set { mListRelated = value; }
        }

        /// <summary>
        /// Contact URLs
        /// </summary>
        public List<ContactItem> URLs
        {
            get
            {
                if (mListURL == null)
                {
                    mListURL = new List<ContactItem>();
                }
                return mListURL;
            }
            set { mListURL = value; }
        }

        /// <summary>
        /// 日期
        /// </summary>
        public List<ContactItem> Dates
        {
            get
            {
                if (mListDate == null)
                {
                    mListDate = new List<ContactItem>();
                }
                return mListDate;
            }
            set { mListDate = value; }
        }

        /// <summary>
        /// Contact Addresses
        /// </summary>
        public List<AddressItem> Addresses
        {
            get
            {
                if (mListAddress == null)
                {
                    mListAddress = new List<AddressItem>();
                }
                return mListAddress;
            }
            set { mListAddress = value; }
        }

        public List<IMItem> IMs
        {
            get
            {
                if (mListIM == null)
                {
                    mListIM = new List<IMItem>();
                }
                return mListIM;
            }
            set { mListIM = value; }
        }

        /// <summary>
        /// None:None,Add:Add,Mod:Moded,Del:Deleted
        /// </summary>
        public ChangeType ChangeType
        {
            // Add and Mod are only stored here; only Del and None reach the items of Addresses,
            // Dates, Emails, IMs, PhoneNumbers and URLs. NickNameEx, NotesEx, Relateds and the
            // name, organization and picture parts are never touched by this setter.
            get { return mChangeType; }
            set
            {
                mChangeType = value;
                // Need Remove
                if (mChangeType == GarroVik.ChangeType.Del || mChangeType == GarroVik.ChangeType.None)
                {
                    // Deleted items must be dropped before the None pass below runs; otherwise
                    // their Del mark would be overwritten with None and they would stay in the
                    // lists.
                    if (mChangeType == GarroVik.ChangeType.None)
                    {
                        RemoveDelItem<AddressItem>(Addresses);
                        RemoveDelItem<ContactItem>(Dates);
                        RemoveDelItem<ContactItem>(Emails);
                        RemoveDelItem<IMItem>(IMs);
                        RemoveDelItem<ContactItem>(PhoneNumbers);
                        RemoveDelItem<ContactItem>(URLs);
                    }
                    // Need Set ChangeType
                    SetItemChangeType<AddressItem>(Addresses, value);
                    SetItemChangeType<ContactItem>(Dates, value);
                    SetItemChangeType<ContactItem>(Emails, value);
                    SetItemChangeType<IMItem>(IMs, value);
                    SetItemChangeType<ContactItem>(PhoneNumbers, value);
                    SetItemChangeType<ContactItem>(URLs, value);
                }
            }
        }

        #endregion

        #endregion

        #region Constructed

        /// <summary>
        /// Each contact starts with a new GUID identifier. It is written to the field directly, so
        /// IdentifierChanged is not raised during construction.
        /// </summary>
        public Contact()
        {
            mIdentifier = SubItem.NewGuidString();
            GroupCode = 1; GroupKey = ""; IsGroup = false;
            PinYin = "";
        }

        #endregion 
    }

    /// <summary>
    /// Address
    /// </summary>
    public class AddressItem : LabelItem
    {
        #region Fileds

        private string mCity = string.Empty;
        private string mCountry = string.Empty;
        private string mCountryCode = string.Empty;
        private string mPostalCode = string.Empty;
        private string mProvince = string.Empty;
        private string mStreet = string.Empty;
        private string mPostBox = string.Empty;
        private string mNeighborhood = string.Empty;
        private string mRegion = string.Empty;
        private string mAddress = string.Empty;

        #endregion

        #region Public Properities

        public string City
        {
            get { return mCity; }
            set { mCity = value; }
        }

        public string Country
        {
            get { return mCountry; }
            set { mCountry = value; }
        }

        public string CountryCode
        {
            get { return mCountryCode; }
            set { mCountryCode = value; }
        }

        public string PostalCode
        {
            get { return mPostalCode; }
            set { mPostalCode = value; }
        }

        public string Province
        {
            get { return mProvince; }
            set { mProvince = value; }
        }

        public string Street
        {
            get { return mStreet; }
            set { mStreet = value; }
        }

        public string PostBox
        {
            get { return mPostBox; }
            set { mPostBox = value; }
        }

        public string Neighborhood
        {
            get { return mNeighborhood; }
            set { mNeighborhood = value; }
        }

        public string Region
        {
            get { return mRegion; }
            set { mRegion = value; }
        }

        /// <summary>
        /// A flag stored alongside the parts; no code here sets it from the other fields.
        /// </summary>
        private bool mIsSimple = false;
        /// <summary>
        /// 是否是简要的地址
        /// </summary>
        public bool IsSimple
        {
            get { return mIsSimple; }
            set { mIsSimple = value; }
        }

        /// <summary>
        /// A free-form whole-address string kept next to the separate parts; no code here builds it
        /// from them or splits it into them.
        /// </summary>
        public string Address
        {
            get { return mAddress; }
            set { mAddress = value; }
        }

        #endregion

    }

    /// <summary>
    /// Contact IM
    /// </summary>
    public class IMItem : ContactItem
    {
        #region Fileds

        /// <summary>
        /// IMType keeps its enum default until it is set; IMCustom starts empty.
        /// </summary>
        private IMType mIMType;

        private string mIIMCustom = string.Empty;

        #endregion

        #region Public Properities

        public IMType IMType
        {
            get { return mIMType; }
            set { mIMType = value; }
        }

        public string IMCustom
        {
            get { return mIIMCustom; }
            set { mIIMCustom = value; }
        }

        #endregion
    }

    /// <summary>
    /// Contact Organization
    /// </summary>
    public class OrganizationItem : ContactItem
    {
        #region Fileds

        /// <summary>
        /// The organization name itself is the Value inherited from ContactItem, which is what
        /// Contact.CompanyName reads and writes.
        /// </summary>
        private string mTitle = string.Empty;
        private string mDepartment = string.Empty;
        private string mJobDescription = string.Empty;
        private string mSymbol = string.Empty;

        // 拼音
        private string mPhoneticName = string.Empty;

        private string mOfficeLocation = string.Empty;

        private string mPhoneticNameStyle = string.Empty;
        #endregion

        #region Public Properities

        public string Title
        {
            get { return mTitle; }
            set { mTitle = value; }
        }

        public string Department
        {
            get { return mDepartment; }
            set { mDepartment = value; }
        }

        public string JobDescription
        {
            get { return mJobDescription; }
            set { mJobDescription = value; }
        }

        public string Symbol
        {
            get { return mSymbol; }
            set { mSymbol = value; }
        }

        public string PhoneticName
        {
            get { return mPhoneticName; }
            set { mPhoneticName = value; }
        }

        public string OfficeLocation
        {
            get { return mOfficeLocation; }
            set { mOfficeLocation = value; }
        }

        public string PhoneticNameStyle
        {
            get { return mPhoneticNameStyle; }
            set { mPhoneticNameStyle = value; }
        }

        #endregion
    }

    /// <summary>
    /// Contact Name
    /// </summary>
    public class NameItem : LabelItem
    {
        #region Fileds

        /// <summary>
        /// DisplayName is stored separately from the parts below, and nothing here derives it from
        /// them; Contact.ToString falls back to the parts when it is empty.
        /// </summary>
        private string mDisplayName = string.Empty;
        private string mGivenName = string.Empty;
        private string mFamilyName = string.Empty;
        private string mPrefix = string.Empty;
        private string mMiddleName = string.Empty;
        private string mSuffix = string.Empty;
        private string mPhoneticGivenName = string.Empty;
        private string mPhoneticMiddleName = string.Empty;
        private string mPhoneticFamilyName = string.Empty;

        #endregion

        #region Public Properities

        public string DisplayName
        {
            get { return mDisplayName; }
            set { mDisplayName = value; }
        }

        public string GivenName
        {
            get
            {
                return mGivenName;
            }
            set
            {
                mGivenName = value;
            }
        }

        public string FamilyName
        {
            get
            {
                return mFamilyName;
            }
            set
            {
                mFamilyName = value;
            }
        }

        public string Prefix
        {
            get
            {
                return mPrefix;
            }
            set
            {
                mPrefix = value;
            }
        }

        public string MiddleName
        {
            get
            {
                return mMiddleName;
            }
            set
            {
                mMiddleName = value;
            }
        }

        public string Suffix
        {
            get
            {
                return mSuffix;
            }
            set
            {
                mSuffix = value;
            }
        }

        public string PhoneticGivenName
        {
            get
            {
                return mPhoneticGivenName;
            }
            set
            {
                mPhoneticGivenName = value;
            }
        }

        public string PhoneticMiddleName
        {
            get
            {
                return mPhoneticMiddleName;
            }
            set
            {
                mPhoneticMiddleName = value;
            }
        }

        public string PhoneticFamilyName
        {
            get
            {
                return mPhoneticFamilyName;
            }
            set
            {
                mPhoneticFamilyName = value;
            }
        }

        #endregion
    }

    /// <summary>
    /// Contact Picture
    /// </summary>
    public class PictureItem : SubItem
    {
        #region Fileds

        /// <summary>
        /// Owns the NSImage: replacing it disposes the previous one, and Dispose releases the
        /// current one.
        /// </summary>
        private AppKit.NSImage mPhoto;

        #endregion

        #region Public Properities

        public AppKit.NSImage Photo
        {
            get { return mPhoto; }
            set
            {
                // The old image is disposed only when a different object replaces it, so assigning
                // the same instance again keeps it alive.
                if (mPhoto != value && mPhoto != null)
                {
                    mPhoto.Dispose();
                }
                mPhoto = value;
                // Marked Mod on every assignment, including assigning the same image or null.
                ChangeType = GarroVik.ChangeType.Mod;
            }
        }
        public Foundation.NSData PhotoData { get; set; }

        /// <summary>
        /// Disposes and clears the image and suppresses finalization; any exception is swallowed.
        /// PhotoData is left as it is.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (mPhoto != null) { mPhoto.Dispose(); }
                mPhoto = null;
                GC.SuppressFinalize(this);
            }
            catch (Exception)
            {
            }
        }

        #endregion

    }

    /// <summary>
    /// 联系人各个类型
    /// </summary>
    public class ContactItem : LabelItem
    {
        #region Fileds

        private string mValue = string.Empty;

        #endregion

        #region Public Properieties

        /// <summary>
        /// Value
        /// </summary>
        public string Value
        {
            get { return mValue; }
            set { mValue = value; }
        }

        #endregion
    }

    /// <summary>
    /// Carries both the new and the old identifier, since the Identifier setter raises its event
    /// before the new value is stored.
    /// </summary>
    public class ContactEventArgs : EventArgs
    {
        /// <summary>
        /// New ID
        /// </summary>
        private string mNewID = string.Empty;
        public string NewID
        {
            get { return mNewID; }
            set { mNewID = value; }
        }

        /// <summary>
        /// OLD ID
        /// </summary> 

        private string mOldID = string.Empty;
        public string OldID
        {
            get { return mOldID; }
            set { mOldID = value; }
        }

        public ContactEventArgs() { }

        public ContactEventArgs(string newID, string oldID)
        {
            this.mNewID = newID;
            this.mOldID = oldID;
        }
    }

    /// <summary>
    /// Carries a source and a destination object as plain object references, a SelectType that
    /// starts as None, and an UnPrompt flag that starts as false.
    /// </summary>
    public class SyncConflictEventArgs : EventArgs
    {
        private SelectType m_SelectType = GarroVik.SelectType.None;


        private object mSrcData;

        public object SrcData
        {
            get { return mSrcData; }
            set { mSrcData = value; }
        }

        private object mDesData;

        public object DesData
        {
            get { return mDesData; }
            set { mDesData = value; }
        }

        public SelectType SelectType
        {
            get { return m_SelectType; }
            set { m_SelectType = value; }
        }


        private bool mUnPrompt;

        public bool UnPrompt
        {
            get { return mUnPrompt; }
            set { mUnPrompt = value; }
        }
    }

    public class ContactItemDistinctComparer : IEqualityComparer<ContactItem>
    {
        public bool Equals(ContactItem x, ContactItem y)
        {
            // Equality goes through the string Compare extension on Value, while the hash below is
            // the plain string hash of Value.
            return x.Value.Compare(y.Value);

        }

        public int GetHashCode(ContactItem obj)
        {
            return obj.Value.GetHashCode();
        }
    }

    public class ContactDistinctComparer : IEqualityComparer<Contact>
    {
        public bool Equals(Contact x, Contact y)
        {
            // Two contacts are equal only when both have at least one number and their first
            // numbers match through Compare. A contact without numbers is never equal to anything,
            // itself included, so Distinct keeps every such contact.
            return x.PhoneNumbers.Count > 0 && y.PhoneNumbers.Count > 0 && x.PhoneNumbers[0].Value.Compare(y.PhoneNumbers[0].Value);
        }

        /// <summary>
        /// The hash covers only the first number, trimmed and compared without case as Compare
        /// does, so contacts that Equals treats as the same land in the same bucket.
        /// </summary>
        public int GetHashCode(Contact obj)
        {
            return obj.PhoneNumbers.Count > 0 && obj.PhoneNumbers[0].Value != null ? StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.PhoneNumbers[0].Value.Trim()) : 0;
        }
    }

    public class ContactComparer : IComparer<Contact>
    {
        private SortMode mSort = GarroVik.SortMode.LastName;
        public SortMode SortMode
        {
            get { return mSort; }
            set { mSort = value; }
        }

        public ContactComparer(SortMode mode)
        {
            mSort = mode;
        }

        /// <summary>
        /// Sorts by identifier as integers, or by "last first" or "first last" name strings,
        /// depending on SortMode.
        /// </summary>
        public int Compare(Contact objX, Contact objY)
        {
            if (SortMode == SortMode.Identifier)
            {
                // Identifier mode needs identifiers that are integer strings; the GUID identifier
                // that the Contact constructor assigns makes Convert.ToInt32 throw
                // FormatException.
                int idX = Convert.ToInt32(objX.Identifier);
                int idY = Convert.ToInt32(objY.Identifier);
                return idX - idY;
            }
            string strX = "";
            string strY = "";
            if (SortMode == SortMode.LastName)
            {
                strX = objX.LastName + " " + objX.FirstName;
                strY = objY.LastName + " " + objY.FirstName;
            }
            else if (SortMode == SortMode.FirstName)
            {
                strX = objX.FirstName + " " + objX.LastName;
                strY = objY.FirstName + " " + objY.LastName;
            }
            // Trimming the start keeps an empty leading part from putting a space in front: last
            // name "" with first name "Ann" gives " Ann", which becomes "Ann".
            strX = strX.TrimStart();
            strY = strY.TrimStart();
            // string.Compare here uses the current culture. Any mode other than LastName and
            // FirstName leaves both strings empty, so every pair compares equal.
            return string.Compare(strX, strY);
        }
    }

    /// <summary>
    /// Contact地址项比较
    /// </summary>
    public class AddressItemComparer : IComparer<AddressItem>
    {
        public int Compare(AddressItem x, AddressItem y)
        {
            // Orders by the number after the last "/" in the keys. Default keys are slash-free
            // GUID strings, so two untouched items compare equal. The other item comparers below
            // work the same way.
            return BaseItem.Compare(x.Key, y.Key);
        }
    }

    /// <summary>
    /// Contact IM項比較
    /// </summary>
    public class IMItemComparer : IComparer<IMItem>
    {
        public int Compare(IMItem x, IMItem y)
        {
            return BaseItem.Compare(x.Key, y.Key);
        }
    }

    /// <summary>
    /// Contact项比较
    /// </summary>
    public class ContactItemComparer : IComparer<ContactItem>
    {
        public int Compare(ContactItem x, ContactItem y)
        {
            return BaseItem.Compare(x.Key, y.Key);
        }
    }

    /// <summary>
    /// Contact Group比较
    /// </summary>
    public class ContactGroupComparer : IComparer<ContactGroup>
    {
        public int Compare(ContactGroup x, ContactGroup y)
        {
            return BaseItem.Compare(x.Key, y.Key);
        }
    }

    /// <summary>
    /// Pairs a contact with the view that should show its picture.
    /// </summary>
    public class LoadContactPictureArgs: EventArgs
    {
        public Contact Contact { get; set; }
        public AppKit.NSView DisplayView { get; set; }
    }
}
