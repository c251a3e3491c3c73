/*
 * Names orientation states; a zero-initialized value reads as Unknown.
 */
namespace GarroVik
{
    public enum RemoteOrientationType
    {
        Unknown = 0,
        Portrait = 1,
        Landscape = 2
    }
}
