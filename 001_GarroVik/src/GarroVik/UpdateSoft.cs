using Foundation;
using System;
using AppKit;

namespace GarroVik
{
    public partial class UpdateSoft : tbNSWindow
    {
        #region Constructors

        /// <summary>
        /// UpdateSoft is a window class registered with the native runtime; it adds no behaviour of
        /// its own.
        /// </summary>
        public UpdateSoft()
        {
            Initialize();
        }

        // Called when created from unmanaged code
        public UpdateSoft(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public UpdateSoft(NSCoder coder) : base(coder)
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
