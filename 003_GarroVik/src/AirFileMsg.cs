/*
 * File message kinds, numbered in order from None at 0 through Cloud at 10.
 */
namespace GarroVik
{
    public enum AirFileMsg
    {
        None,
        NotLink,
        Upload3G,
        InitBitDataFail,
        SpaceNotEnough,
        Transfer,
        Text,
        Qiniu,
        AWS,
        Garrovik,
        Cloud
    }
}
