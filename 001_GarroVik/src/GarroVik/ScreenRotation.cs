/*
 * Four screen rotation states, numbered 0 to 3 from Normal.
 */
namespace GarroVik
{
    public enum ScreenRotation
    {
        Normal = 0,
        LeftRotation = 1,
        DownRotation = 2,
        RightRotation = 3
    }
}
