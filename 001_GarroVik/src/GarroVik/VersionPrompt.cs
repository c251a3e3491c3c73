using Foundation;
using AppKit;
using System;
using System.Linq;
using CoreGraphics;
using SeldeVia;
using WebKit;

namespace GarroVik
{
	/// <summary>
	/// Window class behind the release-notes prompt; all setup is done by VersionPromptController.
	/// </summary>
	[Register ("VersionPrompt")]
	public class VersionPrompt : tbNSWindow
	{

        #region Constructors

        // Called when created from unmanaged code
        public VersionPrompt(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public VersionPrompt(NSCoder coder) : base(coder)
        {
        }
        #endregion

        
        /// <summary>
        /// No extra setup here; the controller configures this window in its own AwakeFromNib.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            
        }
	}
}
