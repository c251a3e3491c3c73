/*
 * Tracks, as a process-wide singleton, whether the device has a usable network connection. The
 * private constructor registers a callback with the platform reachability API for any address and
 * schedules it. It then reads the current flags once, so IsNetworkConnected is valid before any
 * change arrives. Each later notification recomputes the flag and then raises
 * NetworkConnectChange.
 */
using System;
using System.Linq;
using SystemConfiguration;
using System.Net;

namespace quameVik.CoreFoundation
{
    public class SCNetworkReachability
    {
        private bool _isConnected;
        private NetworkReachability _networkReachability;
        private SCNetworkReachability()
        {
            _networkReachability = new NetworkReachability(IPAddress.Any);

            _networkReachability.SetNotification((flags) =>
            {
                UpdateReachability(flags);
            });

            _networkReachability.Schedule();

            NetworkReachabilityFlags flags;
            _networkReachability.TryGetFlags(out flags);

            checkNetworkReachabilityFlags(flags);
        }

        /// <summary>
        /// Starts with an empty delegate, so raising the event with no subscribers does nothing.
        /// </summary>
        public event EventHandler NetworkConnectChange = delegate { };

        private static object _locker = new object();
        private static SCNetworkReachability _instance = null;

        /// <summary>
        /// The lock ensures that concurrent first calls build only one instance.
        /// </summary>
        public static SCNetworkReachability GetInstance()
        {
            lock (_locker)
            {
                if (_instance == null)
                {
                    _instance = new SCNetworkReachability();
                }
            }

            return _instance;
        }

        public bool IsNetworkConnected
        {
            get
            {
                return _isConnected;
            }
        }

        /// <summary>
        /// Connected means Reachable is set and ConnectionRequired is not. A reachable target that
        /// still needs a connection to be brought up counts as disconnected.
        /// </summary>
        private void checkNetworkReachabilityFlags(NetworkReachabilityFlags flags)
        {
            if (flags.HasFlag(NetworkReachabilityFlags.Reachable) && !flags.HasFlag(NetworkReachabilityFlags.ConnectionRequired))
            {
                _isConnected = true;
            }
            else
            {
                _isConnected = false;
            }

            
        }

        private void UpdateReachability(NetworkReachabilityFlags flags)
        {
            checkNetworkReachabilityFlags(flags);
            
            if (NetworkConnectChange != null)
                NetworkConnectChange(this, EventArgs.Empty);
        }
    }
}
