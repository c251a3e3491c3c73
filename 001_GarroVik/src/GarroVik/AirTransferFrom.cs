/*
 * Names the sources a transfer can come from; Unknow is -1 and the others run 0 to 8.
 */
namespace GarroVik
{
    public enum AirTransferFrom
    {
        Unknow = -1,
        Transfer = 0,
        Nearby = 1,
        Friend = 2,
        Notification = 3,
        Email = 4,
        LogFile = 5,
        Home = 6,
        NonRoot = 7,
        RemoteSupport = 8
    }
}
