/*
 * Transfer direction: Download at 0, Upload at 1.
 */
namespace GarroVik
{
    public enum FileTransTypeEnum
    {
        Download = 0, //下载

        Upload = 1 //上传
    }
}
