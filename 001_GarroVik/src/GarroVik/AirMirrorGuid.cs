/*
 * Window class registered for the AirMirrorGuid nib; its three constructors, for code, a native
 * handle or a decoding coder, each run Initialize, whose body is empty.
 */
using System;

using Foundation;
using AppKit;

namespace GarroVik
{
	[Register ("AirMirrorGuid")]
	public partial class AirMirrorGuid : tbNSWindow
	{
		public AirMirrorGuid ()
		{
            Initialize();
        }

		public AirMirrorGuid (IntPtr handle) : base (handle)
		{
            Initialize();
        }

        [Export("initWithCoder:")]
        public AirMirrorGuid(NSCoder coder) : base(coder)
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
