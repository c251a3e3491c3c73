/*
 * A view controller that loads the H5Game nib from the main bundle; its three constructors share
 * an empty Initialize hook.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    public partial class H5GameController : NSViewController
    {
        public H5GameController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public H5GameController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public H5GameController() : base("H5Game", NSBundle.MainBundle)
        {
            Initialize();
        }

        private void Initialize()
        {
        }

        /// <summary>
        /// Returns base.View cast to H5Game; the cast throws if the nib's root view is another
        /// class.
        /// </summary>
        public new H5Game View
        {
            get
            {
                return (H5Game)base.View;
            }
        }
    }
}
