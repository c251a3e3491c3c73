
/*
 * Task file kinds; None is -1, so the zero default is File and not None.
 */
namespace GarroVik
{
    public enum TaskFileTypeEnum
    {
        None = -1,
        File = 0,
        Picture = 1,
        Audio = 2
    }
}
