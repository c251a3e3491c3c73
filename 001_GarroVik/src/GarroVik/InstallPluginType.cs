/*
 * Install states: NeedUpgrade -1, NotInstall 0, Normal 1; NotInstalled aliases NotInstall.
 */
namespace GarroVik
{
    public enum InstallPluginType
    {
        NotInstall = 0,
        NeedUpgrade = -1,
        Normal = 1,
        NotInstalled = NotInstall
    }
}
