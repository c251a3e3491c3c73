/*
 * Defines a window class registered with the Objective-C runtime; both constructors run the same
 * empty setup method.
 */
using System;


using Foundation;
using AppKit;

namespace GarroVik
{
	[Register ("VNCPanel")]
	public class VNCPanel : NSWindow
	{
		/// <summary>
		/// The runtime uses this constructor to wrap an existing native window by its handle.
		/// </summary>
		public VNCPanel (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		/// <summary>
		/// Used when the window is unarchived, for example while loading from a nib.
		/// </summary>
		[Export ("initWithCoder:")]
		public VNCPanel (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		
		void Initialize ()
		{
		}
		#region -> Designer Outlets <-

		void ReleaseDesignerOutlets ()
		{
		}

		#endregion
	}
}
