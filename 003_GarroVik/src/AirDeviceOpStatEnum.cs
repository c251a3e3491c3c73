/*
 * Numbered codes with gaps: 1 to 3, then 5, then 8 to 10.
 */
namespace GarroVik
{
    public enum AirDeviceOpStatEnum
    {
        AirMirror = 1,
        SMS,
        Mail,
        SoftUpdate = 5,
        AirIME = 8,
        WebRTC,
        AirMirrorStreaming
    }
}
