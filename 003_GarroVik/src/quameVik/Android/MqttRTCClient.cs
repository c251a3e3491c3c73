namespace quameVik.Android
{
    /// <summary>
    /// The RTC session a device holds with its peer over MQTT (AirDevice.Client, MyMqtt's server
    /// list). The session's work is done by AirStreamClient; this holds its place.
    /// </summary>
    public class MqttRTCClient
    {
    }
}
