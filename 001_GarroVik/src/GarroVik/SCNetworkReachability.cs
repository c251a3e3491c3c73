/*
 * Tracks whether the network is reachable and whether the local IP address has changed, through
 * one shared instance. The constructor watches reachability for any address on the creating
 * thread's run loop and reads the first flags at once. Each system callback checks the IP address,
 * raising IpAddressChanged when it differs, recomputes the connected flag and then raises
 * NetworkConnectChange.
 */
using System;
using System.Net;
using CoreFoundation;
using SystemConfiguration;

namespace GarroVik
{
    public class SCNetworkReachability
    {

        static readonly object _locker = new object();

        static SCNetworkReachability _instance = null;
        public static SCNetworkReachability ShareInstance { get { return Shares; } }

        public static SCNetworkReachability Shares
        {
            get
            {
                // The lock is taken on every read, so at most one instance is built.
                lock (_locker)
                {
                    if (_instance == null)
                    {
                        _instance = new SCNetworkReachability();
                    }
                }
                return _instance;
            }
        }

        NetworkReachability _networkReachability;

        /// <summary>
        /// IP address at creation time; it is the baseline that UpdateReachability compares
        /// against.
        /// </summary>
        string _strIpAddress = SeldeVia.Common.GetIPAddress();

		/// <summary>
		/// The empty handler keeps the event from being null.
		/// </summary>
		public event EventHandler NetworkConnectChange = delegate { };
		public event EventHandler IpAddressChanged;

		bool _isConnected =false;
		SCNetworkReachability()
		{   
			_networkReachability = new NetworkReachability(IPAddress.Any);
            _networkReachability.SetNotification(UpdateReachability);
            // Callbacks are delivered through the run loop of the thread that first touched
            // Shares.
            _networkReachability.Schedule(CFRunLoop.Current, CFRunLoop.ModeDefault);
            NetworkReachabilityFlags flags;
			_networkReachability.TryGetFlags(out flags);
			checkNetworkReachabilityFlags(flags, "SCNetworkReachability");
        }

		public bool NetworkIsConnected {
			get {
				return _isConnected;
			}
			set {
				// The event is raised only when the value actually changes.
				if (_isConnected != value) {
					_isConnected = value;
					NetworkConnectChange?.Invoke (this, EventArgs.Empty);
				}
			}
		}

		void checkNetworkReachabilityFlags (NetworkReachabilityFlags flags, string fromModule)
		{
			// Connected means reachable without an extra connection step. The field is written
			// directly, so the setter's event is not raised here.
			if (flags.HasFlag (NetworkReachabilityFlags.Reachable) && !flags.HasFlag (NetworkReachabilityFlags.ConnectionRequired)) {
				_isConnected = true;
			} else {
				_isConnected = false;
			}
			Log.Information ("checkNetworkReachabilityFlags->{0}, from: {1}", flags, fromModule);
		}

		void UpdateReachability (NetworkReachabilityFlags flags)
		{
			var temp = SeldeVia.Common.GetIPAddress ();
			// An empty new address is ignored; the comparison ignores case.
			if (temp.IsNotEmpty () && string.Compare (_strIpAddress, temp, true) != 0) {
				_strIpAddress = temp;
				IpAddressChanged?.Invoke (this, EventArgs.Empty);
			}

			checkNetworkReachabilityFlags (flags, "UpdateReachability");
			// Raised on every callback, even when the connected state did not change.
			NetworkConnectChange?.Invoke (this, EventArgs.Empty);
		}
    }
}
