/*
 * File task states: Start 0, Stop 1, Retry 2.
 */
namespace GarroVik
{
    public enum FileTaskStateEnum
    {
        Start = 0,
        Stop = 1,
        Retry = 2
    }
}
