namespace GarroVik
{
    /// <summary>
    /// 信令通道
    /// </summary>
    public enum RTCSignalType
    {
        mqtt,
        wss
    }
}
