using System;

using Foundation;
using AppKit;

namespace GarroVik
{
    public partial class ShowLogin : tbNSWindow
    {
        #region Constructors

        /// <summary>
        /// ShowLogin is the window class registered for the ShowLogin XIB; it adds no behaviour of
        /// its own.
        /// </summary>
        public ShowLogin()
        {
            Initialize();
        }

        // Called when created from unmanaged code
        public ShowLogin(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public ShowLogin(NSCoder coder) : base(coder)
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
