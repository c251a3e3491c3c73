namespace GarroVik
{
    /// <summary>
    /// 清理设备回调
    /// </summary>
    public delegate void DisposeDeviceDelegate(string deviceId);
}
