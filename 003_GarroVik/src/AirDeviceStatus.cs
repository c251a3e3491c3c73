/*
 * Default is 100, set apart from the connection states Lan at 1 through OffLine at 3.
 */
namespace GarroVik
{
    public enum AirDeviceStatus
    {
        Default = 100,
        Lan = 1,
        Wan = 2,
        OffLine = 3
    }
}
