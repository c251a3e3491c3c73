namespace GarroVik
{
    /// <summary>
    /// 远程拨打电话发出挂断动作
    /// </summary>
    public delegate void CloudCancelDelegate(AirDevice dev, int isAuto = 0);
}
