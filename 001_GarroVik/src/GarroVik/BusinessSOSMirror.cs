/*
 * Exposes a window subclass to the Objective-C runtime by name, passing construction and nib
 * loading straight to its base class.
 */
using System;

using Foundation;
using AppKit;

namespace GarroVik {

	[Register("BusinessSOSMirror")]
	public class BusinessSOSMirror : tbNSWindow {
		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="handle">Handle.</param>
		public BusinessSOSMirror (IntPtr handle) : base (handle)
		{
		}
		/// <summary>
		/// Runs when the window is unarchived from a nib or storyboard.
		/// </summary>
		[Export ("initWithCoder:")]
		public BusinessSOSMirror (NSCoder coder) : base (coder)
		{
		}
		public override void AwakeFromNib ()
		{
			// Keeps the inherited nib setup intact.
			base.AwakeFromNib ();
		}
	}
}
