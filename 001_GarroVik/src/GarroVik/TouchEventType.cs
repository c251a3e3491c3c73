
/*
 * Touch phases numbered 1 to 3; no member is zero, so a default value matches none of them.
 */
namespace GarroVik
{
    public enum TouchEventType
    {
        Press = 1,
        Update = 2,
        Release = 3,

    }
}
