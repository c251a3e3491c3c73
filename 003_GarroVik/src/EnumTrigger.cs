namespace GarroVik
{
	/// <summary>
	/// Who starts a send: ACTIVE, this desktop on its own.
	/// </summary>
	public enum EnumTrigger
	{
		ACTIVE
	}
}
