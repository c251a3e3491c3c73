/*
 * Border bits 1, 2, 4 and 8; All and AllLine both equal 15.
 */
namespace GarroVik
{
    public enum DrawLineBorder_Enum
    {
        None = 0,
        Top = 1 << 0,
        Left = 1 << 1,
        Right = 1 << 2,
        Bottom = 1 << 3,
        All = Top | Left | Right | Bottom,
        AllLine = All
    }
}
