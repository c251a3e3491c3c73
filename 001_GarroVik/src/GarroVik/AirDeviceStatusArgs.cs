/*
 * Carries a device change to event handlers. Each constructor fills a different subset: a status
 * change sets Status, and a property change sets PropertyName, optionally with IsForTipCount or an
 * integer Value. Fields a constructor does not set keep their defaults: null, false, 0 or the
 * enum's zero value. No constructor sets MsgType, so the caller has to assign it afterwards.
 */
using System;
using AppKit;

namespace GarroVik
{
    /// <summary>
    /// Air device status arg.
    /// </summary>
    public class AirDeviceStatusArgs : EventArgs
    {
        public string PropertyName {
            get;
            set;
        }

        public AirMsgType MsgType {
            get;
            set;
        }

        public int Value {
            get;
            set;
        }

        public bool IsForTipCount {
            get;
            set;
        }

        public AirDevice Device {
            get;
            set;
        }

        public AirDeviceStatus Status {
            get;
            set;
        }

        public AirDeviceStatusArgs(AirDevice dev, AirDeviceStatus status)
        {
            Device = dev;
            Status = status;
        }

        public AirDeviceStatusArgs(AirDevice dev, string propName)
        {
            Device = dev;
            PropertyName = propName;
        }

        /// <summary>
        /// Chains to the (dev, propName) constructor first, so Device and PropertyName are set
        /// before the flag.
        /// </summary>
        public AirDeviceStatusArgs(AirDevice dev, string propName, bool isForTipCount)
            : this(dev, propName)
        {
            IsForTipCount = isForTipCount;
        }

        public AirDeviceStatusArgs(AirDevice dev, string propName, int value)
            : this(dev, propName)
        {
            Value = value;
        }
    }

}
