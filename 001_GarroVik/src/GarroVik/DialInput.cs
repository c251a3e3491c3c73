/*
 * A window subclass for the DialInput nib that adds nothing to tbNSWindow beyond passing
 * construction and AwakeFromNib through.
 */
using System;

using Foundation;
using AppKit;

namespace GarroVik
{
	[Register ("DialInput")]
	public partial class DialInput : tbNSWindow
	{
		public DialInput (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public DialInput (NSCoder coder) : base (coder)
		{
		}

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
