using System;
using Foundation;
using AppKit;

namespace GarroVik
{
	[Register ("AirMirrorQuality")]
	public partial class AirMirrorQuality : tbNSWindow
	{
		#region Constructors
		// Called when created from unmanaged code
		public AirMirrorQuality (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public AirMirrorQuality (NSCoder coder) : base (coder)
		{
		}

		/// <summary>
		/// Quality picker window; setup lives in its controller.
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}

		#endregion
	}
}
