/*
 * Drawable control kinds 0 to 4; Progress aliases ProgressIndicator at 3.
 */
namespace GarroVik
{
    public enum DrawControlTypeEnum
    {
        Image = 0,
        Text = 1,
        Button = 2,
        ProgressIndicator = 3,
        Gif = 4,
        Progress = ProgressIndicator
    }
}
