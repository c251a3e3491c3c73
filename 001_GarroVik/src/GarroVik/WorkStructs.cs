/*
 * Holds eight LibStreamDll callback delegates in one struct, covering video, audio, data messages,
 * stats, failure, ICE change, resolution and completion.
 */
using System.Runtime.InteropServices;

namespace GarroVik
{
	/// <summary>
	/// Sequential layout keeps the fields in declaration order when the struct is marshalled, so
	/// reordering them changes the layout that native code sees.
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
	
}
