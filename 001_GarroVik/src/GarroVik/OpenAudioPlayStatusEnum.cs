/*
 * Audio opening progress: None 0, Opening 1, Opened 2.
 */
namespace GarroVik
{
    public enum OpenAudioPlayStatusEnum
    {
        None = 0,
        Opening = 1,
        Opened = 2
    }
}
