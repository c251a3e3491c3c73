/*
 * A window class registered by name so its nib can create it; the constructors and AwakeFromNib
 * only pass through to the tbNSWindow base.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
	[Register("DownloadOptionWindow")]
	public class DownloadOptionWindow : tbNSWindow
	{
		public DownloadOptionWindow(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public DownloadOptionWindow(NSCoder coder) : base(coder)
		{
		}

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
