using System;
using AppKit;
using Foundation;
using WebKit;

namespace GarroVik
{
	/// <summary>
	/// Window class registered for "SNSGuid". It adds no behaviour of its own to tbNSWindow.
	/// </summary>
	[Register ("SNSGuid")]
	public class SNSGuid : tbNSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public SNSGuid ()
		{
			Initialize ();
		}
		
		// Called when created from unmanaged code
		public SNSGuid (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public SNSGuid (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		
		// Shared initialization code
		void Initialize ()
		{
		}

		#endregion

        private void ReleaseDesignerOutlets()
        {
        }
    }
}
