/*
 * Push channels: None 0, GCM 1, Apns 2.
 */
namespace GarroVik
{
    public enum PushTypeEnum
    {
        None = 0,
        GCM = 1,
        Apns = 2
    }
}
