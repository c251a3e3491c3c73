namespace GarroVik
{
	// Summary:
	//     Specifies all item types supported by the Contacts framework.
	public enum ItemType
	{
		// Summary:
		//     Specifies the main item type.
		Main = 0,
		//
		// Summary:
		//     Specifies the address item type.
		Address = 1,
		//
		// Summary:
		//     Specifies the IM item type.
		IM = 2,
		//
		// Summary:
		//     Specifies the email item type.
		Email = 3,
		//
		// Summary:
		//     Specifies the phone number item type.
		PhoneNumber = 4,
		//
		// Summary:
		//     Specifies the URL item type.
		URL = 5,
		//
		// Summary:
		//     Specifies the birthday item type.
		Birthday = 6,
		//
		// Summary:
		//     Specifies the date item type. This is equal to calendar events.
		Date = 7,
		//
		// Summary:
		//     Specifies the note item type.
		Note = 8,
		//
		// Summary:
		//     Specifies the related person item type.
		Related = 9,
		//
		// Summary:
		//     Indicates that no item type has been assigned.
		None = 10
	}
}
