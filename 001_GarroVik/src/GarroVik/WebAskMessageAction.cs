
namespace GarroVik
{
    public enum WebAskMessageAction
    {
        /// <summary>
        /// unknown is -1; a zeroed value reads as beforeTime.
        /// </summary>
        unknown = -1,
        /// <summary>
        /// 粘贴之前
        /// </summary>
        beforeTime = 0,
        /// <summary>
        /// 粘贴完成
        /// </summary>
        afterTime =1


    }
}
