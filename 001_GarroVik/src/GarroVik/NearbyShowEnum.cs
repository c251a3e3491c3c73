/*
 * Display modes: Unknow -1, Normal 0, Nearby 1, Friend 2.
 */
namespace GarroVik
{
    public enum NearbyShowEnum
    {
        Unknow = -1,
        Normal = 0,
        Nearby = 1,
        Friend = 2
    }
}
