namespace GarroVik
{
	/// <summary>
	/// adb's settings under the home folder: ~/.android/adb_usb.ini lists the extra USB vendor ids.
	/// </summary>
	public static class Constants
	{
		public const string DotAndroidFolder = ".android";
		public const string ADBIniFile = "adb_usb.ini";
	}
}
