/*
 * Set states hold 0 to 3 and Get states hold 10 to 13, so the two groups stay apart.
 */
namespace GarroVik
{
    public enum AirClipboardWebType
    {
        SetLoading,
        SetSuccess,
        SetFailure,
        SetIsNull,
        GetLoading = 10,
        GetSuccess,
        GetFailure,
        GetIsNull
    }
}
