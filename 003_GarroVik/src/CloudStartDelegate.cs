namespace GarroVik
{
    /// <summary>
    /// 远程拨打电话发出拨打电话动作
    /// </summary>
    public delegate void CloudStartDelegate(AirDevice dev, long uts, long vdouts, int isAuto = 0);
}
