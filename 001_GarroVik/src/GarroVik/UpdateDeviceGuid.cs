using System;
using System.Linq;
using System.Web;
using CoreGraphics;
using AppKit;
using Foundation;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
	[Register("UpdateDeviceGuid")]
	public class UpdateDeviceGuid : tbNSWindow
	{
		#region Constructors

		/// <summary>
		/// Window class for the device dialog; all three constructors share one empty
		/// initialization path.
		/// </summary>
		public UpdateDeviceGuid() 
		{
			Initialize();
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public UpdateDeviceGuid(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		// Called when created from unmanaged code
		public UpdateDeviceGuid(IntPtr handle) : base (handle)
		{
			Initialize();
		}

		// Shared initialization code
		void Initialize() {
		}

		#endregion

		/// <summary>
		/// It has no outlets, so there is nothing to release.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
