
/*
 * Tags 0x01 to 0x06 that name the parts of a touch message: kind, id, X, Y, TouchKeepCs and
 * pressure.
 */
namespace GarroVik
{
    public enum TouchMsgType
    {
        TouchKind = 0x01,
        TouchId = 0x02,
        TouchX = 0x03,
        TouchY = 0x04,
        TouchKeepCs = 0x05,
        TouchPressure = 0x06
    }
}
