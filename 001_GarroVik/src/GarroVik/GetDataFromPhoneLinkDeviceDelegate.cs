namespace GarroVik
{
    /// <summary>
    /// 当获取当前数据过程中出现链接设备失败，是否需要提供让其重新链接设备
    /// </summary>
    /// <returns>true 需要重新链接设备，false不需要</returns>
    public delegate bool GetDataFromPhoneLinkDeviceDelegate();
}
