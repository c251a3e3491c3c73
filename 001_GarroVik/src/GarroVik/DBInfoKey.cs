namespace GarroVik
{
    /// <summary>
    /// Each key is an index into stored settings, so existing numbers must not be renumbered. The
    /// two iTunes offsets are kept as a pair.
    /// </summary>
    public enum DBInfoKey
    {
        key_Version = 0, //受totalView是否开启也设置决定

        key_isShowGuidForm = 1, //是否显示引导 1 显示 0 不显示

        key_WeatherCityName = 2, //备份天气 data

        key_iTunesDllOffset = 3, //电脑重启后偏移地址和与之对应的 guid 会不同，存储起来，备用

        key_iTunesGuidOffset = 4 //电脑重启后偏移地址和与之对应的 guid 会不同，存储起来，备用
    }
}
