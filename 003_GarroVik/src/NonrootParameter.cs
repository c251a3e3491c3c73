using SeldeVia;

namespace GarroVik
{
    /// <summary>
    /// Plain holder of a timestamp and two ports. The setters accept any int, including zero or
    /// negative values, without checks.
    /// </summary>
    public class NonrootParameter
    {
        int timestamp;
        /// <summary>
        /// 时间戳
        /// </summary>
        /// <value>The timestamp.</value>
        public int Timestamp {
            get { return timestamp; }
            set { timestamp = value; }
        }

        int globalPort;
        /// <summary>
        /// 全局端口
        /// </summary>
        /// <value>The server port.</value>
        public int GlobalPort {
            get { return globalPort; }
            set { globalPort = value; }
        }

        int localPort;
        /// <summary>
        /// 本地端口
        /// </summary>
        /// <value>The local port.</value>
        public int LocalPort {
            get { return localPort; }
            set { localPort = value; }
        }
    }
}
