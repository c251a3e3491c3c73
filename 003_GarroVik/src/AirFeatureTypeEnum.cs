/*
 * Feature ids start at 24, and RealVirtualDisplay follows VirtualDisplay as 27.
 */
namespace GarroVik
{
    public enum AirFeatureTypeEnum
    {
        AirMirror = 24,
        Camera = 25,
        VirtualDisplay = 26,
        RealVirtualDisplay
    }
}
