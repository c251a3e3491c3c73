/*
 * Window class that nib loading creates by its registered name BindDevice. The parameterless,
 * native-handle and NSCoder constructors each call an empty Initialize, so all behavior beyond
 * construction is inherited from tbNSWindow.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("BindDevice")]
    public class BindDevice : tbNSWindow
    {
        #region Constructors

        public BindDevice()
        {
            Initialize();
        }

        /// <summary>
        /// Used when the runtime wraps a native window that already exists.
        /// </summary>
        public BindDevice(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public BindDevice(NSCoder coder)
            : base(coder)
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
