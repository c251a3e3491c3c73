/*
 * Unknow is -1, so Failed takes 0 and Success takes 1.
 */
namespace GarroVik
{
    public enum AirLoginState
    {
        Unknow = -1,
        Failed,
        Success
    }
}
