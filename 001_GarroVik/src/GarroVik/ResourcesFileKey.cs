/*
 * Relative paths to bundled resources: the streaming library, helper scripts, a sound file, ffmpeg
 * and a USB detection tool, each held as a const string.
 */
namespace GarroVik
{
    public struct ResourcesFileKey
    {
        /// <summary>
        /// This is the same string as the DllImport path in LibStreamDll, where attribute arguments
        /// are literals, so the two must change together.
        /// </summary>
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
