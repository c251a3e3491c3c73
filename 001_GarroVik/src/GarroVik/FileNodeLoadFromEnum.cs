/*
 * Load sources as bits 1, 2 and 4 alongside None at 0, so the values can be OR-ed together.
 */
namespace GarroVik
{
    public enum FileNodeLoadFromEnum
    {
        None = 0,
        OutlineView = 1,
        BrowserView = 2,
        CollectionView = 4
    }
}
