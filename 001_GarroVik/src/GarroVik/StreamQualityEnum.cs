
/*
 * Stream quality choices: Default at zero, then best quality, auto select and best speed.
 */
namespace GarroVik
{
    public enum StreamQualityEnum
    {
        Default = 0,
        BestQuality = 1,
        AutoSelect = 2,
        BestSpeed = 3,
    }
}
