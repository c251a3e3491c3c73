namespace GarroVik
{
    /// <summary>
    /// The relay mode a mirror window asks the server for when it connects over the WAN
    /// ("mode_type"). No file holds the server's numbers: they follow AirFeatureTypeEnum's order
    /// (AirMirror, Camera, VirtualDisplay).
    /// </summary>
    public enum ProxyModeEnum
    {
        VncByWeb = 1,
        CameraByWeb,
        VdsByWeb
    }
}
