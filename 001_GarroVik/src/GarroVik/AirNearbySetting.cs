/*
 * Plain data holder for a device's id, name, IP address and IsAlways flag.
 */
namespace GarroVik
{
    public class AirNearbySetting
    {
        public string DeviceId { get; set; }

        public string DeviceName { get; set; }

        public string IPAddress { get; set; }

        public bool IsAlways { get; set; }
    }
}
