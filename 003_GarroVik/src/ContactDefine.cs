namespace GarroVik
{
	/// <summary>
	/// The kinds of contact data rows that GarrovikContact reads from the phone, one for each
	/// mimetype it parses.
	/// </summary>
	public static class ContactDefine
	{
		public enum ItemKind
		{
			NamePhone,
			NameEmail,
			NameIm,
			NameDate,
			NameRelated,
			NameWebsite,
			NameNickname,
			NameNote,
			NameOrganization,
			NameAddress
		}
	}
}
