/*
 * Carries a newly bound device; EventBus hands it to OnEvent methods taking exactly this type.
 */
namespace GarroVik
{
    /// <summary>
    /// 绑定新设备
    /// </summary>
    public class BindNewDeviceEventArgs
    {
        public  AirDevice Device { get; set; }

        public BindNewDeviceEventArgs(AirDevice device)
        {
            Device = device;
        }
    }
}
