namespace GarroVik
{
	/// <summary>
	/// Names for the kinds of the phone's contact rows, one for each mimetype that GarrovikContact
	/// reads into a contact.
	/// </summary>
	public static class ContactDefine
	{
		public enum ItemKind
		{
			NamePhone,
			NameEmail,
			NameAddress,
			NameIm,
			NameOrganization,
			NameNickname,
			NameNote,
			NameWebsite,
			NameDate,
			NameRelated
		}
	}
}
