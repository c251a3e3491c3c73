/*
 * Action codes from 1 to 9; no member is 0, so default(PerformActionEnum) matches no member.
 */
namespace GarroVik
{
    public enum PerformActionEnum
    {
        Back = 1,
        Home = 2,
        Recent = 3,
        Slid_Up = 4,
        Slid_Down = 5,
        Volumn_Up = 6,
        Volumn_Down = 7,
        Screen_On = 8,
        Screen_Off = 9,
    }
}
