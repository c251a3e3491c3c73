/*
 * Window class registered for the AirMirrorAlert nib; its three constructors, for code, a native
 * handle or a decoding coder, each run Initialize, whose body is empty.
 */
using System;

using Foundation;
using AppKit;

namespace GarroVik
{
	[Register ("AirMirrorAlert")]
	public partial class AirMirrorAlert : tbNSWindow
	{
		public AirMirrorAlert ()
		{
            Initialize();
        }

        public AirMirrorAlert(IntPtr handle) : base(handle)
		{
            Initialize();
        }

        [Export("initWithCoder:")]
        public AirMirrorAlert(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {

        }

        void ReleaseDesignerOutlets()
        {

        }
    }
}
