/*
 * An AppKit window whose parameterless, native-handle and nib-decoding constructors all call the
 * same Initialize hook, which is empty.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    public partial class RetryNetConnect : NSWindow
    {
        public RetryNetConnect()
        {
            Initialize();
        }

        public RetryNetConnect(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public RetryNetConnect(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {
        }
    }
}
