/*
 * Holds a device identifier, a device name, an IP address and one boolean flag, all as plain
 * settable properties with no checks and no defaults beyond the type defaults.
 */
namespace GarroVik
{
    public class AirNearbySetting
    {
        string _deviceId;
        string _deviceName;
        string _ipAddress;
        bool _isAlways;

        public string DeviceId{
            get{ return _deviceId; }
            set{ _deviceId = value; }
        }

        public string DeviceName{
            get{ return _deviceName; }
            set{ _deviceName = value; }
        }

        public string IPAddress{
            get{ return _ipAddress; }
            set{ _ipAddress = value; }
        }

        public bool IsAlways{
            get{ return _isAlways; }
            set{ _isAlways = value; }
        }


    }
}
