/*
 * History entry kinds: Create 0, HitOn 1, Property 2.
 */
namespace GarroVik
{
    public enum DrawItemHistoryType
    {
        Create = 0,
        HitOn = 1,
        Property = 2
    }
}
