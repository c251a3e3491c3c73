/*
 * Drawing tool kinds: None 0, then Square, Pen, Arrow, Circular and Text.
 */
namespace GarroVik
{
    public enum ScreenshotImageDrawItemTypeEnum
    {
        None = 0,
        Square = 1,
        Pen = 2,
        Arrow = 3,
        Circular = 4,
        Text = 5
    }
}
