namespace GarroVik
{
    public enum AirLinkDeviceType
    {
        None,
        Startup,
        Interface,
        WebsocketClosed,
        HeartbeatFailed,
        IPChanged,
        Manual,
        PSZero,
        /// <summary>
        /// WebsocketError takes 12, the first value after RefreshStatus, so it does not share 8
        /// with StartConnect; StartManager is 9.
        /// </summary>
        WebsocketError = 12,
        StartConnect = 8,
        StartManager,
        CreateTcpSocketFailed,
        RefreshStatus
    }
}
