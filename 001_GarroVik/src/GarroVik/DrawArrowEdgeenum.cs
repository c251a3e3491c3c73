/*
 * Arrow edge choices: None at 0, then Bottom, Top, Left and Right.
 */
namespace GarroVik
{
    public enum DrawArrowEdgeenum
    {
        None = 0,
        Bottom = 1,
        Top = 2,
        Left = 3,
        Right = 4
    }
}
