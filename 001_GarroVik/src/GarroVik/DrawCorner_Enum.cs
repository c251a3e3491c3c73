/*
 * Corner bits 1, 2, 4 and 8, so corners combine with bitwise OR; for example, 3 means both top
 * corners.
 */
namespace GarroVik
{
    public enum DrawCorner_Enum
    {
        Top_Left = 1 << 0,
        Top_Right = 1 << 1,
        Bottom_Left = 1 << 2,
        Bottom_Right = 1 << 3
    }
}
