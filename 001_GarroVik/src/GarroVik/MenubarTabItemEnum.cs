/*
 * Two menu bar tabs: Transfer 0, Notification 1.
 */
namespace GarroVik
{
    public enum MenubarTabItemEnum
    {
        Transfer = 0,
        Notification = 1
    }
}
