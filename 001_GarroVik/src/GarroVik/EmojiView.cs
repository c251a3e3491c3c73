using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    /// <summary>
    /// Empty panel that only inherits from WhiteView; both constructors run Initialize, so setup
    /// added there applies whether built in code or from a native handle.
    /// </summary>
    [Register("EmojiView")]
    public class EmojiView : WhiteView
    {
        #region Constructors

        // Called when loaded from storyboard
        public EmojiView()
        {
            // Runs the shared setup for views constructed in code.
            Initialize();
        }

        // Called when loaded from designer
        public EmojiView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }
        #endregion

        // Releases the designer outlets
        void ReleaseDesignerOutlets()
        {
        }
    }
}
