namespace quameVik.Android
{
    /// <summary>
    /// The kind of the remote peer. MyMqtt.GetRemoteDeviceType reads it by name ("android", "ios",
    /// "win", "linux", "webcast").
    /// </summary>
    public enum MqttDeviceType
    {
        Android,
        Ios,
        Win,
        Linux,
        WebCast
    }
}
