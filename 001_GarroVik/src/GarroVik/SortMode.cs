/*
 * Sort keys: FirstName 0, LastName 1, Identifier 2.
 */
namespace GarroVik
{
    public enum SortMode
    {
        FirstName = 0,
        LastName = 1,
        Identifier = 2
    }
}
