/*
 * Record entry kinds with implicit values, from Main at 0 to None at 10.
 */
namespace GarroVik
{// <summary>
 /// 记录条目的类型
 /// </summary>
    public enum ItemType
    {
        Main,
        Address,
        IM,
        Email,
        PhoneNumber,
        URL,
        Birthday,
        Date,
        Note,
        Related,
        None
    }
}
