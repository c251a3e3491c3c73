/*
 * Lists call states, numbered from Ringing at 0 up to Hangup at 8.
 */
namespace GarroVik
{
    public enum AirCallStateType
    {
        Ringing,
        HookOff,
        EndCall,
        MissCall,
        MuteResult,
        EndcallResult,
        Calling,
        Connected,
        Hangup
    }
}
