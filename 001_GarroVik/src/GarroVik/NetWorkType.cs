/*
 * Network scope: NONE 0, LAN 1, WAN 2.
 */
namespace GarroVik
{
    public enum NetWorkType
    {
        NONE = 0,
        LAN = 1, //局域网
        WAN = 2 //广域网
    }
}
