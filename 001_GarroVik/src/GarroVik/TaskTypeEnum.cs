
/*
 * Task kinds numbered 1 to 5, with None as the zero default.
 */
namespace GarroVik
{
    public enum TaskTypeEnum
    {
        None = 0,
        File = 1,
        Text = 2,
        Directory = 3,
        Audio =4,
        Tip = 5

    }
}
