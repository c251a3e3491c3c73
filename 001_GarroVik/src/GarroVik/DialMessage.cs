/*
 * A window class for the DialMessage nib; it only passes construction and AwakeFromNib through to
 * tbNSWindow.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;
using CoreAnimation;

using Newtonsoft.Json.Linq;
using SeldeVia;

using Serilog;

namespace GarroVik
{
	[Register ("DialMessage")]
	public partial class DialMessage : tbNSWindow
	{
		public DialMessage (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public DialMessage (NSCoder coder) : base (coder)
		{
		}

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }

}
