/*
 * An AppKit view registered with the Objective-C runtime as AirCloudView; its three constructors,
 * for managed creation, a native handle and nib decoding, each run Initialize.
 */
using System;
using System.Collections.Concurrent;
using AppKit;
using CoreGraphics;
using CoreImage;
using Foundation;
using SeldeVia;
using CoreAnimation;
using Serilog;

namespace GarroVik
{
	[Register("AirCloudView")]
	public class AirCloudView : NSView
	{
		public AirCloudView(){
			Initialize();
		}

		public AirCloudView(IntPtr handle):base(handle){
			Initialize ();
		}

		[Export("initWithCoder:")]
		public AirCloudView(NSCoder coder) : base(coder){
			Initialize ();
		}

		private void Initialize(){
		}
	}
}
