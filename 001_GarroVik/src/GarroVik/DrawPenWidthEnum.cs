/*
 * Pen widths whose values double: Mini 2, Small 4, Regular 8.
 */
namespace GarroVik
{
    public enum DrawPenWidthEnum
    {
        Mini = 2,
        Small = 4,
        Regular = 8
    }
}
