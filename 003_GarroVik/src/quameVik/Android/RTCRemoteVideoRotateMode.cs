namespace quameVik.Android
{
    /// <summary>
    /// How the remote video is turned; every device type turns it automatically.
    /// </summary>
    public enum RTCRemoteVideoRotateMode
    {
        Auto
    }
}
