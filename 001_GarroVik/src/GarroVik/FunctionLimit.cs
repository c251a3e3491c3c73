/*
 * Window class that nib loading creates by its registered name FunctionLimit. All of its
 * constructors call an empty Initialize, and the only behavior it adds is the CanBecomeKeyWindow
 * override.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("FunctionLimit")]
    public class FunctionLimit : tbNSWindow
    {
        #region Constructors

        public FunctionLimit()
        {
            Initialize();
        }

        public FunctionLimit(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public FunctionLimit(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        /// <summary>
        /// Returns true whatever the window style, so even a borderless window can become the key
        /// window and receive keyboard input.
        /// </summary>
        public override bool CanBecomeKeyWindow
        {
            get
            {
                return true;
            }
        }
        #endregion

        void ReleaseDesignerOutlets()
        {
        }
    }
}
