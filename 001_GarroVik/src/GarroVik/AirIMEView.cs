/*
 * An AppKit view, registered with Objective-C as AirIMEView, runs the same setup from both
 * constructors.
 */
namespace GarroVik
{
	using AppKit;
	using Foundation;
	using System;

	[Register("AirIMEView")]
	public class AirIMEView : WhiteView
	{
		public AirIMEView()
		{
			Initialize();
		}

		/// <summary>
		/// The runtime uses this constructor to wrap an existing native instance, such as one
		/// loaded from a nib.
		/// </summary>
		public AirIMEView(IntPtr handle) : base(handle)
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
