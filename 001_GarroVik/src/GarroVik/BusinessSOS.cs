/*
 * Window subclass of tbNSWindow registered with Objective-C as "BusinessSOS". Its constructors and
 * AwakeFromNib only defer to the base class.
 */
using System;

using Foundation;
using AppKit;

namespace GarroVik
{
    [Register ("BusinessSOS")]
    public class BusinessSOS : tbNSWindow
    {
        public BusinessSOS (IntPtr handle) : base (handle)
        {
        }

        [Export ("initWithCoder:")]
        public BusinessSOS (NSCoder coder) : base (coder)
        {
        }

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

		}
    }
}
