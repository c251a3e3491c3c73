/*
 * Mirror states, numbered from None at 0 through Display at 3.
 */
namespace GarroVik
{
    public enum AirMirrorStatusEnum
    {
        None = 0,
        Connect,
        Fail,
        Display
    }
}
