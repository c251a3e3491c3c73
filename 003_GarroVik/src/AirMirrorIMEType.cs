/*
 * Keyboard display commands, numbered None 0, Show 1 and Hide 2.
 */
namespace GarroVik
{
    public enum AirMirrorIMEType
    {
        None = 0,
        Show = 1,
        Hide = 2
    }
}
