/*
 * Binds the native streaming library at ResourcesFileKey.Streaming_Lib_Path through P/Invoke and
 * declares the cdecl callback types that the library calls back into. DoStreams receives the
 * callbacks as ptrWorks, a pointer to a WorkStructs in unmanaged memory. The other Do* entry
 * points each take the same kind of target string, and each works on the stream that string names.
 */
using System;
using System.Runtime.InteropServices;

namespace GarroVik
{

	/// <summary>
	/// With sequential layout, the field order is the native struct's layout, so reordering or
	/// adding fields shifts every pointer that comes after. The delegates must stay referenced from
	/// managed code while native code may still call them, because the marshaller does not keep
	/// them alive.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public struct WorkStructs
	{
		public LibStreamDll.multimedia_callback_t remote_video_cbk;
		public LibStreamDll.datamessage_callback_t data_msg_cbk;
		public LibStreamDll.statcomplete_callback_t stat_cbk;
		public LibStreamDll.mqtt_failture_callback_t failure_cbk;
		public LibStreamDll.iceconnectionchange_callback_t icechange_cbk;
		public LibStreamDll.resolution_callback_t frame_cbk;
		public LibStreamDll.audiotrack_callback_t remote_audio_cbk;

		public LibStreamDll.full_over_callback_t over_cbk;
	}

	public static class LibStreamDll
	{
		/// <summary>
		/// The other delegates here share this Cdecl convention. bmp_buffer points to unmanaged
		/// memory, which is read through Marshal.Copy or unsafe code.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void multimedia_callback_t(string targetID, IntPtr bmp_buffer, int width, int height, int video_rotation);


		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void datamessage_callback_t(string target, String msg);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void statcomplete_callback_t(string targetID, IntPtr report, Int32 length);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void mqtt_failture_callback_t(string target, Int32 status, string msg);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void iceconnectionchange_callback_t(string targetID, int state);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void resolution_callback_t(string targetID, int width, int height, int halfWidth, int halfHeight);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void audiotrack_callback_t(string target, IntPtr audio_data, int bits_per_sample, int sample_rate, int number_of_channels, int number_of_frames);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void full_over_callback_t(string target, int overstate);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void trace_callback_t(string targetID, int level, string msg);

		#region inner apis
		/// <summary>
		/// SetLastError lets callers read the native error code with Marshal.GetLastWin32Error
		/// right after a call.
		/// </summary>
		[DllImport(ResourcesFileKey.Streaming_Lib_Path, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void DoStreams(
			 string target,
			 string topicJsons,
			 string mqttJsons,
			 string rtcJsons,
			 Int32 level,
			 IntPtr ptrWorks);

		[DllImport(ResourcesFileKey.Streaming_Lib_Path, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void DoDispose(string target);

		[DllImport(ResourcesFileKey.Streaming_Lib_Path, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void DoStats(string target);

		/// <summary>
		/// The datas buffer must stay pinned, for example with a fixed statement, for the whole
		/// call, and length is passed alongside as a long; calling this needs unsafe code enabled.
		/// </summary>
		[DllImport(ResourcesFileKey.Streaming_Lib_Path, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public unsafe static extern void DoSendDataChannel(string target, byte* datas, long length);

		/// <summary>
		/// Flags are passed as int, so callers convert any bool themselves.
		/// </summary>
		[DllImport(ResourcesFileKey.Streaming_Lib_Path, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void DoPlayChange(string target, int enabled);

		[DllImport(ResourcesFileKey.Streaming_Lib_Path, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void DoSetAudioPlayout(string target, int enabled);

		[DllImport(ResourcesFileKey.Streaming_Lib_Path, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void DoSetAudioRecording(string target, int enabled);

		[DllImport(ResourcesFileKey.Streaming_Lib_Path, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void DoSetResolutionFrame(string target, int width, int height, int rate, int mode);

		[DllImport(ResourcesFileKey.Streaming_Lib_Path, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void DoSetMicrophoneMute(string target, int muted);
		#endregion

	}
}
