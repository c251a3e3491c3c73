/*
 * Registers a window class named "Verify" with the Objective-C runtime on top of tbNSWindow. Its
 * three constructors, for code, native handle and coder, each call an empty Initialize hook.
 */
using System;
using Foundation;
using CoreGraphics;
using AppKit;
using SeldeVia;

namespace GarroVik
{
    [Register("Verify")]
    public class Verify : tbNSWindow
    {
        #region Constructors
        public Verify()
        {
            Initialize();
        }
        public Verify(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        [Export("initWithCoder:")]
        public Verify(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        private void Initialize()
        {
        }
        #endregion
    }
}
