using System.Collections.Generic;

namespace GarroVik
{
    /// <summary>
    /// 每个设备的投屏连接统计
    /// </summary>
    public class RTCStatistics
    {
        private static readonly Dictionary<string, RTCStatistics> _instances = new Dictionary<string, RTCStatistics>();

        /// <summary>
        /// 当前使用的信令通道
        /// </summary>
        public static RTCSignalType SignalType = RTCSignalType.mqtt;

        public long ErrCode { get; set; }

        public static RTCStatistics Instance(AirDevice dev)
        {
            lock (_instances)
            {
                RTCStatistics statistics;
                if (!_instances.TryGetValue(dev.DeviceID, out statistics))
                {
                    statistics = new RTCStatistics();
                    _instances[dev.DeviceID] = statistics;
                }
                return statistics;
            }
        }
    }
}
