/*
 * Empty payload; its type alone selects the matching OnEvent handlers on EventBus.
 */
namespace GarroVik
{
    /// <summary>
    /// 终止手机连接
    /// </summary>
    public class TerminateEventArgs
    {

        public TerminateEventArgs()
        {

        }
    }
}
