/*
 * Event kinds 0 to 5; TextStorageActivated has no explicit value and takes 6.
 */
namespace GarroVik
{
    public enum EventTypeEnum
    {
        DidChange = 0,
        KeyDown = 1,
        MouseDown = 2,
        None = 3,
        EndEditing = 4,
        KeyUp = 5,
        TextStorageActivated
    }
}
