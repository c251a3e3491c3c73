/*
 * Holds the parts of a person's name and their phonetic forms as plain strings, on top of
 * LabelItem. Contact forwards FirstName, LastName, MiddleName, Prefix, Suffix and the pinyin
 * properties to these fields, and it reads DisplayName first when it builds ToString and the photo
 * cache key.
 */
namespace GarroVik
{
	public class NameItem : LabelItem
	{
		private string displayName;

		private string givenName;

		private string familyName;

		private string prefix;

		private string middleName;

		private string suffix;

		private string phoneticGivenName;

		private string phoneticMiddleName;

		private string phoneticFamilyName;

		/// <summary>
		/// Contact.IsEmptyName does not look at this value, so a contact that has only a display
		/// name still counts as unnamed.
		/// </summary>
		public string DisplayName
		{
			get
			{
				return displayName;
			}
			set
			{
				displayName = value;
			}
		}

		public string GivenName
		{
			get
			{
				return givenName;
			}
			set
			{
				givenName = value;
			}
		}

		public string FamilyName
		{
			get
			{
				return familyName;
			}
			set
			{
				familyName = value;
			}
		}

		public string Prefix
		{
			get
			{
				return prefix;
			}
			set
			{
				prefix = value;
			}
		}

		public string MiddleName
		{
			get
			{
				return middleName;
			}
			set
			{
				middleName = value;
			}
		}

		public string Suffix
		{
			get
			{
				return suffix;
			}
			set
			{
				suffix = value;
			}
		}

		public string PhoneticGivenName
		{
			get
			{
				return phoneticGivenName;
			}
			set
			{
				phoneticGivenName = value;
			}
		}

		public string PhoneticMiddleName
		{
			get
			{
				return phoneticMiddleName;
			}
			set
			{
				phoneticMiddleName = value;
			}
		}

		public string PhoneticFamilyName
		{
			get
			{
				return phoneticFamilyName;
			}
			set
			{
				phoneticFamilyName = value;
			}
		}

		/// <summary>
		/// Every field starts empty, so Contact's forwarding getters return "" until a caller
		/// stores null.
		/// </summary>
		public NameItem()
		{
			displayName = string.Empty;
			givenName = string.Empty;
			familyName = string.Empty;
			prefix = string.Empty;
			middleName = string.Empty;
			suffix = string.Empty;
			phoneticGivenName = string.Empty;
			phoneticMiddleName = string.Empty;
			phoneticFamilyName = string.Empty;
		}
	}
}
