/*
 * Two background styles: ThreePart at 0 and NinePart at 1.
 */
namespace GarroVik
{
    public enum DrawControlButtonBackgroundStyle
    {
        ThreePart = 0,
        NinePart = 1
    }
}
