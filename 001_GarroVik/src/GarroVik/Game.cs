/*
 * An AppKit view whose three constructors (from code, from a native handle and from nib decoding)
 * all call one empty Initialize hook.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    public partial class Game : NSView
    {
        public Game()
        {
            Initialize();
        }

        public Game(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public Game(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {
        }
    }
}
