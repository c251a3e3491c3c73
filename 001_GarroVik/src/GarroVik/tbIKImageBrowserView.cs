/*
 * ImageGroupItem holds a title, a date and an NSRange, describing one group of items.
 * tbIKImageBrowserView passes mouse events to the base view and then raises its Activated handler.
 * It also picks the cell type per item: non-photo items get a tbIKImageBrowserCell, and photos get
 * the default cell.
 */
using System;
using System.Linq;
using Foundation;
using AppKit;
using CoreGraphics;
using ImageKit;

namespace GarroVik
{
	public class ImageGroupItem
	{
		
		public string Title { get; set; }
		public NSRange Range { get; set; }
		public DateTime Date { get; set; }
		public ImageGroupItem ()
		{
		}
		public ImageGroupItem (DateTime date, string title, NSRange range)
		{
			this.Date = date;
			this.Title = title;
			this.Range = range;
		}
	}
	[Register ("tbIKImageBrowserView")]
	public class tbIKImageBrowserView : IKImageBrowserView
	{
		#region 呼叫自訂義事件
		public EventHandler Activated;
		#endregion

		#region Constructors
		//==========================================================
		// Constructors


		// Called when created from unmanaged code
		public tbIKImageBrowserView (IntPtr handle) : base(handle)
		{
			Initialize ();
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public tbIKImageBrowserView (NSCoder coder) : base(coder)
		{
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
		}

		#endregion


		#region [覆写方法]--加入委派处理
		//==========================================================
		// [覆写方法]--加入委派处理
		public override void MouseMoved (NSEvent theEvent)
		{
			base.MouseMoved (theEvent);
		}

		public override void MouseDown (NSEvent theEvent)
		{
			base.MouseDown (theEvent);

			// Activated fires after the base handling on both MouseDown and MouseUp, so one click
			// raises it twice.
			if (this.Activated != null)
				this.Activated (this, new EventArgs ());
		}

		public override void MouseUp (NSEvent theEvent)
		{
			base.MouseUp (theEvent);
			if (this.Activated != null)
				this.Activated (this, new EventArgs ());
		}


		public override IKImageBrowserCell NewCell (IIKImageBrowserItem representedItem)
		{
			// The cast and the PhotoItem access assume every item is a tbImageBrowserItem with a
			// PhotoItem; otherwise this throws NullReferenceException.
			var isPhoto = (representedItem as tbImageBrowserItem).PhotoItem.IsPhoto ;
			if (isPhoto == false) {
				return new tbIKImageBrowserCell (representedItem);
			} 
			return base.NewCell (representedItem);
		
		}
		#endregion



	}
}
