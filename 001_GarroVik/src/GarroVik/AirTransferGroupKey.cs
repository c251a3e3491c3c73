/*
 * Keys for groups of transfer targets, with Unknow at -1 and the others numbered 0 to 8.
 */
namespace GarroVik
{
    public enum AirTransferGroupKey
    {
        Unknow = -1,
        Home = 0,
        Nearby = 1,
        Friend = 2,
        DevicesGroup = 3,
        Devices = 4,
        NearestGroup = 5,
        Nearest = 6,
        NonRoot = 7,
        RemoteSupport = 8
    }
}
