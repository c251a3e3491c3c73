using Foundation;
using System;

namespace GarroVik
{
    public partial class GarroVikAbout : tbNSWindow
    {
        #region Constructors

        /// <summary>
        /// Every construction path runs the same Initialize, which is currently empty.
        /// </summary>
        public GarroVikAbout()
        {
            Initialize();
        }
        // Called when created from unmanaged code
        public GarroVikAbout(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public GarroVikAbout(NSCoder coder)
            : base(coder)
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
