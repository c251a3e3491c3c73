/*
 * Public codes where None is 0 and NetworkError is -999.
 */
namespace GarroVik
{
    // 外部可能需要提取的状态码，标记成公开的
    public enum AirCommonErrorEnum
    {
        None = 0,
        NetworkError = -999
    }
}
