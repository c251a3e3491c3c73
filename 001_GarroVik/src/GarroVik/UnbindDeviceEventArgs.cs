/*
 * Carries the unbound device; the cloud and IME managers use its DeviceID to drop that device's
 * objects.
 */
namespace GarroVik
{
    /// <summary>
    /// 解绑了设备
    /// </summary>
    public class UnbindDeviceEventArgs
    {
        public  AirDevice Device { get; set; }

        public UnbindDeviceEventArgs(AirDevice  device)
        {
            Device = device;
        }
    }
}
