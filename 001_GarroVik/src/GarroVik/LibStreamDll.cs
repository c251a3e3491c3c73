/*
 * Binds the native libstreaming library through P/Invoke: it declares callback delegate types that
 * the native side can call, plus Cdecl entry points. Every entry point takes the target string
 * first. DoStreams receives three JSON strings, a level and a pointer, and each of the other calls
 * acts on a target named by that same string.
 */
using System;
using System.Runtime.InteropServices;

namespace GarroVik
{
    /// <summary>
    /// Each callback type carries UnmanagedFunctionPointer with Cdecl so an instance can be
    /// marshalled to a native function pointer. Such an instance must stay referenced from managed
    /// code while the library can still call it, or the garbage collector may reclaim it.
    /// </summary>
    public static class LibStreamDll
    {
        //libstreaming动态库定义，连接远程音视频服务

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void multimedia_callback_t(string targetID, IntPtr bmp_buffer, Int32 width, Int32 height,
            Int32 video_rotation);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void audiotrack_callback_t(string target, IntPtr audio_data, Int32 bits_per_sample, Int32 sample_rate,
            Int32 number_of_channels, Int32 number_of_frames);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void datamessage_callback_t(string target, string msg);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void resolution_callback_t(string targetID, Int32 width, Int32 height,Int32 halfWidth,Int32 halfHeight);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void full_over_callback_t(string target, int overstate);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void trace_callback_t(string targetID, int level, string msg);

        /// <summary>
        /// The report arrives as a raw IntPtr with an int length, so reading it takes Marshal calls
        /// bounded by that length.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void statcomplete_callback_t(string targetID, IntPtr report, int length);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void iceconnectionchange_callback_t(string targetID, int state);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void mqtt_failture_callback_t(string target, int status, string msg);

        /// <summary>
        /// The library path is a literal that repeats ResourcesFileKey.Streaming_Lib_Path, so
        /// moving the file means editing every DllImport here and that constant. SetLastError lets
        /// callers read the native error code through Marshal after a call.
        /// </summary>
        [DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DoStreams(string target, string topicJsons, string mqttJsons,
            string rtcJsons, int level, IntPtr ptrWorks);

        [DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DoDispose(string target);

        [DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DoStats(string target);

        /// <summary>
        /// Declared unsafe with a byte pointer, so callers need an unsafe context and must keep the
        /// buffer pinned, for example with fixed, for the whole call; length is a 64-bit count.
        /// </summary>
        [DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void DoSendDataChannel(string target, byte* datas, Int64 length);

        [DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DoPlayChange(string target, Int32 enabled);

        [DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DoSetAudioPlayout(string target, Int32 enabled);

        [DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DoSetAudioRecording(string target, Int32 enabled);

        [DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DoSetResolutionFrame(string target, int width, int height, int rate, int mode);

        [DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DoSetMicrophoneMute(string target, int muted);
    }
}
