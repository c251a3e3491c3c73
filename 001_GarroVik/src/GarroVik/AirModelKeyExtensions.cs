namespace GarroVik
{
	/// <summary>
	/// The JSON keys of the push messages AirSocket sends (AirModelKey.ToKey("pid")); a key is
	/// sent under its own name.
	/// </summary>
	public static class AirModelKeyExtensions
	{
		public static string ToKey(this AirModelKey modelKey, string key)
		{
			return key;
		}
	}
}
