/*
 * Window class that nib loading creates by its registered name AuthorizeGuid. All three
 * constructors call the same empty Initialize, and the class declares no outlets, so all behavior
 * beyond construction is inherited from tbNSWindow.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("AuthorizeGuid")]
    public class AuthorizeGuid : tbNSWindow
    {
        #region Constructors

        public AuthorizeGuid()
        {
            Initialize();
        }

        public AuthorizeGuid(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public AuthorizeGuid(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        #endregion

        void ReleaseDesignerOutlets()
        {
        }
    }
}
