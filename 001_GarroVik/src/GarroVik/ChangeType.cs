/*
 * Change kinds Add, Mod, Del and Backup at 0 to 3, with None last at 4.
 */
namespace GarroVik
{
    public enum ChangeType
    {
        Add = 0,
        Mod = 1,
        Del = 2,
        Backup = 3,
        None = 4
    }
}
