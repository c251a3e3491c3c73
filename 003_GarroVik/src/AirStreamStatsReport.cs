/*
 * Holds one stream's transport and media statistics as a plain struct that can be marshaled to or
 * from native code with its fields kept in declared order.
 */
using System.Runtime.InteropServices;

namespace GarroVik {
    /// <summary>
    /// Sequential layout ties the native memory layout to field order, so reordering, inserting or
    /// retyping fields changes it; CharSet.Auto lets the runtime choose the string encoding for
    /// each platform.
    /// </summary>
    [StructLayout (LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct AirStreamStatsReport {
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
