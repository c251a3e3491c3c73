using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// The registered name lets interface design files refer to this window class.
    /// </summary>
    [Register("PanelController")]
    public class PanelController : NSWindow
    {

        #region Constructors

        // Called when created from unmanaged code
        public PanelController(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public PanelController(NSCoder coder) : base(coder)
        {
            // Both construction paths run the same setup, so per-instance state belongs in
            // Initialize.
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {

        }


        void ReleaseDesignerOutlets ()
        {
	}
        #endregion

    }
}
