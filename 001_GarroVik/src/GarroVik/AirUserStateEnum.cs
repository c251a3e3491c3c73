/*
 * Four user states, numbered 0 through 3 from None to All.
 */
namespace GarroVik
{
    public enum AirUserStateEnum
    {
        None = 0,
        AfterGetFriend = 1,
        AfterGetDevices = 2,
        All = 3
    }
}
