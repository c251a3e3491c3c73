/*
 * Keyboard UI states, numbered from Open at 0 through Disconnected at 3.
 */
namespace GarroVik
{
    public enum AirIMEUIState
    {
        Open,
        Hide,
        Show,
        Disconnected
    }
}
