/*
 * A window controller that loads the RetryNetConnect nib through its parameterless constructor;
 * all three constructors call an empty Initialize hook.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    public partial class RetryNetConnectController : NSWindowController
    {
        public RetryNetConnectController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public RetryNetConnectController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public RetryNetConnectController() : base("RetryNetConnect")
        {
            Initialize();
        }

        private void Initialize()
        {
        }

        /// <summary>
        /// Returns base.Window cast to RetryNetConnect; the cast throws if the loaded window is
        /// another class.
        /// </summary>
        public new RetryNetConnect Window
        {
            get
            {
                return (RetryNetConnect)base.Window;
            }
        }
    }
}
