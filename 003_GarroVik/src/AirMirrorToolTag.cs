/*
 * Toolbar tags, numbered Screenshot 0, Record 1, Resolution 2 and TurnLeft 3.
 */
namespace GarroVik
{
    public enum AirMirrorToolTag
    {
        Screenshot = 0,
        Record = 1,
        Resolution = 2,
        TurnLeft = 3
    }
}
