using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// Plain view registered for nibs that hosts other content.
    /// </summary>
    [Register("FM")]
    public class FM : NSView
    {
        #region Constructors

        // Called when created from unmanaged code
        public FM(IntPtr handle) : base(handle)
        {
            // Both native and nib construction paths share Initialize.
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public FM(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {

        }
        #endregion

    }
}
