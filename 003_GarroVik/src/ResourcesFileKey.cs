/*
 * Holds the relative paths of bundled resources: the streaming library, helper scripts and
 * executables, and a sound file. They are const, so they can be used in attribute arguments, such
 * as the DllImport attributes in LibStreamDll, which accept only constant expressions.
 */
namespace GarroVik
{
	public struct ResourcesFileKey
	{ 
		public const string Streaming_Lib_Path = "../Resources/Frameworks/libstreaming.dylib";
		public const string Adb_Path = "../Resources/Script/adb";
		public const string Garrovik_Path = "../Resources/Script/garrovik";
		public const string GetPort_Path = "../Resources/Script/getport";
		public const string GetSerials_Path = "../Resources/Script/getSerials.sh";
		public const string Killadb_Path = "../Resources/Script/killadb.sh";
		public const string KillAirMirror_Path = "../Resources/Script/killAirMirror.sh";
		public const string KillStreamMirror_Path = "../Resources/Script/killStreamingMirror.sh";
		public const string StartAirMirror_Path = "../Resources/Script/startAirMirror.sh";
		public const string Message_Path = "../Resources/Sound/Message.wav";
		public const string Ffmpeg_Path = "../Resources/Frameworks/ffmpeg";
		public const string DetectUSBDevices_Path = "../Resources/Frameworks/DetectUSBDevices";
	}

}
