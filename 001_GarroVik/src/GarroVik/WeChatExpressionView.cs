using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
	/// <summary>
	/// Empty sticker panel built on WhiteView; setup belongs in Initialize, which both constructors
	/// call.
	/// </summary>
	[Register("WeChatExpressionView")]
	public class WeChatExpressionView : WhiteView
	{
		#region Constructors

		// Called when loaded from storyboard
		public WeChatExpressionView()
		{
			Initialize();
		}

		// Called when loaded from designer
		public WeChatExpressionView(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		// Shared initialization code
		void Initialize()
		{
		}
		#endregion

		// Releases the designer outlets
		void ReleaseDesignerOutlets()
		{
		}
	}
}
