namespace GarroVik
{
	/// <summary>
	/// The relation types that the phone sends in a relation row's label (Android's
	/// ContactsContract Relation.TYPE_* values).
	/// </summary>
	public static class RelationDefine
	{
		public enum RelationType
		{
			Custom = 0,
			Assistant = 1,
			Brother = 2,
			Child = 3,
			DomesticPartner = 4,
			Father = 5,
			Friend = 6,
			Manager = 7,
			Mother = 8,
			Parent = 9,
			Partner = 10,
			ReferredBy = 11,
			Relative = 12,
			Sister = 13,
			Spouse = 14
		}
	}
}
