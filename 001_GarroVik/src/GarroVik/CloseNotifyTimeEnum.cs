/*
 * Six ordered choices indexed 0 to 5, ending with Never.
 */
namespace GarroVik
{
    public enum CloseNotifyTimeEnum
    {
        t5 = 0,
        t7 = 1,
        t15 = 2,
        t30 = 3,
        t60 = 4,
        Never = 5
    }
}
