
namespace GarroVik
{
    /// <summary>
    /// Values are flags-like bits, but only one gesture is meant per message.
    /// </summary>
    public enum SwipeGesture
    {
        /// <summary>
        /// 移动屏幕向下移动
        /// </summary>
        ScrollScreenDown = 0x01,
        /// <summary>
        /// 移动屏幕向上移动
        /// </summary>
        ScrollScreenUp = 0x02

    }
}
