/*
 * None aliases AskEveryTime at 0, Close is 1 and Unknow2 is 2.
 */
namespace GarroVik
{
    public enum AirMirrorCloseType
    {
        Unknow = -1,
        AskEveryTime,
        Close,
        None = AskEveryTime,
        Unknow2 = 2
    }
}
