namespace GarroVik
{
	/// <summary>
	/// The date types that the phone sends in an event row's label (Android's ContactsContract
	/// Event.TYPE_* values).
	/// </summary>
	public static class EventDefine
	{
		public enum EventType
		{
			Custom = 0,
			Anniversary = 1,
			Other = 2,
			Birthday = 3
		}
	}
}
