/*
 * Manual-reset wait handle carrying a settable IsWaiting flag, which MyReset checks before closing
 * it.
 */
using System.Threading;

namespace quameVik.Android
{
    public partial class ManualEventWaitHandle : EventWaitHandle
    {
        // Properties
        public bool IsWaiting { get; set; } = false;

        public ManualEventWaitHandle(bool initialState) : base(initialState, EventResetMode.ManualReset)
        {
        }
    }
}
