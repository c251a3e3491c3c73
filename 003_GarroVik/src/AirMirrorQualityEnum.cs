/*
 * Quality codes, with SD, HD and LD at 3 to 5 and the D_ forms at 15, 35 and 70.
 */
namespace GarroVik
{
    public enum AirMirrorQualityEnum
    {
        SD = 3,
        HD = 4,
        LD = 5,
        D_LD = 15,
        D_SD = 35,
        D_HD = 70
    }
}
