/*
 * Names dial panel layouts; a zero-initialized value reads as all.
 */
namespace GarroVik
{
    public enum DialPanelType
    {
        all = 0,
        qwerty = 1,
        mini = 2
    }
}
