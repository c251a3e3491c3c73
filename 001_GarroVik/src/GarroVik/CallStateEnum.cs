/*
 * Call states running from Fail at -1 through Skip at 5.
 */
namespace GarroVik
{
    public enum CallStateEnum
    {
        Fail = -1,
        None = 0,
        Ready = 1,
        Calling = 2,
        Stop = 3,
        Ok = 4,
        Skip = 5
    }
}
