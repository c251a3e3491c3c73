namespace GarroVik.AppMsg
{
	/// <summary>
	/// Localization keys of the call messages; no strings file holds them, so each key is its name.
	/// </summary>
	public static class LcKey
	{
		public const string HiddenContact = "HiddenContact";
		public const string Unkonwn = "Unkonwn";
	}
}
