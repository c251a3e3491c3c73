/*
 * Sort direction: Asc 0, Desc 1.
 */
namespace GarroVik
{
    public enum SortMode_Enum
    {
        Asc = 0,
        Desc = 1
    }
}
