
/*
 * Hover visibility modes for table rows; Show is zero, so it is the enum's default value.
 */
namespace GarroVik
{
    public enum TableRowMouseHoverEnum
    {
        Hide = 1,
        Show = 0,
        MustShow = 2,
        MustHide = 3,
    }
}
