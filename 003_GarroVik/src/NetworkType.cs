/*
 * Lists two network regions, Overseas 1 and China 2; none is zero.
 */
namespace GarroVik
{
    public enum NetworkType
    {
        Overseas = 1,
        China
    }
}
