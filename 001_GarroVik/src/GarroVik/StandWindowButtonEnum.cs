/*
 * Window button bits 1, 2, 4 and 8; All is 15 and Mini aliases Minimize.
 */
namespace GarroVik
{
    public enum StandWindowButtonEnum
    {
        None = 0,
        Close = 1 << 0,
        Minimize = 1 << 1,
        Zoom = 1 << 2,
        FullScreen = 1 << 3,
        Mini = Minimize,
        All = Close | Minimize | Zoom | FullScreen
    }
}
