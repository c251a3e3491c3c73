using System;
using System.Collections.Generic;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// Process-wide cache of the SMS groups the SMS screen has loaded, one AirSMSGroups per
    /// device, so switching devices shows what was already fetched.
    /// </summary>
    public class AirSMSManager
    {
        static AirSMSManager _instance;
        static readonly object _locker = new object();

        public static AirSMSManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_locker)
                    {
                        if (_instance == null)
                        {
                            _instance = new AirSMSManager();
                        }
                    }
                }
                return _instance;
            }
        }

        readonly List<AirSMSGroups> _lstItems = new List<AirSMSGroups>();

        /// <summary>
        /// The device's cached groups. When none are cached, create gives a new empty cache for
        /// the device, otherwise null.
        /// </summary>
        public AirSMSGroups GetItem(AirDevice dev, bool create)
        {
            AirSMSGroups item = null;
            lock (_lstItems)
            {
                item = _lstItems.Find(aa => aa != null && aa.Device.Equals(dev));
                if (item == null && create)
                {
                    item = new AirSMSGroups(dev);
                    _lstItems.Add(item);
                }
            }
            return item;
        }

        /// <summary>
        /// Drops the device's cached groups, so the next GetItem starts from the first page.
        /// </summary>
        public void Remove(string deviceId)
        {
            try
            {
                lock (_lstItems)
                {
                    var items = _lstItems.FindAll(aa => aa != null && aa.Device.Equals(deviceId));
                    _lstItems.RemoveAll(aa => aa != null && aa.Device.Equals(deviceId));
                    items.ForEach(aa => aa.Dispose());
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSMSManager.Remove");
            }
        }

        /// <summary>
        /// Drops every cached group; the next Instance access builds a new cache.
        /// </summary>
        public void Dispose()
        {
            lock (_lstItems)
            {
                _lstItems.ForEach(aa => aa.Dispose());
                _lstItems.Clear();
            }
            _instance = null;
        }
    }
}
