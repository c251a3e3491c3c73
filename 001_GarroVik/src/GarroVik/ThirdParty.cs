using System;

using Foundation;
using AppKit;

namespace GarroVik
{
	public partial class ThirdParty : NSWindow
	{
		#region Constructors

		/// <summary>
		/// ThirdParty is the window type that ThirdPartyController casts base.Window to.
		/// </summary>
		public ThirdParty()
		{
			Initialize();
		}

		// Called when created from unmanaged code
		public ThirdParty(IntPtr handle) : base(handle)
		{
			Initialize();
		}
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public ThirdParty(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		// Shared initialization code
		void Initialize()
		{
		}

		#endregion

	}
}
