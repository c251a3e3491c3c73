/*
 * Each tag is a distinct power of two from 1 to 8192, so tags can be ORed together and split apart
 * again; for example, OK | Retry is 5.
 */
namespace GarroVik
{
    public enum AirMirrorButtonTag
    {
        None = 0,
        OK = 1,
        Close = 2,
        Retry = 4,
        UpdateCheck = 8,
        ShowGuid = 16,
        UseNotRoot = 32,
        ShowPermissionSet = 64,
        CameraFirstUse = 128,
        Backup = 256,
        ScreenIsntReady = 512,
        SwitchToSimple = 1024,
        Upgrade = 2048,
        DataFlowNotEnough = 4096,
        IsAccessibilityOn = 8192
    }
}
