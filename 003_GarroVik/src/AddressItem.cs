/*
 * Holds one postal address as separate string parts (street, city, province, region, postal code,
 * country and so on) together with a whole-address string and a flag, on top of LabelItem. Each
 * part is a plain get/set property over its own field, with no checks or derived values, so
 * callers decide how the parts and the Address string relate.
 */
namespace GarroVik
{
	public class AddressItem : LabelItem
	{
		private string city;

		private string country;

		private string countryCode;

		private string postalCode;

		private string province;

		private string street;

		private string postOffice;

		private string neighborhood;

		private string region;

		private bool isSimple;

		private string address;

		public string City
		{
			get
			{
				return city;
			}
			set
			{
				city = value;
			}
		}

		public string Country
		{
			get
			{
				return country;
			}
			set
			{
				country = value;
			}
		}

		public string CountryCode
		{
			get
			{
				return countryCode;
			}
			set
			{
				countryCode = value;
			}
		}

		public string PostalCode
		{
			get
			{
				return postalCode;
			}
			set
			{
				postalCode = value;
			}
		}

		public string Province
		{
			get
			{
				return province;
			}
			set
			{
				province = value;
			}
		}

		public string Street
		{
			get
			{
				return street;
			}
			set
			{
				street = value;
			}
		}

		/// <summary>
		/// PostBox reads and writes the postOffice field, so code that uses the field inside this
		/// class and code that uses the property see the same value.
		/// </summary>
		public string PostBox
		{
			get
			{
				return postOffice;
			}
			set
			{
				postOffice = value;
			}
		}

		public string Neighborhood
		{
			get
			{
				return neighborhood;
			}
			set
			{
				neighborhood = value;
			}
		}

		public string Region
		{
			get
			{
				return region;
			}
			set
			{
				region = value;
			}
		}

		public bool IsSimple
		{
			get
			{
				return isSimple;
			}
			set
			{
				isSimple = value;
			}
		}

		public string Address
		{
			get
			{
				return address;
			}
			set
			{
				address = value;
			}
		}

		/// <summary>
		/// Every string field starts empty, so the getters return "" rather than null until a
		/// caller stores null. isSimple is not set here and so starts false.
		/// </summary>
		public AddressItem()
		{
			city = string.Empty;
			country = string.Empty;
			countryCode = string.Empty;
			postalCode = string.Empty;
			province = string.Empty;
			street = string.Empty;
			postOffice = string.Empty;
			neighborhood = string.Empty;
			region = string.Empty;
			address = string.Empty;
		}
	}
}
