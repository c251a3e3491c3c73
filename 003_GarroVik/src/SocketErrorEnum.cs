namespace GarroVik
{
    /// <summary>
    /// Why the mirror's connection closed (CloseVncSocketArgs.ErrorCode). The other codes of that
    /// field are AirMirrorError values, so these stand above them.
    /// </summary>
    public enum SocketErrorEnum
    {
        Close = 1000,
        HearbeatTimeOut
    }
}
