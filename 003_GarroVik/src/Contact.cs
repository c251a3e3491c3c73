/*
 * Models one contact record. Name parts live in a NameItem, company data in an OrganizationItem
 * and the photo in a PictureItem, while repeating values (phones, emails, URLs, dates, addresses,
 * IMs, nicknames, notes) live in lists that are created on first read. Convenience properties such
 * as FirstName, CompanyName or Photo forward to those holder objects and create them only when
 * written. Setting Identifier raises IdentifierChanged with the new and old ids before the new id
 * is stored. Setting ChangeType to Del or None pushes that state onto the items of six lists, and
 * None first drops the items marked Del.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Serilog;

namespace GarroVik
{
	public class Contact
	{
		private bool isBusy;

		private bool isGroup;

		private int groupCode;

		private string groupkey;

		private bool isFirstGroupItem;

		private bool isLastGroupItem;

		private string deviceID;

		private bool hasPhoto;

		private string identifierBackup;

		private string name;

		private string pinYin;

		private string identifier;

		private DateTime birthday;

		private string photoTempFile;

		private PictureItem pictureItem;

		private NameItem nameItem;

		private string nickName;

		private List<ContactItem> nickNameEx;

		private string notes;

		private List<ContactItem> notesEx;

		private OrganizationItem organization;

		private List<ContactItem> phoneNumbers;

		private List<ContactItem> emails;

		private List<ContactItem> relateds;

		private List<ContactItem> urls;

		private List<ContactItem> dates;

		private List<AddressItem> addresses;

		private List<IMItem> ims;

		private ChangeType changeType;

		/// <summary>
		/// Backing delegate for the IdentifierChanged event; the add and remove accessors below
		/// replace it with compare-exchange loops.
		/// </summary>
		private EventHandler<ContactEventArgs> IdentifierChangedHandle;

		public bool IsBusy
		{
			get
			{
				return isBusy;
			}
			set
			{
				isBusy = value;
			}
		}

		public bool IsGroup
		{
			get
			{
				return isGroup;
			}
			set
			{
				isGroup = value;
			}
		}

		public int GroupCode
		{
			get
			{
				return groupCode;
			}
			set
			{
				groupCode = value;
			}
		}

		public string GroupKey
		{
			get
			{
				return groupkey;
			}
			set
			{
				groupkey = value;
			}
		}

		public bool IsFirstGroupItem
		{
			get
			{
				return isFirstGroupItem;
			}
			set
			{
				isFirstGroupItem = value;
			}
		}

		public bool IsLastGroupItem
		{
			get
			{
				return isLastGroupItem;
			}
			set
			{
				isLastGroupItem = value;
			}
		}

		public string DeviceID
		{
			get
			{
				return deviceID;
			}
			set
			{
				deviceID = value;
			}
		}

		public bool HasPhoto
		{
			get
			{
				return hasPhoto;
			}
			set
			{
				hasPhoto = value;
			}
		}

		public string IdentifierBackup
		{
			get
			{
				return identifierBackup;
			}
			set
			{
				// A null assignment is ignored, so the backup keeps its previous value, which is
				// "" after construction.
				if (value != null)
				{
					identifierBackup = value;
				}
			}
		}

		public string Name
		{
			get
			{
				return name ?? string.Empty;
			}
			set
			{
				name = value;
			}
		}

		public string PinYin
		{
			get
			{
				return pinYin ?? string.Empty;
			}
			set
			{
				pinYin = value;
			}
		}

		public string Identifier
		{
			get
			{
				return identifier;
			}
			set
			{
				// Null or unchanged ids are ignored and raise no event. Handlers run before the
				// field is updated, so a handler that reads sender.Identifier still sees the old
				// id. The delegate is copied to a local first, so a handler removed after the null
				// test cannot make the call fail.
				if (value != null && value != identifier)
				{
					EventHandler<ContactEventArgs> identifierChangedHandle = IdentifierChangedHandle;
					if (identifierChangedHandle != null)
					{
						identifierChangedHandle(this, new ContactEventArgs(value, identifier));
					}
					identifier = value;
				}
			}
		}

		/// <summary>
		/// Starts from NameItem.DisplayName; reading NameItem creates an empty NameItem if there is
		/// none. When that name is empty, it falls back to first, middle and last name joined by
		/// spaces, then appends every phone value separated by commas. Example: DisplayName "",
		/// names "Ann", "", "Lee" and phones "123", "456" give "Ann  Lee 123, 456", with two spaces
		/// where the middle name is empty.
		/// </summary>
		public override string ToString()
		{
			string text = NameItem.DisplayName;
			string text2 = HavePhoneNumber ? string.Join(", ", PhoneNumbers.Select((ContactItem a) => a.Value)) : "";
			if (text.IsEmpty())
			{
				text = string.Format("{0} {1} {2}", FirstName, MiddleName, LastName);
			}
			return string.Format("{0} {1}", text, text2);
		}

		public DateTime Birthday
		{
			get
			{
				return birthday;
			}
			set
			{
				birthday = value;
			}
		}

		public string PhotoTempFile
		{
			// The path is built once and cached. Later changes to the name, phones or latest
			// contact time do not alter it until the setter stores null, which makes the next read
			// rebuild it.
			get
			{
				if (photoTempFile == null)
				{
					string text = "";
					try
					{
						string text2 = NameItem.DisplayName;
						long latestContactTime = AirConfig.Shares.GetLatestContactTime(DeviceID);
						// Only the first non-empty phone number is appended, because of the break.
						// Example: display name "Ann" and phones "", "123", "456" give the key
						// "Ann123", which is hashed into a name such as "D1_<hash>_<time>.jpg" for
						// DeviceID "D1".
						foreach (ContactItem phoneNumber in PhoneNumbers)
						{
							if (phoneNumber.Value.IsNotEmpty())
							{
								text2 += phoneNumber.Value;
								break;
							}
						}
						if (text2.IsEmpty())
						{
							text2 = Identifier;
						}
						string path = $"{DeviceID}_{text2.GetHash()}_{latestContactTime}.jpg";
						text = Path.Combine(SeldeVia.Folder.ContactImageCacheFolder, path);
					}
					catch (Exception ex)
					{
						// On failure "" is cached, so later reads return "" without trying again.
						Log.Warning(ex, "Get Cached Contact Image Failed, Error:");
					}
					photoTempFile = text;
				}
				return photoTempFile ?? "";
			}
			set
			{
				photoTempFile = value;
			}
		}

		/// <summary>
		/// Like the other name-part properties below, the getter returns "" without creating a
		/// NameItem when none exists, while the setter creates one on demand.
		/// </summary>
		public string FirstName
		{
			get
			{
				if (nameItem == null)
				{
					return string.Empty;
				}
				return nameItem.GivenName;
			}
			set
			{
				if (nameItem == null)
				{
					nameItem = new NameItem();
				}
				nameItem.GivenName = value;
			}
		}

		/// <summary>
		/// Only given, family and middle names count here. A contact with just a display name,
		/// prefix or suffix still reports an empty name.
		/// </summary>
		public bool IsEmptyName => FirstName.IsEmpty() && LastName.IsEmpty() && MiddleName.IsEmpty();

		public string FirstNamePinyin
		{
			get
			{
				if (nameItem == null)
				{
					return string.Empty;
				}
				return nameItem.PhoneticGivenName;
			}
			set
			{
				if (nameItem == null)
				{
					nameItem = new NameItem();
				}
				nameItem.PhoneticGivenName = value;
			}
		}

		public AppKit.NSImage Photo
		{
			get
			{
				if (pictureItem == null)
				{
					return null;
				}
				return pictureItem.Photo;
			}
			set
			{
				// Storing null when there is no PictureItem creates nothing. Once a PictureItem
				// exists, null is passed through to it. PhotoData below follows the same rule.
				if (pictureItem == null)
				{
					if (value != null)
					{
						pictureItem = new PictureItem();
						pictureItem.Photo = value;
					}
				}
				else
				{
					pictureItem.Photo = value;
				}
			}
		}

		public Foundation.NSData PhotoData
		{
			get
			{
				if (pictureItem == null)
				{
					return null;
				}
				return pictureItem.PhotoData;
			}
			set
			{
				if (pictureItem == null)
				{
					if (value != null)
					{
						pictureItem = new PictureItem();
						pictureItem.PhotoData = value;
					}
				}
				else
				{
					pictureItem.PhotoData = value;
				}
			}
		}

		public PictureItem PictureItem
		{
			get
			{
				return pictureItem;
			}
			set
			{
				pictureItem = value;
			}
		}

		public string LastName
		{
			get
			{
				if (nameItem == null)
				{
					return string.Empty;
				}
				return nameItem.FamilyName;
			}
			set
			{
				if (nameItem == null)
				{
					nameItem = new NameItem();
				}
				nameItem.FamilyName = value;
			}
		}

		public string LastNamePinyin
		{
			get
			{
				if (nameItem == null)
				{
					return string.Empty;
				}
				return nameItem.PhoneticFamilyName;
			}
			set
			{
				if (nameItem == null)
				{
					nameItem = new NameItem();
				}
				nameItem.PhoneticFamilyName = value;
			}
		}

		public string MiddleName
		{
			get
			{
				if (nameItem == null)
				{
					return string.Empty;
				}
				return nameItem.MiddleName;
			}
			set
			{
				if (nameItem == null)
				{
					nameItem = new NameItem();
				}
				nameItem.MiddleName = value;
			}
		}

		public string MiddleNamePinyin
		{
			get
			{
				if (nameItem == null)
				{
					return string.Empty;
				}
				return nameItem.PhoneticMiddleName;
			}
			set
			{
				if (nameItem == null)
				{
					nameItem = new NameItem();
				}
				nameItem.PhoneticMiddleName = value;
			}
		}

		public string Suffix
		{
			get
			{
				if (nameItem == null)
				{
					return string.Empty;
				}
				return nameItem.Suffix;
			}
			set
			{
				if (nameItem == null)
				{
					nameItem = new NameItem();
				}
				nameItem.Suffix = value;
			}
		}

		public string Prefix
		{
			get
			{
				if (nameItem == null)
				{
					return string.Empty;
				}
				return nameItem.Prefix;
			}
			set
			{
				if (nameItem == null)
				{
					nameItem = new NameItem();
				}
				nameItem.Prefix = value;
			}
		}

		public NameItem NameItem
		{
			get
			{
				// Unlike FirstName and the other name parts, this getter creates the NameItem on
				// read, so ToString and PhotoTempFile attach an empty NameItem as a side effect.
				if (nameItem == null)
				{
					nameItem = new NameItem();
				}
				return nameItem;
			}
			set
			{
				nameItem = value;
			}
		}

		/// <summary>
		/// The getter prefers the first NickNameEx entry over the field. When the list is not
		/// empty, the setter rewrites every entry whose value equals the previous nickName.
		/// Example: list "Al", "Bo" with nickName "Bo", then setting "Cy", gives list "Al", "Cy",
		/// and the getter still returns "Al". If no entry matches, only the field changes.
		/// </summary>
		public string NickName
		{
			get
			{
				if (NickNameEx.Count > 0)
				{
					return NickNameEx[0].Value;
				}
				return nickName;
			}
			set
			{
				if (NickNameEx.Count > 0)
				{
					foreach (ContactItem item in NickNameEx)
					{
						if (item.Value == nickName)
						{
							item.Value = value;
						}
					}
				}
				else
				{
					// With an empty list, the new value becomes its single entry, so the getter
					// returns it from then on.
					ContactItem contactItem = new ContactItem();
					contactItem.Value = value;
					NickNameEx.Add(contactItem);
				}
				nickName = value;
			}
		}

		public List<ContactItem> NickNameEx
		{
			get
			{
				if (nickNameEx == null)
				{
					nickNameEx = new List<ContactItem>();
				}
				return nickNameEx;
			}
			set
			{
				nickNameEx = value;
			}
		}

		/// <summary>
		/// Follows the same rules as NickName, with NotesEx as the list and notes as the previous
		/// value that entries are matched against.
		/// </summary>
		public string Notes
		{
			get
			{
				if (NotesEx.Count > 0)
				{
					return NotesEx[0].Value;
				}
				return notes;
			}
			set
			{
				if (NotesEx.Count > 0)
				{
					foreach (ContactItem item in NotesEx)
					{
						if (item.Value == notes)
						{
							item.Value = value;
						}
					}
				}
				else
				{
					ContactItem contactItem = new ContactItem();
					contactItem.Value = value;
					NotesEx.Add(contactItem);
				}
				notes = value;
			}
		}

		public List<ContactItem> NotesEx
		{
			get
			{
				if (notesEx == null)
				{
					notesEx = new List<ContactItem>();
				}
				return notesEx;
			}
			set
			{
				notesEx = value;
			}
		}

		public OrganizationItem Organization
		{
			get
			{
				return organization;
			}
			set
			{
				organization = value;
			}
		}

		/// <summary>
		/// CompanyName maps to the Value that OrganizationItem inherits from ContactItem. Like
		/// Department and JobTitle, the getter returns "" without creating an OrganizationItem,
		/// while the setter creates one.
		/// </summary>
		public string CompanyName
		{
			get
			{
				if (organization == null)
				{
					return string.Empty;
				}
				return organization.Value;
			}
			set
			{
				if (organization == null)
				{
					organization = new OrganizationItem();
				}
				organization.Value = value;
			}
		}

		public string Department
		{
			get
			{
				if (organization == null)
				{
					return string.Empty;
				}
				return organization.Department;
			}
			set
			{
				if (organization == null)
				{
					organization = new OrganizationItem();
				}
				organization.Department = value;
			}
		}

		public string JobTitle
		{
			get
			{
				if (organization == null)
				{
					return string.Empty;
				}
				return organization.Title;
			}
			set
			{
				if (organization == null)
				{
					organization = new OrganizationItem();
				}
				organization.Title = value;
			}
		}

		public List<ContactItem> PhoneNumbers
		{
			get
			{
				if (phoneNumbers == null)
				{
					phoneNumbers = new List<ContactItem>();
				}
				return phoneNumbers;
			}
			set
			{
				phoneNumbers = value;
			}
		}

		public bool HavePhoneNumber
		{
			get
			{
				// Reading PhoneNumbers creates an empty list if none exists, so this property
				// returns false for a contact that has no phones.
				if (PhoneNumbers != null)
				{
					return PhoneNumbers.Count > 0;
				}
				return false;
			}
		}

		public List<ContactItem> Emails
		{
			get
			{
				if (emails == null)
				{
					emails = new List<ContactItem>();
				}
				return emails;
			}
			set
			{
				emails = value;
			}
		}

		public List<ContactItem> Relateds
		{
			get
			{
				if (relateds == null)
				{
					relateds = new List<ContactItem>();
				}
				return relateds;
			}
			set
			{
				relateds = value;
			}
		}

		public List<ContactItem> URLs
		{
			get
			{
				if (urls == null)
				{
					urls = new List<ContactItem>();
				}
				return urls;
			}
			set
			{
				urls = value;
			}
		}

		public List<ContactItem> Dates
		{
			get
			{
				if (dates == null)
				{
					dates = new List<ContactItem>();
				}
				return dates;
			}
			set
			{
				dates = value;
			}
		}

		public List<AddressItem> Addresses
		{
			get
			{
				if (addresses == null)
				{
					addresses = new List<AddressItem>();
				}
				return addresses;
			}
			set
			{
				addresses = value;
			}
		}

		public List<IMItem> IMs
		{
			get
			{
				if (ims == null)
				{
					ims = new List<IMItem>();
				}
				return ims;
			}
			set
			{
				ims = value;
			}
		}

		public ChangeType ChangeType
		{
			get
			{
				return changeType;
			}
			set
			{
				changeType = value;
				// Any other value is only stored. Relateds, NickNameEx and NotesEx are not touched
				// in either case.
				if (changeType == ChangeType.Del || changeType == ChangeType.None)
				{
					// The removal must run before the loop below, because that loop overwrites
					// every item's Del mark with None, and the Delete calls would then find
					// nothing to remove.
					if (changeType == ChangeType.None)
					{
						Delete(Addresses);
						Delete(Dates);
						Delete(Emails);
						Delete(IMs);
						Delete(PhoneNumbers);
						Delete(URLs);
					}
					Change(Addresses, value);
					Change(Dates, value);
					Change(Emails, value);
					Change(IMs, value);
					Change(PhoneNumbers, value);
					Change(URLs, value);
				}
			}
		}

		public event EventHandler<ContactEventArgs> IdentifierChanged
		{
			add
			{
				// Each loop retries when another thread replaced the delegate between the read and
				// the compare-exchange, so concurrent adds or removes cannot drop one another's
				// handlers.
				EventHandler<ContactEventArgs> eventHandler = IdentifierChangedHandle;
				EventHandler<ContactEventArgs> eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler<ContactEventArgs> value2 = (EventHandler<ContactEventArgs>)Delegate.Combine(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange(ref IdentifierChangedHandle, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler<ContactEventArgs> eventHandler = IdentifierChangedHandle;
				EventHandler<ContactEventArgs> eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler<ContactEventArgs> value2 = (EventHandler<ContactEventArgs>)Delegate.Remove(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange(ref IdentifierChangedHandle, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}

		public Contact()
		{
			identifierBackup = "";
			name = "";
			pinYin = "";
			identifier = "";
			birthday = DateTime.MinValue;
			nickName = string.Empty;
			notes = string.Empty;
			changeType = ChangeType.None;
			// Writes the field directly, so the new GUID string replaces the "" set above without
			// raising IdentifierChanged.
			identifier = SubItem.NewGuidString();
			GroupCode = 1;
			GroupKey = "";
			IsGroup = false;
			PinYin = "";
		}

		/// <summary>
		/// Tests each phone value against the number with the Compare extension and stops at the
		/// first match. An empty phone list returns false.
		/// </summary>
		public bool Exists(string number)
		{
			foreach (ContactItem phoneNumber in PhoneNumbers)
			{
				if (phoneNumber.Value.Compare(number))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Does a substring test on each phone value. An empty number matches any existing phone,
		/// and a null number makes string.Contains throw ArgumentNullException.
		/// </summary>
		public bool Contains(string number)
		{
			foreach (ContactItem phoneNumber in PhoneNumbers)
			{
				if (phoneNumber.Value.Contains(number))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Matches are gathered first and removed afterwards, because removing items from a List
		/// while a foreach walks it throws InvalidOperationException. Each item is read as a
		/// BaseItem to check its ChangeType.
		/// </summary>
		private void Delete<T>(List<T> list)
		{
			List<T> list2 = new List<T>();
			foreach (T item in list)
			{
				if ((item as BaseItem).ChangeType == ChangeType.Del)
				{
					list2.Add(item);
				}
			}
			foreach (T item2 in list2)
			{
				list.Remove(item2);
			}
		}

		/// <summary>
		/// Sets the given ChangeType on each item of the list, reading each one as a BaseItem.
		/// </summary>
		private void Change<T>(List<T> list, ChangeType type)
		{
			foreach (T item in list)
			{
				(item as BaseItem).ChangeType = type;
			}
		}
	}
}
