/*
 * Extends ContactItem with organization details. The inherited Value holds the company name, which
 * Contact exposes as CompanyName, and Title and Department back Contact's JobTitle and Department.
 * The other fields are reached only through Contact.Organization.
 */
namespace GarroVik
{
	public class OrganizationItem : ContactItem
	{
		private string title;

		private string department;

		private string jobDescription;

		private string symbol;

		private string phoneticName;

		private string officeLocation;

		private string phoneticNameStyle;

		public string Title
		{
			get
			{
				return title;
			}
			set
			{
				title = value;
			}
		}

		public string Department
		{
			get
			{
				return department;
			}
			set
			{
				department = value;
			}
		}

		public string JobDescription
		{
			get
			{
				return jobDescription;
			}
			set
			{
				jobDescription = value;
			}
		}

		public string Symbol
		{
			get
			{
				return symbol;
			}
			set
			{
				symbol = value;
			}
		}

		public string PhoneticName
		{
			get
			{
				return phoneticName;
			}
			set
			{
				phoneticName = value;
			}
		}

		public string OfficeLocation
		{
			get
			{
				return officeLocation;
			}
			set
			{
				officeLocation = value;
			}
		}

		public string PhoneticNameStyle
		{
			get
			{
				return phoneticNameStyle;
			}
			set
			{
				phoneticNameStyle = value;
			}
		}

		/// <summary>
		/// All seven string fields start empty, so none of them reads as null on a new item.
		/// Contact creates one of these on the first write to CompanyName, Department or JobTitle.
		/// </summary>
		public OrganizationItem()
		{
			title = string.Empty;
			department = string.Empty;
			jobDescription = string.Empty;
			symbol = string.Empty;
			phoneticName = string.Empty;
			officeLocation = string.Empty;
			phoneticNameStyle = string.Empty;
		}
	}
}
