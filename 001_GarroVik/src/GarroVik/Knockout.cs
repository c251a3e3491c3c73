using System;

using Foundation;
using AppKit;

namespace GarroVik
{

    public partial class Knockout : tbNSWindow
    {
        #region Constructors

        /// <summary>
        /// Knockout is the window class that KnockoutController casts base.Window to; it adds no
        /// behaviour of its own.
        /// </summary>
        public Knockout()
        {
            Initialize();
        }

        // Called when created from unmanaged code
        public Knockout(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public Knockout(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        #endregion
    }
}
