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
        WebsocketError,
        /// <summary>
        /// StartConnect repeats the value 8 that WebsocketError already gets implicitly, so the two
        /// are equal; StartManager is 9.
        /// </summary>
        StartConnect = 8,
        StartManager,
        CreateTcpSocketFailed,
        RefreshStatus
    }
}
