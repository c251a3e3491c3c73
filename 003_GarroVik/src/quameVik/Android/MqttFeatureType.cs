namespace quameVik.Android
{
    /// <summary>
    /// The feature an RTC session over MQTT carries; MyMqtt.GetRemoteDeviceType tells a camera
    /// apart from a screen.
    /// </summary>
    public enum MqttFeatureType
    {
        NONE,
        Camera
    }
}
