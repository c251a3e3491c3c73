/*
 * Carries a browser's list of items together with one selected item, as an NSObject.
 */
using System.Collections.Generic;
using Foundation;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using ObjCRuntime;
using CoreImage;
namespace GarroVik
{
	public class tbImageBrowserEventArgs : NSObject
	{
		public List<tbImageBrowserItem> Items { get; set; }
		public tbImageBrowserItem SelectedItem{set; get;}
	}
}
