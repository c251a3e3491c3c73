namespace GarroVik
{
	/// <summary>
	/// The app's localized strings by key, looked up through LocalizationExtensions.LocalString.
	/// </summary>
	public class Locale
	{
		public static Locale Instance { get; } = new Locale();

		public string this[string key]
		{
			get { return key.LocalString(); }
		}
	}
}
