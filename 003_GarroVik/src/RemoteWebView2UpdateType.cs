/*
 * Gives int codes for the kind of update being reported; as consts they are compiled into callers,
 * so changes need callers rebuilt.
 */
namespace GarroVik
{
    public struct RemoteWebView2UpdateType
    {
        public const int Capture = 1;
        public const int State = 2;
        public const int Codec = 3;
        public const int Resolution = 4;
        public const int Others = 5;
        /// <summary>
        /// Capture stream events use 21 to 23, apart from the general kinds 1 to 5.
        /// </summary>
        public const int CaptureStreamSdpReady = 21;
        public const int CaptureStreamStopped = 22;
        public const int CaptureStreamRuntimeError = 23;
    }
}
