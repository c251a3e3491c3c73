/*
 * Image browser cell that keeps the AirFileNode behind its item and writes each requested layer
 * type to the console before returning the base layer.
 */
using System;
using Foundation;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using ObjCRuntime;
using CoreImage;
using ImageKit;

namespace GarroVik
{
    public class tbIKImageBrowserCell : IKImageBrowserCell
	{
		/// <summary>
		/// 对应的文件
		/// </summary>
		private AirFileNode _photoItem;
		public override CALayer Layer (string layerType)
		{
				Console.WriteLine ("layerType={0}",layerType);
			return base.Layer (layerType);

		}

		#region Constructors

		public tbIKImageBrowserCell (IIKImageBrowserItem representedItem)
		{
			var item = representedItem as  tbImageBrowserItem;
			// An item of any other type leaves _photoItem null.
			if(item!=null) _photoItem = item.PhotoItem;
		}

		#endregion

	}
}
