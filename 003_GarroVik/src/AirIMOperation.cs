/*
 * Operation codes with gaps, taking the values 0, 2, 3, 5, 7 and 8.
 */
namespace GarroVik
{
    public enum AirIMOperation
    {
        Unknow,
        HeartBeatRequest = 2,
        HeartBeatResponse,
        Message = 5,
        AuthRequest = 7,
        AuthResponse
    }
}
