/*
 * Tracks whether the device has a usable network route and which IP address it holds, through one
 * shared instance. The first read of ShareInstance builds it, reads the starting address and
 * flags, and schedules a reachability watch on the any-address. Each change notification then
 * updates the address and the connected flag before raising the matching events, so handlers read
 * fresh values.
 */
using System;
using System.Net;
using Mono.Data.Sqlite;
using SystemConfiguration;
namespace SeldeVia
{
    public class SCNetworkReachability
    {
        static object locker = new object();
        bool isNetworkConnected;
        SystemConfiguration.NetworkReachability networkReachability;
        static SCNetworkReachability _scnetworkReachability = null;
        string ipAddress;

        public event EventHandler NetworkConnectChange;

        public event EventHandler IpAddressChanged;
        public static SCNetworkReachability ShareInstance
        {
            get
            {
                // The lock keeps two threads from each building an instance and scheduling a
                // second watch.
                lock (locker)
                {
                    if (_scnetworkReachability == null)
                    {
                        _scnetworkReachability = new SCNetworkReachability();
                    }

                }
                return _scnetworkReachability;
            }

        }


        SCNetworkReachability()
        {
            ipAddress = Common.GetIPAddress();
            this.NetworkConnectChange = (a, b) => { };
            networkReachability = new SystemConfiguration.NetworkReachability(System.Net.IPAddress.Any);
            networkReachability.SetNotification(Reachability_Changed);
            networkReachability.Schedule();
            NetworkReachabilityFlags flags;
            networkReachability.TryGetFlags(out flags);
            setNetworkConnectFlag(flags);
           
        }




        public bool IsNetworkConnected
        {
            get
            {
                return isNetworkConnected;
            }


        }

        void setNetworkConnectFlag(NetworkReachabilityFlags flags)
        {
            // Connected needs both conditions: Reachable with ConnectionRequired also set counts
            // as not connected.
            if (flags.HasFlag(NetworkReachabilityFlags.Reachable) && !flags.HasFlag(NetworkReachabilityFlags.ConnectionRequired))
            {
                isNetworkConnected = true;
            }
            else
            {
                isNetworkConnected = false;
            }
        }

        void Reachability_Changed(NetworkReachabilityFlags flags)
        {
            var ip = Common.GetIPAddress();
            // The address event fires only for a non-empty address that differs ignoring case; an
            // empty reading keeps the old address.
            if (!string.IsNullOrEmpty(ip) && String.Compare(ipAddress, ip, true) != 0)
            {
                ipAddress = ip;
                IpAddressChanged?.Invoke(this, EventArgs.Empty);
            }
            setNetworkConnectFlag(flags);
            // Raised on every notification, even when the connected value has not changed.
            NetworkConnectChange?.Invoke(this, EventArgs.Empty);
        }


    }
}
