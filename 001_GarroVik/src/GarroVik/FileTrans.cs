/*
 * AppKit view whose three constructors (plain, native handle, and `initWithCoder:` decoding) all
 * call one shared, currently empty setup method.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
	public partial class FileTrans : NSView
	{
		public FileTrans ()
		{
			Initialize ();
		}

		public FileTrans (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public FileTrans (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}
	}
}
