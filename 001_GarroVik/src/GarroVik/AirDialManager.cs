/*
 * Keeps one shared instance that caches a DialViewController per AirDevice, so callers asking for
 * the same device get the same controller. Shares builds the instance on first use, and the
 * constructor registers it with EventBus. GetItem finds or creates a controller under a lock on
 * the list, and Remove takes a controller out of the list and disposes it. Dispose reruns itself
 * on the main thread, unregisters, disposes every cached controller and clears the static
 * instance, so the next Shares call builds a fresh manager.
 */
using System;
using System.Collections.Generic;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// Air dial manager.
    /// </summary>
    public class AirDialManager : NSObject
    {
        /// <summary>
        /// Static lock that guards singleton creation, since no instance exists yet to lock on.
        /// </summary>
        static readonly object _locker = new object();
        /// <summary>
        /// Cached controllers, one per device; Remove and GetItem lock on this list itself.
        /// </summary>
        readonly List<DialViewController> _lstCloud;

        static AirDialManager _manager;

        public static AirDialManager Shares
        {
            get
            {
                // The outer check skips the lock once the instance exists; the inner check stops
                // two threads that both passed it from each building a manager.
                if (_manager == null)
                {
                    lock (_locker)
                    {
                        if (_manager == null)
                        {
                            _manager = new AirDialManager();
                        }
                    }
                }
                return _manager;
            }
        }

        AirDialManager()
        {
            _lstCloud = new List<DialViewController>();
            // Undone by the Unregister call in Dispose.
            EventBus.Shares.Register(this);
        }

        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
            // Off the main thread, Dispose posts itself to the main thread and returns, so the
            // teardown body runs only there.
            if (!NSThread.IsMain)
            {
                InvokeOnMainThread(Dispose);
                return;
            }
            EventBus.Shares.Unregister(this);
            if (_lstCloud != null && _lstCloud.Count > 0)
            {
                foreach (var item in _lstCloud)
                {
                    item.Dispose();
                }
                lock (_lstCloud)
                {
                    _lstCloud.Clear();
                }
            }
            // Clearing the static field lets Shares create a new manager after this one is
            // disposed.
            _manager = null;
            base.Dispose();
        }

        public void Remove(string deviceId)
        {
            try
            {
                if (_lstCloud != null)
                {
                    lock (_lstCloud)
                    {
                        // Entries whose Device equals the given id; null entries are skipped.
                        var conn = _lstCloud.Find(aa => aa != null && aa.Device.Equals(deviceId));
                        if (conn != null)
                        {
                            // RemoveAll drops every matching entry, and the first match found is
                            // the one disposed.
                            _lstCloud.RemoveAll(aa => aa != null && aa.Device.Equals(deviceId));
                            conn.Dispose();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so Remove never throws to its caller.
                Log.Warning(e, "AirCloudManager.Remove");
            }
        }

        public DialViewController GetItem(AirDevice dev)
        {
            DialViewController item = null;
            lock (_lstCloud)
            {
                try
                {
					item = _lstCloud.Find(aa => aa != null && aa.Device.Equals(dev));
                }
                catch (Exception e)
                {
					// A failed lookup is only logged; item stays null and a new controller is
					// created below.
					Log.Information("AirCloudManager.GetItem->{0}", e.ToString());
                }
                // When no controller matches, one is created and cached, so later calls with the
                // same device return it.
                if (item == null)
                {
					item = new DialViewController (dev);
                    _lstCloud.Add(item);
                }
            }
            return item;
        }
    }
}
