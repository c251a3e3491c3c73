namespace GarroVik
{
	public static class Constants
	{
		// The folder in the user's home where adb keeps its settings, and its list of the USB
		// vendor ids that it looks for.
		public const string DotAndroidFolder = ".android";
		public const string ADBIniFile = "adb_usb.ini";
	}
}
