/*
 * Lists account kinds, with Premium at 1 and the rest counting up to NonRootLogin at 6.
 */
namespace GarroVik
{
    public enum AirAccountType
    {
        Premium = 1,
        Free,
        Unlock,
        GarroVikTeam,
        NotAccountLogin,
        NonRootLogin
    }
}
