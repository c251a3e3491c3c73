
/*
 * Task kinds; folder transfer spans three values, start 1, transfer 2 and end 3, and Unknow is -1.
 */
namespace GarroVik
{
    public enum TaskType
    {
        Unknow = -1,
        File = 0,
        FolderStart=1,
        FolderTransfer=2,
        FolderEnd=3,

        Text = 4,

        Verify = 5,
        Batch = 6,
        Event = 7
    }
}
