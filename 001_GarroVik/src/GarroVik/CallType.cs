/*
 * Call kinds 0 to 3, plus OutCall2 at 5; no member holds the value 4.
 */
namespace GarroVik
{
    public enum CallType
    {
        AllCall = 0,
        EnterCall = 1,
        OutCall = 2,
        MissCall = 3,
        OutCall2 = 5
    }
}
