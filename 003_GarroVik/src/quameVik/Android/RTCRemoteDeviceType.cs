namespace quameVik.Android
{
    /// <summary>
    /// The remote video source of an RTC session, as MyMqtt.GetRemoteDeviceType maps it.
    /// </summary>
    public enum RTCRemoteDeviceType
    {
        Unknown,
        Android,
        AndroidCam,
        Ios,
        IosCam,
        Win,
        WinCam,
        WebCast
    }
}
