/*
 * Media kinds: Image 0, Video 1.
 */
namespace GarroVik
{
    public enum MediaTypeEnum
    {
        Image = 0,
        Video = 1
    }
}
