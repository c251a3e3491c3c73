/*
 * Holds one sample of stream statistics as a struct laid out for native interop, carrying
 * counters, frame sizes, codec and local and remote candidate strings.
 */
using System.Runtime.InteropServices;

namespace GarroVik
{
	/// <summary>
	/// Sequential layout keeps fields in declared order when marshaled, so reordering them changes
	/// the native layout; CharSet.Auto marshals the strings as Unicode on current Windows.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public struct AirStreamStatsReport
	{
		public double last_packet_received_timestamp;
		public double jitter;
		public long timestamp_us;
		public ulong bytes_sent;
		public ulong bytes_received;
		public uint packets_lost;
		public uint packets_received;
		public uint frame_width;
		public uint frame_height;
		public uint frames_received;
		public uint frames_decoded;
		public uint clock_rate;
		public string codec_mimeType;
		public string kind;
		public string local_ip;
		public string local_candidateType;
		public string local_protocol;
		public string remote_ip;
		public string remote_candidateType;
		public string remote_protocol;
	}
}
