/*
 * Selection outcomes Skip through Cancel at 0 to 4, with None last at 5.
 */
namespace GarroVik
{
    public enum SelectType
    {
        Skip = 0,
        CreateNew = 1,
        Cover = 2,
        Merge = 3,
        Cancel = 4,
        None = 5
    }
}
