/*
 * App states, numbered from None at 0 through TimeOut at 6.
 */
namespace GarroVik
{
    public enum GarroVikStateEnum
    {
        None,
        Connected,
        Knockout,
        Terminate,
        Login,
        ClientNetWorkError,
        TimeOut
    }
}
